/*
 * Checks gifts, video ads and the rating prompt from the player's side. Each test prepares a save
 * on a first boot, with objectives finalised up to a star count, then restarts to the title. It
 * taps through screens and captures the game's printed output to see which ad events fired. Ad
 * behaviour is set through the world's server config before the boot, and the rating prompt is
 * reached by playing and quitting runs at rank 4.
 */
using System;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using Xunit;

// Gifts, ads and the rating prompt.
public class GiftsTests
{
	/// <summary>
	/// The item a gift may grant instead of coins.
	/// </summary>
	private const string Booster = "booster_second_chance";

	[Fact]
	public void TheTitleGiftNotificationAndTheHubsGiftPlayAVideoForAGiftAndBackLeavesWithNothing()
	{
		using (TestWorld world = new TestWorld())
		{
			PrepareSave(world, 3, null);
			BootToTitle(world);
			int coins = SaveGameManager.Coins;
			int boosters = SaveGameManager.GetItem(Booster).Count;

			// Leaving the gift screen with back must grant nothing.
			GameHost.Run("tap GUITitleNotification_Gift/transition/button");
			Assert.True(world.RunUntilOpen<GUIScreen_HubGift>(5f), GameHost.Screens);
			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(5f), GameHost.Screens);
			Assert.Equal(coins, SaveGameManager.Coins);

			GameHost.Run("tap GUITitleNotification_Gift/transition/button");
			Assert.True(world.RunUntilOpen<GUIScreen_HubGift>(5f), GameHost.Screens);
			// Capture returns what was printed while the action ran, so the ad events can be
			// matched afterwards.
			string output = TestWorld.Capture(() =>
			{
				GameHost.Run("tap GUIScreen_HubGift/videoButton");
				Assert.True(world.RunUntilOpen<GUIScreen_Title>(15f), GameHost.Screens);
			});

			Assert.Contains("video_complete zone_id=cabin source=AdManager shown=True", output);
			// == binds tighter than ^, so exactly one of the two holds: a gift of 25 coins or one
			// booster, never both and never neither.
			Assert.True(SaveGameManager.Coins == coins + 25 ^ SaveGameManager.GetItem(Booster).Count == boosters + 1);

			// The hub's gift plays in the same zone; a zone with no ad asked for while it plays changes nothing.
			coins = SaveGameManager.Coins;
			boosters = SaveGameManager.GetItem(Booster).Count;
			// The scene's test ad manager is told to offer nothing for the "title" zone.
			UnityEngine.Object.FindObjectOfType<AdManager_Test>().excludedZoneIds.Add("title");
			GameHost.Run("tap GUIWorldHubAnchor/button");
			Assert.True(world.RunUntilOpen<GUIScreen_Hub>(5f), GameHost.Screens);
			GameHost.Run("tap GUIScreen_Hub/giftButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubGift>(5f), GameHost.Screens);
			output = TestWorld.Capture(() =>
			{
				GameHost.Run("tap GUIScreen_HubGift/videoButton");
				Assert.True(GameHost.FramesUntil(() => AdManager.IsShowingAd, 60));
				// While the cabin ad is showing, the title zone cannot show an ad.
				Assert.False(AdManager.CanShowAd("title"));
				Assert.True(world.RunUntilOpen<GUIScreen_Hub>(15f), GameHost.Screens);
			});
			Assert.Contains("video_complete zone_id=cabin source=AdManager shown=True", output);
			Assert.True(SaveGameManager.Coins == coins + 25 ^ SaveGameManager.GetItem(Booster).Count == boosters + 1);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ASavedPendingRewardIsGrantedOnceHoweverOftenItIsAskedFor()
	{
		using (TestWorld world = new TestWorld())
		{
			// The reward is added to the save before the restart, so the boot itself finds it
			// pending.
			PrepareSave(world, 0, () => SaveGameManager.AddPendingReward("reward-1", GiftManager.CoinsRewardName, 100, "GIFT_REASON"));
			int coins = SaveGameManager.Coins;
			world.Boot();
			// The boot opens the gift screen to grant the reward, then returns to the title with
			// 100 more coins.
			Assert.True(world.RunUntilOpen<GUIScreen_HubGift>(20f), GameHost.Screens);
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(30f), GameHost.Screens);
			Assert.Equal(coins + 100, SaveGameManager.Coins);
			Assert.False(SaveGameManager.HasPendingRewards());

			// Asked again for the same reward (as a copy of the save from before the claim would bring it back).
			SaveGameManager.AddPendingReward("reward-1", GiftManager.CoinsRewardName, 100, "GIFT_REASON");
			Assert.True(world.RunUntilOpen<GUIScreen_HubGift>(5f), GameHost.Screens);
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(15f), GameHost.Screens);
			Assert.Equal(coins + 100, SaveGameManager.Coins);
			Assert.False(SaveGameManager.HasPendingRewards());

			// A restart, and a synchronisation with the server's copy, give it no more.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			// A full synchronisation and two seconds of frames must not restore the reward from
			// the server's copy.
			SaveGameManager.Synchronise(false);
			GameHost.Frames(120);
			Assert.Equal(coins + 100, SaveGameManager.Coins);
			Assert.False(SaveGameManager.HasPendingRewards());
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AnAdConfigWithASessionCapOfOneShowsOneAdAndThenNone()
	{
		using (TestWorld world = new TestWorld())
		{
			// One ad source, "ua", capped at one ad per cycle and per session.
			world.ServerData.Config["ads"] = JsonNode.Parse("{\"queue\":[\"ua\"],\"manager_config\":{\"ua\":{\"cycle_cap\":1,\"session_cap\":1}}}");
			PrepareSave(world, 3, null);
			string output = TestWorld.Capture(() => BootToTitle(world));

			// The boot spends the session's one ad on the title zone, so the cabin cannot show one
			// and the gift notification stays hidden.
			Assert.Contains("video_start zone_id=title", output);
			GameHost.Frames(60);
			Assert.False(AdManager.CanShowAd("cabin"));
			Assert.False(GUIScreen.Get<GUIScreen_Title>().GetComponentInChildren<GUITitleNotification_Gift>().IsShowing);
		}
	}

	[Fact]
	public void AnIgnoredZoneShowsNoAd()
	{
		using (TestWorld world = new TestWorld())
		{
			// Ignoring the title zone logs no title ad at all, while the gift notification still
			// shows.
			world.ServerData.Config["ads"] = JsonNode.Parse("{\"ignored_zones\":[\"title\"]}");
			PrepareSave(world, 3, null);
			string output = TestWorld.Capture(() => BootToTitle(world));

			Assert.DoesNotContain("zone_id=title", output);
			GameHost.Frames(60);
			Assert.True(GUIScreen.Get<GUIScreen_Title>().GetComponentInChildren<GUITitleNotification_Gift>().IsShowing);
		}
	}

	[Fact]
	public void TheRatingPromptShowsOnlyWhenItsRulesHoldAndNotNowHoldsItBackFor20Runs()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenRatingPrompt(world);
			GameHost.Run("tap GUIScreen_Rating/notNowButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(5f), GameHost.Screens);
			// "Not now" sets the counter to 20, and one finished run lowers it to 19.
			Assert.Equal(20, SaveGameManager.GetProperty("runs_until_next_rating"));
			PlayAndQuit(world);
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			Assert.Equal(19, SaveGameManager.GetProperty("runs_until_next_rating"));
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void OkayOpensTheStorePageAndMarksTheVersionRated()
	{
		using (TestWorld world = new TestWorld())
		{
			OpenRatingPrompt(world);
			string output = TestWorld.Capture(() => GameHost.Run("tap GUIScreen_Rating/okayButton"));
			// "Okay" prints an OpenURL with the store's URL and records version 1 as rated.
			Assert.Contains("OpenURL " + StoreManager.Instance.storeUrl, output);
			Assert.Equal(1, SaveGameManager.GetProperty("last_rated_version"));
			PlayAndQuit(world);
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
		}
	}

	//-------------------------------------------------------------------------
	// At rank 4 the prompt shows after the second run since the launch, not after the first.
	private static void OpenRatingPrompt(TestWorld world)
	{
		// 13 finalised stars put the save at rank 4, as the next assert checks.
		PrepareSave(world, 13, null);
		BootToTitle(world);
		Assert.Equal(4, RankManager.Instance.CurrentRank);
		PlayAndQuit(world);
		PlayAndQuit(world);
		Assert.True(world.RunUntilOpen<GUIScreen_Rating>(20f), GameHost.Screens);
	}

	// From the title: a run started and left at once through the pause screen.
	private static void PlayAndQuit(TestWorld world)
	{
		Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
		world.StartRun();
		// The pause toggle, then the home button, leave the run for the title-load screen.
		GameHost.Run("tap GUIPiece_GamePauseToggle/button");
		Assert.True(world.RunUntilOpen<GUIScreen_GamePause>(5f), GameHost.Screens);
		GameHost.Run("tap GUIScreen_GamePause/homeButton");
		Assert.True(world.RunUntilOpen<GUIScreen_TitleLoad>(10f), GameHost.Screens);
	}

	// A save that has shown the intro and the tutorials of its rank, with the first objectives finalised up to the
	// stars (the credits already shown), and what else the test prepares.
	private static void PrepareSave(TestWorld world, int stars, Action prepare)
	{
		world.BootToTitle();
		foreach (IObjective objective in ChallengeManager.Instance.GetAllObjectives())
		{
			// Objectives are taken in order while the running total stays within the limit: with a
			// limit of 3 and one-star objectives, the first three are finalised. One that would
			// pass the limit is skipped, but a smaller one after it may still fit.
			if (ChallengeManager.Instance.FinalisedStars + objective.RewardStars <= stars)
			{
				objective.IsFinalised = true;
			}
		}
		// Marking the credits as shown for all stars keeps the credits out of later boots.
		SaveGameManager.SetProperty(GUIScreen_TitleLoad.CreditsShownForStarsKey, ChallengeManager.Instance.TotalMaxStars);
		// The rank is reloaded from the new stars before picking which tutorial page sets to mark,
		// since those depend on the rank.
		RankManager.Instance.Load();
		foreach (TutorialManager.PageSet pageSet in TutorialManager.Instance.GetPageSetsToShow())
		{
			TutorialManager.Instance.MarkPageSetViewed(pageSet);
		}
		if (prepare != null)
		{
			prepare();
		}
		// Saved last, so the following boot reads the prepared save.
		SaveGameManager.Save();
	}

	private static void BootToTitle(TestWorld world)
	{
		world.Boot();
		// Up to 30 seconds for the restart to reach the title.
		Assert.True(world.RunUntilOpen<GUIScreen_Title>(30f), GameHost.Screens);
	}
}
