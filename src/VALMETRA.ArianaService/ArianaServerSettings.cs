using VALMETRA.WebSocket.Common;

namespace VALMETRA.ArianaService
{
    [System.Serializable]
    public class ArianaServerSettings
    {
        public bool EnableWebsocket = true;
        /// <summary>
        /// "Any" binds to all network interfaces.
        /// </summary>
        public string IP = "Any"; // Set Any, if all interfaces
        public int Port = 1384; // The default Port of Websocket
        public int MaxConnectionNumber = 20000;
        /// <summary>
        /// Length in bytes; 1048576 is 1 MiB.
        /// </summary>
        public int MaxRequestLength = 1048576;  // Max length of websocket call Default = 1 MByte!!!!
        public bool EnableREST = true;

        public string RESTIP = "Any";
        public int RESTPort = 1385;

        /// <summary>
        /// Age in days after which log files count as expired.
        /// </summary>
        public int LogLifetimeDays = 10;
    }
}
