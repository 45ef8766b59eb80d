using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A mission's leaderboard, friends or global: the server's list loaded on setup, with the player's
/// best and the medal targets among the rows. The scope buttons switch between the two.
/// </summary>
public class GUILeaderboard : MonoBehaviour
{
	public GUIElementList entryList;
	public GUIButton friendsButton;
	public GUIButton globalButton;
	public GameObject loadingObject;
	public LeaderboardScope defaultScope = LeaderboardScope.Friends;

	private LeaderboardGroup m_group;
	private bool m_hasScope;
	private LeaderboardScope m_scope;
	private Action<LeaderboardGroup> m_onChanged;

	public LeaderboardScope LeaderboardScope { get { return m_hasScope ? m_scope : defaultScope; } }

	/// <summary>
	/// onChanged, when given, hears of each change of the group as the list does.
	/// </summary>
	public void Setup(LeaderboardGroup group, LeaderboardScope scope, Action<LeaderboardGroup> onChanged = null)
	{
		if (m_group != null)
		{
			m_group.Changed -= OnGroupChanged;
		}

		m_group = group;
		m_scope = scope;
		m_hasScope = true;
		m_onChanged = onChanged;

		friendsButton.IsSelected = (scope == LeaderboardScope.Friends);
		globalButton.IsSelected = (scope == LeaderboardScope.Global);

		if (m_group == null)
		{
			entryList.ClearElements();
			loadingObject.SetActive(false);
			return;
		}

		m_group.Changed += OnGroupChanged;
		m_group.GetOnlineLeaderboard(scope).Load();
		Refresh();
	}

	private void Refresh()
	{
		loadingObject.SetActive(!m_group.GetOnlineLeaderboard(m_scope).IsLoaded);

		List<ILeaderboardEntry> entries = m_group.GetEntries(m_scope);
		entryList.ClearElements();
		int place = 0;
		for (int i = 0; i < entries.Count; i++)
		{
			if (entries[i].Category != LeaderboardEntryCategory.Medal)
			{
				place++;
			}
			entryList.AddElement<GUIElement_LeaderboardEntry>().Setup(place, entries[i]);
		}
		entryList.UpdateElementPositions();
	}

	private void OnGroupChanged(LeaderboardGroup group)
	{
		Refresh();
		if (m_onChanged != null)
		{
			m_onChanged(group);
		}
	}

	private void OnScopeButtonClicked(GUIButton button)
	{
		Setup(m_group, (button == globalButton) ? LeaderboardScope.Global : LeaderboardScope.Friends, m_onChanged);
	}

	void Awake()
	{
		friendsButton.Clicked += OnScopeButtonClicked;
		globalButton.Clicked += OnScopeButtonClicked;
	}

	void OnDestroy()
	{
		if (m_group != null)
		{
			m_group.Changed -= OnGroupChanged;
		}
	}
}
