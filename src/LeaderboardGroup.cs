using System.Collections.Generic;

/// <summary>
/// The leaderboards of one mission: the player's best from the save game, the server's friends
/// and global lists, and the mission's medal targets.
/// </summary>
public class LeaderboardGroup
{
	private string m_missionId;
	private Mission m_mission;
	private OnlineLeaderboard m_friendsLeaderboard;
	private OnlineLeaderboard m_globalLeaderboard;
	private CustomDataLeaderboardEntry m_personalBest;

	// Raised when an online list has loaded (or failed to) and when the personal best is refreshed
	public System.Action<LeaderboardGroup> Changed;

	public LeaderboardGroup(string missionId, Mission mission)
	{
		m_missionId = missionId;
		m_mission = mission;
		m_friendsLeaderboard = new OnlineLeaderboard(missionId, mission.Units, LeaderboardScope.Friends, OnOnlineLeaderboardLoaded);
		m_globalLeaderboard = new OnlineLeaderboard(missionId, mission.Units, LeaderboardScope.Global, OnOnlineLeaderboardLoaded);
		RefreshPersonalBest();
	}

	//-------------------------------------------------------------------------
	// Public methods
	//-------------------------------------------------------------------------
	public OnlineLeaderboard GetOnlineLeaderboard(LeaderboardScope scope)
	{
		return (scope == LeaderboardScope.Friends) ? m_friendsLeaderboard : m_globalLeaderboard;
	}

	public void RefreshPersonalBest()
	{
		m_personalBest = null;
		SaveGameLeaderboard leaderboard = SaveGameManager.GetLeaderboard(m_missionId);
		if (leaderboard != null && leaderboard.EntryCount > 0)
		{
			ILeaderboardEntry best = leaderboard.GetEntry(0);
			m_personalBest = new CustomDataLeaderboardEntry(LeaderboardEntryCategory.Personal, GetPlayerIconName(), OnlineManager.Instance.LastPlayerId, OnlineManager.Instance.PlayerName, best.Score, best.Difficulty, null);
		}

		if (Changed != null)
		{
			Changed(this);
		}
	}

	/// <summary>
	/// The server's list for the scope, with the player's own best in place of the player's online
	/// entry where it is as good or better, and a row for each medal; best first.
	/// </summary>
	public List<ILeaderboardEntry> GetEntries(LeaderboardScope scope)
	{
		List<ILeaderboardEntry> entries = new List<ILeaderboardEntry>();
		string playerId = OnlineManager.Instance.LastPlayerId;

		GetOnlineLeaderboard(scope).ForEach(e =>
		{
			if (m_personalBest == null || e.PlayerId != playerId || LeaderboardUtils.IsScoreBetter(m_mission.Sorting, e.Score, m_personalBest.Score))
			{
				entries.Add(e);
			}
		});
		if (m_personalBest != null && entries.Find(e => e.PlayerId == playerId) == null)
		{
			AddSorted(entries, m_personalBest);
		}
		foreach (MissionMedal medal in m_mission.medals)
		{
			AddSorted(entries, new CustomDataLeaderboardEntry(LeaderboardEntryCategory.Medal, medal.IconName, string.Empty, medal.Description, medal.Score, default(Difficulty), medal));
		}
		return entries;
	}

	//-------------------------------------------------------------------------
	// Private methods
	//-------------------------------------------------------------------------
	private void AddSorted(List<ILeaderboardEntry> entries, ILeaderboardEntry entry)
	{
		int index = entries.FindIndex(e => LeaderboardUtils.IsScoreBetter(m_mission.Sorting, entry.Score, e.Score));
		entries.Insert(index >= 0 ? index : entries.Count, entry);
	}

	private string GetPlayerIconName()
	{
		Item item = ItemManager.Instance.GetItem("avatar", OnlineManager.Instance.PlayerAvatar);
		if (item == null)
		{
			item = ItemManager.Instance.GetItemSet("avatar").DefaultItem;
		}
		return (item != null) ? item.iconName : string.Empty;
	}

	private void OnOnlineLeaderboardLoaded(OnlineLeaderboard leaderboard, OnlineClient.Result result)
	{
		if (Changed != null)
		{
			Changed(this);
		}
	}
}
