/*
 * Handler the client engine raises with its session once connected.
 */
namespace VALMETRA.WebSocket.Common
{
    public delegate void EventOnConnect(WebSocketSession Session);
}
