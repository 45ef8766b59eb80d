/*
 * Title notification for the mission manager's next discounted or new mission; clicking opens the
 * missions map with that mission selected.
 */
using UnityEngine;

public class GUITitleNotification_Mission : GUITitleNotification {

	public UISprite itemSprite;
	public GameObject newObject;
	public GameObject discountedObject;

	Mission m_mission;

	/// <summary>
	/// Caches the mission for OnShow and the click handler, so this must be read before Show.
	/// </summary>
	public override bool ShouldShow { get { 
			m_mission = GetDiscountedOrNewMission();
			return m_mission != null; 
		} }

	protected override void OnShow()
	{
		if (m_mission) {
			itemSprite.spriteName = m_mission.iconName;

			bool isDiscounted = m_mission.IsDiscounted;
			discountedObject.SetActive(isDiscounted);
			// Discount wins over new, so only one badge shows at a time.
			newObject.SetActive(!isDiscounted);
		} else {
			transition.Hide();
		}
	}
	
	protected override void OnButtonClicked() {
		var missions = GUIScreen.Get<GUIScreen_HubMainMissions>();
		GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(missions, "map", false, false);
		missions.SelectMission(m_mission);
	}
	
	private Mission GetDiscountedOrNewMission() {
		return Singleton<MissionManager>.Instance.NextDiscountedOrNewMission;
	}
}
