/*
 * Title notification asking the player to link an online account. It shows only when at least one
 * account exists, the rank reaches minRankToShow, no account is linked and it has never been
 * clicked.
 */
using UnityEngine;

public class GUITitleNotification_Online : GUITitleNotification {

	public UISprite sprite;
	public int minRankToShow = 4;

	const string HasClickedOnlineNotificationKey = "clicked_online_notification";


	public override bool ShouldShow {
		get {
			if (OnlineAccount.Instances.Count == 0) {	// If no online accounts exist, then there is nothing to show (ie. the feature is disabled)
				return false;
			}


			var currRank = Singleton<RankManager>.Instance.CurrentRank;
			var hasClicked = PlayerPrefs.GetInt(HasClickedOnlineNotificationKey, 0) != 0;

			var allNotLinked = OnlineAccount.Instances.TrueForAll(a => !a.IsLinked);
			return currRank >= minRankToShow &&
					!hasClicked &&
					allNotLinked;
		}
	}

	protected override void OnShow()
	{
		// ShouldShow returns false for an empty list, so index 0 exists whenever it returned true.
		var onlineAccount = OnlineAccount.Instances[0];
		sprite.spriteName = onlineAccount.iconName;  
	}
	
	protected override void OnButtonClicked() {
		 
		var screen = GUIScreen.Get<GUIScreen_HubSettings>();
		screen.SetCurrentTab(screen.onlineSettingsTab);

		// Saved to PlayerPrefs, so the notification stays hidden after the first click in later
		// sessions too.
		PlayerPrefs.SetInt(HasClickedOnlineNotificationKey, 1);
	}
}
