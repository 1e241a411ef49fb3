// Stand-in for Unity's Application (a playing standalone player whose data folder is beside the program), written from this project's calls.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		private static string s_persistentDataPath;

		[ThreadStatic]
		private static bool s_raising;

		public delegate void LogCallback(string _condition, string _stackTrace, LogType _type);

		public static event LogCallback logMessageReceived;

		public static bool isPlaying => true;

		public static bool isEditor => false;

		public static string version => "1.0";

		public static int targetFrameRate { get; set; } = -1;

		// Stand-in only: set when the game asked to quit; the host may stop stepping frames.
		public static bool QuitRequested { get; private set; }

		// A folder beside the program by default (one per checkout); the host or the tests may point it elsewhere (stand-in only setter).
		public static string persistentDataPath
		{
			get
			{
				if (s_persistentDataPath == null)
				{
					s_persistentDataPath = Path.Combine(AppContext.BaseDirectory, "persistent");
				}
				Directory.CreateDirectory(s_persistentDataPath);
				return s_persistentDataPath;
			}
			set => s_persistentDataPath = value;
		}

		public static string dataPath => AppContext.BaseDirectory;

		// The user's language, from the culture of the process.
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				switch (culture.TwoLetterISOLanguageName)
				{
					case "fr": return SystemLanguage.French;
					case "de": return SystemLanguage.German;
					case "es": return SystemLanguage.Spanish;
					case "ru": return SystemLanguage.Russian;
					case "zh":
						return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK")
							? SystemLanguage.ChineseTraditional
							: SystemLanguage.ChineseSimplified;
					case "en": return SystemLanguage.English;
					default: return SystemLanguage.Unknown;
				}
			}
		}

		// As Unity does when the game quits, the PlayerPrefs are written.
		public static void Quit()
		{
			QuitRequested = true;
			PlayerPrefs.Save();
			Debug.Log("Application.Quit");
		}

		// No browser here: the address is logged.
		public static void OpenURL(string _url)
		{
			Debug.Log("Application.OpenURL: " + _url);
		}

		internal static void Reset()
		{
			QuitRequested = false;
		}

		internal static void RaiseLogMessage(string _condition, string _stackTrace, LogType _type)
		{
			LogCallback handlers = logMessageReceived;
			if (handlers == null || s_raising)
			{
				return;
			}
			s_raising = true;
			try
			{
				handlers(_condition, _stackTrace ?? Environment.StackTrace, _type);
			}
			catch (Exception e)
			{
				Console.Error.WriteLine("[logMessageReceived] " + e);
			}
			finally
			{
				s_raising = false;
			}
		}
	}

	public enum SystemLanguage
	{
		ChineseSimplified = 40,
		ChineseTraditional = 41,
		English = 10,
		French = 14,
		German = 15,
		Russian = 30,
		Spanish = 34,
		Unknown = 42,
	}
}
