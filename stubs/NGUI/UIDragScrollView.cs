// Stand-in for NGUI's UIDragScrollView: passes the presses and drags NGUI sends to its object on
// to the scroll view above it.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (!scrollView)
			scrollView = GetComponentInParent<UIScrollView>();
	}

	void OnPress(bool pressed)
	{
		if (scrollView && enabled)
			scrollView.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView && enabled)
			scrollView.Drag(delta);
	}
}
