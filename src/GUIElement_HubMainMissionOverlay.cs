using UnityEngine;

/// <summary>
/// A location's marker over the world map in the map intro, kept over the location's node as the
/// map camera moves; its button picks the location.
/// </summary>
public class GUIElement_HubMainMissionOverlay : GUIElement_Base
{
	public GUIButton button;
	public GUITransition transition;
	public UISprite iconSprite;
	public UILabel nameLabel;

	private Mission m_mission;
	private Transform m_locationNode;
	private Camera m_projectionCamera;

	public Mission Mission { get { return m_mission; } }

	public void Setup(Mission mission, Transform locationNode, Camera projectionCamera)
	{
		m_mission = mission;
		m_locationNode = locationNode;
		m_projectionCamera = projectionCamera;

		iconSprite.spriteName = mission.iconName;
		GUIUtils.SetTerm(nameLabel, mission.displayName);
		UpdatePosition();
		transition.Show();
	}

	private void UpdatePosition()
	{
		if (!m_locationNode || !m_projectionCamera || !UICamera.mainCamera)
		{
			return;
		}

		Vector3 viewportPos = m_projectionCamera.WorldToViewportPoint(m_locationNode.position);
		Vector3 worldPos = UICamera.mainCamera.ViewportToWorldPoint(viewportPos);
		transform.position = new Vector3(worldPos.x, worldPos.y, transform.position.z);
	}

	void LateUpdate()
	{
		UpdatePosition();
	}
}
