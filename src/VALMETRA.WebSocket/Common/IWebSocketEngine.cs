/*
 * Transport operations shared by client and server engines: sending bytes to a session, closing,
 * and close and data events.
 */
namespace VALMETRA.WebSocket.Common
{
    public interface IWebSocketEngine
    {
        void Close();

        void Send(WebSocketSession Session, byte[] Data);

        event EventOnCloseConnection OnCloseConnection;
        event EventOnDataReceived OnDataReceived;
    }
}
