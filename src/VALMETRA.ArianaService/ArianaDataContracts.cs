/*
 * Defines the serializable request and reply data for a text-reading call carried over the
 * WebSocket layer, along with the voice option enums and the string names for methods and settings
 * sections. A ReadTextCallInfo carries credentials, text and a ReadTextParameters object. The
 * computed properties of ReadTextParameters turn each enum choice into the number it stands for.
 * Each Default or Level..._Default member maps to a fixed number rather than being passed through.
 */
using System;
using VALMETRA.WebSocket.Common;

namespace VALMETRA.ArianaService
{
    [Serializable]
    public class ReadTextParameters
    {
        public PunctuationLevel PunctuationLevel = PunctuationLevel.Default;
        public PitchLevel PitchLevel = PitchLevel.Default;
        public Speakers SpeakerEnum = Speakers.Default;
        public SpeechSpeedLevel SpeechSpeedLevel = SpeechSpeedLevel.Level5;
        public ToneLevel ToneLevel = ToneLevel.Level10_Default;
        public GainLevel GainLevel = GainLevel.Level3_Default;

        /// <summary>
        /// Default gives 0.42, the same as Level4 (42/100). Any other member divides its value by
        /// 100, so Level1 (55) gives 0.55 and Level10 (10) gives 0.1.
        /// </summary>
        public float PitchFloat => PitchLevel == PitchLevel.Default ? 0.42f : (int) PitchLevel/100f;
        /// <summary>
        /// Default and Level5 (10) both give 1.0, and the range runs from Level1 at 0.6 to Level10
        /// at 1.5.
        /// </summary>
        public float SpeechSpeedFloat => SpeechSpeedLevel == SpeechSpeedLevel.Default ? 1.0f : (int) SpeechSpeedLevel/10f;

        public int ToneInt
        {
            get
            {
                // Level10_Default is itself 0, so this branch returns the same value the cast
                // below would.
                if (ToneLevel == ToneLevel.Level10_Default)
                {
                    // Zero means Default
                    return 0;
                }
                return (int)ToneLevel;
            }
        }

        /// <summary>
        /// Level3_Default gives 0, and the others divide by 100, so Level1 (-60) gives -0.6 and
        /// Level5 gives 0.6.
        /// </summary>
        public float GainFloat => GainLevel == GainLevel.Level3_Default ? 0f : (int) GainLevel/100f;
    }

    /// <summary>
    /// Adds a user-lexicon switch, a thread count and a set of separator characters (comma,
    /// semicolon, colon, period, newline) to the inherited voice options and their conversions.
    /// </summary>
    [Serializable]
    public class ReadTextTotalParameters : ReadTextParameters
    {
        public bool IncludeUserLexicon = false;
        public int MaxThreads = 0;
        public string Separators = ",;:.\n";
    }

    public class ReadTextCallInfo : WebSocketCallInfo
    {
        public string Username = "";
        public string Password = "";
        public string Text = "";
        public ReadTextParameters Parameters = new ReadTextParameters();
    }

    public class ReadTextReplyCallInfo : WebSocketCallInfo
    {
        public bool HasError = false;
        public Guid RelatedCallID = Guid.Empty;
        public string TextPart = "";
    }

    public static class MethodNames
    {
        public static string ReadText = "ReadText";
        public static string ReadTextReply = "ReadText.Reply";
    }

    public static class SectionNames
    {
        public static string RegistrationInfo = "RegistrationInfo";
        public static string ArianaSettings = "ArianaSettings";
        public static string AccountsInfo = "AccountsInfo";
        public static string CacheManager = "CacheManager";
        public static string ServerSettings = "ServerSettings";
    }

    public enum PunctuationLevel
    {
        Default = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3
    }

    /// <summary>
    /// Values fall as the level number rises, so higher levels yield a lower PitchFloat.
    /// </summary>
    public enum PitchLevel
    {
        Default = 0,
        Level1 = 55,
        Level2 = 50,
        Level3 = 45,
        Level4 = 42,
        Level5 = 35,
        Level6 = 30,
        Level7 = 25,
        Level8 = 20,
        Level9 = 15,
        Level10 = 10
    }

    public enum Speakers
    {
        Default = 0,
        Female1 = 1,
        Male1 = 2
    }

    public enum SpeechSpeedLevel
    {
        Default = 0,
        Level1 = 6,
        Level2 = 7,
        Level3 = 8,
        Level4 = 9,
        Level5 = 10,
        Level6 = 11,
        Level7 = 12,
        Level8 = 13,
        Level9 = 14,
        Level10 = 15
    }

    /// <summary>
    /// Offsets step by 2 from -18 to 18, and ToneInt returns them unchanged.
    /// </summary>
    public enum ToneLevel
    {
        Level1 = -18,
        Level2 = -16,
        Level3 = -14,
        Level4 = -12,
        Level5 = -10,
        Level6 = -8,
        Level7 = -6,
        Level8 = -4,
        Level9 = -2,

        Level10_Default = 0,
        Level11 = 2,
        Level12 = 4,
        Level13 = 6,
        Level14 = 8,
        Level15 = 10,
        Level16 = 12,
        Level17 = 14,
        Level18 = 16,
        Level19 = 18
    }

    public enum GainLevel
    {
        Level1 = -60,
        Level2 = -30,
        Level3_Default = 0,
        Level4 = 30,
        Level5 = 60
    }
}
