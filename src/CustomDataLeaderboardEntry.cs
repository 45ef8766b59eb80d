/*
 * Holds one leaderboard row for display: who placed it, their score, difficulty and medal, plus an
 * icon name and a category. The constructor sets every value, and the read-only properties expose
 * them through ILeaderboardEntry.
 */
using UnityEngine;

public class CustomDataLeaderboardEntry : ILeaderboardEntry
{
    /// <summary>
    /// Public, unlike the other fields, so the category can still be changed after construction.
    /// </summary>
    public LeaderboardEntryCategory m_category;
    private string m_iconName;
    private string m_playerId;
    private string m_playerName;
    private int m_score;
    private Difficulty m_difficulty;
    private MissionMedal m_medal;

    /// <summary>
    /// The displayName argument becomes PlayerName, and iconName names an icon for the row.
    /// </summary>
    public CustomDataLeaderboardEntry(LeaderboardEntryCategory category, string iconName, string playerId, string displayName, int score, Difficulty difficulty, MissionMedal medal)
    {
        this.m_category = category;
        this.m_iconName = iconName;
        this.m_playerId = playerId;
        this.m_playerName = displayName;
        this.m_score = score;
        this.m_difficulty = difficulty;
        this.m_medal = medal;
    }

    public LeaderboardEntryCategory Category
    {
        get { return m_category; }
    }

    public string IconName
    {
        get { return m_iconName; }
    }

    public string PlayerId
    {
        get { return m_playerId; }
    }

    public string PlayerName
    {
        get { return m_playerName; }
    }

    public int Score
    {
        get { return m_score; }
    }

    public Difficulty Difficulty
    {
        get { return m_difficulty; }
    }

    public MissionMedal Medal
    {
        get { return m_medal; }
    }
}
