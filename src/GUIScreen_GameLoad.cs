using UnityEngine;

/// <summary>
/// Shown while a run's location loads; the camera waits at the start.
/// </summary>
public class GUIScreen_GameLoad : GUIScreen
{
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		if (!Location.Instance)
		{
			return false;
		}

		currentTarget.pos = Mission.Instance.StartPos;
		currentTarget.ApplySettings(Location.Instance.environmentSettings.cameraSettings.loading);
		return true;
	}

	public override bool OnBack()
	{
		return true;
	}
}
