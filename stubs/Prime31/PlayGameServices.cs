// Stand-in for Prime31's Google Play Game Services plug-in: sign-in answers with the local user
// named by the setting GOOGLE_PLAY_USER, or is cancelled without one. Achievements, scores and
// events are printed and reported as sent (achievements and scores fail while signed out); there
// are no quests. Results come on the next frame.
#pragma warning disable 0067 // events the plug-in would raise and this stand-in never does
using System;
using System.Collections.Generic;
using P31;
using UnityEngine;

namespace Prime31
{
	public enum GPGQuestState
	{
		Open,
	}

	public class GPGQuestMilestone
	{
		public string questId;
		public string questMilestoneId;
		public string rewardData;
	}

	public class GPGQuest
	{
		public string questId;
		public string name;
		public GPGQuestState stateEnum;
		public GPGQuestMilestone currentMilestone;
	}

	public class GPGPlayerInfo
	{
		public string playerId;
		public string name;
	}

	public static class GPGManager
	{
		public static event Action<string> authenticationSucceededEvent;
		public static event Action<string> authenticationFailedEvent;
		public static event Action userSignedOutEvent;
		public static event Action licenseCheckFailedEvent;
		public static event Action<string, bool> unlockAchievementSucceededEvent;
		public static event Action<string, string> unlockAchievementFailedEvent;
		public static event Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
		public static event Action<string, string> submitScoreFailedEvent;
		public static event Action<List<GPGQuest>> allQuestsLoadedEvent;
		public static event Action<GPGQuest> questListLauncherAcceptedQuestEvent;
		public static event Action<GPGQuest> questCompletedEvent;
		public static event Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;

		static GPGManager()
		{
			EngineLoop.Resetting += () =>
			{
				authenticationSucceededEvent = null; authenticationFailedEvent = null; userSignedOutEvent = null; licenseCheckFailedEvent = null;
				unlockAchievementSucceededEvent = null; unlockAchievementFailedEvent = null; submitScoreSucceededEvent = null; submitScoreFailedEvent = null;
				allQuestsLoadedEvent = null; questListLauncherAcceptedQuestEvent = null; questCompletedEvent = null; questClaimedRewardsForQuestMilestoneEvent = null;
			};
		}

		internal static void RaiseAuthenticationSucceeded(string userId) { if (authenticationSucceededEvent != null) authenticationSucceededEvent(userId); }
		internal static void RaiseAuthenticationFailed(string error) { if (authenticationFailedEvent != null) authenticationFailedEvent(error); }
		internal static void RaiseUnlockAchievementSucceeded(string id) { if (unlockAchievementSucceededEvent != null) unlockAchievementSucceededEvent(id, true); }
		internal static void RaiseSubmitScoreSucceeded(string id) { if (submitScoreSucceededEvent != null) submitScoreSucceededEvent(id, new Dictionary<string, object>()); }
		internal static void RaiseUnlockAchievementFailed(string id) { if (unlockAchievementFailedEvent != null) unlockAchievementFailedEvent(id, "not signed in"); }
		internal static void RaiseSubmitScoreFailed(string id) { if (submitScoreFailedEvent != null) submitScoreFailedEvent(id, "not signed in"); }
		internal static void RaiseAllQuestsLoaded() { if (allQuestsLoadedEvent != null) allQuestsLoadedEvent(new List<GPGQuest>()); }
	}

	public static class PlayGameServices
	{
		static string s_user;

		static PlayGameServices()
		{
			EngineLoop.Resetting += signOut;
		}

		public static bool isSignedIn()
		{
			return s_user != null;
		}

		public static void authenticate()
		{
			SignIn("CANCELED");
		}

		public static void attemptSilentAuthentication()
		{
			SignIn("SIGN_IN_REQUIRED");
		}

		public static void signOut()
		{
			s_user = null;
		}

		public static GPGPlayerInfo getLocalPlayerInfo()
		{
			return new GPGPlayerInfo
			{
				playerId = s_user != null ? Prime31StandIn.LocalId("g", s_user) : string.Empty,
				name = s_user ?? string.Empty,
			};
		}

		public static string getAuthToken(string scope)
		{
			return s_user != null ? Prime31StandIn.LocalId("gpgtoken-", s_user) : null;
		}

		public static void unlockAchievement(string achievementId, bool showsCompletionNotification)
		{
			if (s_user == null)
			{
				Prime31StandIn.Post(() => GPGManager.RaiseUnlockAchievementFailed(achievementId));
				return;
			}
			Debug.Log("[GPG] unlock achievement " + achievementId);
			Prime31StandIn.Post(() => GPGManager.RaiseUnlockAchievementSucceeded(achievementId));
		}

		public static void submitScore(string leaderboardId, long score, string scoreTag)
		{
			if (s_user == null)
			{
				Prime31StandIn.Post(() => GPGManager.RaiseSubmitScoreFailed(leaderboardId));
				return;
			}
			Debug.Log(string.Format("[GPG] submit score {0} to {1}", score, leaderboardId));
			Prime31StandIn.Post(() => GPGManager.RaiseSubmitScoreSucceeded(leaderboardId));
		}

		/// <summary>
		/// Only printed, even while signed out. Nothing is counted or reported back, as it would be
		/// with the plug-in.
		/// </summary>
		public static void incrementEvent(string eventId, int steps)
		{
			Debug.Log(string.Format("[GPG] increment event {0} by {1}", eventId, steps));
		}

		public static void loadAllQuests()
		{
			Prime31StandIn.Post(GPGManager.RaiseAllQuestsLoaded);
		}

		/// <summary>
		/// Only printed. questClaimedRewardsForQuestMilestoneEvent is never raised for it here.
		/// </summary>
		public static void claimQuestMilestone(string questId, string milestoneId)
		{
			Debug.Log(string.Format("[GPG] claim quest milestone {0}/{1}", questId, milestoneId));
		}

		public static void showAchievements() { Debug.Log("[GPG] show achievements"); }
		public static void showLeaderboards() { Debug.Log("[GPG] show leaderboards"); }
		public static void showLeaderboard(string leaderboardId) { Debug.Log("[GPG] show leaderboard " + leaderboardId); }
		public static void showQuestList() { Debug.Log("[GPG] show quests"); }
		public static void showStateChangedPopup(string questId) { Debug.Log("[GPG] quest changed " + questId); }

		/// <summary>
		/// Without a user, interactive sign-in fails with CANCELED, as if the player backed out,
		/// and silent sign-in fails with SIGN_IN_REQUIRED. These are the status names Google Play
		/// services uses for those cases.
		/// </summary>
		static void SignIn(string errorWithoutUser)
		{
			string user = Prime31StandIn.GooglePlayUser;
			Debug.Log("[GPG] sign in " + (user ?? "failed: no GOOGLE_PLAY_USER"));
			Prime31StandIn.Post(() =>
			{
				s_user = user;
				if (user != null)
					GPGManager.RaiseAuthenticationSucceeded(getLocalPlayerInfo().playerId);
				else
					GPGManager.RaiseAuthenticationFailed(errorWithoutUser);
			});
		}
	}
}
