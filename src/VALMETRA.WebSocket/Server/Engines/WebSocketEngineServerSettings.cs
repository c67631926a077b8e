namespace VALMETRA.WebSocket.Server.Engines
{
    /// <summary>
    /// Used to setup the WebSocket server engine
    /// </summary>
    public class WebSocketEngineServerSettings
    {
        /// <summary>
        /// Listening IP
        /// </summary>
        public string IP = "Any";
        /// <summary>
        /// Listening port
        /// </summary>
        public int Port = 1384;
        /// <summary>
        /// Maximum number of connections
        /// </summary>
        public int MaxConnectionNumber = 256;
        /// <summary>
        /// Maximum request length
        /// </summary>
        public int MaxRequestLength = 1024 * 1024;

    }
}
