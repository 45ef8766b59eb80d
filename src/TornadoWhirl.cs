using UnityEngine;

/// <summary>
/// A ring of wind that climbs a tornado's cone along its spine, sized to the spine, spinning as it
/// goes; done when it reaches the top.
/// </summary>
public class TornadoWhirl : MonoBehaviour
{
	public float duration = 1f;
	public float scale = 1f;
	public float rotationSpeed = 360f;

	private float m_time;

	/// <summary>
	/// Returns false once the whirl has reached the top.
	/// </summary>
	public bool UpdateAnimation(Tornado tornado)
	{
		m_time += Time.deltaTime;
		float progress = m_time / duration;

		Vector3 position;
		float size;
		tornado.GetSpineLocalPositionAndSize(progress, out position, out size);
		transform.localPosition = position;
		transform.localScale = Vector3.one * size * scale;
		transform.localRotation *= Quaternion.Euler(0f, rotationSpeed * Time.deltaTime, 0f);

		return progress < 1f;
	}

	//--- MonoBehaviour ---
	private void OnEnable()
	{
		m_time = 0f;
	}
}
