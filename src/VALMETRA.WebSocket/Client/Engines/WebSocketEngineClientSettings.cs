namespace VALMETRA.WebSocket.Client.Engines
{
    /// <summary>
    /// Used to setup the WebSocket client engine
    /// </summary>
    public class WebSocketEngineClientSettings
    {
        /// <summary>
        /// The server host to connect to
        /// </summary>
        public string Host = "127.0.0.1";
        /// <summary>
        /// The server port to connect to
        /// </summary>
        public int Port = 1384;
    }
}
