using VALMETRA.WebSocket.Common;
using VALMETRA.WebSocket.Client;
using System.IO;
using System.Threading;
using System;
using System.Collections.Generic;

namespace VALMETRA.ArianaService
{
    /// <summary>
    /// ArianaClient is a class which totally encapsulects socket communication with TTS server
    /// which is ArianaService. It internally uses WebSocketLibrary.
    /// </summary>
    public class ArianaClient
    {
        /// <summary>
        /// Plain fields with defaults; read only by Initialize.
        /// </summary>
        public class ClientSettings
        {
            /// <summary>
            /// Specifies the port on which ArianaClient connects to the ArianaService
            /// </summary>
            public int Port = 1384;
            /// <summary>
            /// Specifies the host on which ArianaService runs.
            /// ArianaService and ArianaClient can run on different hosts.
            /// </summary>
            public string Host = "127.0.0.1";
            
        }
        private ClientSettings settings = new ClientSettings();
        /// <summary>
        /// Client settings the MUST be set before calling initialize
        /// </summary>
        public ArianaClient.ClientSettings Settings
        {
            get { return settings; }
            // A null value here makes Initialize throw when it reads Port and Host.
            set { settings = value; }
        }

        /// <summary>
        /// This class contains parameters of the async ReadText call. So that we be able to call
        /// event associated with ReadText in ArianaClient interface when a response has been received
        /// from the server side
        /// </summary>
        class ReadTextParamsInfo
        {
            /// <summary>
            /// Specifies the event to call each time a speech part is processed.
            /// It is of EvenOnSpeechProcessed type that is declared in ArianaClient interface
            /// </summary>
            public EventOnSpeechProcessed SpeechProcessed;
            /// <summary>
            /// Specifies extra data related to the call so that the caller can easily identify what call has been finished
            /// and speech produced for it
            /// </summary>
            public Object Tag;
            public ReadTextParamsInfo()
            {

            }
            /// <summary>
            /// Creates a new instance of this class using the source instance provided
            /// </summary>
            /// <param name="source"></param>
            public ReadTextParamsInfo(ReadTextParamsInfo source)
            {
                this.SpeechProcessed = source.SpeechProcessed;
                this.Tag = source.Tag;
            }
        }

        /// <summary>
        /// This class encapsulates parameters of the processes async PersianToFEnglishCall.
        /// </summary>
        class PersianToFEnglishParamsInfo
        {
            /// <summary>
            /// Each call semaphore object is locked to make synchronous call in fact
            /// </summary>
            public Semaphore Lock = new Semaphore(0, 1);
            /// <summary>
            /// FEnglish text that has been produced by the server.
            /// </summary>
            public string FEnglishText = "";
            
        }
        /// <summary>
        /// Associates ReadText call IDs to contextual data associated with async ReadText call.
        /// </summary>
        Dictionary<Guid, ReadTextParamsInfo> dicReadTextParams = new Dictionary<Guid, ReadTextParamsInfo>();
        WebSocketClient client;
        /// <summary>
        /// Calls this function to initialize client object and start it. This function actually starts up
        /// a websocket client that connects to a ArianaService
        /// </summary>
        public void Initialize()
        {
            // Each call creates a new socket client and overwrites the previous one without
            // uninitializing it, so Initialize should be called once per Uninitialize.
            client = new WebSocketClient(EngineTypes.SuperSocket);

            // Settings are copied at this point, so changing Settings after Initialize has no
            // effect until Initialize is called again.
            client.Settings.Port = Settings.Port;
            client.Settings.Host = Settings.Host;
            // The handler is attached before client.Initialize so that no reply can arrive before
            // it is in place.
            client.OnCallReceived += new EventOnCallReceived(client_OnCallReceived);
            // The connection opens after client.Initialize returns, and a call sent before that is
            // dropped, so this waits a few seconds for it.
            Semaphore connected = new Semaphore(0, 1);
            client.OnConnect += Session => connected.Release();

            client.Initialize();
            connected.WaitOne(5000);

        }
        /// <summary>
        /// Calls this function before terminating your program. It uninitializes the webSocket client
        /// </summary>
        public void Uninitialize()
        {
            // Throws NullReferenceException if Initialize was never called.
            client.Uninitialize();
        }

