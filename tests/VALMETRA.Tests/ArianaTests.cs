/*
 * Tests ArianaService's level-to-engine values, its folder info and a whole ReadText round trip.
 * Read starts a StandInServer on a free port, drives an ArianaClient against it and collects each
 * callback part in order. The last two tests check those parts for a normal text and for a wrong
 * password.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using VALMETRA.ArianaService;
using Xunit;

namespace VALMETRA.Tests
{
	public class ArianaTests
	{
		[Fact]
		public void ParametersGiveTheEngineValues()
		{
			var Default = new ReadTextParameters();
			Assert.Equal(0.42f, Default.PitchFloat);
			Assert.Equal(1.0f, Default.SpeechSpeedFloat);
			Assert.Equal(0, Default.ToneInt);
			Assert.Equal(0f, Default.GainFloat);

			var Set = new ReadTextParameters { PitchLevel = PitchLevel.Level1, SpeechSpeedLevel = SpeechSpeedLevel.Default, ToneLevel = ToneLevel.Level1, GainLevel = GainLevel.Level1 };
			Assert.Equal(0.55f, Set.PitchFloat);
			Assert.Equal(1.0f, Set.SpeechSpeedFloat);
			Assert.Equal(-18, Set.ToneInt);
			Assert.Equal(-0.6f, Set.GainFloat);
			Assert.Equal(1.5f, new ReadTextParameters { SpeechSpeedLevel = SpeechSpeedLevel.Level10 }.SpeechSpeedFloat);
		}

		[Fact]
		public void InfoNamesTheRunningProgramsFolder()
		{
			Assert.Equal(Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName), ArianaInfo.Path);
			Assert.Equal(Path.Combine(ArianaInfo.Path, "Arianaservice.cfg"), ArianaInfo.ConfigPath);
			Assert.Equal(Path.Combine(ArianaInfo.Path, "Log"), ArianaInfo.LogPath);
			Assert.Equal(typeof(ArianaInfo).Assembly.GetName().Version, ArianaInfo.Version);
		}

		static List<(object Tag, bool HasError, string TextPart, MemoryStream Wave, bool Remaining)> Read(string Password, ReadTextParameters Parameters)
		{
			int Port = WebSocketTests.FreePort();
			var Server = new StandInServer(Port, "alice", "secret");
			// Callbacks come on another thread, so each part goes through a BlockingCollection and
			// the test thread takes them in order.
			var Parts = new BlockingCollection<(object Tag, bool HasError, string TextPart, MemoryStream Wave, bool Remaining)>();
			var Spoken = new List<(object Tag, bool HasError, string TextPart, MemoryStream Wave, bool Remaining)>();
			try
			{
				var Client = new ArianaClient();
				Client.Settings.Port = Port;
				Client.Initialize();
				// "tag" is handed to ReadText so the test can check that it comes back unchanged
				// as Tag on every part.
				Client.ReadText("Hello, world.", Parameters, "alice", Password, (Tag, hasError, TextPart, Wave, ProcessRemaining) => Parts.Add((Tag, hasError, TextPart, Wave, ProcessRemaining)), "tag");
				// Stops at the first part with Remaining false, or when no part comes within 5
				// seconds, so a silent server gives a short list rather than a hung test.
				while (Parts.TryTake(out var Part, 5000))
				{
					Spoken.Add(Part);
					if (!Part.Remaining)
						break;
				}
				// After the last part the client holds nothing more of the call
				Assert.Empty((System.Collections.IDictionary)typeof(ArianaClient).GetField("dicReadTextParams", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Client));
				Client.Uninitialize();
			}
			finally
			{
				// Stopping the server in finally frees its port even when an assert above fails.
				Server.Stop();
			}
			return Spoken;
		}

		[Fact]
		public void TextIsSpokenPartByPart()
		{
			var Spoken = Read("secret", new ReadTextParameters());

			Assert.Equal(new[] { "Hello", " world" }, Spoken.Select(x => x.TextPart));
			Assert.Equal(new[] { true, false }, Spoken.Select(x => x.Remaining));
			Assert.All(Spoken, x =>
			{
				Assert.Equal("tag", x.Tag);
				Assert.False(x.HasError);
				var Wave = x.Wave.ToArray();
				Assert.Equal("RIFF", Encoding.ASCII.GetString(Wave, 0, 4));
				Assert.Equal("WAVE", Encoding.ASCII.GetString(Wave, 8, 4));
			});
		}

		[Fact]
		public void WrongPasswordGetsOneErrorWithNoWave()
		{
			var Spoken = Assert.Single(Read("wrong", null));

			Assert.True(Spoken.HasError);
			Assert.Null(Spoken.Wave);
			Assert.False(Spoken.Remaining);
		}
	}
}
