/*
 * Handler raised with the session whose connection has closed.
 */
namespace VALMETRA.WebSocket.Common
{
    public delegate void EventOnCloseConnection(WebSocketSession Session);
}
