// Versus: the multiplayer missions with their challenge rounds, the lobby's and the help's panels, the lobby's
// texts and poke lines, a speech bubble on each lobby player, the match's power-up, and NetManager's texts for each
// way a connection ends.
using System.Collections.Generic;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		private static readonly NetDisconnectReason[] s_disconnectReasons =
		{
			NetDisconnectReason.ConnectionFailed, NetDisconnectReason.ConnectionLost, NetDisconnectReason.ServerShutdown,
			NetDisconnectReason.WrongVersion, NetDisconnectReason.PlayerIDTaken,
		};

		// Challenge attack on the mountain (free) and in the forest (locked until the collection is had).
		private static List<Mission_Multiplayer> NewVersusMissions(Item_Collection unlockCollection)
		{
			Mission_MultiplayerChallengeAttack mountain = NewMission<Mission_MultiplayerChallengeAttack>("versus_mountain", "Location_Mountain", 0);
			Mission_MultiplayerChallengeAttack forest = NewMission<Mission_MultiplayerChallengeAttack>("versus_forest", "Location_Forest", 0);
			forest.requirements.item = unlockCollection;
			forest.collections = new Item_Collection[] { unlockCollection };
			foreach (Mission_MultiplayerChallengeAttack mission in new Mission_MultiplayerChallengeAttack[] { mountain, forest })
			{
				string prefix = mission.name + "_";
				mission.challenges.Add(NewChallenge(prefix + "distance_100", Challenge.Requirement.Distance, 100));
				mission.challenges.Add(NewChallenge(prefix + "coins_3", Challenge.Requirement.Coins, 3));
				mission.challenges.Add(NewChallenge(prefix + "tricks_2", Challenge.Requirement.Tricks, 2));
				mission.finalChallenge = NewChallenge(prefix + "survive_10", Challenge.Requirement.Time, 10);
				mission.challenges.Add(mission.finalChallenge);
				foreach (Challenge challenge in mission.challenges)
				{
					challenge.multiplayerRequirements.activeDuration = 20f;
				}
			}
			return new List<Mission_Multiplayer> { mountain, forest };
		}

		// The main panel (the name editor, shown while discovering), the lobby's and the help's, which the versus
		// screen shows as lists of transitions.
		private static void BuildVersus(GUIScreenManager manager)
		{
			GUIScreen_HubVersus versus = Screen<GUIScreen_HubVersus>(manager);
			versus.mainTransitions = new GUITransition[] { Dialog(versus, "main") };
			versus.lobbyTransitions = new GUITransition[] { Dialog(versus, "lobby") };
			versus.helpTransitions = new GUITransition[] { Dialog(versus, "help") };
		}

		private static void FinishVersus(GameObject gui)
		{
			GUIScreen_HubVersus versus = gui.GetComponentInChildren<GUIScreen_HubVersus>(true);
			versus.popupTextFailedToHost = new GUIScreen_HubVersus.PopupText { title = "MP_FAILED_TO_HOST_TITLE", message = "MP_FAILED_TO_HOST" };
			versus.popupTextFailedToJoin = new GUIScreen_HubVersus.PopupText { title = "MP_FAILED_TO_JOIN_TITLE", message = "MP_FAILED_TO_JOIN" };
			versus.speechOnPokeSelf.speechTerms = new string[] { "MP_SPEECH_POKE_SELF" };
			versus.speechOnPokePlayer.speechTerms = new string[] { "MP_SPEECH_POKE_PLAYER" };
			versus.playerList.elementPrefab.AddComponent<GUISpeechBubble>();
			Placeholders.Fill(versus.playerList.elementPrefab);

			Powerup snowball = NewData<Powerup>("powerup_snowball");
			snowball.displayName = "POWERUP_SNOWBALL";
			snowball.iconName = "icon_powerup_snowball";
			Object.FindObjectOfType<PowerupManager>().powerups = new Powerup[] { snowball };

			NetManager net = Object.FindObjectOfType<NetManager>();
			net.popupStringsOnDisconnect = new NetManager.DisconnectedPopupData[s_disconnectReasons.Length];
			for (int i = 0; i < s_disconnectReasons.Length; i++)
			{
				string term = "MP_" + s_disconnectReasons[i].ToString().ToUpperInvariant();
				net.popupStringsOnDisconnect[i] = new NetManager.DisconnectedPopupData { title = term + "_TITLE", disconnectReason = s_disconnectReasons[i], messages = new string[] { term } };
			}
		}
	}
}
