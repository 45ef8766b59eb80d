using UnityEngine;

/// <summary>
/// A multiplayer mission to pick in the versus lobby, locked or not.
/// </summary>
public class GUIElement_HubNetLobbyMission : GUIElement_Base
{
	public GUIButton button;
	public UISprite iconSprite;
	public UILabel nameLabel;
	public GameObject lockedObject;

	private Mission_Multiplayer m_mission;

	public Mission_Multiplayer Mission
	{
		get { return m_mission; }
		set
		{
			m_mission = value;
			iconSprite.spriteName = m_mission.iconName;
			UpdateName();
		}
	}

	public bool IsLocked
	{
		set { lockedObject.SetActive(value); }
	}

	public void UpdateName()
	{
		GUIUtils.SetTerm(nameLabel, m_mission.displayName);
	}
}
