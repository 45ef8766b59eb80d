// The profile's scene wiring: each tab's button and panel under its own name, the difficulty hints, the
// combo gauge's fill renderers, and the player's name and avatar editor (GUIPlayerName) on the profile
// tab; every such editor's name input wired to it as the inspector does.
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		private static void BuildProfile(GUIScreenManager manager)
		{
			GUIScreen_HubProfile profile = Screen<GUIScreen_HubProfile>(manager);
			ProfileTab(profile, profile.profileTab, "profile", "PROFILE_TITLE");
			ProfileTab(profile, profile.friendsTab, "friends", "FRIENDS_TITLE");
			ProfileTab(profile, profile.challengesTab, "challenges", "CHALLENGES_TITLE");
			profile.profileTab.difficultyHintTransitions = new GUITransition[] { NewTransition("difficultyHint", profile.profileTab.transition.transform) };
			profile.profileTab.hardDifficultyTransitions = new GUITransition[] { NewTransition("hardDifficultyBadge", profile.profileTab.transition.transform) };
			profile.profileTab.comboFillRenderers = new Renderer[3];
			for (int i = 0; i < profile.profileTab.comboFillRenderers.Length; i++)
			{
				profile.profileTab.comboFillRenderers[i] = Add<MeshRenderer>("comboFill" + i, profile.gameObject);
			}

			Add<GUIPlayerName>("playerName", profile.profileTab.transition.gameObject);
		}

		// After the placeholders: each player name editor (the profile's, the versus screen's) has toggle buttons and
		// its name input wired to it as the inspector does.
		private static void FinishPlayerNames(GameObject gui)
		{
			foreach (GUIPlayerName playerName in gui.GetComponentsInChildren<GUIPlayerName>(true))
			{
				playerName.avatarEditButton.toggleMode = GUIButton.ToggleMode.Toggle;
				playerName.nameEditButton.toggleMode = GUIButton.ToggleMode.Toggle;
				playerName.nameInput.gameObject.AddComponent<GUINameInputValidator>();
				playerName.nameInput.onChange.Add(new EventDelegate(playerName, "OnNameInputModified"));
				playerName.nameInput.onSubmit.Add(new EventDelegate(playerName, "OnNameInputSubmitted"));
				UIEventTrigger trigger = playerName.nameInput.gameObject.AddComponent<UIEventTrigger>();
				trigger.onSelect.Add(new EventDelegate(playerName, "OnNameInputSelected"));
				trigger.onDeselect.Add(new EventDelegate(playerName, "OnNameInputDeselected"));
			}
		}

		private static void ProfileTab(GUIScreen_HubProfile profile, GUIScreen_HubProfile.Tab tab, string name, string title)
		{
			tab.title = title;
			tab.tabButton = Add<GUIButton>(name + "TabButton", profile.gameObject);
			tab.transition = Dialog(profile, name + "Tab");
		}
	}
}
