/*
 * Animates a UI object between a hidden pose and a shown pose. It tweens local position, uniform
 * scale and either RGB color or alpha alone, but only the properties whose show and hide values
 * differ, as decided once in Awake. Show and Hide start the tweens, enter Showing or Hiding and
 * return the duration. Update counts that time down in unscaled time and then snaps to the end
 * state, which sets Shown, or sets Hidden and can deactivate the object. A zero or negative
 * duration snaps at once.
 */
using UnityEngine;
using Prime31;

[ExecuteInEditMode]
public class GUITransition : MonoBehaviour {
	enum State 
	{
		Hidden,
		Showing,
		Shown,
		Hiding,
	}

	public bool autoShow = true;
	public float showDelay = 0f;
	public float showDuration = 0.5f;
	public float hideDuration = 0.5f;
	
	public Vector3 showPos = Vector3.zero;
	public Vector3 hidePos = Vector3.zero;
	public float showScale = 1f;
	public float hideScale = 1f;
	public Color showColor = Color.white;
	public Color hideColor = Color.white;

	public bool deactivateOnHide = true;

	public TransitionSoundType soundType;

	public GoEaseType easeType = GoEaseType.QuintOut;
	
	UIWidget m_colorWidget;
	UIRect m_alphaRect;

	bool  m_animatePosition;
	bool  m_animateScale;
	bool  m_animateColor;
	bool  m_animateAlpha;

	/// <summary>
	/// Hidden and Shown are reached only through SnapHide and SnapShow; Showing and Hiding last
	/// until m_timer runs out.
	/// </summary>
	State m_state;
	float m_timer;

	public bool IsShowing { get { return m_state == State.Showing || m_state == State.Shown; } }
	public bool IsShown { get { return m_state == State.Shown; } }
	public bool IsHidden { get { return m_state == State.Hidden; } }
	public bool IsTransitioning { get { return m_state == State.Showing || m_state == State.Hiding; } }

	public float Show() {
		// Already showing or shown: returns 0 and leaves running tweens alone.
		if (IsShowing)
			return 0f;

		if (showDuration <= 0f) {
			SnapShow();
			return 0f;
		}

		m_state = State.Showing;

		gameObject.SetActive(true);

		Go.killAllTweensWithTarget(transform);
		if (m_animatePosition) {
			// Starts from the hidden pose, so the tween covers the full distance even after an
			// interrupted hide.
			transform.localPosition = hidePos;

			Go.to(transform, showDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .localPosition(showPos)
			      .setDelay(showDelay));
		}
		if (m_animateScale) {
			transform.localScale = Vector3.one * hideScale;

			Go.to(transform, showDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .scale(showScale)
			      .setDelay(showDelay));
		}
		if (m_animateAlpha) {
			Go.killAllTweensWithTarget(m_alphaRect);
			m_alphaRect.alpha = hideColor.a;

			Go.to(m_alphaRect, showDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .floatProp("alpha", showColor.a)
			      .setDelay(showDelay));
		}
		else if (m_animateColor) {
			Go.killAllTweensWithTarget(m_colorWidget);
			m_colorWidget.color = hideColor;

			Go.to(m_colorWidget, showDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .colorProp("color", showColor)
			      .setDelay(showDelay));
		}
		
		SoundManager.Instance.PlaySound(SoundManager.Instance.GetTransitionShowSound(soundType), SoundGroup.UI);
		
		// Example: showDuration 0.5 and showDelay 0.2 give 0.7 seconds before Update snaps to
		// Shown.
		m_timer = showDuration + showDelay;
		return m_timer; // return total show time
	}
	
	public void SnapShow() {
		m_state = State.Shown;
		
		gameObject.SetActive(true);

		Go.killAllTweensWithTarget(transform);
		if (m_animatePosition) {
			transform.localPosition = showPos;
		}
		if (m_animateScale) {
			transform.localScale = Vector3.one * showScale;
		}
		if (m_animateAlpha) {
			Go.killAllTweensWithTarget(m_alphaRect);
			m_alphaRect.alpha = showColor.a;
		}
		else if (m_animateColor) {
			Go.killAllTweensWithTarget(m_colorWidget);
			m_colorWidget.color =  new Color(1f - showColor.r, 1f - showColor.g, 1f - showColor.b, 1f - showColor.a); // tricky! when looking at this in the scene view, force the color to be something else first, then set it to the correct state
			m_colorWidget.color = showColor;
		}
	}

