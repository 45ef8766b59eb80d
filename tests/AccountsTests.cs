using System;
using System.IO;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text.Json.Nodes;
using Host;
using Prime31;
using UnityEngine;
using Xunit;

public class AccountsTests
{
	// The title's account buttons, in the scene's order: 1 Test, 2 Facebook, 3 Google Play Games.
	private const string LinkButton = "tap GUIScreen_Title/accountsList/accountsListElement(Clone)#{0}/linkButton";

	[Fact]
	public void LinkingTheTestAccountMakesTheServersPlayerTheGamesAndUnlinkingUndoesIt()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OnlineAccount test = OnlineAccount.Instances[0];
			GUITitleNotification_Online notification = GUIScreen.Get<GUIScreen_Title>().notifications.OfType<GUITitleNotification_Online>().Single();
			Assert.True(notification.IsShowing);

			LinkTestAccount();
			Assert.True(GameHost.FramesUntil(() => test.IsLinked, 300));

			GameServer.Server.Player player = world.Server.Players[OnlineManager.Instance.Player.id];
			Assert.Contains(player.Accounts, a => a.Type == "test" && a.Id == "tester");
			Assert.Equal("Tester", OnlineManager.Instance.PlayerName);
			Assert.False(notification.ShouldShow);

			GameHost.Frames(60);
			GameHost.Run(string.Format(LinkButton, 1));
			Assert.False(test.IsLinked);
			Assert.False(test.IsAuthenticated);
			Assert.True(notification.ShouldShow);
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.False(OnlineAccount.Instances[0].IsLinked);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void FacebookSignsInAsTheLocalUserOrIsCancelledAndLinksAgainByItselfAfterLogin()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			OnlineAccount facebook = OnlineAccount.Instances[1];
			GameHost.Run(string.Format(LinkButton, 2));
			GameHost.Frames(10);
			Assert.False(facebook.IsLinked);
			Assert.True(facebook.HasError);
			Assert.False(facebook.ShouldAutoLink);

