// Stand-in for NGUI's UIPanel: keeps its alpha and clip offset. Its clip region is the screen,
// centred at clipOffset in the panel's own space. Draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float m_alpha = 1f;
	[SerializeField] Vector2 m_clipOffset;

	public override float alpha
	{
		get { return m_alpha; }
		set { m_alpha = Mathf.Clamp01(value); }
	}

	public Vector2 clipOffset
	{
		get { return m_clipOffset; }
		set { m_clipOffset = value; }
	}

	public float width { get { return Screen.width; } }
}