	public float Hide() {
		// Also runs from Showing and interrupts its tweens, which then start from the current
		// pose, not the shown one.
		if (!IsShowing)
			return 0f;

		if (hideDuration <= 0f) {
			SnapHide();
			return 0f;
		}

		Go.killAllTweensWithTarget(transform);
		if (m_animatePosition) {
			Go.to(transform, hideDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .localPosition(hidePos));
		}
		if (m_animateScale) {
			Go.to(transform, hideDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .scale(hideScale));
		}
		if (m_animateAlpha) {
			Go.killAllTweensWithTarget(m_alphaRect);

			Go.to(m_alphaRect, hideDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .floatProp("alpha", hideColor.a));
		}
		else if (m_animateColor) {
			Go.killAllTweensWithTarget(m_colorWidget);
			Go.to(m_colorWidget, hideDuration, new GoTweenConfig()
			      .setEaseType(easeType)
			      .colorProp("color", hideColor));
		}
		
		m_state = State.Hiding;
		
		SoundManager.Instance.PlaySound(SoundManager.Instance.GetTransitionHideSound(soundType), SoundGroup.UI);
		
		m_timer = hideDuration;
		return m_timer;	// total hide time
	}
	
	public void SnapHide() {
		Go.killAllTweensWithTarget(transform);
		if (m_animatePosition) {
			transform.localPosition = hidePos;
		}
		if (m_animateScale) {
			transform.localScale = Vector3.one * hideScale;
		}
		if (m_animateAlpha) {
			Go.killAllTweensWithTarget(m_alphaRect);
			m_alphaRect.alpha = hideColor.a;
		}
		else if (m_animateColor) {
			Go.killAllTweensWithTarget(m_colorWidget);
			m_colorWidget.color = hideColor;
		}
		
		// Without deactivateOnHide the object stays active at the hidden pose.
		if (deactivateOnHide)
			gameObject.SetActive(false);
		
		m_state = State.Hidden;
	}
	
	public void FinishHide() {
	}
	
	/// <summary>
	/// Snapping skips tweens and sound and returns 0; otherwise returns the time that Show or Hide
	/// reports.
	/// </summary>
	public float SetVisible(bool show, bool snap = false) {
		if (show) {
			if (snap) {
				SnapShow ();
				return 0f;
			}
			return Show();
		}
		if (snap) {
			SnapHide();
			return 0f;
		}
		return Hide();
	}
	
	void CheckShouldAnimateParams() {
		m_animatePosition = showPos != hidePos;
		m_animateScale = showScale != hideScale;
		// Alpha is tweened alone only when RGB match; if RGB differ, the whole color, alpha
		// included, is tweened on the UIWidget.
		m_animateColor = (showColor.r != hideColor.r || showColor.g != hideColor.g || showColor.b != hideColor.b);
		m_animateAlpha = !m_animateColor && (showColor.a != hideColor.a);
	}
	
	void Awake() {
		CheckShouldAnimateParams();
		if (m_animateAlpha) {
			// Only the component for the property that animates is fetched, so a transition that
			// tweens neither color nor alpha needs neither component.
			m_alphaRect = GetComponent<UIRect>();
		}
		else if (m_animateColor) {
			m_colorWidget = GetComponent<UIWidget>();
		}
		if (m_animatePosition) {
			transform.localPosition = hidePos;
		}
		if (m_animateScale) {
			transform.localScale = Vector3.one * hideScale;
		}
		
		if (m_animateAlpha) {
			m_alphaRect.alpha = hideColor.a;
		}
		else if (m_animateColor) {
			m_colorWidget.color = hideColor;
		}
	}
	
	// Use this for initialization
	void Start() {
		// Unless something called Show before Start, the object is snapped to the hidden pose,
		// which also deactivates it when deactivateOnHide is set.
		if (m_state != State.Showing && m_state != State.Shown)
			SnapHide();
	}
	
	// Update is called once per frame
	void Update() {
		switch (m_state) {
			case State.Showing:
				// Unscaled time keeps transitions running while Time.timeScale is zero.
				m_timer -= Time.unscaledDeltaTime;
				if (m_timer <= 0)
					SnapShow();
				break;
			case State.Hiding:
				m_timer -= Time.unscaledDeltaTime;
				if (m_timer <= 0)
					SnapHide();
				break;
			default:
				break;
		}
	}
}
