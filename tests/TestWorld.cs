using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Host;
using UnityEngine;
using Xunit;

// The game's statics outlive a world, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A test's game: a fresh data folder, optionally the game server stand-in on a free port, and the
/// world built by the host's scene code, stepped unpaced.
/// </summary>
public sealed class TestWorld : IDisposable
{
	public readonly string DataDir = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
	public readonly GameServer.Server Server;
	public readonly string ServerUrl = "";

	private readonly Thread m_serverThread;

	public TestWorld(bool withServer = true)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		GameHost.Output = TextWriter.Null;
		GameHost.Paced = false;
		if (withServer)
		{
			Server = new GameServer.Server(FreePort(), new GameServer.ServerData(), TextWriter.Null);
			Server.Start();
			m_serverThread = new Thread(Server.Run) { IsBackground = true };
			m_serverThread.Start();
			ServerUrl = Server.Url;
		}
	}

	/// <summary>
	/// A fresh world running the launcher scene, online with this world's server (if any) or with the
	/// given address.
	/// </summary>
	public void Boot(string serverUrl = null)
	{
		GameHost.Boot(serverUrl ?? ServerUrl);
	}

	/// <summary>
	/// Steps frames until the screen is open on top, for at most the given seconds of game frames.
	/// </summary>
	public bool RunUntilOpen<T>(float seconds) where T : GUIScreen
	{
		return GameHost.FramesUntil(() => GUIScreenManager.CurrentScreen is T && GUIScreenManager.CurrentScreen.IsOpen, (int)(seconds * 60f));
	}

	public static int FreePort()
	{
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	public void Dispose()
	{
		EngineLoop.Reset();
		if (Server != null)
		{
			Server.Dispose();
			m_serverThread.Join();
		}
		if (Directory.Exists(DataDir))
		{
			Directory.Delete(DataDir, true);
		}
	}
}
