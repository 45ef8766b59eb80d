/*
 * Drives the game through TestWorld and GameHost to check online account linking from end to end.
 * Each test boots a world, either with its own server or pointed at another world's server. It
 * taps the title's account buttons with the sign-in user supplied through environment variables,
 * and steps frames until a condition holds. It then checks both the client's state and the
 * server's player records. The helpers build a first device with progress and a linked Facebook
 * account, log another player in on the server directly, and set the Facebook user before a tap.
 */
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

/// <summary>
/// Environment variables are process-wide, so a user set by one test is still set for any later
/// test in the same process unless that test overwrites it.
/// </summary>
public class AccountsTests
{
	// The title's account buttons, in the scene's order: 1 Facebook, 2 Google Play Games.
	private const string LinkButton = "tap GUIScreen_Title/accountsList/accountsListElement(Clone)#{0}/linkButton";

	[Fact]
	public void FacebookSignsInAsTheLocalUserOrIsCancelledLinksTheServersPlayerAgainAfterLoginAndUnlinks()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// Index 0 is Facebook, the same order as the title's buttons. The reference is taken
			// again after the restart below rather than trusting the old object to survive a boot.
			OnlineAccount facebook = OnlineAccount.Instances[0];
			// Single() fails the test unless the title has exactly one online notification; it is
			// showing while no account is linked.
			GUITitleNotification_Online notification = GUIScreen.Get<GUIScreen_Title>().notifications.OfType<GUITitleNotification_Online>().Single();
			Assert.True(notification.IsShowing);
			// With no user the sign-in is cancelled: the account ends with an error and is not
			// marked to link itself on later starts, so a failed attempt is not retried by itself.
			LinkFacebook(null);
			// Nothing to poll for a cancelled sign-in, so a fixed ten frames stand in for the
			// attempt to finish.
			GameHost.Frames(10);
			Assert.False(facebook.IsLinked);
			Assert.True(facebook.HasError);
			Assert.False(facebook.ShouldAutoLink);

			LinkFacebook("Ann");
			// FramesUntil returns false if the condition still fails after 60 frames, which fails
			// the assert.
			Assert.True(GameHost.FramesUntil(() => facebook.IsLinked, 60));
			// The server's players are keyed by the client's player id, and the linked account is
			// stored with type "facebook" and the signed-in user's name.
			Assert.Contains(world.Server.Players[OnlineManager.Instance.Player.id].Accounts, a => a.Type == "facebook" && a.Name == "Ann");
			Assert.Equal("Ann", OnlineManager.Instance.PlayerName);
			Assert.False(notification.ShouldShow);
			// The restart keeps FACEBOOK_USER as "Ann" and taps nothing, so the link comes back
			// from the saved state alone.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			facebook = OnlineAccount.Instances[0];
			Assert.True(GameHost.FramesUntil(() => facebook.IsLinked, 60));

