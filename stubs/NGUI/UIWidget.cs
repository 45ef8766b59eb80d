// Stand-in for NGUI's UIWidget: a rectangle of the UI with its size, pivot, depth and colour.
// It keeps its values and draws nothing.
using UnityEngine;

public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	[SerializeField] Color m_color = Color.white;
	[SerializeField] Pivot m_pivot = Pivot.Center;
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

	public Pivot pivot
	{
		get { return m_pivot; }
		set { m_pivot = value; }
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

	public Vector2 localSize { get { return new Vector2(m_width, m_height); } }

	/// <summary>Where the pivot sits in the rectangle: (0,0) bottom left, (1,1) top right.</summary>
	public Vector2 pivotOffset
	{
		get
		{
			int column = (int)m_pivot % 3;
			int row = (int)m_pivot / 3;
			return new Vector2(column * 0.5f, 1f - row * 0.5f);
		}
	}

	/// <summary>Bottom left, top left, top right, bottom right, in the widget's own space.</summary>
	public Vector3[] localCorners
	{
		get
		{
			Vector2 offset = pivotOffset;
			float x0 = -offset.x * m_width;
			float y0 = -offset.y * m_height;
			float x1 = x0 + m_width;
			float y1 = y0 + m_height;
			return new Vector3[] { new Vector3(x0, y0), new Vector3(x0, y1), new Vector3(x1, y1), new Vector3(x1, y0) };
		}
	}

	public void SetDimensions(int w, int h)
	{
		m_width = w;
		m_height = h;
		OnResize();
	}

	public void MarkAsChanged() {}

	/// <summary>Size fields set directly (e.g. the label fitting its text) skip this.</summary>
	protected virtual void OnResize() {}

	protected void SetHeightSilently(int h)
	{
		m_height = h;
	}

	protected void SetWidthSilently(int w)
	{
		m_width = w;
	}
}
