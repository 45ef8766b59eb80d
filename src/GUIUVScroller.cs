/*
 * Scrolls a UITexture's UV rectangle by speed per second, in unscaled time if chosen, wrapping
 * offsets back into 0 to 1.
 */
using UnityEngine;

public class GUIUVScroller : MonoBehaviour {

	private UITexture m_uiTexture;

	public Vector2 speed = new Vector2(1f,0f);
	public bool useRealTime = true;
	public bool wrap = true;

	private void OnEnable() {
		m_uiTexture = GetComponent<UITexture>();
	}

	private void Update() {
		if (!m_uiTexture)
			return;

		var dt = useRealTime ? Time.unscaledDeltaTime : Time.deltaTime;
		var uv = speed * dt;

		var r = m_uiTexture.uvRect;
		r.x += uv.x;
		r.y += uv.y;

		if (wrap) {
			// A loop rather than one step, so even a large per-frame offset wraps fully.
			while (r.x > 1f)
				--r.x;
			while (r.x < 0f)
				++r.x;

			while (r.y > 1f)
				--r.y;
			while (r.y < 0f)
				++r.y;
		}

		m_uiTexture.uvRect = r;
	}

}
