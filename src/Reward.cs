using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Something given to the player: an item (itemCount of it) and/or coins. Giving goes through the
/// save game's transactions, so a reward is granted at most once per transaction id.
/// </summary>
public class Reward : MonoBehaviour
{
	public string iconName;
	public Item item;
	public int itemCount = 1;
	public int coins;

	public virtual GUIModel Model
	{
		get { return item ? item.model : null; }
	}

	public virtual IList<Bundle> Bundles
	{
		get { return item ? item.previewBundles : null; }
	}

	public virtual string AnalyticsDescription
	{
		get
		{
			if (item)
			{
				return string.Format("{0}+{1}", item.name, itemCount);
			}
			return string.Format("coins+{0}", coins);
		}
	}

	public virtual void GiveToPlayer(string transactionId)
	{
		if (item)
		{
			SaveGameManager.BuyItem(0, item.name, itemCount, transactionId);
		}

		if (coins > 0)
		{
			// The item took the id already, so the coins get their own one derived from it.
			bool deriveId = item && !string.IsNullOrEmpty(transactionId);
			SaveGameManager.AddCoins(coins, deriveId ? transactionId + "-coins" : transactionId);
		}
	}
}
