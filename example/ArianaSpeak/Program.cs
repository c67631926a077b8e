// ArianaSpeak: reads a text through ArianaClient and writes each spoken part to part1.wav, part2.wav, ...
using System;
using System.IO;
using System.Threading;
using VALMETRA.ArianaService;

namespace ArianaSpeak
{
	class Program
	{
		/// <summary>
		/// ArianaSpeak HOST PORT USERNAME PASSWORD TEXT
		/// </summary>
		static int Main(string[] args)
		{
			// Exactly five arguments are needed; any other count prints the usage line and exits
			// with 1.
			if (args.Length != 5)
			{
				Console.Error.WriteLine("Usage: ArianaSpeak HOST PORT USERNAME PASSWORD TEXT");
				return 1;
			}

			var Client = new ArianaClient();
			var Done = new ManualResetEvent(false);
			int Part = 0;

			Client.Settings.Host = args[0];
			// int.Parse throws on a port that is not a number, so a bad PORT ends the program with
			// an exception rather than exit code 1.
			Client.Settings.Port = int.Parse(args[1]);
			Client.Initialize();
			Client.ReadText(args[4], null, args[2], args[3], (Tag, hasError, TextPart, Wave, ProcessRemaining) =>
			{
				string FileName = "-";

				if (Wave != null)
				{
					// Part counts only the replies that carry a wave, so an error reply prints "-"
					// and does not use up a file number.
					FileName = "part" + (++Part) + ".wav";
					File.WriteAllBytes(FileName, Wave.ToArray());
				}
				Console.WriteLine("{0}: \"{1}\" hasError={2} ProcessRemaining={3}", FileName, TextPart, hasError, ProcessRemaining);
				// The reply with ProcessRemaining false is the last one, so it releases the wait
				// in Main.
				if (!ProcessRemaining)
					Done.Set();
			}, null);

			// All parts must arrive within 30 seconds; on a timeout the client is still shut down
			// and the exit code is 1.
			bool Answered = Done.WaitOne(30000);
			if (!Answered)
				Console.Error.WriteLine("No answer from {0}:{1}.", args[0], args[1]);
			Client.Uninitialize();
			return Answered ? 0 : 1;
		}
	}
}
