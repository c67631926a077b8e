/*
 * Handler that receives raw bytes together with the session they arrived on.
 */
namespace VALMETRA.WebSocket.Common
{
    public delegate void EventOnDataReceived(WebSocketSession Session, byte[] Data);

}
