using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Anything the player can own: equipment, costumes, boosters, products and locations. Ownership
/// is the item's count in the save game; the cost can be discounted by the server's item config.
/// </summary>
public class Item : MonoBehaviour
{
	[Serializable]
	public class Requirements
	{
		public int rank;
		public Item item;
	}

	public string displayName;
	public string description;
	public string flavourText;
	public string iconName;
	public string[] statLines;
	public string[] negativeStatLines;
	public GUIModel model;
	public Bundle[] previewBundles;
	public int cost;
	public Requirements requirements;
	public Item_Collection[] collections;
	public Item[] dependentItems;
	public List<Challenge> challenges;
	public List<string> challengeFlags;

	private bool m_isDiscounted;
	private int m_discountCost;

	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	public string Description
	{
		get { return GUIUtils.GetTermTranslation(description); }
	}

	public int Count
	{
		get { return SaveGameManager.GetItem(name).Count; }
	}

	/// <summary>
	/// Owned, or in an owned collection, or free: no cost, no required item, not sold in a
	/// collection, and the rank reached.
	/// </summary>
	public virtual bool Unlocked
	{
		get
		{
			if (Count > 0)
			{
				return true;
			}

			if (collections != null)
			{
				foreach (Item_Collection collection in collections)
				{
					if (collection && collection.Count > 0)
					{
						return true;
					}
				}
			}

			return cost <= 0 && !requirements.item && (collections == null || collections.Length == 0) &&
				Singleton<RankManager>.Instance.CurrentRank >= requirements.rank;
		}
	}

	/// <summary>
	/// Whether the player may use the item now: unlocked, or free and not sold in a collection with
	/// its rank and required item reached. A priced item is available only once bought.
	/// </summary>
	public virtual bool IsAvailable
	{
		get
		{
			return Unlocked || (cost <= 0 && (collections == null || collections.Length == 0) && RequirementsReached);
		}
	}

	/// <summary>
	/// The rank reached and the required item, if any, unlocked.
	/// </summary>
	protected bool RequirementsReached
	{
		get
		{
			return Singleton<RankManager>.Instance.CurrentRank >= requirements.rank &&
				(!requirements.item || requirements.item.Unlocked);
		}
	}

	public virtual bool Purchasable
	{
		get { return !Unlocked && CurrentCost > 0; }
	}

	public bool IsDiscounted
	{
		get { return m_isDiscounted; }
	}

	public int CurrentCost
	{
		get { return m_isDiscounted ? m_discountCost : cost; }
	}

	public bool IsNew
	{
		get { return SaveGameManager.GetProperty("item_seen_" + name) == 0; }
		set { SaveGameManager.SetProperty("item_seen_" + name, value ? 0 : 1); }
	}

	public bool HasBeenUsed
	{
		get { return SaveGameManager.GetProperty("item_used_" + name) != 0; }
	}

	public virtual int MaxStars
	{
		get
		{
			int stars = 0;
			foreach (IObjective objective in GetObjectives())
			{
				stars += objective.RewardStars;
			}
			return stars;
		}
	}

	/// <summary>
	/// Stars of finalised objectives.
	/// </summary>
	public virtual int CurrentStars
	{
		get
		{
			int stars = 0;
			foreach (IObjective objective in GetObjectives())
			{
				if (objective.IsFinalised)
				{
					stars += objective.RewardStars;
				}
			}
			return stars;
		}
	}

	/// <summary>
	/// Stars of objectives complete but not yet finalised on the rank screen.
	/// </summary>
	public int PendingStars
	{
		get
		{
			int stars = 0;
			foreach (IObjective objective in GetObjectives())
			{
				// Star-less objectives are skipped: a starting mount's completion reads these stars
				if (objective.RewardStars > 0 && objective.IsComplete && !objective.IsFinalised)
				{
					stars += objective.RewardStars;
				}
			}
			return stars;
		}
	}

	//-------------------------------------------------------------------------
	// Methods
	//-------------------------------------------------------------------------
	public virtual List<IObjective> GetObjectives()
	{
		List<IObjective> objectives = new List<IObjective>();
		if (challenges != null)
		{
			foreach (Challenge challenge in challenges)
			{
				objectives.Add(challenge);
			}
		}
		return objectives;
	}

	public void MarkUsed()
	{
		SaveGameManager.SetProperty("item_used_" + name, 1);
	}

	public void ApplyConfig(OnlineItemConfig config)
	{
		m_isDiscounted = config != null && config.discounted;
		m_discountCost = config != null ? config.discountCost : cost;
	}
}
