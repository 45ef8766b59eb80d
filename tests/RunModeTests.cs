/*
 * Tests run modes beyond the main mission. A challenge attack run is scored only by met
 * challenges, and a distance challenge run ends with its fail challenge. Events are loaded from
 * the server and fall back to a cached file, and the credits play when the star total is new.
 * Tests select a location as the map would, start a run and wait on mission state with frame
 * limits. They check score formulas, run times and saved leaderboards. The events test reboots
 * against an unused port to force connection failures, and rewrites the cached file's date to test
 * its age limit.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.Json.Nodes;
using Host;
using UnityEngine;
using Xunit;

// The other run modes (challenge attack, distance challenge, the credits) and the online events list.
public class RunModeTests
{
	[Fact]
	public void AChallengeAttackRunScoresAMetChallengeAndEndsAfterTheLast()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			SelectLocation(world, "mission_canyon");
			world.StartRun();
			Mission mission = Mission.Instance;
			Assert.IsType<Mission_ChallengeAttack>(mission);
			Assert.Equal("Location_Canyon", Location.Instance.name);

			// The first challenge (100 units in 30 s) counts from when it is set.
			Assert.True(GameHost.FramesUntil(() => mission.GetComponentInChildren<Challenge>(), 600));
			// Timing starts when the first challenge appears. The pause and resume check that the
			// run carries on afterwards.
			float start = Time.time;
			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_GamePause>(2f), GameHost.Screens);
			GameHost.Frames(120);
			GameHost.Run("tap GUIScreen_GamePause/resumeButton");
			Assert.True(GameHost.FramesUntil(() => mission.Score > 0, 60 * 30));
			float left = 30f - (Time.time - start);
			// Worked example: with 20 s left, Lerp(100, 1000, 15 / 25) gives 640, which rounds up
			// in tens to 640. Adding the base 100 gives 740, and the check allows 10 either way.
			int expected = 100 + Mathf.CeilToInt(Mathf.Lerp(100f, 1000f, (left - 5f) / 25f) / 10f) * 10;
			Assert.InRange(mission.Score, expected - 10, expected + 10);
			int score = mission.Score;

			// The second (3 tricks in 15 s) runs out: no points, and the run ends.
			Assert.True(GameHost.FramesUntil(() => mission.IsStopped, 60 * 25));
			// The run must end no earlier than 18.5 s and no later than 40 s after the first
			// challenge was set. Ending there leaves the score and the saved best unchanged.
			Assert.InRange(Time.time - start, 3f + 0.5f + 15f, 40f);
			Assert.Equal(score, mission.Score);
			Assert.Equal(score, SaveGameManager.GetLeaderboard("mission_canyon").GetEntry(0).Score);
			Assert.Null(mission.GetComponentInChildren<Challenge>());
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TricksCountInAChallengeAttackRunAndMeetItsTricksChallenge()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			SelectLocation(world, "mission_canyon");
			world.StartRun();
			Mission mission = Mission.Instance;

			// The first challenge is met by riding on; then 3 tricks in 15 s.
			Assert.True(GameHost.FramesUntil(() => mission.GetComponentInChildren<Challenge>() && mission.GetComponentInChildren<Challenge>().name == "canyon_tricks_3", 60 * 30));
			int score = mission.Score;
			// At most ten attempts are made, each waiting for the player to land before a jump and
			// a swipe, until three tricks are counted.
			for (int i = 0; i < 10 && StuntManager.Instance.TrickCount < 3; i++)
			{
				Assert.True(GameHost.FramesUntil(() => Player.Instance.Actor.IsOnGround, 60 * 5));
				GameHost.Run("press");
				GameHost.Frames(10);
				GameHost.Run("release");
				GameHost.Run("swipe right");
				GameHost.Frames(40);
			}
			Assert.Equal(3, StuntManager.Instance.TrickCount);
			Assert.True(GameHost.FramesUntil(() => mission.Score > score, 60));
			// Meeting the tricks challenge adds between 100 and 1100, the same base plus time
			// bonus as the first challenge.
			Assert.InRange(mission.Score - score, 100, 100 + 1000);

			// No stunt points in this mode: no pop-up.
			Assert.Null(GUIPiece.Get<GUIPiece_GameScore>().GetComponentInChildren<GUIGameScoreStunt>());
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ADistanceChallengeRunEndsWhenItsFailChallengeCompletes()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			SelectLocation(world, "event_distance");
			world.StartRun();
			Mission mission = Mission.Instance;

			// Its fail challenge: 30 s of the run.
			Assert.True(GameHost.FramesUntil(() => mission.IsStopped, 60 * 40));
			// The fail challenge ends the run after 30 s of run time, give or take half a second.
			Assert.InRange(mission.RunTime, 30f, 30.5f);
			// The score follows the floored distance, allowing for it to trail by one.
			Assert.InRange(mission.Score, Mathf.FloorToInt(mission.CurrentDistance) - 1, Mathf.FloorToInt(mission.CurrentDistance));
			Assert.Equal(mission.Score, SaveGameManager.GetLeaderboard("event_distance").GetEntry(0).Score);
			Assert.Null(mission.GetComponentInChildren<Challenge>());
			Assert.True(world.RunUntilOpen<GUIScreen_GameOver>(5f), GameHost.Screens);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void EventsLoadFromTheServerAndFromTheirFileForADay()
	{
		using (TestWorld world = new TestWorld())
		{
			world.ServerData.Events.Add(JsonNode.Parse("{\"id\": \"event_distance\", \"is_open\": true, \"hours_until_open\": 0, \"hours_until_close\": 48}"));
			// The event without a mission of its id is dropped, so only event_distance is loaded.
			world.ServerData.Events.Add(JsonNode.Parse("{\"id\": \"event_gone\", \"is_open\": true}"));
			world.BootToTitle();
			Assert.True(GameHost.FramesUntil(() => MissionManager.Instance.Events.Count > 0, 60));
			OnlineEvent loaded = Assert.Single(MissionManager.Instance.Events);
			Assert.Equal("event_distance", loaded.Id);
			Assert.True(loaded.IsOpen);
			Assert.Equal(48, loaded.HoursUntilClose);
			// The loaded event is tied to the first event mission, and the events are written to a
			// file for later boots.
			Assert.Same(MissionManager.Instance.eventMissions[0], loaded.Mission);
			string file = Path.Combine(world.DataDir, "events.dat");
			Assert.True(File.Exists(file));

			// With the server gone, the file stands in while under 24 hours old.
			string offline = "http://127.0.0.1:" + TestWorld.FreePort();
			// A cached file 23 hours old still supplies the events when the server cannot be
			// reached. At 25 hours it is ignored and no events load.
			SetEventsFileAge(file, 23);
			Assert.Equal(OnlineClient.Result.CouldNotConnect, BootAndLoadEvents(world, offline));
			Assert.Equal("event_distance", Assert.Single(MissionManager.Instance.Events).Id);

			SetEventsFileAge(file, 25);
			Assert.Equal(OnlineClient.Result.CouldNotConnect, BootAndLoadEvents(world, offline));
			Assert.Empty(MissionManager.Instance.Events);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// Boots to the title, whose opening loads the events; the result they reached the open title with.
	private static OnlineClient.Result BootAndLoadEvents(TestWorld world, string serverUrl)
	{
		world.Boot(serverUrl);
		OnlineClient.Result result = OnlineClient.Result.InProgress;
		// Only a result that arrives while the title is open is taken. Others keep the wait going,
		// so the result returned is the one the open title loaded with.
		MissionManager.Instance.EventsLoaded += (events, r) => result = GUIScreen.Get<GUIScreen_Title>().IsOpen ? r : OnlineClient.Result.InProgress;
		Assert.True(GameHost.FramesUntil(() => result != OnlineClient.Result.InProgress, 60 * 20), GameHost.Screens);
		return result;
	}

	private static void SetEventsFileAge(string file, int hours)
	{
		Hashtable events = File.ReadAllText(file).hashtableFromJson();
		// Only the stored date is rewritten, set back the given number of hours in UTC, so the
		// events themselves stay the same.
		events.SetDate("date", DateTime.UtcNow.AddHours(-hours));
		File.WriteAllText(file, events.toJson());
	}

	[Fact]
	public void TheCreditsPlayOnceForANewStarTotal()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// Finalising every objective and marking every tutorial as viewed reaches a star total
			// for which the credits have not been shown, and the save makes it persist.
			foreach (IObjective objective in ChallengeManager.Instance.GetAllObjectives())
			{
				objective.IsFinalised = true;
			}
			foreach (TutorialManager.PageSet pageSet in TutorialManager.Instance.pageSets)
			{
				TutorialManager.Instance.MarkPageSetViewed(pageSet);
			}
			SaveGameManager.Save();

			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(30f), GameHost.Screens);
			Mission credits = Mission.Instance;
			Assert.IsType<Mission_Credits>(credits);
			Assert.True(GameHost.FramesUntil(() => GameObject.Find("credit_entry(Clone)"), 60 * 30));
			Assert.True(world.RunUntilOpen<GUIScreen_GameCredits>(120f), GameHost.Screens);
			Assert.Null(GameObject.Find("credit_entry(Clone)"));
			// After the credits, the star total they played for is stored, so the same total does
			// not play them again.
			Assert.Equal(ChallengeManager.Instance.TotalMaxStars, SaveGameManager.GetProperty(GUIScreen_TitleLoad.CreditsShownForStarsKey));

			// The legal button opens a URL, captured as the single line of output, before the game
			// goes to the title.
			Assert.Equal("OpenURL http://game.example/legal?lang=en", TestWorld.Capture(() => GameHost.Run("tap GUIScreen_GameCredits/legalButton")).Trim());
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			Assert.Equal("mission_mountain", Mission.Instance.name);

			// The same star total again: straight to the title.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(30f), GameHost.Screens);
			Assert.Equal("mission_mountain", Mission.Instance.name);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// As the map's travel does: the location becomes the current one, then the title.
	private static void SelectLocation(TestWorld world, string missionName)
	{
		// Find returns null when no main mission has the name, so the name must match a main
		// mission.
		MissionManager.Instance.SelectMainMission(MissionManager.Instance.mainMissions.Find(m => m.name == missionName));
		Assert.True(GameHost.FramesUntil(() => Mission.Instance.name == missionName, 120));
		Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
	}
}
