/*
 * Handler the server engine raises with the session of each new connection.
 */
namespace VALMETRA.WebSocket.Common
{
    public delegate void EventOnNewConnection(WebSocketSession Session);
}
