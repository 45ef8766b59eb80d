/*
 * Sizes and places the attached camera's pixel rectangle to match this widget's on-screen bounds,
 * and recalculates it on every widget update, in the editor too.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class GUIViewport : UIWidget {
	protected override void OnUpdate() {
		base.OnUpdate();
		UpdateCameraRect();
	}

	void UpdateCameraRect() {
		Vector3 screenPos = UICamera.mainCamera.WorldToScreenPoint(transform.position);
		
		float pixelSizeAdjustment = UIRoot.GetPixelSizeAdjustment(gameObject);
		// Dividing by the pixel size adjustment turns UI units into screen pixels.
		float fWidth = this.width / pixelSizeAdjustment;
		float fHeight = this.height / pixelSizeAdjustment;

		Rect pixelRect = new Rect(screenPos.x - fWidth*0.5f, screenPos.y - fHeight*0.5f, fWidth, fHeight);
		GetComponent<Camera>().pixelRect = pixelRect;
	}
}
