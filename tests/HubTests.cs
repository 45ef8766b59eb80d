/*
 * Checks the hub reached from the title. Every screen the hub links to opens on top of the title
 * and hub, and back returns from it. The hub hint appears after the title's delay. A screen
 * transition opens its target only after the caller has set it up.
 */
using Host;
using UnityEngine;
using Xunit;

public class HubTests
{
	[Fact]
	public void EachHubScreenOpensFromTheHubAndBackReturnsToTheTitle()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			GameHost.Run("tap GUIWorldHubAnchor/button");
			Assert.True(world.RunUntilOpen<GUIScreen_Hub>(2f), GameHost.Screens);
			Assert.Equal(Vector3.one, Title.Instance.pivot.localScale);

			// Each link must open its screen as the current one within 120 frames, on a stack of
			// exactly title, hub and that screen, with the hub background showing. Back must then
			// return to the hub within three seconds.
			foreach (GUIScreen_Hub.Link link in GUIScreen.Get<GUIScreen_Hub>().links)
			{
				GameHost.Run("tap GUIScreen_Hub/" + link.button.name);
				Assert.True(GameHost.FramesUntil(() => GUIScreenManager.CurrentScreen == link.screen && link.screen.IsOpen, 120), GameHost.Screens);
				Assert.Equal(new GUIScreen[] { GUIScreen.Get<GUIScreen_Title>(), GUIScreen.Get<GUIScreen_Hub>(), link.screen }, GUIScreenManager.ScreenStack);
				Assert.True(GUIPiece.Get<GUIPiece_HubScreenBackground>().IsShowing);
				GameHost.Frames(30);
				GameHost.Run("back");
				// The message names the linked screen, so a failure shows which one did not
				// return.
				Assert.True(world.RunUntilOpen<GUIScreen_Hub>(3f), link.screen.name + ": " + GameHost.Screens);
			}

			// Back from the hub returns to the title alone, with the hub background hidden.
			GameHost.Run("back");
			Assert.True(world.RunUntilOpen<GUIScreen_Title>(2f), GameHost.Screens);
			Assert.Single(GUIScreenManager.ScreenStack);
			Assert.False(GUIPiece.Get<GUIPiece_HubScreenBackground>().IsShowing);
			Assert.Equal(0, EngineLoop.ErrorCount);
		}
	}

	[Fact]
	public void TheHubHintShowsOnTheTitleAfterItsDelay()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			GameObject hint = GUIWorldHubAnchor.Instance.hint;
			// One frame in, the hint is still hidden.
			GameHost.Frames(1);
			Assert.False(hint.activeSelf);

			// The delay in seconds times 60 frames, plus two: a delay of 5 seconds waits 302
			// frames.
			GameHost.Frames((int)(GUIScreen.Get<GUIScreen_Title>().hubHintShowDelay * 60f) + 2);
			Assert.True(hint.activeSelf);
		}
	}

	// A caller may set up the target just after TransitionTo: the target opens later, with it.
	[Fact]
	public void TransitionToOpensTheTargetAfterTheCallerHasSetItUp()
	{
		using (TestWorld world = new TestWorld())
		{
			world.BootToTitle();
			GUIScreen_HubMainMissions map = GUIScreen.Get<GUIScreen_HubMainMissions>();
			Mission mountain = MissionManager.Instance.mainMissions[0];
			// Marking the map intro as shown lets the map open straight onto a location.
			SaveGameManager.SetProperty(GUIScreen_HubMainMissions.ShownIntroKey, 1);

			Assert.True(GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(map, "map"));
			// A second transition asked for while the first is pending is refused.
			Assert.False(GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_HubShop>(), "shop"));
			// The mission is selected after TransitionTo has returned; the opened map must still
			// show it.
			map.SelectMission(mountain);

			Assert.True(world.RunUntilOpen<GUIScreen_HubMainMissions>(2f), GameHost.Screens);
			Assert.True(GameHost.FramesUntil(() => map.infoTab.transition.IsShown, 300));
			Assert.Equal(mountain.displayName, map.missionNameLabel.text);
		}
	}
}
