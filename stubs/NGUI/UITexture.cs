// Stand-in for NGUI's UITexture: keeps its texture and UV rectangle; draws nothing.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture m_texture;
	[SerializeField] Rect m_uvRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get { return m_texture; }
		set { m_texture = value; }
	}

	public Rect uvRect
	{
		get { return m_uvRect; }
		set { m_uvRect = value; }
	}
}