			Environment.SetEnvironmentVariable("FACEBOOK_USER", "Ann");
			try
			{
				GameHost.Run(string.Format(LinkButton, 2));
				Assert.True(GameHost.FramesUntil(() => facebook.IsLinked, 60));
				Assert.Contains(world.Server.Players[OnlineManager.Instance.Player.id].Accounts, a => a.Type == "facebook" && a.Name == "Ann");

				world.Boot();
				Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
				Assert.True(OnlineAccount.Instances[1].IsLinked);
			}
			finally
			{
				Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
			}
		}
	}

	[Fact]
	public void AnAccountOfAnotherPlayerAsksWhichToKeepTheOtherPlayersSaveReplacesTheLocalOnceAndBothDevicesThenMerge()
	{
		using (TestWorld first = new TestWorld())
		{
			string firstPlayer = FirstDeviceWithProgress(first);
			// Not yet uploaded: merged into the first device's next download.
			SaveGameManager.AddCoins(50);
			SaveGameManager.Save();
			using (TestWorld second = new TestWorld(withServer: false))
			{
				second.BootToTitle(first.ServerUrl);
				SaveGameManager.AddCoins(30);
				string secondPlayer = OnlineManager.Instance.Player.id;
				OnlineAccount facebook = OnlineAccount.Instances[1];
				Environment.SetEnvironmentVariable("FACEBOOK_USER", "Ann");
				GameHost.Run(string.Format(LinkButton, 2));
				Environment.SetEnvironmentVariable("FACEBOOK_USER", null);
				Assert.True(GameHost.FramesUntil(() => facebook.IsLinked, 60));
				StringWriter screens = new StringWriter();
				GameHost.Output = screens;
				LinkTestAccount();

				Assert.True(second.RunUntilOpen<GUIScreen_AccountLinkConflict>(5f));
				GUIScreen_AccountLinkConflict conflict = GUIScreen.Get<GUIScreen_AccountLinkConflict>();
				Assert.Equal("Tester", conflict.conflictPlayer.nameLabel.text);
				Assert.Equal("400", conflict.conflictPlayer.coinCountLabel.text);
				Assert.Equal("2", conflict.conflictPlayer.rankLabel.text);
				Assert.Equal("3", conflict.conflictPlayer.starCountLabel.text);
				Assert.Equal("30", conflict.currentPlayer.coinCountLabel.text);
				Assert.True(conflict.conflictPlayer.accountList.GetElementAt<GUIElement_AccountLinkConflictAccount>(0).strikeOutObject.activeSelf);
				Assert.Equal("Ann", conflict.currentPlayer.accountList.GetElementAt<GUIElement_AccountLinkConflictAccount>(0).nameLabel.text);
				GameHost.Run("tap GUIScreen_AccountLinkConflict/conflictPlayer/button");

				Assert.True(second.RunUntilOpen<GUIScreen_SaveGameConflict>(5f), GameHost.Screens);
				Assert.True(second.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
				Assert.Equal(firstPlayer, OnlineManager.Instance.Player.id);
				Assert.Equal(firstPlayer, SaveGameManager.Current.Id);
				Assert.Equal(400, SaveGameManager.Coins);
				Assert.Equal(1, SaveGameManager.GetItem("booster_second_chance").Count);
				Assert.Equal(2, Singleton<RankManager>.Instance.CurrentRank);
				Assert.False(facebook.IsLinked || facebook.IsAuthenticated);
				Assert.Single(screens.ToString().Split('\n'), l => l.EndsWith("> GUIScreen_SaveGameConflict"));
				Assert.Equal(secondPlayer, first.Server.Players.Keys.Single(id => id != firstPlayer));
				Assert.Equal(0, EngineLoop.ErrorCount);

				SaveGameManager.AddCoins(30);
				SaveGameManager.BuyItem(100, "booster_second_chance", 1);
				SaveGameManager.Save();
				second.Boot(first.ServerUrl);
				Assert.True(second.RunUntilOpen<GUIScreen_Title>(20f));
				Assert.Equal(330, SaveGameManager.Coins);
			}

			first.Boot();
			Assert.True(first.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.Equal(380, SaveGameManager.Coins);
			Assert.Equal(2, SaveGameManager.GetItem("booster_second_chance").Count);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void KeepingThisDevicesPlayerMovesTheAccountToIt()
	{
		using (TestWorld first = new TestWorld())
		{
			string firstPlayer = FirstDeviceWithProgress(first);
			using (TestWorld second = new TestWorld(withServer: false))
			{
				second.BootToTitle(first.ServerUrl);
				string secondPlayer = OnlineManager.Instance.Player.id;
				SaveGameManager.AddCoins(30);
				LinkTestAccount();
				Assert.True(second.RunUntilOpen<GUIScreen_AccountLinkConflict>(5f));
				GameHost.Run("tap GUIScreen_AccountLinkConflict/currentPlayer/button");

				Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[0].IsLinked, 60));
				Assert.True(second.RunUntilOpen<GUIScreen_Title>(1f));
				Assert.Equal(secondPlayer, OnlineManager.Instance.Player.id);
				Assert.Empty(first.Server.Players[firstPlayer].Accounts);
				Assert.Contains(first.Server.Players[secondPlayer].Accounts, a => a.Id == "tester");
				Assert.Equal(30, SaveGameManager.Coins);
			}
		}
	}

	[Fact]
	public void ALinkThatFailsOfflineIsMadeAfterTheNextLogin()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.Boot("http://127.0.0.1:" + TestWorld.FreePort());
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			OnlineAccount test = OnlineAccount.Instances[0];
			LinkTestAccount();
			Assert.True(GameHost.FramesUntil(() => test.HasError, 180));
			Assert.Equal(OnlineClient.Result.CouldNotConnect, test.LastResult);
			Assert.False(test.IsLinked);

			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.True(OnlineAccount.Instances[0].IsLinked);
			Assert.Contains(world.Server.Players[OnlineManager.Instance.Player.id].Accounts, a => a.Id == "tester");
		}
	}

	[Fact]
	public void PlayGamesGetsTheRankAchievementOnce()
	{
		Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", "Bob");
		try
		{
			using (TestWorld world = new TestWorld())
			{
				world.BootToTitle();
				GameHost.Run(string.Format(LinkButton, 3));
				Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[2].IsLinked, 60));
				foreach (Challenge challenge in MissionManager.Instance.mainMissions[0].challenges)
				{
					SaveGameManager.SetChallengeIsFinalised(challenge.name, true);
				}
				SaveGameManager.Save();

				world.Boot();
				List<string> unlocked = new List<string>();
				GPGManager.unlockAchievementSucceededEvent += (id, shown) => unlocked.Add(id);
				Assert.True(GameHost.FramesUntil(() => unlocked.Count > 0, 60 * 20), GameHost.Screens);
				Singleton<RankManager>.Instance.Load();
				GameHost.Frames(2);
				Assert.Equal(new[] { "ACH_RANK_2" }, unlocked);
				Assert.Equal(0, EngineLoop.ErrorCount);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", null);
		}
	}

	[Fact]
	public void ARunsScoreReachesPlayGamesAndTheServersLeaderboards()
	{
		Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", "Bob");
		try
		{
			using (TestWorld world = new TestWorld())
			{
				world.BootToTitle();
				GameHost.Run(string.Format(LinkButton, 3));
				Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[2].IsLinked, 60));
				List<string> unlocked = new List<string>();
				List<string> submitted = new List<string>();
				GPGManager.unlockAchievementSucceededEvent += (id, shown) => unlocked.Add(id);
				GPGManager.submitScoreSucceededEvent += (id, data) => submitted.Add(id);

				world.StartRun();
				Assert.True(GameHost.FramesUntil(() => Mission.Instance.IsStopped, 60 * 120), GameHost.Screens);
				GameHost.Frames(2);
				Assert.Equal(new[] { "ACH_PLAY_MOUNTAIN" }, unlocked);
				Assert.Equal(new[] { "LB_MOUNTAIN" }, submitted);

				string player = OnlineManager.Instance.Player.id;
				string other = OtherPlayersScore(world.Server, 999999);
				Assert.True(GameHost.FramesUntil(() => world.Server.Scores["mission_mountain"].Count == 2, 60));
				LeaderboardGroup group = LeaderboardManager.Instance.GetLeaderboardGroup("mission_mountain");
				OnlineLeaderboard global = group.GetOnlineLeaderboard(LeaderboardScope.Global);
				OnlineLeaderboard friends = group.GetOnlineLeaderboard(LeaderboardScope.Friends);
				global.Load();
				friends.Load();
				Assert.True(GameHost.FramesUntil(() => global.IsLoaded && friends.IsLoaded, 60));
				Assert.Equal(2, global.EntryCount);
				Assert.Equal(other, global.GetEntry(0).PlayerId);
				Assert.Equal(new object[] { player, "Bob", Mission.Instance.Score }, new object[] { global.GetEntry(1).PlayerId, global.GetEntry(1).PlayerName, global.GetEntry(1).Score });
				Assert.Equal(1, friends.EntryCount);
				Assert.Equal(player, friends.GetEntry(0).PlayerId);
				Assert.Equal(0, EngineLoop.ErrorCount);
			}
		}
		finally
		{
			Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", null);
		}
	}

	// Another device's player and its score on the server.
	private static string OtherPlayersScore(GameServer.Server server, int score)
	{
		JsonObject login = server.Handle("POST", "/login", new NameValueCollection(), null, new JsonObject { ["device_id"] = "other", ["name"] = "Cat" });
		string session = (string)login["session"];
		server.Handle("POST", "/scores/submit", new NameValueCollection(), session, new JsonObject { ["lb_id"] = "mission_mountain", ["score"] = score });
		return (string)login["player"]["id"];
	}

	// The first device: coins, a booster, three stars (rank 2) and the test account linked, then a restart
	// (its login and save sent).
	private static string FirstDeviceWithProgress(TestWorld world)
	{
		world.BootToTitle();
		SaveGameManager.AddCoins(500);
		SaveGameManager.BuyItem(100, "booster_second_chance", 1);
		foreach (Challenge challenge in MissionManager.Instance.mainMissions[0].challenges)
		{
			SaveGameManager.SetChallengeIsFinalised(challenge.name, true);
		}
		ChallengeManager.Instance.GetAllUnfinalisedObjectives().ForEach(o => o.IsFinalised = true);
		Array.ForEach(TutorialManager.Instance.pageSets, TutorialManager.Instance.MarkPageSetViewed);
		LinkTestAccount();
		Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[0].IsLinked, 300));
		SaveGameManager.Save();
		world.Boot();
		Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
		return OnlineManager.Instance.Player.id;
	}

	private static void LinkTestAccount()
	{
		PlayerPrefs.SetString("account_test_id_test", "tester");
		PlayerPrefs.SetString("account_test_name_test", "Tester");
		GameHost.Run(string.Format(LinkButton, 1));
	}
}
