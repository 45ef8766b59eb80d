// Stand-in for NGUI's UIGrid: places its active children across in fixed-size cells, in child
// order.
using UnityEngine;

public class UIGrid : MonoBehaviour
{
	const float CellWidth = 200f;

	public void Reposition()
	{
		int index = 0;
		for (int i = 0; i < transform.childCount; i++)
		{
			Transform child = transform.GetChild(i);
			if (!child.gameObject.activeSelf)
				continue;
			child.localPosition = new Vector3(index * CellWidth, 0f, child.localPosition.z);
			index++;
		}
	}
}
