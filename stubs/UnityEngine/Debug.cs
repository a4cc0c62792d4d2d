// UnityEngine.Debug and its logger: plain stand-in writing warnings and errors to the console while the logger is enabled.
using System;

namespace UnityEngine
{
	public interface ILogger
	{
		bool logEnabled { get; set; }
	}

	public class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
	}

	public static class Debug
	{
		public static ILogger logger { get; } = new Logger();
		public static bool isDebugBuild { get { return false; } }
		public static void LogWarning(object message) { if (logger.logEnabled) Console.Error.WriteLine("Warning: " + message); }
		public static void LogError(object message) { if (logger.logEnabled) Console.Error.WriteLine("Error: " + message); }
	}
}
