/*
 * Identifies a connection by a Guid, which is the only data a session carries.
 */
using System;

namespace VALMETRA.WebSocket.Common
{
    public class WebSocketSession
    {
        public Guid ID;
    }
}
