using UnityEngine;
using System;

/// <summary>
/// A button on NGUI's events. A click (NGUI's OnClick) updates the toggle state first and then calls
/// Clicked. A disabled button only looks disabled: its click still comes, and the handler tells the
/// player why (out of coins, players not ready). The theme gives the sprite, content offset, tint
/// and label look for the current state.
/// </summary>
public class GUIButton : MonoBehaviour
{
	public enum State
	{
		Normal,
		Pressed,
		Selected,
	}

	public enum ToggleMode
	{
		None,
		// Each click flips IsSelected.
		Toggle,
		// A click selects; only code deselects.
		StickyToggle,
	}

	[Serializable]
	public class Navigation
	{
		public GameObject down;
	}

	public Action<GUIButton> Clicked;

	public ToggleMode toggleMode = ToggleMode.None;
	public GUIButtonTheme theme;
	public UISprite sprite;
	public Transform content;
	public UIWidget[] contentTintWidgets;
	public UILabel[] contentLabels;
	public Navigation navigation;

	private bool m_isSelected;
	private bool m_isDisabled;
	private bool m_isPressed;
	private bool m_isFocused;
	private bool m_hasInitialScale;
	private Vector3 m_initialLocalScale = Vector3.one;

	//--- Properties ---
	public bool IsSelected
	{
		get { return m_isSelected; }
		set { m_isSelected = value; UpdateTheme(); }
	}

	public bool IsDisabled
	{
		get { return m_isDisabled; }
		set { m_isDisabled = value; UpdateTheme(); }
	}

	public GUIButtonTheme Theme
	{
		get { return theme; }
		set { theme = value; UpdateTheme(); }
	}

	public State CurrentState
	{
		get
		{
			if (m_isPressed && !m_isDisabled)
			{
				return State.Pressed;
			}
			return m_isSelected ? State.Selected : State.Normal;
		}
	}

	public Vector3 InitialLocalScale
	{
		get
		{
			CacheInitialScale();
			return m_initialLocalScale;
		}
	}

	//--- Methods ---
	protected virtual void OnClicked() {}

	private void UpdateTheme()
	{
		if (theme)
		{
			theme.ApplyToButton(this, CurrentState, m_isDisabled, m_isFocused);
		}
	}

	private void CacheInitialScale()
	{
		if (!m_hasInitialScale)
		{
			m_hasInitialScale = true;
			m_initialLocalScale = content ? content.localScale : transform.localScale;
		}
	}

	//--- NGUI events ---
	void OnClick()
	{
		if (toggleMode == ToggleMode.Toggle)
		{
			m_isSelected = !m_isSelected;
		}
		else if (toggleMode == ToggleMode.StickyToggle)
		{
			m_isSelected = true;
		}
		UpdateTheme();

		OnClicked();
		if (Clicked != null)
		{
			Clicked(this);
		}
	}

	void OnPress(bool isPressed)
	{
		m_isPressed = isPressed;
		UpdateTheme();
	}

	void OnSelect(bool isSelected)
	{
		m_isFocused = isSelected;
		UpdateTheme();
	}

	//--- MonoBehaviour ---
	protected virtual void Awake()
	{
		CacheInitialScale();
		UpdateTheme();
	}
}
