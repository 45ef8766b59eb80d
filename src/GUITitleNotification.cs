/*
 * Base for title-screen notifications: a subclass decides through ShouldShow whether to appear and
 * fills in its content in OnShow. Show moves the notification on every call but runs the
 * transition and OnShow only once, until disabling clears the flag. A click runs the subclass
 * handler, then opens subScreen, if set, through the hub or the screen transition.
 */
using UnityEngine;

public abstract class GUITitleNotification : MonoBehaviour {
	public GUITransition transition;
	public GUIButton button;
	public GUIScreen subScreen;
	public string subScreenBackgroundName;

	public abstract bool ShouldShow { get; }

	bool m_isShowing;
	public bool IsShowing { get { return m_isShowing; } }

	public void Show(Vector3 localPosition) {
		transform.localPosition = localPosition;
		if (!m_isShowing) {
			m_isShowing = true;
			transition.Show();
			OnShow();
		}
	}

	void OnButtonClicked(GUIButton button) {
		OnButtonClicked();
		if (subScreen) {
			if (GUIScreen.Get<GUIScreen_Title>().enableWorldHub) {
				GUIScreen.Get<GUIScreen_Hub>().TransitionFromTitle(subScreen, subScreenBackgroundName);
			} else {
				GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(subScreen, subScreenBackgroundName, false, true);
			}
		}
	}
	
	protected abstract void OnButtonClicked();
	protected abstract void OnShow();
	
	protected virtual void OnEnable() {}
	protected virtual void OnDisable() {	m_isShowing = false;	}

	void Awake() {
		button.Clicked += OnButtonClicked;
	}
}
