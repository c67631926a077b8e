// Stand-in for the ArianaService text-to-speech server, which can't be had here. It has no speech engine:
// it answers each ReadText call with one plain tone a part of the text, a PCM WAV made from the call's input.
using System;
using System.IO;
using System.Threading;
using VALMETRA.WebSocket.Common;
using VALMETRA.WebSocket.Server;

namespace VALMETRA.ArianaService
{
	/// <summary>
	/// The stand-in server: one account, on the project's own WebSocketServer
	/// </summary>
	public class StandInServer
	{
		private WebSocketServer Server = new WebSocketServer(EngineTypes.SuperSocket);
		private string Username;
		private string Password;

		/// <summary>
		/// Listens with ArianaServerSettings' listening settings, on Port in place of its own
		/// </summary>
		public StandInServer(int Port, string Username, string Password)
		{
			var Settings = new ArianaServerSettings();

			Server.Settings.IP = Settings.IP;
			Server.Settings.Port = Port;
			Server.Settings.MaxConnectionNumber = Settings.MaxConnectionNumber;
			Server.Settings.MaxRequestLength = Settings.MaxRequestLength;
			this.Username = Username;
			this.Password = Password;
			Server.OnCallReceived += Server_OnCallReceived;
			Server.Initialize();
		}

		public void Stop()
		{
			Server.Uninitialize();
		}

		/// <summary>
		/// Answers a ReadText call with one reply a part of its text, split at the separators
		/// </summary>
		void Server_OnCallReceived(WebSocketCallInfo CallInfo, JsonObject JsonObject, byte[] Data)
		{
			if (CallInfo.MethodName != MethodNames.ReadText)
				return;

			var Call = JsonObject.Get<ReadTextCallInfo>();
			var Parts = Call.Text.Split(new ReadTextTotalParameters().Separators.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

			if (Call.Username != Username || Call.Password != Password || Parts.Length == 0)
			{
				Reply(CallInfo, Call.Text, true, false, null);
				return;
			}
			for (int c = 0; c < Parts.Length; ++c)
				Reply(CallInfo, Parts[c], false, c < Parts.Length - 1, Tone(Parts[c], Call.Parameters));
		}

		void Reply(WebSocketCallInfo Call, string TextPart, bool HasError, bool Remaining, byte[] Wave)
		{
			var ReplyInfo = new ReadTextReplyCallInfo();

			ReplyInfo.MethodName = MethodNames.ReadTextReply;
			ReplyInfo.RelatedCallID = Call.ID;
			ReplyInfo.TextPart = TextPart;
			ReplyInfo.HasError = HasError;
			ReplyInfo.Remaining = Remaining;
			Server.Send(Call.Session, ReplyInfo, Wave);
		}

		/// <summary>
		/// A 16-bit mono PCM WAV: a tone at the parameters' pitch, 60 ms a character at speed 1
		/// </summary>
		static byte[] Tone(string Text, ReadTextParameters Parameters)
		{
			const int Rate = 8000;
			int Samples = (int)(Text.Length * 0.06 * Rate / Parameters.SpeechSpeedFloat);
			double Frequency = 500 * Parameters.PitchFloat;
			var Wave = new MemoryStream();
			var Writer = new BinaryWriter(Wave);

			Writer.Write("RIFF".ToCharArray());
			Writer.Write(36 + Samples * 2);
			Writer.Write("WAVEfmt ".ToCharArray());
			Writer.Write(16);
			Writer.Write((short)1);
			Writer.Write((short)1);
			Writer.Write(Rate);
			Writer.Write(Rate * 2);
			Writer.Write((short)2);
			Writer.Write((short)16);
			Writer.Write("data".ToCharArray());
			Writer.Write(Samples * 2);
			for (int c = 0; c < Samples; ++c)
				Writer.Write((short)(8000 * Math.Sin(2 * Math.PI * Frequency * c / Rate)));
			return Wave.ToArray();
		}

		/// <summary>
		/// ArianaService PORT USERNAME PASSWORD: serves until Ctrl+C
		/// </summary>
		static int Main(string[] args)
		{
			if (args.Length != 3)
			{
				Console.Error.WriteLine("Usage: ArianaService PORT USERNAME PASSWORD");
				return 1;
			}

			var Server = new StandInServer(int.Parse(args[0]), args[1], args[2]);
			var Stopped = new ManualResetEvent(false);

			Console.CancelKeyPress += (Sender, e) => { e.Cancel = true; Stopped.Set(); };
			Console.WriteLine("ArianaService stand-in listening on port {0}; Ctrl+C stops it.", args[0]);
			Stopped.WaitOne();
			Server.Stop();
			return 0;
		}
	}
}
