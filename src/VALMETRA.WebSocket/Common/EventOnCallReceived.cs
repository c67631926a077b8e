/*
 * Handler for an incoming call, given its call info, its JSON object and the raw bytes.
 */
using Newtonsoft.Json.Linq;

namespace VALMETRA.WebSocket.Common
{
    public delegate void EventOnCallReceived(WebSocketCallInfo CallInfo, JsonObject JsonObject, byte[] Data);

}