			// One second at 60 frames per second before the button is tapped again.
			GameHost.Frames(60);
			// Tapping the button of a linked account unlinks it and signs it out within the same
			// call, and the online notification wants to show again.
			GameHost.Run(string.Format(LinkButton, 1));
			Assert.False(facebook.IsLinked);
			Assert.False(facebook.IsAuthenticated);
			Assert.True(GUIScreen.Get<GUIScreen_Title>().notifications.OfType<GUITitleNotification_Online>().Single().ShouldShow);
			// FACEBOOK_USER is still "Ann", yet the next boot does not link again: the unlink is
			// kept across restarts.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.False(OnlineAccount.Instances[0].IsLinked);
			// The engine loop counted no errors during the whole test.
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AnAccountOfAnotherPlayerAsksWhichToKeepTheOtherPlayersSaveReplacesTheLocalOnceAndBothDevicesThenMerge()
	{
		using (TestWorld first = new TestWorld())
		{
			// The first device ends with 400 coins (500 added, 100 spent on a booster), one
			// booster, rank 2 from three stars and Facebook linked as "Tester".
			string firstPlayer = FirstDeviceWithProgress(first);
			// Not yet uploaded: merged into the first device's next download.
			SaveGameManager.AddCoins(50);
			// The 50 coins stay in the first device's local save; the second world then runs
			// against the same server.
			SaveGameManager.Save();
			// The second world has no server of its own; it boots against the first world's URL,
			// so both devices share one server's players.
			using (TestWorld second = new TestWorld(withServer: false))
			{
				second.BootToTitle(first.ServerUrl);
				// These 30 coins are the current player's total shown on the conflict screen.
				SaveGameManager.AddCoins(30);
				string secondPlayer = OnlineManager.Instance.Player.id;
				OnlineAccount playGames = OnlineAccount.Instances[1];
				// Play Games is linked first so the current player's card has an account row
				// ("Ann") to check.
				Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", "Ann");
				GameHost.Run(string.Format(LinkButton, 2));
				Assert.True(GameHost.FramesUntil(() => playGames.IsLinked, 60));
				StringWriter screens = new StringWriter();
				// Screen changes are written to this writer, so the save-conflict screen can be
				// counted once the choice is made.
				GameHost.Output = screens;
				// "Tester" already belongs to the first player, so this link asks which player to
				// keep.
				LinkFacebook("Tester");

				Assert.True(second.RunUntilOpen<GUIScreen_AccountLinkConflict>(5f));
				GUIScreen_AccountLinkConflict conflict = GUIScreen.Get<GUIScreen_AccountLinkConflict>();
				Assert.Equal("Tester", conflict.conflictPlayer.nameLabel.text);
				// 400 is the uploaded total; the first device's later 50 coins were only saved
				// locally and are not part of it.
				Assert.Equal("400", conflict.conflictPlayer.coinCountLabel.text);
				Assert.Equal("2", conflict.conflictPlayer.rankLabel.text);
				Assert.Equal("3", conflict.conflictPlayer.starCountLabel.text);
				Assert.Equal("30", conflict.currentPlayer.coinCountLabel.text);
				// The conflict player's first account row shows its strike-out object.
				Assert.True(conflict.conflictPlayer.accountList.GetElementAt<GUIElement_AccountLinkConflictAccount>(0).strikeOutObject.activeSelf);
				Assert.Equal("Ann", conflict.currentPlayer.accountList.GetElementAt<GUIElement_AccountLinkConflictAccount>(0).nameLabel.text);
				// Keeping the other player makes this device switch to the first player's save.
				GameHost.Run("tap GUIScreen_AccountLinkConflict/conflictPlayer/button");

				// GameHost.Screens is the failure message, so a timeout reports which screens were
				// open.
				Assert.True(second.RunUntilOpen<GUIScreen_SaveGameConflict>(5f), GameHost.Screens);
				Assert.True(second.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
				Assert.Equal(firstPlayer, OnlineManager.Instance.Player.id);
				Assert.Equal(firstPlayer, SaveGameManager.Current.Id);
				// The second player's 30 coins are dropped: the device now holds exactly the first
				// player's 400 coins, one booster and rank 2.
				Assert.Equal(400, SaveGameManager.Coins);
				Assert.Equal(1, SaveGameManager.GetItem("booster_second_chance").Count);
				Assert.Equal(2, Singleton<RankManager>.Instance.CurrentRank);
				// The Play Games link belonged to the discarded player and is neither linked nor
				// signed in afterwards.
				Assert.False(playGames.IsLinked || playGames.IsAuthenticated);
				// Only one line of the screen log ends in the save-conflict screen, so it opened
				// exactly once.
				Assert.Single(screens.ToString().Split('\n'), l => l.EndsWith("> GUIScreen_SaveGameConflict"));
				// The second player is not deleted on the server; it remains as the only player
				// other than the first.
				Assert.Equal(secondPlayer, first.Server.Players.Keys.Single(id => id != firstPlayer));
				Assert.Equal(0, EngineLoop.ErrorCount);

				// 400 + 30 − 100 for a second booster leaves 330 coins and two boosters, which
				// this device saves and uploads on its restart.
				SaveGameManager.AddCoins(30);
				SaveGameManager.BuyItem(100, "booster_second_chance", 1);
				SaveGameManager.Save();
				second.Boot(first.ServerUrl);
				Assert.True(second.RunUntilOpen<GUIScreen_Title>(20f));
				Assert.Equal(330, SaveGameManager.Coins);
			}

			first.Boot();
			Assert.True(first.RunUntilOpen<GUIScreen_Title>(20f));
			// The first device downloads 330 coins and two boosters and keeps its own 50 unsent
			// coins on top: 330 + 50 = 380.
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
			// The first player holds the Facebook account "Tester" on the shared server.
			string firstPlayer = FirstDeviceWithProgress(first);
			using (TestWorld second = new TestWorld(withServer: false))
			{
				second.BootToTitle(first.ServerUrl);
				string secondPlayer = OnlineManager.Instance.Player.id;
				// These 30 coins must survive, showing the other player's save was not downloaded.
				SaveGameManager.AddCoins(30);
				LinkFacebook("Tester");
				Assert.True(second.RunUntilOpen<GUIScreen_AccountLinkConflict>(5f));
				// Keeping this device's player leaves the account link to be made on it.
				GameHost.Run("tap GUIScreen_AccountLinkConflict/currentPlayer/button");

				Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[0].IsLinked, 60));
				Assert.True(second.RunUntilOpen<GUIScreen_Title>(1f));
				Assert.Equal(secondPlayer, OnlineManager.Instance.Player.id);
				// The account moves rather than being copied: the first player has no accounts
				// left and the second has "Tester".
				Assert.Empty(first.Server.Players[firstPlayer].Accounts);
				Assert.Contains(first.Server.Players[secondPlayer].Accounts, a => a.Name == "Tester");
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
			// Nothing listens on a free local port, so every request from this boot fails to
			// connect.
			world.Boot("http://127.0.0.1:" + TestWorld.FreePort());
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			OnlineAccount facebook = OnlineAccount.Instances[0];
			LinkFacebook("Tester");
			// Up to 180 frames, three seconds, for the connection attempt to fail.
			Assert.True(GameHost.FramesUntil(() => facebook.HasError, 180));
			Assert.Equal(OnlineClient.Result.CouldNotConnect, facebook.LastResult);
			Assert.False(facebook.IsLinked);

			// Boot() with no URL returns to the world's own server; FACEBOOK_USER is still
			// "Tester", and the link is made once the login succeeds.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f));
			Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[0].IsLinked, 60));
			Assert.Contains(world.Server.Players[OnlineManager.Instance.Player.id].Accounts, a => a.Name == "Tester");
		}
	}

	[Fact]
	public void PlayGamesGetsTheRankAchievementOnce()
	{
		using (TestWorld world = new TestWorld())
		{
			// The Play Games user must be set before the button is tapped for the link to succeed.
			Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", "Bob");
			world.BootToTitle();
			GameHost.Run(string.Format(LinkButton, 2));
			Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[1].IsLinked, 60));
			// Finalising every challenge of the first main mission gives the rank-2 progress that
			// the restart turns into an achievement.
			foreach (Challenge challenge in MissionManager.Instance.mainMissions[0].challenges)
			{
				SaveGameManager.SetChallengeIsFinalised(challenge.name, true);
			}
			SaveGameManager.Save();

			world.Boot();
			List<string> unlocked = new List<string>();
			// Subscribed after Boot() starts the world but before any frame runs, so no unlock
			// from this boot is missed.
			GPGManager.unlockAchievementSucceededEvent += (id, shown) => unlocked.Add(id);
			// Up to twenty seconds of frames for the first unlock.
			Assert.True(GameHost.FramesUntil(() => unlocked.Count > 0, 60 * 20), GameHost.Screens);
			// Loading the rank again and running two more frames checks the achievement is not
			// unlocked a second time.
			Singleton<RankManager>.Instance.Load();
			GameHost.Frames(2);
			Assert.Equal(new[] { "ACH_RANK_2" }, unlocked);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ARunsScoreReachesPlayGamesAndTheServersLeaderboardsWhichKeepThePlayersBest()
	{
		using (TestWorld world = new TestWorld())
		{
			Environment.SetEnvironmentVariable("GOOGLE_PLAY_USER", "Bob");
			world.BootToTitle();
			GameHost.Run(string.Format(LinkButton, 2));
			Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[1].IsLinked, 60));
			List<string> unlocked = new List<string>();
			List<string> submitted = new List<string>();
			GPGManager.unlockAchievementSucceededEvent += (id, shown) => unlocked.Add(id);
			GPGManager.submitScoreSucceededEvent += (id, data) => submitted.Add(id);

			// The run is left to play until the mission stops, within two minutes of frames.
			world.StartRun();
			Assert.True(GameHost.FramesUntil(() => Mission.Instance.IsStopped, 60 * 120), GameHost.Screens);
			GameHost.Frames(2);
			// A finished run on the mountain unlocks its play achievement and submits one score to
			// its leaderboard.
			Assert.Equal(new[] { "ACH_PLAY_MOUNTAIN" }, unlocked);
			Assert.Equal(new[] { "LB_MOUNTAIN" }, submitted);

			// A weaker run after it leaves the best on the server.
			string player = OnlineManager.Instance.Player.id;
			// A rival with a score of 999999 ranks above this player on the global board.
			string other = OtherPlayersScore(world.Server, 999999);
			// The wait for two scores on the server confirms this player's run reached it too.
			Assert.True(GameHost.FramesUntil(() => world.Server.Scores["mission_mountain"].Count == 2, 60));
			// A local entry of 1 on Easy is far below the run's score; the 60 frames give it time
			// to be sent, and the board must still show the run's score.
			SaveGameManager.AddLeaderboardEntry("mission_mountain", new SaveGameLeaderboardEntry(1, Difficulty.Easy));
			GameHost.Frames(60);
			LeaderboardGroup group = LeaderboardManager.Instance.GetLeaderboardGroup("mission_mountain");
			OnlineLeaderboard global = group.GetOnlineLeaderboard(LeaderboardScope.Global);
			OnlineLeaderboard friends = group.GetOnlineLeaderboard(LeaderboardScope.Friends);
			global.Load();
			friends.Load();
			Assert.True(GameHost.FramesUntil(() => global.IsLoaded && friends.IsLoaded, 60));
			// The global board lists both players, the rival first; the friends board lists only
			// this player, since the rival is no friend.
			Assert.Equal(2, global.EntryCount);
			Assert.Equal(other, global.GetEntry(0).PlayerId);
			Assert.Equal(new object[] { player, "Bob", Mission.Instance.Score }, new object[] { global.GetEntry(1).PlayerId, global.GetEntry(1).PlayerName, global.GetEntry(1).Score });
			Assert.Equal(1, friends.EntryCount);
			Assert.Equal(player, friends.GetEntry(0).PlayerId);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// Another device's player and its score on the server.
	private static string OtherPlayersScore(GameServer.Server server, int score)
	{
		// Logs a new device in straight through the server's handler, with no client; the returned
		// session token authorises the score submission.
		JsonObject login = server.Handle("POST", "/login", new NameValueCollection(), null, new JsonObject { ["device_id"] = "other", ["name"] = "Cat" });
		string session = (string)login["session"];
		server.Handle("POST", "/scores/submit", new NameValueCollection(), session, new JsonObject { ["lb_id"] = "mission_mountain", ["score"] = score });
		return (string)login["player"]["id"];
	}

	// The first device: coins, a booster, three stars (rank 2) and Facebook linked, then a restart
	// (its login and save sent).
	private static string FirstDeviceWithProgress(TestWorld world)
	{
		world.BootToTitle();
		// 500 coins, then 100 spent on one booster, leave 400.
		SaveGameManager.AddCoins(500);
		SaveGameManager.BuyItem(100, "booster_second_chance", 1);
		foreach (Challenge challenge in MissionManager.Instance.mainMissions[0].challenges)
		{
			SaveGameManager.SetChallengeIsFinalised(challenge.name, true);
		}
		// Every remaining objective and every tutorial page set is marked done so that restarts
		// land on the title rather than the tutorials.
		ChallengeManager.Instance.GetAllUnfinalisedObjectives().ForEach(o => o.IsFinalised = true);
		Array.ForEach(TutorialManager.Instance.pageSets, TutorialManager.Instance.MarkPageSetViewed);
		LinkFacebook("Tester");
		// Up to 300 frames, five seconds, for the Facebook link to complete.
		Assert.True(GameHost.FramesUntil(() => OnlineAccount.Instances[0].IsLinked, 300));
		SaveGameManager.Save();
		world.Boot();
		Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
		return OnlineManager.Instance.Player.id;
	}

	// Facebook signs in as the local user (none: sign-in is cancelled); the user stays set for the world's
	// next starts.
	private static void LinkFacebook(string user)
	{
		// A null value removes the variable, which the test host treats as a cancelled sign-in.
		Environment.SetEnvironmentVariable("FACEBOOK_USER", user);
		GameHost.Run(string.Format(LinkButton, 1));
	}
}
