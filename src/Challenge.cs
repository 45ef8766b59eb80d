using System;
using UnityEngine;

/// <summary>
/// A goal measured in a run: a distance, a score, coins, a combo, tricks or time survived, up to
/// targetValue. The prefab answers from the save game; a live copy made by the mission counts
/// during the run and, when persistent, keeps its progress and completion in the save game.
/// </summary>
public class Challenge : MonoBehaviour, IObjective
{
	public enum Requirement
	{
		Distance,
		Score,
		Coins,
		Combo,
		Tricks,
		Time
	}

	[Serializable]
	public class BasicRequirements
	{
		public int rank;
		public Item equippedItem;
	}

	[Serializable]
	public class MultiplayerRequirements
	{
		public float startTime;
		public float activeDuration = 30;
		public bool failOnComplete;
	}

	public string iconName;
	public string description;
	public Requirement requirement;
	public int targetValue = 1;
	/// <summary>
	/// Progress adds up over runs instead of starting again each run.
	/// </summary>
	public bool isCumulative;
	public int rewardStars = 1;
	public Reward reward;
	public BasicRequirements basicRequirements;
	public MultiplayerRequirements multiplayerRequirements;

	public Action<Challenge> Incremented;
	public Action<Challenge> Completed;

	private bool m_isLive;
	private bool m_isPersistent;
	private int m_startValue;
	private int m_runBaseline;
	private int m_value;

	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	/// <summary>
	/// The progress: this run's on a live copy, the saved one otherwise.
	/// </summary>
	public int CurrentValue
	{
		get { return m_isLive ? m_value : SaveGameManager.GetChallengeValue(name); }
	}

	public float CompletionRatio
	{
		get { return targetValue > 0 ? Mathf.Clamp01((float)CurrentValue / targetValue) : 1.0f; }
	}

	public bool IsComplete
	{
		get
		{
			if (m_isLive && !m_isPersistent)
			{
				return m_value >= targetValue;
			}
			return SaveGameManager.GetChallengeValue(name) >= targetValue;
		}
	}

	/// <summary>
	/// Whether the player can work on it now: the rank reached and the item equipped.
	/// </summary>
	public bool HasBasicRequirements
	{
		get
		{
			if (Singleton<RankManager>.Instance.CurrentRank < basicRequirements.rank)
			{
				return false;
			}

			if (basicRequirements.equippedItem)
			{
				ItemSet itemSet = ItemManager.Instance.GetItemSet(basicRequirements.equippedItem);
				if (itemSet == null || itemSet.EquippedItem != basicRequirements.equippedItem)
				{
					return false;
				}
			}
			return true;
		}
	}

	public string IconName
	{
		get { return iconName; }
	}

	public string Description
	{
		get { return string.Format(GUIUtils.GetTermTranslation(description), targetValue); }
	}

	public int RewardStars
	{
		get { return rewardStars; }
	}

	public Reward Reward
	{
		get { return reward; }
	}

	public bool IsFinalised
	{
		get { return SaveGameManager.GetChallengeIsFinalised(name); }
		set { SaveGameManager.SetChallengeIsFinalised(name, value); }
	}

	public string UniqueId
	{
		get { return name; }
	}

	//-------------------------------------------------------------------------
	// Methods
	//-------------------------------------------------------------------------
	/// <summary>
	/// Marks the challenge met in the save game (a bought star, or a live copy reaching it).
	/// </summary>
	public void Complete()
	{
		if (SaveGameManager.GetChallengeValue(name) < targetValue)
		{
			SaveGameManager.SetChallengeValue(name, targetValue);
		}
	}

	/// <summary>
	/// Starts counting on a live copy, from what the run has done so far.
	/// </summary>
	public void Begin(bool isPersistent)
	{
		m_isLive = true;
		m_isPersistent = isPersistent;
		m_startValue = isPersistent && isCumulative ? SaveGameManager.GetChallengeValue(name) : 0;
		m_runBaseline = Mission.Instance && requirement != Requirement.Combo ? MeasureRun(Mission.Instance) : 0;
		m_value = m_startValue;
	}

	private int MeasureRun(Mission mission)
	{
		switch (requirement)
		{
		case Requirement.Distance:
			return Mathf.FloorToInt(mission.CurrentDistance);
		case Requirement.Score:
			return mission.Score;
		case Requirement.Coins:
			return mission.CoinCount;
		case Requirement.Combo:
			return Singleton<StuntManager>.Instance.Combo;
		case Requirement.Tricks:
			return Singleton<StuntManager>.Instance.TrickCount;
		case Requirement.Time:
			return Mathf.FloorToInt(mission.RunTime);
		}
		return 0;
	}

	private void Update()
	{
		Mission mission = Mission.Instance;
		if (!m_isLive || !mission || !mission.IsRunning || m_value >= targetValue)
		{
			return;
		}

		int value = Mathf.Min(m_startValue + MeasureRun(mission) - m_runBaseline, targetValue);
		if (value <= m_value)
		{
			return;
		}
		m_value = value;

		if (m_isPersistent && isCumulative)
		{
			SaveGameManager.SetChallengeValue(name, m_value);
		}

		if (Incremented != null && requirement != Requirement.Distance && requirement != Requirement.Score && requirement != Requirement.Time)
		{
			Incremented(this);
		}

		if (m_value >= targetValue)
		{
			if (m_isPersistent)
			{
				Complete();
			}
			if (Completed != null)
			{
				Completed(this);
			}
		}
	}
}
