using System;
using System.Collections.Generic;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

public class RankTests
{
	[Fact]
	public void ARunThatMeetsObjectivesEndsOnTheRankScreenAndRestartBeginsANewRun()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			world.StartRun();
			Assert.True(world.RunUntilOpen<GUIScreen_Rank>(120f), GameHost.Screens);
			GUIScreen_Rank rank = WaitForRankScreenToFinish();

			Assert.Empty(ChallengeManager.Instance.GetAllUnfinalisedObjectives());
			Assert.True(ChallengeManager.Instance.FinalisedStars > 0);
			// The preview: the next run's challenges, then the next medal to win.
			List<Challenge> challenges = Mission.Instance.GenerateChallengeList();
			Assert.Equal(challenges.Count + 1, rank.objectiveList.ElementCount);
			Assert.Same(challenges[0], Objective(rank, 0));
			Assert.Same(Mission.Instance.GetNextTargetMedal(), Objective(rank, challenges.Count));

			GameHost.Run("tap GUIScreen_Rank/restartButtonTransition/restartButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(10f), GameHost.Screens);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void ACompletedMedalBecomesOneStarThatIsNotCountedAgainAfterARestart()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			BootWithBestScore(world, 1500);
			WaitForRankScreenToFinish();
			Assert.True(Mission.Instance.medals[0].IsFinalised);
			Assert.Equal(1, RankManager.Instance.StarsForCurrentRank);

			GameHost.Run("tap GUIScreen_Rank/homeButtonTransition/homeButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(5f), GameHost.Screens);

			// Closing saved the star: the next start has nothing to finalise and skips the rank screen.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			Assert.Single(GUIScreenManager.ScreenStack);
			Assert.Equal(1, RankManager.Instance.StarsForCurrentRank);
			Assert.Equal(1, ChallengeManager.Instance.FinalisedStars);
		}
	}

	[Fact]
	public void EnoughStarsRankUpAndGiveTheRanksRewardsOnce()
	{
		using (TestWorld world = new TestWorld())
		{
			TextWriter stdout = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				// Three medals: rank 1's three stars.
				world.BootToTitle();
				BootWithBestScore(world, 25000);
				WaitForRankScreenToFinish();
			}
			finally
			{
				Console.SetOut(stdout);
			}
			Assert.Equal(2, RankManager.Instance.CurrentRank);
			Assert.Equal(0, RankManager.Instance.StarsForCurrentRank);
			Assert.Single(output.ToString().Split('\n'), line => line.Trim() == "Analytics event rank_up rank=Rank02");
			AssertRank2Rewards();

			GameHost.Run("tap GUIScreen_Rank/homeButtonTransition/homeButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(5f), GameHost.Screens);
			// After a restart, rank 2's tutorial comes up rather than the rank screen.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Tutorials>(20f), GameHost.Screens);
			Assert.Equal(2, RankManager.Instance.CurrentRank);
			AssertRank2Rewards();
		}
	}

	[Fact]
	public void WithEveryLocationObjectiveMetTheNoObjectivesButtonOpensTheProfileChallenges()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			foreach (Challenge challenge in Mission.Instance.challenges)
			{
				challenge.Complete();
			}
			foreach (Challenge challenge in ItemManager.Instance.GetItemSet("equipment").EquippedItem.challenges)
			{
				challenge.Complete();
			}
			BootWithBestScore(world, 25000);
			GUIScreen_Rank rank = WaitForRankScreenToFinish();
			Assert.Equal(0, rank.objectiveList.ElementCount);
			Assert.True(rank.noObjectivesObject.activeSelf);

			GameHost.Run("tap GUIScreen_Rank/noObjectivesChallengesButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubProfile>(3f), GameHost.Screens);
			Assert.True(GUIScreen.Get<GUIScreen_HubProfile>().challengesTab.tabButton.IsSelected);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// The best score on the current location, then a restart: the start routes to the rank screen.
	private static void BootWithBestScore(TestWorld world, int score)
	{
		SaveGameManager.AddLeaderboardEntry(Mission.Instance.MissionId, new SaveGameLeaderboardEntry(score, Difficulty.Easy));
		SaveGameManager.Save();
		world.Boot();
		Assert.True(world.RunUntilOpen<GUIScreen_Rank>(20f), GameHost.Screens);
	}

	private static GUIScreen_Rank WaitForRankScreenToFinish()
	{
		GUIScreen_Rank rank = GUIScreen.Get<GUIScreen_Rank>();
		Assert.True(GameHost.FramesUntil(() => rank.homeButtonTransition.IsShowing, 60 * 60), GameHost.Screens);
		return rank;
	}

	private static IObjective Objective(GUIScreen_Rank rank, int index)
	{
		return rank.objectiveList.GetElementAt<GUIElement_RankUpObjective>(index).Objective;
	}

	// Rank 2 gives 100 coins and a booster.
	private static void AssertRank2Rewards()
	{
		Assert.Equal(100, SaveGameManager.Coins);
		Assert.Equal(1, SaveGameManager.GetItem("booster_second_chance").Count);
	}
}
