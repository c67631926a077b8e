using VALMETRA.WebSocket.Common;
using SuperSocket.SocketBase;
using SuperSocket.SocketBase.Config;
using SuperSocket.SocketBase.Logging;
using SuperSocket.SocketBase.Protocol;
using SuperWebSocket;
using SuperWebSocket.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using WebSocketSession = SuperWebSocket.WebSocketSession;

namespace VALMETRA.WebSocket.Server.Engines
{
    /// <summary>
    /// Implementation of the IWebSocketEngineServer interface with Super Websocket
    /// </summary>
    internal class SuperSocketEngineServer : IWebSocketEngineServer
    {
        /// <summary>
        /// These events are raised on SuperSocket threads, so handlers must be thread-safe.
        /// </summary>
        public event EventOnNewConnection OnNewConnection;
        public event EventOnCloseConnection OnCloseConnection;
        public event EventOnDataReceived OnDataReceived;

        public SuperWebSocket.WebSocketServer Server = new SuperWebSocket.WebSocketServer();

        /// <summary>
        /// This maps each SuperWebSocket session to the library session exposed to callers, and all
        /// access to it goes through lock(this).
        /// </summary>
        private Dictionary<SuperWebSocket.WebSocketSession, VALMETRA.WebSocket.Common.WebSocketSession> SessionDictionary = new Dictionary<SuperWebSocket.WebSocketSession, VALMETRA.WebSocket.Common.WebSocketSession>();

        /// <summary>
        /// Constructor initializing SuperSocket
        /// </summary>
        public SuperSocketEngineServer()
        {
            // Text messages are routed to an empty handler, so only binary frames are processed.
            Server.NewMessageReceived += NewMessageReceived;
            Server.NewDataReceived += NewDataReceived;
            Server.NewSessionConnected += NewSessionConnected;
            Server.SessionClosed += SessionClosed;
        }

        /// <summary>
        /// Initialize SuperSocket server and set it up and start it
        /// </summary>
        /// <param name="Settings">Super Websocket setting</param>
        public void Initialize(WebSocketEngineServerSettings Settings)
        {
            // Setup is called with a console log factory, and the null arguments are left for
            // SuperSocket to fill with its defaults.
            if (!Server.Setup(new ServerConfig
            {
                Port = Settings.Port,
                Ip = Settings.IP,
                MaxConnectionNumber = Settings.MaxConnectionNumber,
                MaxRequestLength = Settings.MaxRequestLength,
                Mode = SocketMode.Tcp,
                Name = "WebSocket Server",
                LogAllSocketException = true,

            }, null, null, new ConsoleLogFactory(), null, null))
            {
                // A failure during setup or start is surfaced as an exception instead of a false
                // return value.
                throw new Exception("Cannot Setup the server");
            }

            if (!Server.Start())
            {
                throw new Exception("Cannot start the server");
            }


        }

        /// <summary>
        /// Closes Super Websocket Server
        /// </summary>
        public void Close()
        {
            Server.Stop();
        }

        /// <summary>
        /// Send byte array to a specific session
        /// </summary>
        /// <param name="Session">Session</param>
        /// <param name="Data">Data</param>
        public void Send(VALMETRA.WebSocket.Common.WebSocketSession Session, byte[] Data)
        {
            // If the session is unknown, First throws InvalidOperationException.
            GetSuperSocketSession(Session).Send(Data, 0, Data.Length);
        }

        /// <summary>
        /// Function bound to the NewSessionConnected event in Super Websocket
        /// </summary>
        /// <param name="session"></param>
        void NewSessionConnected(WebSocketSession session)
        {
            // The session is registered even when no handler is attached, so its data can be
            // delivered.
            var MySession = RegisterSession(session);
            if(OnNewConnection!=null)
                OnNewConnection(MySession);
        }

        /// <summary>
        /// Function bound to the SessionClosed event in Super Websocket
        /// </summary>
        /// <param name="session"></param>
        /// <param name="value"></param>
        void SessionClosed(WebSocketSession session, SuperSocket.SocketBase.CloseReason value)
        {
            // The session is unregistered even when no handler exists, and an unregistered session
            // passes null to it.
            var MySession = UnregisterSession(session);
            if(OnCloseConnection!=null)
            OnCloseConnection(MySession);
        }

        /// <summary>
        /// Function bound to the NewDataReceived event in Super Websocket
        /// </summary>
        /// <param name="session"></param>
        /// <param name="value"></param>
        void NewDataReceived(WebSocketSession session, byte[] value)
        {
            if(OnDataReceived!=null)
            OnDataReceived(GetSession(session), value);
        }

        /// <summary>
        /// Function bound to the NewMessageReceived event in Super Websocket
        /// </summary>
        /// <param name="session"></param>
        /// <param name="value"></param>
        void NewMessageReceived(WebSocketSession session, string value)
        {
        }

        /// <summary>
        /// Register a session
        /// </summary>
        /// <param name="Session"></param>
        /// <returns></returns>
        private VALMETRA.WebSocket.Common.WebSocketSession RegisterSession(WebSocketSession Session)
        {
            lock (this)
            {

                // A repeated connect event for the same session is treated as an error instead of
                // being overwritten.
                if (SessionDictionary.ContainsKey(Session))
                {
                    throw new Exception("Session already registered");
                }

                VALMETRA.WebSocket.Common.WebSocketSession MySession = new Common.WebSocketSession();
                // A fresh GUID decouples the public session from the SuperWebSocket object, and
                // lookup back to it uses this ID.
                MySession.ID = Guid.NewGuid();

                SessionDictionary.Add(Session, MySession);

                return MySession;
            }
        }

        /// <summary>   
        /// Unregister a session and returns it
        /// </summary>
        /// <param name="Session"></param>
        /// <returns></returns>
        private VALMETRA.WebSocket.Common.WebSocketSession UnregisterSession(WebSocketSession Session)
        {
            lock (this)
            {
                if (SessionDictionary.ContainsKey(Session))
                {
                    VALMETRA.WebSocket.Common.WebSocketSession Sess = SessionDictionary[Session];
                    SessionDictionary.Remove(Session);
                    
                    return Sess;
                }
                // An unknown session returns null instead of throwing, so a double close is
                // tolerated.
                return null;
            }
        }

        /// <summary>
        /// Get an VALMETRA session from a Super WebSocket session
        /// </summary>
        /// <param name="Session"></param>
        /// <returns></returns>
        private VALMETRA.WebSocket.Common.WebSocketSession GetSession(WebSocketSession Session)
        {
            lock (this)
            {
                if (SessionDictionary.ContainsKey(Session))
                {
                    return SessionDictionary[Session];
                }
                else
                {
                    throw new Exception("Session is not registered");
                }
            }
        }

        /// <summary>
        /// Get a SuperWebSocket session from a VALMETRA session
        /// </summary>
        /// <param name="Session"></param>
        /// <returns></returns>
        private WebSocketSession GetSuperSocketSession(VALMETRA.WebSocket.Common.WebSocketSession Session)
        {
            lock (this)
                return SessionDictionary.Where(item => item.Value.ID == Session.ID).Select(item => item.Key).First();
        }

        
    }
}
