using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The backgrounds behind the hub screens, one per name. It remembers which background each hub
/// screen was opened with and follows the top of the stack: it shows that screen's background, and
/// hides once the top is no hub screen.
/// </summary>
public class GUIPiece_HubScreenBackground : GUIPiece
{
	[Serializable]
	public class Background
	{
		public string name;
		public GUITransition transition;
		public GUITransition screenOverlay;
	}

	public Background[] backgrounds;

	private Dictionary<GUIScreen, string> m_screenBackgrounds = new Dictionary<GUIScreen, string>();
	private Background m_current;

	//--- Methods ---
	public void ShowForScreen(GUIScreen screen, string backgroundName)
	{
		m_screenBackgrounds[screen] = backgroundName;
		ShowBackground(backgroundName);
	}

	public void HideCurrentScreenOverlay(float duration)
	{
		if (m_current != null && m_current.screenOverlay)
		{
			m_current.screenOverlay.hideDuration = duration;
			m_current.screenOverlay.Hide();
		}
	}

	public void ShowCurrentScreenOverlay(float duration)
	{
		if (m_current != null && m_current.screenOverlay)
		{
			m_current.screenOverlay.showDuration = duration;
			m_current.screenOverlay.Show();
		}
	}

	public override void Hide()
	{
		base.Hide();
		m_current = null;
	}

	public override void SnapHide()
	{
		base.SnapHide();
		m_current = null;
	}

	private void ShowBackground(string backgroundName)
	{
		Background background = Array.Find(backgrounds, b => b.name == backgroundName);
		if (IsShowing && background == m_current)
		{
			return;
		}

		m_current = background;
		Show();
		// Only the current background's transitions stay up.
		foreach (Background other in backgrounds)
		{
			if (other != background)
			{
				if (other.transition)
				{
					other.transition.SnapHide();
				}
				if (other.screenOverlay)
				{
					other.screenOverlay.SnapHide();
				}
			}
		}
		if (background != null)
		{
			if (background.transition)
			{
				background.transition.Show();
			}
			if (background.screenOverlay)
			{
				background.screenOverlay.Show();
			}
		}
	}

	//--- MonoBehaviour ---
	void Update()
	{
		if (!IsShowing)
		{
			return;
		}

		GUIScreen top = GUIScreenManager.CurrentScreen;
		if (top is GUIScreen_HubScreenTransition)
		{
			return;
		}

		string backgroundName;
		if (top && m_screenBackgrounds.TryGetValue(top, out backgroundName))
		{
			ShowBackground(backgroundName);
		}
		else
		{
			Hide();
		}
	}
}
