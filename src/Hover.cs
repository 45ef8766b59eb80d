using UnityEngine;

/// <summary>
/// Bobs the transform around its starting local position on a sine wave, in real time.
/// </summary>
public class Hover : MonoBehaviour
{
	public Vector3 amplitude = new Vector3(0f, 0.1f, 0f);
	public float frequency = 0.5f;

	private Vector3 m_initialLocalPosition;

	//--- MonoBehaviour ---
	private void Awake()
	{
		m_initialLocalPosition = transform.localPosition;
	}

	private void Update()
	{
		float wave = Mathf.Sin(Time.realtimeSinceStartup * frequency * 2f * Mathf.PI);
		transform.localPosition = m_initialLocalPosition + amplitude * wave;
	}
}
