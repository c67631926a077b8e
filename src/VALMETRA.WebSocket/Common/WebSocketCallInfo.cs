/*
 * Call frames sent as JSON between peers: the receiver reads CallType through the base type and,
 * only for Call, reads the JSON again as WebSocketCallInfo.
 */
using System;

namespace VALMETRA.WebSocket.Common
{
    public class WebSocketCallInfoBase
    {
        public WebSocketSession Session;        
        /// <summary>
        /// Stays Unknown unless a subclass sets it; here only WebSocketCallInfo and its generic
        /// form do, to Call.
        /// </summary>
        public Type CallType = Type.Unknown;
        public Guid ID = Guid.NewGuid();

        public enum Type
        {
            Unknown,
            Call,
            Return,
            Exception,
        }
    }

    public class WebSocketCallInfo : WebSocketCallInfoBase
    {
        public WebSocketCallInfo() : base()
        {
            CallType = Type.Call;
        }

        public string MethodName = "";
        public bool Remaining = false;
    }

    
    public class WebSocketExceptionInfo : WebSocketCallInfoBase
    {
        public Guid CalledID = Guid.Empty;
        public string ExceptionMessage;
    }

    public class WebSocketReturnInfo : WebSocketCallInfoBase
    {
        public Guid CalledID = Guid.Empty;
        public bool Remaining = false;
    }

    public class WebSocketCallInfo<T> : WebSocketCallInfo where T : new()
    {
        public WebSocketCallInfo() : base()
        {
            // A reference type's default is null, so a new instance is made; value types keep
            // their zero value.
            CallStruct = default(T)==null ? new T() : default(T);
        }

        public T CallStruct;
    }
}
