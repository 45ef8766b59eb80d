/*
 * Bundles one mission's saved state and converts it to and from a nested table, with the
 * leaderboard and each medal and starting mount writing their own tables inside it. Merge folds
 * another copy of the same mission into this one. It asks the leaderboard and both lists to merge
 * first, then adds their change counts to its own. Missions are equal and hash by id alone, so
 * their contents never affect identity.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// What the save game keeps per mission: its leaderboard, medals, starting mounts, the player's
/// rating of it and the best distance run.
/// </summary>
public class SaveGameMission : ISaveGameRecord<SaveGameMission>
{
	private string m_id = string.Empty;
	private SaveGameLeaderboard m_leaderboard = new SaveGameLeaderboard();
	private List<SaveGameMedal> m_medals = new List<SaveGameMedal>();
	private List<SaveGameStartingMount> m_startingMounts = new List<SaveGameStartingMount>();
	private int m_rating;

	public SaveGameMission()
	{
	}

	public SaveGameMission(string id, LeaderboardUnits units, LeaderboardSorting sorting)
	{
		m_id = id;
		m_leaderboard = new SaveGameLeaderboard(units, sorting);
	}

	public string Id { get { return m_id; } }
	public SaveGameLeaderboard Leaderboard { get { return m_leaderboard; } }
	public List<SaveGameMedal> Medals { get { return m_medals; } }
	public List<SaveGameStartingMount> StartingMounts { get { return m_startingMounts; } }

	/// <summary>
	/// A changed rating waits to be sent to the server.
	/// </summary>
	public int Rating
	{
		get { return m_rating; }
		set
		{
			// Writing the current rating again leaves RatingRequiresSubmit alone; only a real
			// change marks it.
			if (value != m_rating)
			{
				m_rating = value;
				RatingRequiresSubmit = true;
			}
		}
	}

	/// <summary>
	/// Set by a rating change, a merge or a load; within this class only FromHashtable can set it
	/// back to false.
	/// </summary>
	public bool RatingRequiresSubmit { get; set; }
	public int BestDistance { get; set; }

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["id"] = m_id;
		data["leaderboard"] = m_leaderboard.ToHashtable();
		data["medals"] = SaveGameUtils.ListToArrayList(m_medals);
		data["starting_mounts"] = SaveGameUtils.ListToArrayList(m_startingMounts);
		data["rating"] = m_rating;
		data["rating_requires_submit"] = RatingRequiresSubmit;
		data["best_distance"] = BestDistance;
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		m_id = HashtableUtils.GetString(data, "id", string.Empty);
		// A new leaderboard and cleared lists mean nothing from the previous state survives a
		// load.
		m_leaderboard = new SaveGameLeaderboard();
		m_leaderboard.FromHashtable(HashtableUtils.GetHashtable(data, "leaderboard"));
		m_medals.Clear();
		SaveGameUtils.ListFromArrayList(m_medals, HashtableUtils.GetArrayList(data, "medals"));
		m_startingMounts.Clear();
		SaveGameUtils.ListFromArrayList(m_startingMounts, HashtableUtils.GetArrayList(data, "starting_mounts"));
		m_rating = HashtableUtils.GetInt(data, "rating", 0);
		RatingRequiresSubmit = HashtableUtils.GetBool(data, "rating_requires_submit", false);
		BestDistance = HashtableUtils.GetInt(data, "best_distance", 0);
	}

	/// <summary>
	/// A rating not yet sent wins over the one here; the longer best distance wins.
	/// </summary>
	public int Merge(SaveGameMission other)
	{
		int changes = m_leaderboard.Merge(other.m_leaderboard);
		changes += SaveGameUtils.MergeList(m_medals, other.m_medals);
		changes += SaveGameUtils.MergeList(m_startingMounts, other.m_startingMounts);

		// Only a pending rating from the other copy is taken, and it stays pending here. For
		// example, this 3 and other 4 pending gives 4 pending and one change, while other 4 not
		// pending leaves 3.
		if (other.RatingRequiresSubmit && other.m_rating != m_rating)
		{
			m_rating = other.m_rating;
			RatingRequiresSubmit = true;
			changes ++;
		}

		// Best distance only grows: 120 here against 150 there gives 150 and one change, while 150
		// against 120 changes nothing.
		if (other.BestDistance > BestDistance)
		{
			BestDistance = other.BestDistance;
			changes ++;
		}
		return changes;
	}

	public override bool Equals(object obj)
	{
		SaveGameMission other = obj as SaveGameMission;
		return other != null && other.m_id == m_id;
	}

	public override int GetHashCode()
	{
		return (m_id != null) ? m_id.GetHashCode() : 0;
	}
}
