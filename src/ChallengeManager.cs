using System.Collections.Generic;

/// <summary>
/// Gathers every objective of the locations (challenges, medals, starting mounts) and of the
/// items, and counts their stars for the rank.
/// </summary>
public class ChallengeManager : Singleton<ChallengeManager>
{
	public List<IObjective> GetAllObjectives()
	{
		List<IObjective> objectives = new List<IObjective>();
		foreach (Mission mission in Singleton<MissionManager>.Instance.mainMissions)
		{
			AddObjectives(objectives, mission);
		}
		foreach (ItemSet itemSet in ItemManager.Instance.itemSets)
		{
			foreach (Item item in itemSet.items)
			{
				AddObjectives(objectives, item);
			}
		}
		return objectives;
	}

	private void AddObjectives(List<IObjective> objectives, Item item)
	{
		foreach (IObjective objective in item.GetObjectives())
		{
			if (!objectives.Contains(objective))
			{
				objectives.Add(objective);
			}
		}
	}

	/// <summary>
	/// Objectives met but not yet awarded on the rank screen.
	/// </summary>
	public List<IObjective> GetAllUnfinalisedObjectives()
	{
		return GetAllObjectives().FindAll(o => o.IsComplete && !o.IsFinalised);
	}

	public int TotalMaxStars
	{
		get
		{
			int stars = 0;
			foreach (IObjective objective in GetAllObjectives())
			{
				stars += objective.RewardStars;
			}
			return stars;
		}
	}

	public int FinalisedStars
	{
		get
		{
			int stars = 0;
			foreach (IObjective objective in GetAllObjectives())
			{
				if (objective.IsFinalised)
				{
					stars += objective.RewardStars;
				}
			}
			return stars;
		}
	}

	public bool HasAllStars
	{
		get { return FinalisedStars >= TotalMaxStars; }
	}
}
