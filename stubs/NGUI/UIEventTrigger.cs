// Stand-in for NGUI's UIEventTrigger: runs the callbacks wired in the scene when its object is
// selected or deselected.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onSelect = new List<EventDelegate>();
	public List<EventDelegate> onDeselect = new List<EventDelegate>();

	void OnSelect(bool selected)
	{
		EventDelegate.Execute(selected ? onSelect : onDeselect);
	}
}
