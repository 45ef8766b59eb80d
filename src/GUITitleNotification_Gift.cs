/*
 * Title notification for a gift ad, shown once the rank reaches minRankToShow and an ad is
 * available for zoneId; clicking opens the gift screen for that zone.
 */
using UnityEngine;

public class GUITitleNotification_Gift : GUITitleNotification {

	public int minRankToShow = 2;
	public string zoneId = "cabin";

	public override bool ShouldShow { get { 
			return Singleton<RankManager>.Instance.CurrentRank >= minRankToShow &&
				Singleton<GiftManager>.Instance.IsGiftAdAvailable(zoneId);
		} }
	protected override void OnShow()
	{
	}
	protected override void OnButtonClicked() {
		GUIScreen.Get<GUIScreen_HubGift>().SetZoneId(zoneId);
		GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_HubGift>(), "gift", false, true);
	}
}
