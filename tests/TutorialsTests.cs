using Host;
using UnityEngine;
using Xunit;

public class TutorialsTests
{
	[Fact]
	public void ANewSaveChoosesCostumeAndEquipmentThenBeginsTheFirstRun()
	{
		using (TestWorld world = new TestWorld())
		{
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Tutorials>(20f), GameHost.Screens);
			GUIScreen_Tutorials tutorials = GUIScreen.Get<GUIScreen_Tutorials>();
			TapOnPage("tutorial_intro_1", "nextButtonTransition/nextButton");
			WaitForPage("tutorial_intro_2");
			GameHost.Frames(30);
			foreach (string line in new string[] { "touch GUIScreen_Tutorials/pageTouchInteraction", "frames 2", "move -200 0", "frames 1", "untouch" })
			{
				GameHost.Run(line);
			}
			TapOnPage("tutorial_intro_3", "continueButtonTransition/continueButton");

			Assert.True(GameHost.FramesUntil(() => tutorials.chooseCostumeTransition.IsShowing, 120));
			GameHost.Run("tap GUIScreen_Tutorials/chooseCostumeTransition/femaleButton");
			Assert.True(GameHost.FramesUntil(() => tutorials.chooseEquipmentTransition.IsShowing, 120));
			GameHost.Run("tap GUIScreen_Tutorials/chooseEquipmentTransition/skisButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Game>(10f), GameHost.Screens);
			AssertFirstRunChoices();
			Assert.Equal("COSTUME_FEMALE", SaveGameManager.LocalPlayerName);

			// The intro was kept as shown: the next start goes to the title.
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			Assert.True(tutorials.HasShownIntro);
			AssertFirstRunChoices();
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void NewPageSetsShowOnceAndASetPassedUnseenIsSkipped()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// Rank 3: the boosters set is new, the map set (up to rank 2) was passed unseen.
			FinaliseStars(7);
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Tutorials>(20f), GameHost.Screens);
			TapOnPage("tutorial_boosters_1", "nextButtonTransition/nextButton");
			TapOnPage("tutorial_boosters_2", "prevButtonTransition/prevButton");
			TapOnPage("tutorial_boosters_1", "nextButtonTransition/nextButton");
			TapOnPage("tutorial_boosters_2", "continueButtonTransition/continueButton");
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(10f), GameHost.Screens);
			Assert.Empty(TutorialManager.Instance.GetPageSetsToShow());

			// The title's synchronisation with the server saves.
			GameHost.Frames(60);
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(20f), GameHost.Screens);
			Assert.DoesNotContain(GUIScreen.Get<GUIScreen_Tutorials>(), GUIScreenManager.ScreenStack);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheMapLinkPreselectsALockedAffordableLocationAndThePagesGoOnAfterIt()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			// Rank 2 and enough coins for the forest, already seen: the map would otherwise open on the current location.
			FinaliseStars(3);
			SaveGameManager.AddCoins(600, "");
			ItemManager.Instance.FindItem("mission_forest").IsNew = false;
			SaveGameManager.SetProperty(GUIScreen_HubMainMissions.ShownIntroKey, 1);
			SaveGameManager.Save();
			world.Boot();
			Assert.True(world.RunUntilOpen<GUIScreen_Tutorials>(20f), GameHost.Screens);
			TapOnPage("tutorial_map_1", "pageButton");
			Assert.True(world.RunUntilOpen<GUIScreen_HubMainMissions>(3f), GameHost.Screens);
			GUIScreen_HubMainMissions map = GUIScreen.Get<GUIScreen_HubMainMissions>();
			Assert.True(GameHost.FramesUntil(() => map.tabTransitions[0].IsShown, 300));
			Assert.Equal("MISSION_FOREST", map.missionNameLabel.text);

			// Back on the tutorials, the pages go on from the link's page: it was the last, so the set ends.
			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(10f), GameHost.Screens);
			Assert.Empty(TutorialManager.Instance.GetPageSetsToShow());
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	// Waits for the page to show its buttons, then taps one of them.
	private static void TapOnPage(string texture, string button)
	{
		WaitForPage(texture);
		GameHost.Run("tap GUIScreen_Tutorials/" + button);
	}

	private static void WaitForPage(string texture)
	{
		GUIScreen_Tutorials tutorials = GUIScreen.Get<GUIScreen_Tutorials>();
		Assert.True(GameHost.FramesUntil(() => tutorials.pageTextureLoader.TextureName == texture && (tutorials.nextButtonTransition.IsShowing || tutorials.continueButtonTransition.IsShowing), 300), tutorials.pageTextureLoader.TextureName);
	}

	// Stars from the first objectives, and what they unlock, finalised and saved: the rank they reach is rebuilt at
	// the next start, with nothing left for the rank screen.
	private static void FinaliseStars(int stars)
	{
		foreach (IObjective objective in ChallengeManager.Instance.GetAllObjectives())
		{
			if (stars > 0 && objective.RewardStars > 0)
			{
				objective.IsFinalised = true;
				stars -= objective.RewardStars;
			}
		}
		ChallengeManager.Instance.GetAllUnfinalisedObjectives().ForEach(o => o.IsFinalised = true);
		SaveGameManager.Save();
	}

	private static void AssertFirstRunChoices()
	{
		Assert.Equal("costume_female", ItemManager.Instance.GetItemSet("costume").EquippedItem.name);
		Assert.Equal("avatar_female", ItemManager.Instance.GetItemSet("avatar").EquippedItem.name);
		Assert.Equal("skis", ItemManager.Instance.GetItemSet("equipment").EquippedItem.name);
	}
}
