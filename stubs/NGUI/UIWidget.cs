// Stand-in for NGUI's UIWidget: a rectangle of the UI with its size, depth and colour, centred on
// its object. It keeps its values and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	[SerializeField] Color m_color = Color.white;
	[SerializeField] int m_width = 100;
	[SerializeField] int m_height = 100;
	[SerializeField] int m_depth;

	public Color color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public override float alpha
	{
		get { return m_color.a; }
		set { m_color.a = value; }
	}

	public int width
	{
		get { return m_width; }
		set { m_width = value; OnResize(); }
	}

	public int height
	{
		get { return m_height; }
		set { m_height = value; OnResize(); }
	}

	public int depth
	{
		get { return m_depth; }
		set { m_depth = value; }
	}

	/// <summary>Bottom left, top left, top right, bottom right, in the widget's own space.</summary>
	public Vector3[] localCorners
	{
		get
		{
			float x = m_width * 0.5f;
			float y = m_height * 0.5f;
			return new Vector3[] { new Vector3(-x, -y), new Vector3(-x, y), new Vector3(x, y), new Vector3(x, -y) };
		}
	}

	/// <summary>Size fields set directly (e.g. the label fitting its text) skip this.</summary>
	protected virtual void OnResize() {}

	protected void SetHeightSilently(int h)
	{
		m_height = h;
	}
}
