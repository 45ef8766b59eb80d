// Stand-in for NGUI's UIRect: the base of widgets and panels. Keeps alpha; anchors are drawing
// layout, which nothing does here, so updating them changes nothing.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }

	public virtual void Invalidate(bool includeChildren) {}

	public void ParentHasChanged() {}

	public void UpdateAnchors() {}

	public void ResetAndUpdateAnchors() {}

	protected virtual void OnUpdate() {}

	void Update()
	{
		OnUpdate();
	}
}
