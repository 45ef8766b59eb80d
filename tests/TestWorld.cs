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
	public readonly GameServer.ServerData ServerData = new GameServer.ServerData();
	public readonly string ServerUrl = "";

	private readonly Thread m_serverThread;

	public TestWorld(bool withServer = true)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		GameHost.Output = TextWriter.Null;
		GameHost.Paced = false;
		if (withServer)
		{
			Server = new GameServer.Server(FreePort(), ServerData, TextWriter.Null);
			Server.Start();
			m_serverThread = new Thread(Server.Run) { IsBackground = true };
			m_serverThread.Start();
			ServerUrl = Server.Url;
		}
	}

	/// <summary>
	/// A fresh world running the launcher scene on this world's data folder, online with this world's
	/// server (if any) or with the given address.
	/// </summary>
	public void Boot(string serverUrl = null)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
		GameHost.Boot(serverUrl ?? ServerUrl);
	}

	/// <summary>
	/// Steps frames until the screen is open on top, for at most the given seconds of game frames.
	/// </summary>
	public bool RunUntilOpen<T>(float seconds) where T : GUIScreen
	{
		return GameHost.FramesUntil(() => GUIScreenManager.CurrentScreen is T && GUIScreenManager.CurrentScreen.IsOpen, (int)(seconds * 60f));
	}

	/// <summary>
	/// A first boot, then the intro and the tutorials reached so far marked as seen in the save.
	/// </summary>
	public void PrepareIntroShownSave(string serverUrl = null)
	{
		Boot(serverUrl);
		Assert.True(RunUntilOpen<GUIScreen_Tutorials>(20f), GameHost.Screens);
		GUIScreen.Get<GUIScreen_Tutorials>().HasShownIntro = true;
		foreach (TutorialManager.PageSet pageSet in TutorialManager.Instance.GetPageSetsToShow())
		{
			TutorialManager.Instance.MarkPageSetViewed(pageSet);
		}
		SaveGameManager.Save();
	}

	/// <summary>
	/// Boots to the title screen on a save that has shown the intro and the tutorials reached so far.
	/// </summary>
	public void BootToTitle(string serverUrl = null)
	{
		PrepareIntroShownSave(serverUrl);
		Boot(serverUrl);
		Assert.True(RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
	}

	/// <summary>
	/// From the title: taps Go and runs until the player rides with the game screen open.
	/// </summary>
	public void StartRun()
	{
		GameHost.Run("tap GUIPiece_CommonGoButton/button");
		Assert.True(RunUntilOpen<GUIScreen_Game>(10f), GameHost.Screens);
		Assert.True(Player.Instance);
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
		Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
		Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", null);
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

	// What the stand-ins print while the action runs: analytics events and opened URLs, or (CaptureLog) the
	// engine's log.
	public static string Capture(Action action)
	{
		TextWriter console = Console.Out;
		StringWriter output = new StringWriter();
		Console.SetOut(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(console);
		}
		return output.ToString();
	}

	public static string CaptureLog(Action action)
	{
		TextWriter console = Console.Error;
		StringWriter output = new StringWriter();
		Console.SetError(output);
		try
		{
			action();
		}
		finally
		{
			Console.SetError(console);
		}
		return output.ToString();
	}
}
