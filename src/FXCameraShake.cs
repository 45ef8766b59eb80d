using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shakes the main camera while enabled; the shake fades out with distance from the camera's
/// look-at point.
/// </summary>
public class FXCameraShake : MonoBehaviour
{
	public float amplitude = 0.3f;
	public float frequency = 15f;
	public float range = 50f;

	private static List<FXCameraShake> s_activeShakes = new List<FXCameraShake>();

	/// <summary>
	/// Sum of every enabled shake at the given look-at point.
	/// </summary>
	public static Vector3 GetShakeOffset(Vector3 lookAtPos)
	{
		Vector3 offset = Vector3.zero;
		float time = Time.time;
		for (int i = 0; i < s_activeShakes.Count; i++)
		{
			FXCameraShake shake = s_activeShakes[i];
			float distance = Vector3.Distance(shake.transform.position, lookAtPos);
			float strength = shake.amplitude * (1f - Mathf.Clamp01(distance / shake.range));
			float phase = time * shake.frequency;
			offset += new Vector3(Mathf.Sin(phase * 1.3f), Mathf.Sin(phase * 1.7f + 1f), 0f) * strength;
		}
		return offset;
	}

	//--- MonoBehaviour ---
	private void OnEnable()
	{
		s_activeShakes.Add(this);
	}

	private void OnDisable()
	{
		s_activeShakes.Remove(this);
	}
}
