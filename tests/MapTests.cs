/*
 * Checks the hub's map of main missions: its one-time intro, browsing locations with the arrows
 * and a drag, server discounts, and buying a location, with and without enough coins. It also
 * covers choosing a starting mount once its stars are won, and the leaderboard tab showing a score
 * sent straight to the server. OpenMap goes from the title through the hub to the map, skipping
 * the intro unless asked. WaitForLocation blocks until the map's first tab has been shown.
 */
using System.Collections.Specialized;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using Xunit;

public class MapTests
{
	private const string Map = "GUIScreen_HubMainMissions/";

	// From the title through the hub to the map, shown on a location (the intro skipped unless asked for).
	private static GUIScreen_HubMainMissions OpenMap(TestWorld world, bool withIntro = false)
	{
		// Without the intro flag set, the map would play its intro instead of showing a location.
		if (!withIntro)
		{
			SaveGameManager.SetProperty(GUIScreen_HubMainMissions.ShownIntroKey, 1);
		}
		GameHost.Run("tap GUIWorldHubAnchor/button");
		Assert.True(world.RunUntilOpen<GUIScreen_Hub>(2f), GameHost.Screens);
		GameHost.Run("tap GUIScreen_Hub/mapButton");
		Assert.True(world.RunUntilOpen<GUIScreen_HubMainMissions>(2f), GameHost.Screens);
		GUIScreen_HubMainMissions map = GUIScreen.Get<GUIScreen_HubMainMissions>();
		if (!withIntro)
		{
			// With the intro the first tab does not show until it is continued, so only the
			// skipped case waits for it.
			WaitForLocation(map);
		}
		return map;
	}

	// No location left new: the map opens on the current one.
	private static void NoNewLocations()
	{
		foreach (Mission mission in MissionManager.Instance.mainMissions)
		{
			mission.IsNew = false;
		}
	}

	private static void WaitForLocation(GUIScreen_HubMainMissions map)
	{
		// Up to 300 frames for the first tab to show.
		Assert.True(GameHost.FramesUntil(() => map.tabTransitions[0].IsShown, 300));
	}

	[Fact]
	public void TheMapIntroPlaysOnceThenTheMapOpensOnALocation()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			GUIScreen_HubMainMissions map = OpenMap(world, withIntro: true);
			// The intro shows one overlay element per main mission, with its continue button.
			Assert.True(GameHost.FramesUntil(() => map.continueButton.gameObject.activeInHierarchy, 300));
			Assert.Equal(MissionManager.Instance.mainMissions.Count, map.introMapOverlayList.ElementCount);