        /// <summary>
        /// This functions calls server side to read given FEnlish text, transform it into a sequence of
        /// fundamental units For examples, diphones) and return wave formats to be
        /// played in chunks. This interface makes caller modules possible to play long texts without
        /// introducing silence begining as when caller waits for the whole result of a synthesis to become available
        /// 
        /// Text provided to this function can be in persian and english mix. Ypu can supply neccessary hints
        /// via the Parameters argument
        /// </summary>
        /// <param name="Text">Text is the text to be read. This text must be Persian and optionally will contain
        /// english text using '&lt;' and '&gt;' characters to enclose english text portions in case of sentences of persian and english
        /// Sentences of persian and english must be enclosed like shown in this example:
        /// دیشب در راه دانشگاه &lt;by the way , this is english like that&gt; این بود و همین بود
        /// </param>
        /// <param name="Parameters">Parameters provides further information to the reading functions such as 
        /// Language (Persian, English or mixed) and other things 
        /// <seealso cref="ReadTextParameters"/></param>
        /// <param name="Username">Username and Password are supplied by user and must be same ones
        /// provided to the ArianaServie while setting up the user</param>
        /// <param name="Password"></param>
        /// <param name="SpeechProcessed">SpeechProcessed an event that caller must specify to get notified of 
        /// produced wave portions</param>
        /// <param name="Tag">Tag is an extra generic data that will be returned as a parameter of SpeechProcessed event.
        /// It usually helps the caller to identify which call has completed at the call site</param>
        public void ReadText(string Text, ReadTextParameters Parameters, string Username, string Password, EventOnSpeechProcessed SpeechProcessed, Object Tag)
        {
            // A null Parameters is replaced by a default instance, so the server always receives a
            // parameters object.
            if (Parameters == null)
                Parameters = new ReadTextParameters();
            ReadTextCallInfo readTextCallInfo = new ReadTextCallInfo();
            ReadTextParamsInfo readTextParamsInfo = new ReadTextParamsInfo();

            readTextCallInfo.MethodName = MethodNames.ReadText;
            readTextCallInfo.Text = Text;
            readTextCallInfo.Parameters = Parameters;
            readTextCallInfo.Username = Username;
            readTextCallInfo.Password = Password;
            readTextParamsInfo.SpeechProcessed = SpeechProcessed;
            readTextParamsInfo.Tag = Tag;
            
            // Locks on this instance, the same object client_OnCallReceived locks on, because
            // replies arrive on the websocket client's thread while callers may call ReadText from
            // others.
            lock(this) // Lock ReadTexParams because we are going to add a new param instance
            {
                // Registered before Send so that a reply arriving right away already finds its
                // callback. Add throws ArgumentException if the ID is already present.
                dicReadTextParams.Add(readTextCallInfo.ID, readTextParamsInfo);
            }
            // Returns without waiting; results come back only through SpeechProcessed.
            client.Send(readTextCallInfo, null);
        }

        /// <summary>
        /// This event is internally called by websocket client as a response to a written request
        /// </summary>
        private void client_OnCallReceived(WebSocketCallInfo CallInfo, JsonObject JsonObject, byte[] Buffer)
        {
            // Only ReadText replies are handled; any other incoming method is ignored.
            if (CallInfo.MethodName == MethodNames.ReadTextReply)
            {
                ReadTextParamsInfo readTextParamsInfo;
                ReadTextReplyCallInfo readTextReplyCallInfo = JsonObject.Get<ReadTextReplyCallInfo>();
                lock (this) // Lock ReadTexParams because we are going to access an object instance in it
                {
                    // Copies the entry under the lock so the callback below runs outside it; the
                    // copy keeps working even if the dictionary is changed meanwhile. An unknown
                    // RelatedCallID throws KeyNotFoundException here, on the websocket client's
                    // receive path. The entry is removed with the call's last part.
                    readTextParamsInfo = new ReadTextParamsInfo(dicReadTextParams[readTextReplyCallInfo.RelatedCallID]);
                    if (!CallInfo.Remaining)
                        dicReadTextParams.Remove(readTextReplyCallInfo.RelatedCallID);
                }
                MemoryStream waveBuffer = null;
                // A reply may carry no audio, for example when HasError is set, in which case the
                // callback receives a null Wave.
                if (Buffer != null)
                    waveBuffer = new MemoryStream(Buffer);
                // One request can produce several replies, one per synthesized part, so this fires
                // once per part with Remaining telling the caller whether more parts follow.
                readTextParamsInfo.SpeechProcessed(readTextParamsInfo.Tag, readTextReplyCallInfo.HasError, readTextReplyCallInfo.TextPart, waveBuffer, CallInfo.Remaining);
            }
        }
    }


    /// <summary>
    /// This is a delegate that is called by ReadText call each time a synthesized sound portion
    /// has become available.
    /// </summary>
    /// <param name="Tag">This is a context data specified on call that caller can recognize recognize call it is responded for</param>
    /// <param name="hasError">hasError specifies whether an error has occured during synthesis of this
    /// portion</param>
    /// <param name="TextPart">TextPart is the portion of the text which has been synthesized into Sound</param>
    /// <param name="Wave">Wave is a stream containing standard wave format for playing the produced sound</param>
    /// <param name="ProcessRemaining">ProcessRemaining specifies whether more parts are being read.
    /// For example if TextPart contains one sentence and there is another sentence in the text, processRemaining 
    /// will be true, although previous sentences has been read.</param>
    public delegate void EventOnSpeechProcessed(Object Tag, bool hasError, string TextPart, MemoryStream Wave, bool ProcessRemaining);
    
}
