/*
 * Extension methods that run GUITransition operations across an array. The timed ones return the
 * longest single duration, which is how long a caller must wait for the whole group. An empty
 * array gives 0, and AreAllHidden returns true for it.
 */
using UnityEngine;

public static class GUITransitionUtils {
	
	public static bool AreAnyShowing(this GUITransition[] transitions) {
		for (int i = 0; i < transitions.Length; i++) {
			if (transitions[i].IsShowing)
				return true;
		}
		return false;
	}
	
	public static bool AreAllHidden(this GUITransition[] transitions) {
		for (int i = 0; i < transitions.Length; i++) {
			if (!transitions[i].IsHidden)
				return false;
		}
		return true;
	}
	
	public static float HideAll(this GUITransition[] transitions) {
		float time = 0f;
		for (int i = 0; i < transitions.Length; i++) {
			time = Mathf.Max(transitions[i].Hide(), time);
		}
		return time;
	}
	
	public static void SnapHideAll(this GUITransition[] transitions) {
		for (int i = 0; i < transitions.Length; i++) {
			transitions[i].SnapHide();
		}
	}
	
	public static float AutoShowAll(this GUITransition[] transitions) {
		float time = 0f;
		for (int i = 0; i < transitions.Length; i++) {
			// Transitions with autoShow off are left untouched and do not add to the returned
			// time.
			if (transitions[i].autoShow)
				time = Mathf.Max(transitions[i].Show(), time);
		}
		return time;
	}
	
	public static float ShowAll(this GUITransition[] transitions) {
		float time = 0f;
		for (int i = 0; i < transitions.Length; i++) {
			time = Mathf.Max(transitions[i].Show(), time);
		}
		return time;
	}
	
	public static void SnapShowAll(this GUITransition[] transitions) {
		for (int i = 0; i < transitions.Length; i++) {
			transitions[i].SnapShow();
		}
	}
	
	public static void SetVisibleAll(this GUITransition[] transitions, bool visible) {
		for (int i = 0; i < transitions.Length; i++) {
			// Uses non-snapping SetVisible, so each entry animates, and the returned durations are
			// discarded.
			transitions[i].SetVisible(visible);
		}
	}
	
	public static void SetActiveAll(this GUITransition[] transitions, bool active) {
		for (int i = 0; i < transitions.Length; i++) {
			transitions[i].gameObject.SetActive(active);
		}
	}
}
