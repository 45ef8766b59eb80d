using System.Collections.Generic;

/// <summary>
/// Holds a LeaderboardGroup for each mission that has a leaderboard.
/// </summary>
public class LeaderboardManager : Singleton<LeaderboardManager>
{
	private Dictionary<string, LeaderboardGroup> m_groups = new Dictionary<string, LeaderboardGroup>();

	/// <summary>
	/// Adding a mission again keeps its group.
	/// </summary>
	public void AddLeaderboardGroup(string missionId, Mission mission)
	{
		if (!m_groups.ContainsKey(missionId))
		{
			m_groups[missionId] = new LeaderboardGroup(missionId, mission);
		}
	}

	// Null for a mission without a leaderboard
	public LeaderboardGroup GetLeaderboardGroup(string missionId)
	{
		LeaderboardGroup group;
		return m_groups.TryGetValue(missionId, out group) ? group : null;
	}
}
