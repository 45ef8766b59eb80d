// Stand-in for NGUI's UITable: places its children in rows of `columns` (one row when 0), each
// cell as large as the widgets under its child, rows going down (or up), with padding around.
using UnityEngine;

public class UITable : MonoBehaviour
{
	public enum Direction
	{
		Down,
		Up,
	}

	public int columns;
	public Direction direction = Direction.Down;
	public Vector2 padding = Vector2.zero;
	public bool hideInactive = true;
	public bool repositionNow;

	public void Reposition()
	{
		repositionNow = false;
		var children = new System.Collections.Generic.List<Transform>();
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!hideInactive || child.gameObject.activeSelf)
				children.Add(child);
		}

		int perRow = columns > 0 ? columns : Mathf.Max(1, children.Count);
		int rows = (children.Count + perRow - 1) / perRow;
		var mins = new Vector2[children.Count];
		var sizes = new Vector2[children.Count];
		var columnWidths = new float[perRow];
		var rowHeights = new float[rows];
		for (int i = 0; i < children.Count; i++)
		{
			Vector2 max;
			if (!NGUITools.CalculateRelativeBounds(children[i], children[i], true, out mins[i], out max))
				mins[i] = max = Vector2.zero;
			sizes[i] = max - mins[i];
			columnWidths[i % perRow] = Mathf.Max(columnWidths[i % perRow], sizes[i].x);
			rowHeights[i / perRow] = Mathf.Max(rowHeights[i / perRow], sizes[i].y);
		}

		float y = 0f;
		for (int row = 0; row < rows; row++)
		{
			float x = 0f;
			for (int column = 0; column < perRow && row * perRow + column < children.Count; column++)
			{
				int i = row * perRow + column;
				Transform child = children[i];
				// Top left of the child's widgets at the cell's top left (bottom left going up).
				float top = direction == Direction.Down ? -(y + padding.y) - (mins[i].y + sizes[i].y) : y + padding.y - mins[i].y;
				child.localPosition = new Vector3(x + padding.x - mins[i].x, top, child.localPosition.z);
				x += columnWidths[column] + padding.x * 2f;
			}
			y += rowHeights[row] + padding.y * 2f;
		}
	}

	void Start()
	{
		Reposition();
	}

	void Update()
	{
		if (repositionNow)
			Reposition();
	}
}
