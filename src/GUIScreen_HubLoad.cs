/*
 * Keeps the camera at the mission start using the hub's camera settings. Once no transition is
 * running and a Location instance exists, it replaces the screen stack with the hub and title
 * screens and fades in.
 */
using UnityEngine;

public class GUIScreen_HubLoad : GUIScreen 
{
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		currentTarget.pos = Mission.Instance.StartPos;
		currentTarget.ApplySettings(GUIScreen.Get<GUIScreen_Hub>().cameraTargetSettings);

		return true;
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		if(!IsTransitioning && Location.Instance)
		{
			// Transition over to the Hub screen once the Location object is available
			GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_Hub>(), GUIScreen.Get<GUIScreen_Title>());
			Singleton<ScreenTransitionManager>.Instance.FadeIn();
		}
	}
}
