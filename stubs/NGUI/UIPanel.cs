// Stand-in for NGUI's UIPanel: keeps its alpha, depth and clip region. The clip region's centre is
// baseClipRegion's x,y moved by clipOffset, its size baseClipRegion's z,w (the screen without
// clipping). Draws nothing.
using UnityEngine;

public class UIPanel : UIRect
{
	[SerializeField] float m_alpha = 1f;
	[SerializeField] Vector2 m_clipOffset;
	[SerializeField] Vector4 m_clipRegion;

	public int depth;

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

	public Vector4 baseClipRegion
	{
		get { return m_clipRegion; }
		set { m_clipRegion = value; }
	}

	public float width { get { return m_clipRegion.z > 0f ? m_clipRegion.z : Screen.width; } }

	public float height { get { return m_clipRegion.w > 0f ? m_clipRegion.w : Screen.height; } }

	/// <summary>The clip region's centre in the panel's own space.</summary>
	internal Vector2 ClipCenter { get { return new Vector2(m_clipRegion.x + m_clipOffset.x, m_clipRegion.y + m_clipOffset.y); } }
}
