// UnityEngine.Application: plain stand-in for a desktop player that is not a store install and has no installer name.
using System;
using System.Globalization;

namespace UnityEngine
{
	public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, LinuxPlayer = 13 }

	public enum SystemLanguage { Chinese = 6, English = 10, ChineseSimplified = 40, ChineseTraditional = 41, Unknown = 42 }

	public enum ApplicationInstallMode { Unknown, Store }

	public static class Application
	{
		// The game's own version: its save migrations run for saves of 1.37 and older, so it is newer than that.
		public static string version { get { return "1.38"; } }
		public static bool isEditor { get { return false; } }
		public static bool isMobilePlatform { get { return false; } }
		public static RuntimePlatform platform { get { return OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer; } }
		public static ApplicationInstallMode installMode { get { return ApplicationInstallMode.Unknown; } }
		public static string installerName { get { return ""; } }
		public static SystemLanguage systemLanguage
		{
			get
			{
				string language = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
				return language == "zh" ? SystemLanguage.Chinese : language == "en" ? SystemLanguage.English : SystemLanguage.Unknown;
			}
		}
		public static int targetFrameRate { get; set; } = -1;

		// No browser here, and the host ends the program itself.
		public static void OpenURL(string url) { }
		public static void Quit() { }
	}
}
