/*
 * Shows and hides a title by scaling its pivot; the static Show and Hide act on the singleton
 * instance when one exists. Each show moves the pivot to its Awake position plus the current
 * environment offset. When a covered model is set, a show that comes more than
 * minTimeBetweenReveals real seconds after the last reveal starts with the cover. LateUpdate then
 * counts down revealDelay, turns on the reveal effects and swaps to the normal model 0.1 seconds
 * later. An earlier show goes straight to the normal model.
 */
using System;
using UnityEngine;

public class Title : Singleton<Title>
{
	public Transform pivot;
	public GameObject normalModel;
	public GameObject coveredModel;
	public GameObject revealEffects;

	public float showDuration = 0.5f;
	public GoEaseType showEaseType = GoEaseType.BackOut;
	public float hideDuration = 0.5f;
	public GoEaseType hideEaseType = GoEaseType.BackOut;

	public float revealDelay = 2f;
	public float minTimeBetweenReveals = 20f;

	private bool m_isShowing;
	private float m_lastRevealTime;
	private float m_revealTimer;

	private Vector3 m_initialPivotPos;

	//--- Methods ---
	public static void Show(bool snap)
	{
		if(Instance)
		{
			Instance.DoShow(snap);
		}
	}

	public static void Hide()
	{
		if(Instance)
		{
			Instance.DoHide();
		}
	}

	void DoShow(bool snap)
	{
		if(m_isShowing == false)
		{
			m_isShowing = true;

			// Cancels a pending cover swap and any running scale tween, so a quick hide-then-show
			// is not overtaken by stale work.
			CancelInvoke();
			Go.killAllTweensWithTarget(pivot);
			if(snap)
			{
				pivot.localScale = Vector3.one;
			}
			else
			{
				Go.to(pivot, showDuration, new GoTweenConfig().scale(1f).setEaseType(showEaseType));
			}

			// Override pivot position from Location environment.
			pivot.transform.position = m_initialPivotPos + Location.Instance.environmentSettings.titlePivotOffset;

			if(coveredModel)
			{
				revealEffects.SetActive(false);
				if(Time.realtimeSinceStartup - m_lastRevealTime > minTimeBetweenReveals)
				{
					coveredModel.SetActive(true);
					normalModel.SetActive(false);
					m_revealTimer = revealDelay;
				}
				else
				{
					coveredModel.SetActive(false);
					normalModel.SetActive(true);
					m_revealTimer = 0;
				}
			}
		}
	}

	void DoHide()
	{
		if(m_isShowing)
		{
			m_isShowing = false;

			Go.to(pivot, hideDuration, new GoTweenConfig().scale(0f).setEaseType(hideEaseType));
		}
	}

	//--- MonoBehaviour ---
	protected override void Awake()
	{
		base.Awake();

		// Store initial pivot position so we can re-override it from Environment.
		m_initialPivotPos = pivot.position;

		if(coveredModel)
		{
			// float.MinValue makes the real-time gap huge, so the first show always plays the
			// reveal.
			m_lastRevealTime = float.MinValue;
			coveredModel.SetActive(true);
			normalModel.SetActive(false);
			revealEffects.SetActive(false);
		}
	}

	void LateUpdate()
	{
		if(!GUIWorldHubAnchor.Instance && Mission.Instance.IsRunningOrStopped)
			DoHide();
		else if(m_isShowing && m_revealTimer > 0)
		{
			m_revealTimer -= Time.deltaTime;
			if(m_revealTimer <= 0)
			{
				revealEffects.SetActive(true);
				Invoke("HideCover", 0.1f);
				m_lastRevealTime = Time.realtimeSinceStartup;
			}
		}
	}

	void HideCover()
	{
		coveredModel.SetActive(false);
		normalModel.SetActive(true);
	}
}
