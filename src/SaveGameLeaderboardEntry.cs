/*
 * Stores only the score, difficulty, extra data and a submitted flag in its table. The name,
 * avatar icon and player id are read live from SaveGameManager and OnlineManager whenever they are
 * asked for. Identity is score plus difficulty, so two runs with the same result count as one
 * record whatever their extra data or flag.
 */
using System.Collections;

/// <summary>
/// One of the local player's own scores on a mission. The player's name, avatar and id are the
/// current ones.
/// </summary>
public class SaveGameLeaderboardEntry : ILeaderboardEntry, ISaveGameRecord<SaveGameLeaderboardEntry>
{
	private int m_score;
	private Difficulty m_difficulty;
	private Hashtable m_extraData;

	public SaveGameLeaderboardEntry()
	{
		m_extraData = new Hashtable();
	}

	public SaveGameLeaderboardEntry(int score, Difficulty difficulty, Hashtable extraData = null)
	{
		m_score = score;
		m_difficulty = difficulty;
		// A null table becomes an empty one, so ExtraData starts non-null.
		m_extraData = (extraData != null) ? extraData : new Hashtable();
	}

	public int Score { get { return m_score; } }
	public Difficulty Difficulty { get { return m_difficulty; } }
	public Hashtable ExtraData { get { return m_extraData; } }
	public bool IsSubmitted { get; set; }

	public LeaderboardEntryCategory Category
	{
		get { return LeaderboardEntryCategory.Personal; }
	}

	public string IconName
	{
		get
		{
			Item avatar = SaveGameManager.LocalPlayerAvatar;
			return (avatar != null) ? avatar.iconName : string.Empty;
		}
	}

	public string PlayerId
	{
		// Empty while no OnlineManager instance exists.
		get { return (OnlineManager.Instance != null) ? OnlineManager.Instance.LastPlayerId : string.Empty; }
	}

	public string PlayerName
	{
		get { return SaveGameManager.LocalPlayerName; }
	}

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["score"] = m_score;
		data["difficulty"] = (int)m_difficulty;
		// The extra table is stored by reference, not copied.
		data["extra_data"] = m_extraData;
		data["is_submitted"] = IsSubmitted;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		m_score = HashtableUtils.GetInt(data, "score", 0);
		m_difficulty = DifficultyUtils.DifficultyFromInt(HashtableUtils.GetInt(data, "difficulty", 0));
		m_extraData = HashtableUtils.GetHashtable(data, "extra_data");
		IsSubmitted = HashtableUtils.GetBool(data, "is_submitted", false);
	}

	public int Merge(SaveGameLeaderboardEntry other)
	{
		// The flag only moves from false to true: a copy submitted on either side stays submitted,
		// and 1 counts that one change.
		if (!IsSubmitted && other.IsSubmitted)
		{
			IsSubmitted = true;
			return 1;
		}
		return 0;
	}

	public override bool Equals(object obj)
	{
		SaveGameLeaderboardEntry other = obj as SaveGameLeaderboardEntry;
		return other != null && other.m_score == m_score && other.m_difficulty == m_difficulty;
	}

	public override int GetHashCode()
	{
		// Uses the same two fields as Equals; e.g. score 100 with a difficulty value of 2 hashes
		// to 100 ^ 2 = 102.
		return m_score ^ (int)m_difficulty;
	}
}
