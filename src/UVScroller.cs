using UnityEngine;

/// <summary>
/// Scrolls the renderer's main texture at a constant speed.
/// </summary>
public class UVScroller : MonoBehaviour
{
	public Vector2 speed = new Vector2(0.1f, 0f);

	private Renderer m_renderer;

	//--- MonoBehaviour ---
	private void Awake()
	{
		m_renderer = GetComponent<Renderer>();
	}

	private void Update()
	{
		m_renderer.material.mainTextureOffset += speed * Time.deltaTime;
	}
}
