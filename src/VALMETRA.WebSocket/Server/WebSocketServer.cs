/*
 * Wraps a server engine picked by type and relays its new-connection event to subscribers. Callers
 * fill Settings before calling Initialize, which hands them to the engine.
 */
using VALMETRA.WebSocket.Common;
using VALMETRA.WebSocket.Server.Engines;
using System;

namespace VALMETRA.WebSocket.Server
{
    public class WebSocketServer : WebSocketBase<IWebSocketEngineServer>
    {
        public event EventOnNewConnection OnNewConnection;

        public WebSocketEngineServerSettings Settings = new WebSocketEngineServerSettings();

        public WebSocketServer(EngineTypes Engine)
            : base(GetEngine(Engine))
        {

            // Attached in the constructor, before Initialize can run, so the relay is already in
            // place when the engine starts reporting connections.
            this.Engine.OnNewConnection += new EventOnNewConnection(Engine_OnNewConnection);
        }


        public void Initialize()
        {

            Engine.Initialize(Settings);
        }

        private void Engine_OnNewConnection(WebSocketSession Session)
        {
            // The null check drops the event when nobody has subscribed.
            if (OnNewConnection != null)
            {
                OnNewConnection(Session);
            }
        }

        /// <summary>
        /// Static because it runs inside the base-constructor argument. Unsupported values throw.
        /// </summary>
        static IWebSocketEngineServer GetEngine(EngineTypes Engine)
        {

            switch (Engine)
            {
                case EngineTypes.SuperSocket:
                    {
                        return new SuperSocketEngineServer();
                    }
                default:
                    {
                        throw new Exception("Cannot find the WebSocket engine.");
                    }
            }
        }
    }
}
