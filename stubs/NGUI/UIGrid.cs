// Stand-in for NGUI's UIGrid: places its children in fixed-size cells, in child order, across
// (Horizontal) or down (Vertical), starting a new line after maxPerLine when that is set.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	public enum Arrangement
	{
		Horizontal,
		Vertical,
	}

	public Arrangement arrangement = Arrangement.Horizontal;
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool hideInactive = true;
	public bool repositionNow;

	public void Reposition()
	{
		repositionNow = false;
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (hideInactive && !child.gameObject.activeSelf)
				continue;

			int along = maxPerLine > 0 ? index % maxPerLine : index;
			int line = maxPerLine > 0 ? index / maxPerLine : 0;
			float z = child.localPosition.z;
			child.localPosition = arrangement == Arrangement.Horizontal
				? new Vector3(along * cellWidth, -line * cellHeight, z)
				: new Vector3(line * cellWidth, -along * cellHeight, z);
			index++;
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
