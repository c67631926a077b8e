using VALMETRA.Tools;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALMETRA.WebSocket.Common
{
    /// <summary>
    /// Base class to be inhereted by a WebSocket engine object 
    /// </summary>
    /// <typeparam name="T">Engine Type (must inherit IWebSocketEngine)</typeparam>
    public class WebSocketBase<T> where T : IWebSocketEngine
    {
        /// <summary>
        /// WebSocket engine
        /// </summary>
        protected T Engine;

        /// <summary>
        /// Event triggered when a RPC has been received by this WebSocket object
        /// </summary>
        public event EventOnCallReceived OnCallReceived;
        /// <summary>
        /// Event triggered when a session is closed
        /// </summary>
        public event EventOnCloseConnection OnCloseConnection;

        /// <summary>
        /// This list is read from send and receive paths and is guarded by lock(this) in add,
        /// remove, send and receive.
        /// </summary>
        protected List<IInterceptor> InterceptorList = new List<IInterceptor>();

        /// <summary>
        /// Constructor  
        /// </summary>
        /// <param name="Engine">WebSocket engine</param>
        public WebSocketBase(T Engine)
        {
            this.Engine = Engine;

            // Handlers are attached once in the constructor and never detached, so the engine
            // keeps this object reachable.
            Engine.OnCloseConnection += Engine_OnCloseConnection;
            Engine.OnDataReceived += Engine_OnDataReceived;
        }

        /// <summary>
        /// Uninitialize the WebSocket object
        /// </summary>
        public void Uninitialize()
        {
            Engine.Close();
        }

        /// <summary>
        /// Sends a RPC (JsonObject) and a buffer to a specific session
        /// </summary>
        /// <param name="Session">Target session</param>
        /// <param name="CallInfo">RPC to send</param>
        /// <param name="Buffer">Buffer to send</param>
        public void Send(WebSocketSession Session, WebSocketCallInfoBase CallInfo, byte[] Buffer)
        {
            // A null CallInfo still sends an empty JSON string, and the receiving side then
            // raises no call for it.
            var Item = new TransferItem();

            if(CallInfo!=null)
                Item.JsonObject = new JsonObject(Newtonsoft.Json.JsonConvert.SerializeObject(CallInfo));

            if (Buffer != null)
            {
                // BufferSize is written explicitly because the receiver only exposes the buffer
                // when this value is greater than zero.
                Item.BufferSize = Buffer.Length;
                Item.Buffer = Buffer;
            }

            // The frame is sized exactly from the serialized fields: JSON, then size, then buffer.
            byte[] Data = new byte[Item.GetObjectSize()];
            Item.Serialize(Data, 0);

            // Interceptors may replace the whole frame through ref, and they run in the order they
            // were added.
            lock (this)
                InterceptorList.ForEach(x => x.BeforeSendData(Session, ref Data));

            Engine.Send(Session, Data);
        }


        public bool AddInterceptor(IInterceptor Interceptor)
        {
            lock (this)
            {
                // An interceptor is registered at most once, and a duplicate returns false.
                if (!InterceptorList.Contains(Interceptor))
                {
                    InterceptorList.Add(Interceptor);
                    return true;
                }
                else
                    return false;
            }
        }

        public bool RemoveInterceptor(IInterceptor Interceptor)
        {
            lock (this)
            {
                if (InterceptorList.Contains(Interceptor))
                {
                    InterceptorList.Remove(Interceptor);
                    return true;
                }
                else
                    return false;
            }
        }


        /// <summary>
        /// Function bound to the OnCloseConnection event in the WebSocket engine
        /// </summary>
        /// <param name="Session">Current session</param>
        void Engine_OnCloseConnection(WebSocketSession Session)
        {
            if(OnCloseConnection!=null)
                OnCloseConnection(Session);
        }

        /// <summary>
        /// Function bound to the OnDataReceived event in the WebSocket engine
        /// </summary>
        /// <param name="Session">Current session</param>
        /// <param name="Data">Data received</param>
        void Engine_OnDataReceived(WebSocketSession Session, byte[] Data)
        {
            var Item = new TransferItem();
            // A frame that does not match the TransferItem layout fails here, and the exception
            // propagates into the engine's receive callback.
            Item.Unserialize(Data, 0);

            // The frame is first read as the base type only to learn CallType, and the full type
            // is read again below.
            var Call = Item.JsonObject.Get<WebSocketCallInfoBase>();

            byte[] Buffer = null;

            // A zero size leaves Buffer null, so consumers receive null rather than an empty
            // array.
            if (Item.BufferSize > 0)
            {
                Buffer = Item.Buffer;
            }

            lock (this)
            {
                // AfterReceiveData runs for every frame, and may replace the buffer before the
                // call is dispatched.
                InterceptorList.ForEach(x => x.AfterReceiveData(Call, ref Buffer));
            }

            // Only Call frames are raised, and Return, Exception, Unknown and empty frames are
            // dropped after the interceptors have seen them.
            if (Call != null && Call.CallType == WebSocketCallInfoBase.Type.Call)
            {
                var CallInfo = Item.JsonObject.Get<WebSocketCallInfo>();
                // Session is set after deserializing because it is not meaningful on the wire, and
                // the receiving session overrides it.
                CallInfo.Session = Session;
                
                lock (this)
                {
                    InterceptorList.ForEach(x => x.BeforeMethodCall(CallInfo, Buffer));
                }


                 // The raw JsonObject is passed on as well so handlers can deserialize it into a
                 // typed WebSocketCallInfo<T>.
                 if (OnCallReceived != null)
                    OnCallReceived(CallInfo, Item.JsonObject, Buffer);


            }

          
        }


        /// <summary>
        /// Internal structure
        /// </summary>
        class TransferItem : SerializableObjList
        {
            /// <summary>
            /// RPC object
            /// </summary>
            public JsonObject JsonObject;
            /// <summary>
            /// Buffer size
            /// </summary>
            public SerializableInteger BufferSize = 0;
            /// <summary>
            /// Buffer
            /// </summary>
            public SerializableBuffer Buffer = new SerializableBuffer();

            /// <summary>
            /// Construcor
            /// </summary>
            public TransferItem()
            {
                // Field order defines the wire layout, so reordering these Add calls breaks
                // compatibility with peers.
                this.JsonObject = new JsonObject();

                Add(() => JsonObject);
                Add(() => BufferSize);
                Add(() => Buffer);
            }
        }
    }
}
