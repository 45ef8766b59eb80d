using UnityEngine;
using System;

/// <summary>
/// The world hub over the title: the camera moves to the hub and its links lead to the hub
/// screens. Back returns to the title.
/// </summary>
public class GUIScreen_Hub : GUIScreen
{
	[Serializable]
	public class Link
	{
		public GUIButton button;
		public GUIScreen screen;
		public string backgroundName;
		// The ad zone the gift screen plays its video for, as the title's gift notification sets it.
		public string zoneId;
	}

	public Link[] links;

	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	public GoEaseType cameraEaseType = GoEaseType.CubicOut;
	public float cameraEaseDuration = 0.5f;

	//--- Methods ---
	/// <summary>
	/// Opens the hub over the title, and the sub-screen over the hub when there is one.
	/// </summary>
	public void TransitionFromTitle(GUIScreen subScreen, string backgroundName)
	{
		GUIScreenManager.SetScreens(this, GUIScreen.Get<GUIScreen_Title>());
		if (subScreen)
		{
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(subScreen, backgroundName);
		}
	}

	private void OnLinkClicked(GUIButton button)
	{
		Link link = Array.Find(links, l => l.button == button);
		if (link.screen is GUIScreen_HubGift)
		{
			((GUIScreen_HubGift)link.screen).SetZoneId(link.zoneId);
		}
		GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(link.screen, link.backgroundName);
	}

	//--- GUIScreen ---
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, Mathf.Max(0.1f, cameraEaseDuration));
		return true;
	}

	public override void OnOpening()
	{
		base.OnOpening();

		foreach (Link link in links)
		{
			link.button.Clicked += OnLinkClicked;
		}
	}

	public override void OnClosing()
	{
		base.OnClosing();

		foreach (Link link in links)
		{
			link.button.Clicked -= OnLinkClicked;
		}
	}

	public override bool OnBack()
	{
		return GUIScreenManager.PopScreen();
	}
}
