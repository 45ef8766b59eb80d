// Stand-in for NGUI's UISprite: keeps the sprite's name and fill amount; draws nothing.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] string m_spriteName = "";
	[SerializeField] float m_fillAmount = 1f;

	public string spriteName
	{
		get { return m_spriteName; }
		set { m_spriteName = value; }
	}

	public float fillAmount
	{
		get { return m_fillAmount; }
		set { m_fillAmount = Mathf.Clamp01(value); }
	}
}
