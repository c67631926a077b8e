using VALMETRA.WebSocket.Common;
using System;
using WebSocket4Net;

namespace VALMETRA.WebSocket.Client.Engines
{
    /// <summary>
    /// Implementation of the WebSocket client engine with WebSocket4Net
    /// </summary>
    internal class SuperSocketEngineClient : IWebSocketEngineClient
    {
        /// <summary>
        /// WebSocket4Net engine
        /// </summary>
        private WebSocket4Net.WebSocket Client;

        /// <summary>
        /// Event triggered when a new session is opened and the OnConnect function has been added to the WebSocket4Net object
        /// </summary>
        public event EventOnConnect OnConnect;
        /// <summary>
        /// Event triggered when a new session is closed and the OnCloseConnection function has been added to the WebSocket4Net object
        /// </summary>
        public event EventOnCloseConnection OnCloseConnection;
        /// <summary>
        /// Event triggered when a server session received a new buffer and the OnDataReceived function has been added to the WebSocket4Net object
        /// </summary>
        public event EventOnDataReceived OnDataReceived;

        /// <summary>
        /// The only session bound to this client (usually it's the session with the server)
        /// </summary>
        private WebSocketSession Session = new WebSocketSession();

        /// <summary>
        /// Constructor initializing the session
        /// </summary>
        public SuperSocketEngineClient()
        {
            // The ID is fixed for the life of this engine, so every event and send refers to the
            // same session, even across reconnects through Initialize.
            Session.ID = Guid.NewGuid();
        }

        /// <summary>
        /// Function bound to the WebSocket4Net Opened event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Socket_Opened(object sender, EventArgs e)
        {
            // Opened, Closed and DataReceived all pass this one session, so a handler cannot tell
            // connections apart by session.
            if (OnConnect != null)
                OnConnect(Session);
        }

        /// <summary>
        /// Function bound to the WebSocket4Net Closed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Socket_Closed(object sender, EventArgs e)
        {
            if(OnCloseConnection!=null)
            OnCloseConnection(Session);
        }

        /// <summary>
        /// Function bound to the WebSocket4Net DataReceived event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Socket_DataReceived(object sender, DataReceivedEventArgs e)
        {
            // Only binary frames reach here, because only DataReceived is subscribed and text
            // frames are not.
            if(OnDataReceived!=null)
            OnDataReceived(Session, e.Data);
        }

        /// <summary>
        /// Initializes the Client engine and WebSocket4Net
        /// </summary>
        /// <param name="Settings"></param>
        public void Initialize(WebSocketEngineClientSettings Settings)
        {
            Client = new WebSocket4Net.WebSocket(String.Format("ws://{0}:{1}", Settings.Host, Settings.Port));

            // Handlers are attached before Open so the Opened event cannot be missed, and calling
            // Initialize twice leaves the previous socket open with its handlers still attached.
            Client.Opened += Socket_Opened;
            Client.Closed += Socket_Closed;
            Client.DataReceived += Socket_DataReceived;

            // Open returns before the handshake completes, so a Send made before OnConnect fires
            // may fail.
            Client.Open();
        }

        /// <summary>
        /// Closes the WebSocket4Net connection
        /// </summary>
        public void Close()
        {
            Client.Close();
        }

        /// <summary>
        /// Send a byte[] to the unique (usually server) session
        /// </summary>
        /// <param name="Session"></param>
        /// <param name="Data"></param>
        public void Send(WebSocketSession Session, byte[] Data)
        {
            // The session argument is ignored because a client has a single connection.
            Client.Send(Data, 0, Data.Length);
        }
    }
}
