using System;
using UnityEngine;

/// <summary>
/// Framing for a camera target, apart from its position: the camera offset from the look-at point,
/// its rotation, where the point sits on screen (viewport centre) and the zoom.
/// </summary>
[Serializable]
public class CameraTargetSettings
{
	public Vector3 offset = new Vector3(0f, 0f, -20f);
	public Vector3 rotation;
	public Vector2 centre = new Vector2(0.5f, 0.5f);
	public float zoom = 1f;

	public void Copy(CameraTargetSettings other)
	{
		offset = other.offset;
		rotation = other.rotation;
		centre = other.centre;
		zoom = other.zoom;
	}

	public void LerpTo(CameraTargetSettings other, float t)
	{
		offset = Vector3.Lerp(offset, other.offset, t);
		rotation = Vector3.Lerp(rotation, other.rotation, t);
		centre = Vector2.Lerp(centre, other.centre, t);
		zoom = Mathf.Lerp(zoom, other.zoom, t);
	}
}
