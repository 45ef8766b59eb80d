// Stand-in for Unity's Application: the data folder comes from the GAME_DATA_DIR environment variable (default:
// a folder under the working directory); OpenURL prints the URL; Quit ends the host's loop.
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		internal const string DataDirVariable = "GAME_DATA_DIR";
		internal const string DefaultDataDir = "game_data";

		internal static bool s_quitRequested;
		private static int s_targetFrameRate = -1;

		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable(DataDirVariable);
				if (string.IsNullOrEmpty(dir)) { dir = Path.Combine(Directory.GetCurrentDirectory(), DefaultDataDir); }
				dir = Path.GetFullPath(dir);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		public static string version { get { return "1.0"; } }

		public static int targetFrameRate
		{
			get { return s_targetFrameRate; }
			set { s_targetFrameRate = value; }
		}

		public static void OpenURL(string url)
		{
			Console.Out.WriteLine("OpenURL " + url);
		}

		public static void Quit()
		{
			s_quitRequested = true;
		}

		internal static void Reset()
		{
			s_quitRequested = false;
			s_targetFrameRate = -1;
		}
	}
}
