using System;
using UnityEngine;

/// <summary>
/// The player's rank: finalised stars fill each rank's target in turn, and the rank reached is
/// rebuilt from the save game by Load. Also keeps the chosen difficulty.
/// </summary>
public class RankManager : Singleton<RankManager>
{
	private const string DifficultyKey = "difficulty";

	[Serializable]
	public class Rank
	{
		public string name;
		public int starsToComplete = 3;
		public Sound rankUpSound;
		public Reward[] rewards;
	}

	public static Action Loaded;

	public Rank[] ranks;

	private int m_currentRank = 1;

	public int CurrentRank
	{
		get { return m_currentRank; }
	}

	public Rank CurrentRankDescriptor
	{
		get { return GetRank(m_currentRank); }
	}

	/// <summary>
	/// Stars towards the current rank's target. The rank screen counts it up as each star lands;
	/// Load sets it from the save game again.
	/// </summary>
	public int StarsForCurrentRank { get; set; }

	public Difficulty CurrentDifficulty
	{
		get { return DifficultyUtils.DifficultyFromInt(SaveGameManager.GetProperty(DifficultyKey)); }
		set { SaveGameManager.SetProperty(DifficultyKey, (int)value); }
	}

	public Rank GetRank(int rank)
	{
		return ranks[Mathf.Clamp(rank - 1, 0, ranks.Length - 1)];
	}

	/// <summary>
	/// The rewards given on reaching the rank.
	/// </summary>
	public Reward[] GetRewardsForRank(int rank)
	{
		if (rank < 1 || rank > ranks.Length)
		{
			return null;
		}
		return GetRank(rank).rewards;
	}

	/// <summary>
	/// Spends the finalised stars on the ranks in order; the last rank keeps what is left.
	/// </summary>
	public void Load()
	{
		int stars = ChallengeManager.Instance.FinalisedStars;
		int rank = 1;
		while (rank < ranks.Length && stars >= GetRank(rank).starsToComplete)
		{
			stars -= GetRank(rank).starsToComplete;
			rank++;
		}

		m_currentRank = rank;
		StarsForCurrentRank = ranks.Length > 0 ? Mathf.Min(stars, GetRank(rank).starsToComplete) : 0;

		if (Loaded != null)
		{
			Loaded();
		}
	}
}
