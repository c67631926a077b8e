/*
 * Server engine contract that adds settings-based initialization and an event for each new
 * connection.
 */
using VALMETRA.WebSocket.Common;

namespace VALMETRA.WebSocket.Server.Engines
{
    public interface IWebSocketEngineServer : IWebSocketEngine
    {
        void Initialize(WebSocketEngineServerSettings Settings);
        event EventOnNewConnection OnNewConnection;
    }
}
