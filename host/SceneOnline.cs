// The online accounts: Facebook and Google Play Games over their sign-in stand-ins, Play Games with the
// achievements and the platform leaderboard; the settings screen's tabs with the accounts.
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		/// <summary>
		/// A new process starts without the accounts and listeners of the world before (tests run several worlds in
		/// one process).
		/// </summary>
		private static void ClearOnlineStatics()
		{
			OnlineAccount.Instances.Clear();
			OnlineAccount.Linked = null;
			OnlineAccount.Unlinked = null;
			Mission.Finished = null;
			Mission.MissionStarted = null;
			RankManager.Loaded = null;
		}

		private static void BuildAccounts(GameObject online)
		{
			NewAccount<OnlineAccount_Facebook>(online, "facebook", "Facebook");
			OnlineAccount_GooglePlayGames playGames = NewAccount<OnlineAccount_GooglePlayGames>(online, "google_play", "Google Play Games");

			OnlineAchievement_AttainRank rank = NewData<OnlineAchievement_AttainRank>("achievement_rank_2");
			rank.requiredRank = 2;
			OnlineAchievement_PlayMission play = NewData<OnlineAchievement_PlayMission>("achievement_play_mountain");
			play.mission = s_data.transform.Find("mission_mountain").GetComponent<Mission>();
			OnlineAchievement_UnlockedItemCount unlocked = NewData<OnlineAchievement_UnlockedItemCount>("achievement_unlock_costumes");
			unlocked.itemSetName = "costume";
			OnlineAchievement_UsedItemCount used = NewData<OnlineAchievement_UsedItemCount>("achievement_use_equipment");
			used.itemSetName = "equipment";
			used.total = 2;
			playGames.achievements = new OnlineAchievementWithId[]
			{
				new OnlineAchievementWithId { id = "ACH_RANK_2", achievement = rank },
				new OnlineAchievementWithId { id = "ACH_PLAY_MOUNTAIN", achievement = play },
				new OnlineAchievementWithId { id = "ACH_UNLOCK_COSTUMES", achievement = unlocked },
				new OnlineAchievementWithId { id = "ACH_USE_EQUIPMENT", achievement = used },
			};
			playGames.leaderboards = new OnlineAccountLeaderboard[]
			{
				new OnlineAccountLeaderboard { missionId = "mission_mountain", leaderboardId = "LB_MOUNTAIN" },
			};
		}

		// The online notification (SceneHub.cs) shows from the first rank: the scene has fewer ranks than the game.
		// The settings' tabs: a button each, and a panel each, the online one with the accounts (FinishOnlineGui).
		private static void BuildOnlineGui(GUIScreenManager manager)
		{
			Screen<GUIScreen_Title>(manager).GetComponentInChildren<GUITitleNotification_Online>(true).minRankToShow = 1;
			GUIScreen_HubSettings settings = Screen<GUIScreen_HubSettings>(manager);
			settings.generalSettingsTab = SettingsTab(settings, "general", "SETTINGS_GENERAL_TITLE");
			settings.onlineSettingsTab = SettingsTab(settings, "online", "SETTINGS_ONLINE_TITLE");
		}

		private static void FinishOnlineGui(GameObject gui)
		{
			GUIScreen_HubSettings settings = gui.GetComponentInChildren<GUIScreen_HubSettings>(true);
			settings.accountsList.transform.SetParent(settings.onlineSettingsTab.transition.transform, false);
		}

		private static GUIScreen_HubSettings.Tab SettingsTab(GUIScreen_HubSettings settings, string name, string title)
		{
			return new GUIScreen_HubSettings.Tab { title = title, button = Add<GUIButton>(name + "TabButton", settings.gameObject), transition = Dialog(settings, name + "Tab") };
		}

		private static T NewAccount<T>(GameObject online, string accountType, string displayName) where T : OnlineAccount
		{
			T account = Add<T>(typeof(T).Name, online);
			account.accountType = accountType;
			account.displayName = displayName;
			account.iconName = "icon_account_" + accountType;
			return account;
		}
	}
}
