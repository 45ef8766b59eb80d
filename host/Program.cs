// The start: the launcher scene, then a command a line from standard input (see GameHost.Run), frames paced
// at 60 a second. Settings: GAME_SERVER_URL (the game server; empty plays offline), GAME_DATA_DIR (the data
// folder). It ends at the end of the input or when the game quits.
using System;
using UnityEngine;

namespace Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			GameHost.Paced = true;
			GameHost.Boot(Environment.GetEnvironmentVariable("GAME_SERVER_URL"));

			string line;
			while (!EngineLoop.QuitRequested && (line = Console.ReadLine()) != null)
			{
				GameHost.Run(line);
			}

			EngineLoop.Shutdown();
			return 0;
		}
	}
}
