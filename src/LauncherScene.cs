using UnityEngine;

/// <summary>
/// The intro played at launch behind the logo; done once it has played for its duration.
/// </summary>
public class LauncherScene : MonoBehaviour
{
	public float duration = 3f;

	private bool m_isAnimating;
	private float m_timer;

	public bool IsDone { get { return m_isAnimating && m_timer >= duration; } }

	public void StartAnimating()
	{
		gameObject.SetActive(true);
		m_isAnimating = true;
		m_timer = 0f;
	}

	void Update()
	{
		if (m_isAnimating)
		{
			m_timer += Time.deltaTime;
		}
	}
}
