/*
 * Hooks around traffic. Received and outgoing bytes are passed by ref, so an implementation can
 * replace the buffer itself.
 */
namespace VALMETRA.WebSocket.Common
{
    public interface IInterceptor
    {

        void AfterReceiveData(WebSocketCallInfoBase Call, ref byte[] Data);

        void BeforeSendData(WebSocketSession Session, ref byte[] Data);

        void BeforeMethodCall(WebSocketCallInfo CallInfo, byte[] Data);
    }
}
