using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The local player's best scores on a mission, best first.
/// </summary>
public class SaveGameLeaderboard : ISaveGameRecord<SaveGameLeaderboard>
{
	public const int MaxEntries = 10;

	private List<SaveGameLeaderboardEntry> m_entries = new List<SaveGameLeaderboardEntry>();

	public SaveGameLeaderboard()
	{
	}

	public SaveGameLeaderboard(LeaderboardUnits units, LeaderboardSorting sorting)
	{
		Units = units;
		Sorting = sorting;
	}

	public LeaderboardUnits Units { get; set; }
	public LeaderboardSorting Sorting { get; set; }

	public int EntryCount
	{
		get { return m_entries.Count; }
	}

	public ILeaderboardEntry GetEntry(int index)
	{
		return m_entries[index];
	}

	/// <summary>
	/// An entry goes after those at least as good, so an equal score does not displace the one
	/// already there. Only the best MaxEntries are kept.
	/// </summary>
	public void AddEntry(SaveGameLeaderboardEntry entry)
	{
		int index = 0;
		while (index < m_entries.Count && !LeaderboardUtils.IsScoreBetter(Sorting, entry.Score, m_entries[index].Score))
		{
			index ++;
		}
		m_entries.Insert(index, entry);

		if (m_entries.Count > MaxEntries)
		{
			m_entries.RemoveRange(MaxEntries, m_entries.Count - MaxEntries);
		}
	}

	public Hashtable ToHashtable()
	{
		Hashtable data = new Hashtable();
		data["units"] = (int)Units;
		data["sorting"] = (int)Sorting;
		data["entries"] = SaveGameUtils.ListToArrayList(m_entries);
		return data;
	}

	public void FromHashtable(Hashtable data)
	{
		Units = (LeaderboardUnits)HashtableUtils.GetInt(data, "units", 0);
		Sorting = (LeaderboardSorting)HashtableUtils.GetInt(data, "sorting", 0);
		m_entries.Clear();
		SaveGameUtils.ListFromArrayList(m_entries, HashtableUtils.GetArrayList(data, "entries"));
	}

	public int Merge(SaveGameLeaderboard other)
	{
		int changes = 0;
		foreach (SaveGameLeaderboardEntry otherEntry in other.m_entries)
		{
			int index = m_entries.IndexOf(otherEntry);
			if (index < 0)
			{
				AddEntry(SaveGameUtils.Copy(otherEntry));
				changes ++;
			}
			else
			{
				changes += m_entries[index].Merge(otherEntry);
			}
		}
		return changes;
	}
}
