using UnityEngine;

/// <summary>
/// Wobbles the transform around its starting local rotation, in real time; MagnitudeScale scales
/// the wobble.
/// </summary>
public class HoverRotate : MonoBehaviour
{
	public Vector3 angles = new Vector3(2f, 3f, 1f);
	public float frequency = 0.3f;

	private Quaternion m_initialLocalRotation;

	public float MagnitudeScale
	{
		get;
		set;
	}

	//--- MonoBehaviour ---
	private void Awake()
	{
		m_initialLocalRotation = transform.localRotation;
		MagnitudeScale = 1f;
	}

	private void Update()
	{
		float phase = Time.realtimeSinceStartup * frequency * 2f * Mathf.PI;
		Vector3 wobble = new Vector3(angles.x * Mathf.Sin(phase), angles.y * Mathf.Sin(phase * 1.3f + 1f), angles.z * Mathf.Sin(phase * 0.7f + 2f));
		transform.localRotation = m_initialLocalRotation * Quaternion.Euler(wobble * MagnitudeScale);
	}
}
