// Stand-in for NGUI's UIEventTrigger: runs the callbacks wired in the scene when NGUI's messages
// reach its object.
using System.Collections.Generic;
using UnityEngine;

public class UIEventTrigger : MonoBehaviour
{
	public static UIEventTrigger current;

	public List<EventDelegate> onPress = new List<EventDelegate>();
	public List<EventDelegate> onRelease = new List<EventDelegate>();
	public List<EventDelegate> onSelect = new List<EventDelegate>();
	public List<EventDelegate> onDeselect = new List<EventDelegate>();
	public List<EventDelegate> onClick = new List<EventDelegate>();

	void OnPress(bool pressed)
	{
		Fire(pressed ? onPress : onRelease);
	}

	void OnSelect(bool selected)
	{
		Fire(selected ? onSelect : onDeselect);
	}

	void OnClick()
	{
		Fire(onClick);
	}

	void Fire(List<EventDelegate> list)
	{
		if (current != null)
			return;
		current = this;
		try
		{
			EventDelegate.Execute(list);
		}
		finally
		{
			current = null;
		}
	}
}
