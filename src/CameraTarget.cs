using UnityEngine;

/// <summary>
/// Where the main camera looks: the look-at point (pos) and its framing. Screens fill one in each
/// frame, MainCamera turns it into the camera transform.
/// </summary>
public class CameraTarget
{
	public Vector3 pos;
	public Vector3 offset = new Vector3(0f, 0f, -20f);
	public Vector3 rotation;
	public Vector2 centre = new Vector2(0.5f, 0.5f);
	public float zoom = 1f;

	public void Copy(CameraTarget other)
	{
		pos = other.pos;
		offset = other.offset;
		rotation = other.rotation;
		centre = other.centre;
		zoom = other.zoom;
	}

	public void ApplySettings(CameraTargetSettings settings)
	{
		offset = settings.offset;
		rotation = settings.rotation;
		centre = settings.centre;
		zoom = settings.zoom;
	}

	/// <summary>
	/// Moves from the current values toward the target by the eased progress of elapsed over
	/// duration; from elapsed = duration on it equals the target.
	/// </summary>
	public void EaseTo(CameraTarget target, GoEaseType easeType, float elapsed, float duration)
	{
		float t = GetEasedProgress(easeType, elapsed, duration);
		pos = Vector3.Lerp(pos, target.pos, t);
		offset = Vector3.Lerp(offset, target.offset, t);
		rotation = Vector3.Lerp(rotation, target.rotation, t);
		centre = Vector2.Lerp(centre, target.centre, t);
		zoom = Mathf.Lerp(zoom, target.zoom, t);
	}

	/// <summary>
	/// As EaseTo, for the framing only; the position is left alone.
	/// </summary>
	public void EaseToSettings(CameraTargetSettings settings, GoEaseType easeType, float elapsed, float duration = 1f)
	{
		float t = GetEasedProgress(easeType, elapsed, duration);
		offset = Vector3.Lerp(offset, settings.offset, t);
		rotation = Vector3.Lerp(rotation, settings.rotation, t);
		centre = Vector2.Lerp(centre, settings.centre, t);
		zoom = Mathf.Lerp(zoom, settings.zoom, t);
	}

	private static float GetEasedProgress(GoEaseType easeType, float elapsed, float duration)
	{
		if (duration <= 0f || elapsed >= duration)
		{
			return 1f;
		}
		GoTweenUtils.EaseFunc easeFunc = GoTweenUtils.easeFunctionForType(easeType);
		return easeFunc(Mathf.Max(0f, elapsed), 0f, 1f, duration);
	}
}
