using Host;
using UnityEngine;
using Xunit;

// The rank screen, reached by a restart on a save with a new best score.
public class RankTests
{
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
			// Three medals: rank 1's three stars.
			string output = TestWorld.Capture(() =>
			{
				world.BootToTitle();
				BootWithBestScore(world, 25000);
				WaitForRankScreenToFinish();
			});
			Assert.Equal(2, RankManager.Instance.CurrentRank);
			Assert.Equal(0, RankManager.Instance.StarsForCurrentRank);
			Assert.Single(output.Split('\n'), line => line.Trim() == "Analytics event rank_up rank=Rank02");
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

			GameHost.Run("tap GUIScreen_Rank/noObjectivesObject/noObjectivesHelpObject/noObjectivesChallengesButton");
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

	internal static GUIScreen_Rank WaitForRankScreenToFinish()
	{
		GUIScreen_Rank rank = GUIScreen.Get<GUIScreen_Rank>();
		Assert.True(GameHost.FramesUntil(() => rank.homeButtonTransition.IsShowing, 60 * 60), GameHost.Screens);
		return rank;
	}

	// Rank 2 gives 100 coins and a booster.
	private static void AssertRank2Rewards()
	{
		Assert.Equal(100, SaveGameManager.Coins);
		Assert.Equal(1, SaveGameManager.GetItem("booster_second_chance").Count);
	}
}
