/*
 * Checks where a boot lands depending on the save and the server. A fresh save goes to the
 * tutorials and registers exactly one player on the server. A save with the intro shown lands on
 * the title, logged in. With nothing listening, the launcher gives up in time and reaches the
 * title offline, recording a connection failure.
 */
using System.Collections.Specialized;
using System.IO;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

public class BootTests
{
	// The launcher's intro (3 s) and its longest wait for the server (10 s).
	private const float LauncherSeconds = 3f + 10f;

	[Fact]
	public void NewSaveBootsToTheTutorialsLoggedIn()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();

			Assert.True(world.RunUntilOpen<GUIScreen_Tutorials>(20f), Host.GameHost.Screens);
			// The save file is written into the world's own data directory.
			Assert.True(File.Exists(Path.Combine(world.DataDir, "savegame.dat")));
			Assert.True(OnlineManager.Instance.IsLoggedIn);
			Assert.Single(world.Server.Players);
			Assert.True(world.Server.Players.ContainsKey(OnlineManager.Instance.Player.id));
			// Asking the server directly with the client's session token proves the session is
			// valid there.
			JsonObject answer = world.Server.Handle("GET", "/savegame", new NameValueCollection(), OnlineClient.Instance.SessionToken, new JsonObject());
			Assert.Equal("OK", (string)answer["result"]);

			// A session the server no longer knows (as an expired one) logs out, then in again as the same player.
			string player = OnlineManager.Instance.Player.id;
			OnlineClient.Instance.SessionToken = "expired";
			// Updating the device sends a request with the unknown token, whose rejection triggers
			// the logout.
			OnlineManager.Instance.UpdateDevice();
			Assert.True(Host.GameHost.FramesUntil(() => !OnlineManager.Instance.IsLoggedIn, 60));
			// Up to five seconds to log in again; the same player id shows the device's identity
			// is reused rather than a new player made.
			Assert.True(Host.GameHost.FramesUntil(() => OnlineManager.Instance.IsLoggedIn, 300));
			Assert.Equal(player, OnlineManager.Instance.Player.id);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void SaveWithIntroShownBootsToTheTitle()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();

			// Only the title is on the screen stack, with its pivot at full scale and the go
			// button showing.
			Assert.Single(GUIScreenManager.ScreenStack);
			Assert.Equal(Vector3.one, Title.Instance.pivot.localScale);
			Assert.True(GUIPiece.Get<GUIPiece_CommonGoButton>().IsShowing);
			Assert.True(OnlineManager.Instance.IsLoggedIn);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void WithNoServerTheBootReachesTheTitleOfflineInTime()
	{
		using (TestWorld world = new TestWorld(withServer: false))
		{
			world.PrepareIntroShownSave();
			world.Boot("http://127.0.0.1:" + TestWorld.FreePort());

			// 13 − 1 = 12 seconds: the title-load screen must open a second before the launcher's
			// intro and longest server wait together would end.
			Assert.True(world.RunUntilOpen<GUIScreen_TitleLoad>(LauncherSeconds - 1f));
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(5f));
			Assert.False(OnlineManager.Instance.IsLoggedIn);
			Assert.Equal(OnlineClient.Result.CouldNotConnect, OnlineManager.Instance.LastLoginError);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}
}