			GameHost.Run("tap " + Map + "introTransition/continueButton");
			WaitForLocation(map);
			// Continuing sets the intro flag to 1, and a second opening shows no continue button.
			Assert.Equal(1, SaveGameManager.GetProperty(GUIScreen_HubMainMissions.ShownIntroKey));
			// The location's music track is loaded: its music started once, not again each frame.
			Assert.True(map.m_musicIsLoaded);

			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_Hub>(3f), GameHost.Screens);
			GameHost.Run("tap GUIScreen_Hub/mapButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubMainMissions>(2f), GameHost.Screens);
			WaitForLocation(map);
			Assert.False(map.continueButton.gameObject.activeInHierarchy);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// The server's discount: the map opens on the discounted location and shows both costs.
	[Fact]
	public void TheArrowsAndASwipeBrowseTheLocations()
	{
		using (TestWorld world = new TestWorld())
		{
			// The server marks the forest location as discounted to 300 coins.
			world.ServerData.Config["items"] = new JsonObject { ["mission_forest"] = new JsonObject { ["discounted"] = true, ["discount_cost"] = 300 } };
			world.BootToTitle();
			Mission mountain = MissionManager.Instance.mainMissions[0];
			Mission forest = MissionManager.Instance.mainMissions[1];
			NoNewLocations();
			GUIScreen_HubMainMissions map = OpenMap(world);
			// The discounted forest shows both its discounted cost and its normal cost, formatted
			// with N0.
			Assert.Equal(forest.displayName, map.missionNameLabel.text);
			Assert.True(map.infoTab.buyDiscountedContainer.activeSelf);
			Assert.False(map.infoTab.buyContainer.activeSelf);
			Assert.Equal("300", map.infoTab.buyDiscountedCostLabel.text);
			Assert.Equal(forest.cost.ToString("N0"), map.infoTab.buyDiscountedNormalCostLabel.text);
			Assert.True(map.infoTab.collectionContainer.activeSelf);

			GameHost.Run("tap " + Map + "leftButtonTransition/leftButton");
			WaitForLocation(map);
			Assert.Equal(mountain.displayName, map.missionNameLabel.text);
			// The mountain is the first location, so the left arrow is hidden there, and as the
			// current location it shows as selected without a collection.
			Assert.False(map.leftButtonTransition.IsShowing);
			Assert.True(map.infoTab.selectedContainer.activeSelf);
			Assert.False(map.infoTab.collectionContainer.activeSelf);

			// Dragging right goes on to the next location.
			GameHost.Run("touch " + Map + "touchInteraction");
			GameHost.Frames(2);
			// A 700-unit horizontal drag between touch and untouch is enough to move to the
			// forest.
			GameHost.Run("move 700 0");
			GameHost.Frames(2);
			GameHost.Run("untouch");
			WaitForLocation(map);
			Assert.Equal(forest.displayName, map.missionNameLabel.text);

			// The collection that unlocks it, in the shop.
			GameHost.Run("tap " + Map + "tabs/infoTab/collectionContainer/collectionButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubShop>(2f), GameHost.Screens);
			// The shop tab holding "collection" item sets must end on the forest's first
			// collection.
			GUIScreen_HubShop.Tab collectionTab = System.Array.Find(GUIScreen.Get<GUIScreen_HubShop>().tabs, t => System.Array.IndexOf(t.itemSetNames, "collection") >= 0);
			Assert.Equal(forest.collections[0], collectionTab.LastItem);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void BuyingALocationWithEnoughCoinsOwnsItAndTravelsThere()
	{
		// Offline, so the restart reads what this device saved (a synchronised string keeps the server's value
		// when both were set within the same second).
		using (TestWorld world = new TestWorld(withServer: false))
		{
			world.BootToTitle();
			Mission forest = MissionManager.Instance.mainMissions[1];
			// Exactly 100 more coins than the cost, so 100 remain after the buy.
			SaveGameManager.AddCoins(forest.CurrentCost + 100, "test");
			GUIScreen_HubMainMissions map = OpenMap(world);
			Assert.Equal(forest.displayName, map.missionNameLabel.text);
			Assert.False(map.infoTab.buyButton.IsDisabled);

			GameHost.Run("tap " + Map + "tabs/infoTab/buyContainer/buyButton");
			Assert.Equal(100, SaveGameManager.Coins);
			Assert.True(forest.Unlocked);

			// Buying travels there through the title-load screen, making the forest the current
			// mission and scene.
			Assert.True(world.RunUntilOpen<GUIScreen_TitleLoad>(3f), GameHost.Screens);
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(10f), GameHost.Screens);
			Assert.Equal(forest, MissionManager.Instance.CurrentMainMission);
			Assert.Equal(forest.MissionId, Mission.Instance.MissionId);
			Assert.Equal(forest.sceneName, Location.Instance.name);

			// The restart reads the local save, which must keep the forest as the current main
			// mission.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			Assert.Equal(forest.name, MissionManager.Instance.CurrentMainMission.name);
			Assert.Equal(1, MissionManager.Instance.CurrentMainMission.Count);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void WithTooFewCoinsTheBuyIsRefused()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			Mission forest = MissionManager.Instance.mainMissions[1];
			int coins = SaveGameManager.Coins;
			// The test relies on the starting coins being below the forest's cost.
			Assert.True(coins < forest.CurrentCost);
			GUIScreen_HubMainMissions map = OpenMap(world);
			Assert.True(map.infoTab.buyButton.IsDisabled);

			GameHost.Run("tap " + Map + "tabs/infoTab/buyContainer/buyButton");
			// A refused buy shows the out-of-coins notice and leaves the coins, the lock and the
			// map unchanged.
			Assert.False(GUIPiece.Get<GUIPiece_HubCoinCount>().outOfCoinsTransition.IsHidden);
			GameHost.Frames(60);
			Assert.Equal(coins, SaveGameManager.Coins);
			Assert.False(forest.Unlocked);
			Assert.True(map.IsOpen);
		}
	}

	[Fact]
	public void AStartingMountIsOfferedOnlyOnceItsStarsAreWon()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			Mission mountain = MissionManager.Instance.mainMissions[0];
			MissionStartingMount sled = mountain.startingMounts[1];
			NoNewLocations();
			GUIScreen_HubMainMissions map = OpenMap(world);
			GameHost.Run("tap " + Map + "tabs/settingsTabButton");
			GameHost.Frames(2);
			// While the sled is not finalised, the right arrow is disabled and tapping it keeps
			// mount 0 selected.
			Assert.True(map.settingsTab.startingMountRightButton.IsDisabled);

			GameHost.Run("tap " + Map + "tabs/settingsTab/startingMountRightButton");
			Assert.Equal(0, mountain.GetSelectedStartingMountIndex());

			// The rank screen finalises a mount once its stars are won.
			sled.IsFinalised = true;
			GameHost.Run("tap " + Map + "tabs/settingsTab/startingMountRightButton");
			// Once finalised, the same tap selects mount 1.
			Assert.Equal(1, mountain.GetSelectedStartingMountIndex());
			Assert.False(map.settingsTab.startingMountRightButton.IsDisabled);

			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_Hub>(3f), GameHost.Screens);
			// The selected mount survives a restart.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			Assert.Equal(1, MissionManager.Instance.mainMissions[0].GetSelectedStartingMountIndex());
		}
	}

	[Fact]
	public void TheLeaderboardListsTheScoresTheServerWasSent()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			Mission mountain = MissionManager.Instance.mainMissions[0];
			// A rival device logs in and submits 4321 under the mountain's id, named "Rival",
			// straight through the server's handler.
			JsonObject login = world.Server.Handle("POST", "/login", new NameValueCollection(), null, new JsonObject { ["device_id"] = "rival_device" });
			world.Server.Handle("POST", "/scores/submit", new NameValueCollection(), (string)login["session"], new JsonObject { ["lb_id"] = mountain.MissionId, ["score"] = 4321, ["player_name"] = "Rival" });
			NoNewLocations();
			GUIScreen_HubMainMissions map = OpenMap(world);

			GameHost.Run("tap " + Map + "tabs/leaderboardsTabButton");
			GUILeaderboard leaderboard = map.leaderboardsTab.leaderboardRef.GetInstance<GUILeaderboard>();
			GameHost.Run("tap " + leaderboard.name + "/globalButton");
			// Up to 60 frames for the global board to finish loading.
			Assert.True(GameHost.FramesUntil(() => !leaderboard.loadingObject.activeSelf, 60));

			GUIElement_LeaderboardEntry rival = leaderboard.entryList.FindElement<GUIElement_LeaderboardEntry>(e => e.nameLabel.text == "Rival");
			Assert.NotNull(rival);
			Assert.Equal(4321.ToString("N0"), rival.scoreLabel.text);
			// The rival's score is formatted with N0, and it is placed first.
			Assert.Equal("1", rival.placeLabel.text);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}
}
