/*
 * Client engine contract that adds settings-based initialization and a connect event to the shared
 * engine operations.
 */
using VALMETRA.WebSocket.Common;

namespace VALMETRA.WebSocket.Client.Engines
{
    public interface IWebSocketEngineClient : IWebSocketEngine
    {
        void Initialize(WebSocketEngineClientSettings Settings);
        event EventOnConnect OnConnect;
    }
}
