/*
 * Shows one of two tabs at a time, each made of a button and a transition, and keeps the hub title
 * in step with the current tab. The current tab defaults to general when the screen opens and is
 * cleared when it closes, so each opening starts on general unless SetCurrentTab was called
 * before. Tab click handlers are added on opening and removed on closing, so they stay subscribed
 * only while the screen is open. The camera eases to fixed settings at the mission's start
 * position, but only while the hub screen is in the stack.
 */
using UnityEngine;
using System;

/// <summary>
/// The hub's settings, in tabs: the general settings and the online accounts, each account with
/// its link button.
/// </summary>
public class GUIScreen_HubSettings : GUIScreen
{
	[Serializable]
	public class Tab
	{
		public string title;
		public GUIButton button;
		public GUITransition transition;
	}

	public Tab generalSettingsTab;
	public Tab onlineSettingsTab;
	public GUIElementList accountsList;

	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	public GoEaseType cameraEaseType = GoEaseType.CubicOut;
	public float cameraEaseDuration = 0.5f;

	private Tab m_currentTab;

	//--- Methods ---
	public void SetCurrentTab(Tab tab)
	{
		m_currentTab = tab;
		// Before the screen opens, this only records the tab, and OnOpening shows it.
		if (IsOpen)
		{
			ShowCurrentTab();
		}
	}

	private void ShowCurrentTab()
	{
		// Both tabs are set on every call, so exactly one ends up selected and visible.
		foreach (Tab tab in new Tab[] { generalSettingsTab, onlineSettingsTab })
		{
			tab.button.IsSelected = (tab == m_currentTab);
			tab.transition.SetVisible(tab == m_currentTab);
		}
		GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(m_currentTab.title);
	}

	private void OnTabButtonClicked(GUIButton button)
	{
		// Any button other than the online tab's selects the general tab.
		SetCurrentTab((button == onlineSettingsTab.button) ? onlineSettingsTab : generalSettingsTab);
	}

	//--- GUIScreen ---
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		if (!GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_Hub>()))
		{
			// Without the hub screen in the stack, no camera target is set.
			return false;
		}

		// Starts from the initial target and replaces only the position before easing toward the
		// settings.
		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;
		// The duration is clamped so that a zero or negative setting still eases over 0.1 seconds.
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, Mathf.Max(0.1f, cameraEaseDuration));
		return true;
	}

	public override void OnOpening()
	{
		base.OnOpening();

		if (m_currentTab == null)
		{
			m_currentTab = generalSettingsTab;
		}

		// The account elements are built once.
		if (accountsList.ElementCount == 0)
		{
			// Accounts are taken from OnlineAccount.Instances at the first opening, so accounts
			// added later do not get an element.
			foreach (OnlineAccount account in OnlineAccount.Instances)
			{
				accountsList.AddElement<GUIElement_TitleAccount>().SetAccount(account);
			}
			accountsList.UpdateElementPositions();
		}

		generalSettingsTab.button.Clicked += OnTabButtonClicked;
		onlineSettingsTab.button.Clicked += OnTabButtonClicked;

		GUIPiece.Get<GUIPiece_HubScreenTitle>().Show();
		ShowCurrentTab();
	}

	public override void OnClosing()
	{
		base.OnClosing();

		generalSettingsTab.button.Clicked -= OnTabButtonClicked;
		onlineSettingsTab.button.Clicked -= OnTabButtonClicked;

		GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();
		m_currentTab = null;
	}

	public override bool OnBack()
	{
		return GUIScreenManager.PopScreen();
	}
}
