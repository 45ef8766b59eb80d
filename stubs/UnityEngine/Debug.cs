// Stand-in for Unity's Debug: every log goes to standard error; errors and exceptions are counted for the host.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		internal static int s_errorCount;

		public static void Log(object message) { Write("", message); }
		public static void LogWarning(object message) { Write("Warning: ", message); }

		public static void LogError(object message)
		{
			s_errorCount++;
			Write("Error: ", message);
		}

		public static void LogException(Exception exception)
		{
			s_errorCount++;
			Write("Exception: ", exception);
		}

		private static void Write(string prefix, object message)
		{
			Console.Error.WriteLine(prefix + (message == null ? "Null" : message.ToString()));
		}
	}
}
