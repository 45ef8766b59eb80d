using UnityEngine;

/// <summary>
/// A part of the GUI that outlives the screens (coin count, titles, the run's HUD). Showing plays
/// its auto-show transitions, hiding hides all of them. Pieces live under the GUIScreenManager.
/// A piece with auto-show screens also shows itself while one of them is the top screen, and hides
/// when another screen takes its place.
/// </summary>
public class GUIPiece : MonoBehaviour
{
	public GUIScreen[] autoShowScreens;

	private GUITransition[] m_transitions;
	private bool m_isShowing;

	//--- Properties ---
	public bool IsShowing { get { return m_isShowing; } }

	/// <summary>
	/// Keeps the auto-show screens from showing the piece.
	/// </summary>
	public bool BlockAutoShow { get; set; }

	//--- Methods ---
	public static T Get<T>() where T : GUIPiece
	{
		return GUIScreenManager.GetPiece<T>();
	}

	public virtual void Show()
	{
		gameObject.SetActive(true);
		if (!m_isShowing)
		{
			m_isShowing = true;
			Transitions.AutoShowAll();
		}
	}

	public virtual void Hide()
	{
		if (m_isShowing)
		{
			m_isShowing = false;
			Transitions.HideAll();
		}
	}

	public virtual void SnapHide()
	{
		m_isShowing = false;
		Transitions.SnapHideAll();
	}

	internal void UpdateAutoShow(GUIScreen top)
	{
		if (autoShowScreens == null || autoShowScreens.Length == 0)
		{
			return;
		}

		if (!BlockAutoShow && System.Array.IndexOf(autoShowScreens, top) >= 0)
		{
			Show();
		}
		else
		{
			Hide();
		}
	}

	// Looked up on first use, since a piece that starts inactive has not woken yet.
	protected GUITransition[] Transitions
	{
		get
		{
			if (m_transitions == null)
			{
				m_transitions = GetComponentsInChildren<GUITransition>(true);
			}
			return m_transitions;
		}
	}
}
