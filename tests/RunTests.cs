/*
 * Drives whole runs of the game through GameHost commands and frame stepping, then checks what the
 * mission, player, threat, save game and screens hold afterwards. Each test builds a TestWorld
 * inside a using block so it is disposed at the end. Most tests boot to the title, start a run,
 * step frames and assert. Most end by asserting that EngineLoop.ErrorCount is zero, so an error
 * logged on the way fails the test. Two helpers are shared: one builds bare ground colliders, the
 * other runs until the dead screen offers its one booster, and the booster tests build on that.
 */
using System.Collections.Generic;
using Host;
using UnityEngine;
using Xunit;

// A run on the first location (Mission_Escape): from Go on the title to its end and the rank screen, the second
// chance, the restart.
public class RunTests
{
	/// <summary>
	/// The item the booster tests buy, grant or count in the save game.
	/// </summary>
	private const string Booster = "booster_second_chance";
	/// <summary>
	/// Taps the first booster in the dead screen's second-chance list; RunUntilSecondChanceOffered
	/// first checks that the list holds exactly one element.
	/// </summary>
	private const string BoosterButton = "tap GUIScreen_GameDead/secondChanceTransition/boosterList/boosterListElement(Clone)/button";

	[Fact]
	public void ARunFromGoEndsWithItsScoreAndCoinsKeptOnTheRankScreenAndRestartBeginsANewRun()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			GameHost.Run("tap GUIPiece_CommonGoButton/button");
			// The lambda returns a UnityEngine.Object, which is tested through its implicit bool,
			// so an absent or destroyed threat counts as not yet there.
			Assert.True(GameHost.FramesUntil(() => Threat.Instance, 600));
			Mission mission = Mission.Instance;
			// Both values are rounded to whole units before comparing, so a threat 200.4 units
			// behind the start passes and one 200.6 behind fails.
			Assert.Equal(mission.StartPos.x - 200f, Threat.Instance.transform.position.x, 0);
			List<string> challenges = new List<string>();
			// Children are collected in hierarchy order, so the Equal below also fixes the order
			// of the three challenges.
			foreach (Challenge challenge in mission.GetComponentsInChildren<Challenge>())
			{
				challenges.Add(challenge.name);
			}
			Assert.Equal(new[] { "snowboard_tricks_5", "mountain_distance_500", "mountain_coins_20" }, challenges);

			// With no input the run plays on until the player is caught; GameHost.Screens is the
			// failure message if the dead screen never opens.
			Assert.True(world.RunUntilOpen<GUIScreen_GameDead>(120f), GameHost.Screens);
			GameHost.Frames(30);
			// Thirty frames after the death the game is expected to be in slow motion, between 0.2
			// and 0.9 of normal speed.
			Assert.InRange(Time.timeScale, 0.2f, 0.9f);
			Assert.True(world.RunUntilOpen<GUIScreen_Rank>(10f), GameHost.Screens);
			Assert.False(mission.HasUsedSecondChance);
			// Easy: a point a unit, and 10 a coin, times a combo of at least 1.
			int expected = Mathf.FloorToInt(mission.CurrentDistance) + 10 * mission.CoinCount;
			// For example, 812.7 units and 25 coins give 812 + 250 = 1062, so any score from 1061
			// to 1063 passes.
			Assert.InRange(mission.Score, expected - 1, expected + 1);
			Assert.True(mission.CoinCount > 0);
			// This equality holds only because the save held no coins before the run; by the rank
			// screen the run's coins are in the saved total.
			Assert.Equal(mission.CoinCount, SaveGameManager.Coins);
			Assert.Equal(mission.Score, SaveGameManager.GetLeaderboard("mission_mountain").GetEntry(0).Score);
			// The upload to the test server is waited for, up to 60 frames, before its value is
			// read.
			Assert.True(GameHost.FramesUntil(() => world.Server.Scores.ContainsKey("mission_mountain"), 60));
			Assert.Equal(mission.Score, world.Server.Scores["mission_mountain"][0].Value);
			// Both saved values equal the targets in the challenge names, so the run must meet the
			// distance and coin challenges, and the stored value stops at the target.
			Assert.Equal(500, SaveGameManager.GetChallengeValue("mountain_distance_500"));
			Assert.Equal(20, SaveGameManager.GetChallengeValue("mountain_coins_20"));

