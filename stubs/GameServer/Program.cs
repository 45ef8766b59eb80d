// Stand-in for the game's online server: a small HTTP server on 127.0.0.1 answering the requests
// of the game's OnlineClient and OnlineTask_* classes.
// Usage: GameServer --port <port> [--data <file.json>]
using System;
using System.IO;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string dataPath = null;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
					case "--port": port = int.Parse(args[i + 1]); break;
					case "--data": dataPath = args[i + 1]; break;
					default: return Usage();
				}
			}
			if (port <= 0 || args.Length % 2 != 0)
			{
				return Usage();
			}

			var data = dataPath != null ? ServerData.Load(File.ReadAllText(dataPath)) : new ServerData();
			using var server = new Server(port, data, Console.Out);
			server.Start();
			Console.WriteLine($"GameServer listening on {server.Url}");
			Console.CancelKeyPress += (s, e) => { e.Cancel = true; server.Stop(); };
			server.Run();
			return 0;
		}

		private static int Usage()
		{
			Console.Error.WriteLine("usage: GameServer --port <port> [--data <file.json>]");
			return 2;
		}
	}
}
