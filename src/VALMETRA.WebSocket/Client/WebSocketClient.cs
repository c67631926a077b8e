/*
 * Wraps a client engine picked by type, keeps the session the engine reports on connect, and
 * relays that event. Callers fill Settings, call Initialize, then Send targets the kept session.
 */
using System;
using VALMETRA.WebSocket.Client.Engines;
using VALMETRA.WebSocket.Common;

namespace VALMETRA.WebSocket.Client
{
    public class WebSocketClient : WebSocketBase<IWebSocketEngineClient>
    {
        /// <summary>
        /// Set only in Engine_OnConnect, so it stays null until the engine reports a connection,
        /// and each later connect replaces it.
        /// </summary>
        WebSocketSession Session;

        public event EventOnConnect OnConnect;

        public WebSocketEngineClientSettings Settings = new WebSocketEngineClientSettings();

        public WebSocketClient(EngineTypes Engine)
            : base(GetEngine(Engine))
        {

            this.Engine.OnConnect += new EventOnConnect(Engine_OnConnect);
        }

        private void Engine_OnConnect(WebSocketSession Session)
        {
            // Stored before notifying, so handlers can call Send right away.
            this.Session = Session;

            if (OnConnect != null)
            {
                OnConnect(Session);
            }
        }

        public void Initialize()
        {

            Engine.Initialize(Settings);
        }


        public void Send(WebSocketCallInfoBase CallInfo, byte[] Buffer)
        {

            Send(Session, CallInfo, Buffer);
        }

        /// <summary>
        /// Static because it runs inside the base-constructor argument, before the instance exists.
        /// Any value other than SuperSocket throws.
        /// </summary>
        static IWebSocketEngineClient GetEngine(EngineTypes Engine)
        {

            switch (Engine)
            {
                case EngineTypes.SuperSocket:
                    {
                        return new SuperSocketEngineClient();
                    }
                default:
                    {
                        throw new Exception("Cannot find the WebSocket engine.");
                    }
            }
        }
    }
}
