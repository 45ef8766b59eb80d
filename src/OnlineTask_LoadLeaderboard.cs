/*
 * Runs a single leaderboard fetch. The constructor fixes the board id, scope and URL, and DoStart
 * requests that URL. HandleResponse then turns the reply into Sorting and a fresh Entries list,
 * with one entry per table in the reply's entries array.
 */
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads one score list (friends or global) from the leaderboard's list URL, cached until the
/// leaderboard clears it.
/// </summary>
public class OnlineTask_LoadLeaderboard : OnlineTask
{
	private string m_url;

	public OnlineTask_LoadLeaderboard(string leaderboardId, LeaderboardScope scope, string url)
	{
		LeaderboardId = leaderboardId;
		Scope = scope;
		m_url = url;
		Entries = new List<OnlineLeaderboardEntry>();
	}

	public string LeaderboardId { get; private set; }

	public LeaderboardScope Scope { get; private set; }

	public List<OnlineLeaderboardEntry> Entries { get; private set; }

	public LeaderboardSorting Sorting { get; private set; }

	protected override void DoStart()
	{
		SendRequest(m_url, null, true);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		// A reply without a sorting key passes an empty string to the parser.
		Sorting = OnlineLeaderboard.ParseLeaderboardSorting(HashtableUtils.GetString(data, "sorting", string.Empty));
		// Rebuilt on every reply, so a repeated load replaces the entries instead of adding to
		// them.
		Entries = new List<OnlineLeaderboardEntry>();
		foreach (Hashtable entryData in HashtableUtils.GetArrayList(data, "entries"))
		{
			Entries.Add(new OnlineLeaderboardEntry(entryData));
		}
		return OnlineClient.Result.OK;
	}
}