			// The rank screen finalises the met objectives, then previews the next run's challenges and the next medal.
			GUIScreen_Rank rank = RankTests.WaitForRankScreenToFinish();
			Assert.Empty(ChallengeManager.Instance.GetAllUnfinalisedObjectives());
			Assert.True(ChallengeManager.Instance.FinalisedStars > 0);
			// Called again to get the next run's list; Assert.Same below needs it to return the
			// very Challenge instances the rank screen shows.
			List<Challenge> next = mission.GenerateChallengeList();
			// The challenges come first and one extra element, the next target medal, is last:
			// with three challenges there are four elements and the medal is at index 3.
			Assert.Equal(next.Count + 1, rank.objectiveList.ElementCount);
			Assert.Same(next[0], rank.objectiveList.GetElementAt<GUIElement_RankUpObjective>(0).Objective);
			Assert.Same(mission.GetNextTargetMedal(), rank.objectiveList.GetElementAt<GUIElement_RankUpObjective>(next.Count).Objective);

			GameHost.Run("tap GUIScreen_Rank/restartButtonTransition/restartButton");
			// Restart passes through GUIScreen_GameRestart before the game screen opens again.
			Assert.True(world.RunUntilOpen<GUIScreen_GameRestart>(2f), GameHost.Screens);
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(10f), GameHost.Screens);
			Assert.True(Mission.Instance.IsRunning);
			// The slack of 30 covers the frames already played before the game screen reported
			// itself open.
			Assert.InRange(Mission.Instance.CurrentDistance, 0f, 30f);
			Assert.InRange(Mission.Instance.Score, 0, 30);
			Assert.Equal(1, Mission.OverallRunCount);
			// On the new run the threat again starts more than 100 units behind the player.
			Assert.True(Threat.Instance.transform.position.x < Player.Instance.transform.position.x - 100f);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void LiftAndSwipeMakeATrickAndBackPausesTheRun()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			GameHost.Frames(60);
			// The height after 60 frames of riding is the reference for the jump check.
			float groundY = Player.Instance.transform.position.y;
			// A press held for 10 frames and then released must lift the player more than one unit
			// above that height.
			GameHost.Run("press");
			GameHost.Frames(10);
			GameHost.Run("release");
			Assert.True(Player.Instance.transform.position.y > groundY + 1f);
			// A swipe in the air is a trick; 60 frames later exactly one trick is counted, with
			// combo 1.
			GameHost.Run("swipe left");
			GameHost.Frames(60);
			Assert.Equal(1, StuntManager.Instance.TrickCount);
			Assert.Equal(1, StuntManager.Instance.Combo);

			// While the pause screen is open, the player's x must stay exactly the same for 120
			// frames and no dead screen may appear.
			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_GamePause>(2f), GameHost.Screens);
			float x = Player.Instance.transform.position.x;
			GameHost.Frames(120);
			Assert.Equal(x, Player.Instance.transform.position.x);
			Assert.Null(Object.FindObjectOfType<GUIScreen_GameDead>());
			GameHost.Run("tap GUIScreen_GamePause/resumeButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(2f), GameHost.Screens);
			GameHost.Frames(60);
			// After resuming, the player must move more than 5 units in 60 frames.
			Assert.True(Player.Instance.transform.position.x > x + 5f);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ALandedTrickPopsUpOnTheScoreAndItsPointsTimesTheComboReachTheScoreThroughIt()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			GameHost.Frames(60);
			GameHost.Run("press");
			GameHost.Frames(10);
			GameHost.Run("release");
			GameHost.Run("swipe left");
			Assert.True(GameHost.FramesUntil(() => StuntManager.Instance.TrickCount == 1, 60));
			// The pop-up under the score piece first shows the trick's name key and its base
			// points.
			GUIGameScoreStunt first = GUIPiece.Get<GUIPiece_GameScore>().GetComponentInChildren<GUIGameScoreStunt>();
			Assert.Equal("TRICK_BACKFLIP", first.nameText.text);
			Assert.Equal("+100", first.scoreText.text);

			// A second trick in the same jump: combo 2, and the first pop-up moves up.
			GameHost.Run("swipe up");
			Assert.True(GameHost.FramesUntil(() => StuntManager.Instance.Combo == 2, 60));
			// The second pop-up is element 1 in hierarchy order; it shows 150 before handing on
			// its points and 300 (150 × combo 2) after, as checked below.
			GUIGameScoreStunt second = GUIPiece.Get<GUIPiece_GameScore>().GetComponentsInChildren<GUIGameScoreStunt>()[1];
			Assert.Equal("TRICK_SPIN", second.nameText.text);
			Assert.Equal("+150", second.scoreText.text);

			// Each hands its points, times its combo, to the score once (with a frame's distance).
			Assert.InRange(PointsAddedBy(first), 100, 102);
			// This is checked between the two hand-offs, once the first pop-up has moved above the
			// second.
			Assert.True(first.transform.localPosition.y > second.transform.localPosition.y);
			// The second hands on 150 × 2 = 300, with the same slack.
			Assert.InRange(PointsAddedBy(second), 300, 302);
			Assert.Equal("+300", second.scoreText.text);
			// After handing on its points, the pop-up must turn itself off within 60 frames.
			Assert.True(GameHost.FramesUntil(() => !second.gameObject.activeSelf, 60));
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// The score added in the frame the pop-up hands its points on.
	private static int PointsAddedBy(GUIGameScoreStunt stunt)
	{
		int score = Mission.Instance.Score;
		// Steps one frame at a time, up to 180 frames, while Callback is set; score is re-read
		// before each step, so when the loop ends it holds the score from just before the frame
		// that cleared Callback.
		for (int i = 0; i < 180 && stunt.Callback != null; i++)
		{
			score = Mission.Instance.Score;
			GameHost.Frames(1);
		}
		// Fails if Callback is still set after 180 frames. If Callback was already null on entry,
		// no frame is stepped and the result is 0.
		Assert.Null(stunt.Callback);
		return Mission.Instance.Score - score;
	}

	[Fact]
	public void TheCameraFollowsOnALocationThatLooksFurtherAheadThanTheFirst()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			GameHost.Frames(60);
			// As on a location whose camera settings take more look-ahead samples than the first one's.
			Location.Instance.environmentSettings.cameraSettings.lookAheadSamples = 20;
			// Measured after the change, so the next 60 frames show the camera still moving
			// forward by more than 5 units with 20 samples.
			float x = MainCamera.Instance.transform.position.x;
			GameHost.Frames(60);
			Assert.True(MainCamera.Instance.transform.position.x > x + 5f);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AFullSpeedFallLandsAndAThreatWaitsUnderAPlayerOverItToCatchItOnLanding()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			GameHost.Frames(60);
			Player player = Player.Instance;
			// Half a unit above the ground and falling at the player's maximum speed, the player
			// must be on the ground within 10 frames rather than pass through it.
			player.transform.position += new Vector3(0f, 0.5f, 0f);
			player.Actor.Velocity = new Vector2(0f, -player.maxSpeed);
			GameHost.Frames(10);
			Assert.True(player.Actor.IsOnGround);
			float ground = 0f;
			// GetGroundHeight writes the ground height under the player's x into ground; the
			// landed y must match it to one decimal place.
			PhysicsManager.Instance.GetGroundHeight(player.transform.position.x, ref ground);
			Assert.Equal(ground, player.transform.position.y, 1);

			// A threat faster than the player comes while it is high over the cone.
			WallThreat threat = (WallThreat)Threat.Instance;
			// The cast assumes the first location's threat is a WallThreat; the large acceleration
			// lets it catch up within 30 frames.
			threat.acceleration = 1000f;
			threat.transform.position = player.transform.position - new Vector3(10f, 0f, 0f);
			// Lifted 60 units with no velocity, the player is still in the air after 30 frames;
			// the threat must then be level with the player's x, and the run ends only after that.
			player.transform.position += new Vector3(0f, 60f, 0f);
			player.Actor.Velocity = Vector2.zero;
			GameHost.Frames(30);
			Assert.Equal(player.transform.position.x, threat.transform.position.x, 1);
			Assert.True(world.RunUntilOpen<GUIScreen_GameDead>(10f), GameHost.Screens);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AnOwnedBoosterRevivesThePlayerAndIsUsedUp()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// A price of 0 puts one booster in the save without spending coins, so the dead screen
			// offers it.
			SaveGameManager.BuyItem(0, Booster, 1);
			world.StartRun();
			RunUntilSecondChanceOffered(world);

			GameHost.Run(BoosterButton);
			// Using the booster puts the threat back 100 whole units behind the player before the
			// game screen reopens.
			Assert.Equal(Player.Instance.transform.position.x - 100f, Threat.Instance.transform.position.x, 0);
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(2f), GameHost.Screens);
			Assert.False(Player.Instance.IsDead);
			Assert.True(Mission.Instance.HasUsedSecondChance);
			Assert.Equal(0, SaveGameManager.GetItem(Booster).Count);
			// Caught again, there is no second chance left: the run ends.
			Assert.True(world.RunUntilOpen<GUIScreen_GameDead>(120f), GameHost.Screens);
			// With the second chance used and no booster left, the offer must not show within 120
			// frames.
			Assert.False(GameHost.FramesUntil(() => GUIScreen.Get<GUIScreen_GameDead>().secondChanceTransition.IsShowing, 120));
			Assert.True(world.RunUntilOpen<GUIScreen_Rank>(10f), GameHost.Screens);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AnOwnedBoosterUsedWhenTheThreatHasReachedTheRevivePointStillRevives()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			SaveGameManager.BuyItem(0, Booster, 1);
			world.StartRun();
			RunUntilSecondChanceOffered(world);
			// The revive point is playerReviveDistance ahead of where the player was caught; the
			// test waits up to 180 frames for the threat to cover it while the offer stays open.
			Vector3 revivePoint = Player.Instance.transform.position + Vector3.right * Location.Instance.spawnSettings.playerReviveDistance;
			Assert.True(GameHost.FramesUntil(() => Threat.Instance.Contains(revivePoint), 180));
			Assert.True(GUIScreen.Get<GUIScreen_GameDead>().secondChanceTransition.IsShowing);

			GameHost.Run(BoosterButton);
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(2f), GameHost.Screens);
			// The revived player must live for 60 frames, even though the threat had already
			// reached the revive point.
			Assert.False(GameHost.FramesUntil(() => Player.Instance.IsDead, 60));
			Assert.True(Mission.Instance.IsRunning);
		}
	}

	[Fact]
	public void ABoosterBoughtOnTheDeadScreenCostsItsCoins()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			SaveGameManager.AddCoins(150);
			ItemManager.Instance.FindItem(Booster).IsNew = false;
			world.StartRun();
			RunUntilSecondChanceOffered(world);
			int coins = SaveGameManager.Coins;
			// This is the 150 added at the title plus the run's coins, for example 150 + 12 = 162.
			Assert.Equal(150 + Mission.Instance.CoinCount, coins);

			GameHost.Run(BoosterButton);
			// With no booster owned, tapping the list element brings up the buy popup, and with
			// enough coins its buy button is enabled.
			Assert.False(GUIScreen.Get<GUIScreen_GameDead>().buyBoosterButton.IsDisabled);
			GameHost.Run("tap GUIScreen_GameDead/buyPopupTransition/buyBoosterButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(2f), GameHost.Screens);
			Assert.False(Player.Instance.IsDead);
			// The booster costs 100 (for example, 162 becomes 62) and is used at once, so none
			// stays in the save.
			Assert.Equal(coins - 100, SaveGameManager.Coins);
			Assert.Equal(0, SaveGameManager.GetItem(Booster).Count);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void WithTooFewCoinsBuyingIsRefusedAndAVideoEarnsTheBooster()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// The test ad manager is told that a video can be shown, so the watch-video choice can
			// grant the booster.
			Object.FindObjectOfType<AdManager_Test>().testCanShowVideo = true;
			ItemManager.Instance.FindItem(Booster).IsNew = false;
			world.StartRun();
			RunUntilSecondChanceOffered(world);
			int coins = SaveGameManager.Coins;
			Assert.True(coins < 100);

			GameHost.Run(BoosterButton);
			Assert.True(GUIScreen.Get<GUIScreen_GameDead>().buyBoosterButton.IsDisabled);
			// Tapping the disabled buy button must leave the dead screen open and the coins
			// unchanged.
			GameHost.Run("tap GUIScreen_GameDead/buyPopupTransition/buyBoosterButton");
			GameHost.Frames(30);
			Assert.True(GUIScreen.Get<GUIScreen_GameDead>().IsOpen);
			Assert.Equal(coins, SaveGameManager.Coins);

			// The video grants the booster, which is used at once: the game resumes, the coins are
			// unchanged and none stays in the save.
			GameHost.Run("tap GUIScreen_GameDead/buyPopupTransition/watchVideoButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(10f), GameHost.Screens);
			Assert.False(Player.Instance.IsDead);
			Assert.Equal(coins, SaveGameManager.Coins);
			Assert.Equal(0, SaveGameManager.GetItem(Booster).Count);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void AKickerTiltedUpIsLandedOnNotFallenThrough()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			GameHost.Frames(60);
			Player player = Player.Instance;
			// A kicker that lets riders through from below, tilted 30° up, and the player just above it.
			GameObject kicker = NewGround(player.transform.position + new Vector3(0f, 5f, 0f), 30f);
			// The handler's maxNormalAngle of 45 is above the kicker's 30° tilt; with that setting
			// the player dropped from just above must land.
			kicker.AddComponent<PassableCollisionHandler>().maxNormalAngle = 45f;
			player.transform.position = kicker.transform.position + new Vector3(0f, 0.5f, 0f);
			player.Actor.Velocity = Vector2.zero;
			GameHost.Frames(30);
			Assert.True(player.Actor.IsOnGround);
			// For a 30° tilt about z, transform.up is about (-0.5, 0.866), so the ground normal's
			// x must read -0.5 to three decimals.
			Assert.Equal(kicker.transform.up.x, player.Actor.GroundNormal.x, 3);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void GroundAtAnyDepthHasItsHeightFound()
	{
		using (TestWorld world = new TestWorld(withServer: false))
		{
			world.Boot();
			// Ground far from the play area at x = -5000, and at z = 1, must still be found, with
			// the height 7 taken from its position.
			NewGround(new Vector3(-5000f, 7f, 1f), 0f);
			float height = 0f;
			Assert.True(PhysicsManager.Instance.GetGroundHeight(-5000f, ref height));
			Assert.Equal(7f, height);
		}
	}

	[Fact]
	public void ASkiOnASlopeSteeperThanItsRangeTurnsOnlyAsFarAsItsRange()
	{
		using (TestWorld world = new TestWorld(withServer: false))
		{
			world.Boot();
			// A ski model with its contact on a 45° slope (its forward pointing down); the ski may turn 20° down.
			NewGround(new Vector3(-5000f, 0f, 0f), -45f);
			// The three named child nodes are created before ModelPhysics_Ski is added, so they
			// already exist when the component is attached.
			ModelMesh mesh = new GameObject("snowbike").AddComponent<ModelMesh>();
			foreach (string node in new[] { "front_contact", "front_suspension", "front_ski" })
			{
				new GameObject(node).transform.SetParent(mesh.transform, false);
			}
			mesh.transform.position = new Vector3(-5000f, 0f, 0f);
			// Euler(90, 0, 0) turns forward from +z to -y, so the contact's forward points down.
			mesh.transform.Find("front_contact").localRotation = Quaternion.Euler(90f, 0f, 0f);
			ModelPhysics_Ski ski = mesh.gameObject.AddComponent<ModelPhysics_Ski>();
			GameHost.Frames(60);
			Assert.True(ski.IsOnGround);
			// The angle must equal the negated lower limit of the range to one decimal: a min of
			// -20 gives 20°, well short of the 45° slope.
			Assert.Equal(-ski.skiRotationRange.min, Vector3.Angle(Vector3.forward, mesh.transform.Find("front_ski").forward), 1);
		}
	}

	// A stretch of ground 40 long, its middle at the position, tilted by the angle.
	private static GameObject NewGround(Vector3 position, float angle)
	{
		GameObject ground = new GameObject("ground");
		ground.layer = Scenes.GroundLayer;
		ground.transform.position = position;
		ground.transform.rotation = Quaternion.Euler(0f, 0f, angle);
		// The edge runs from -20 to 20 on local x, so the position and rotation set both where it
		// lies and how it tilts.
		ground.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-20f, 0f), new Vector2(20f, 0f) };
		return ground;
	}

	// Runs until the threat has caught the player and the dead screen offers its boosters.
	private static void RunUntilSecondChanceOffered(TestWorld world)
	{
		Assert.True(world.RunUntilOpen<GUIScreen_GameDead>(120f), GameHost.Screens);
		GUIScreen_GameDead dead = GUIScreen.Get<GUIScreen_GameDead>();
		Assert.True(GameHost.FramesUntil(() => dead.secondChanceTransition.IsShowing, 120));
		// Exactly one booster must be offered, since BoosterButton taps a single list element.
		Assert.Equal(1, dead.boosterList.ElementCount);
	}
}
