using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Hands out gifts: pending and free rewards, a video gift, a bought collection. Each gift is
/// shown by GUIPiece_Gift, which gives it; the transaction ids keep a gift from being given twice.
/// </summary>
public class GiftManager : Singleton<GiftManager>
{
	public const string CoinsRewardName = "coins";

	public Reward[] rewards;
	public Reward[] videoGifts;

	private List<Reward> m_createdRewards = new List<Reward>();

	//-------------------------------------------------------------------------
	// Rewards
	//-------------------------------------------------------------------------
	/// <summary>
	/// The reward giving amount of the named item (or of coins), made on first use; null when no
	/// such item exists.
	/// </summary>
	public Reward FindReward(string itemName, int amount)
	{
		Reward reward = FindReward(rewards, itemName, amount);
		if (!reward)
		{
			reward = FindReward(m_createdRewards.ToArray(), itemName, amount);
		}
		if (reward)
		{
			return reward;
		}

		Item item = null;
		if (itemName != CoinsRewardName)
		{
			item = ItemManager.Instance.FindItem(itemName);
			if (!item)
			{
				return null;
			}
		}

		GameObject rewardObject = new GameObject(string.Format("{0}_{1}", itemName, amount));
		rewardObject.transform.parent = transform;
		reward = rewardObject.AddComponent<Reward>();
		reward.item = item;
		reward.itemCount = item ? amount : 0;
		reward.coins = item ? 0 : amount;
		reward.iconName = item ? item.iconName : string.Empty;
		m_createdRewards.Add(reward);
		return reward;
	}

	private static Reward FindReward(Reward[] list, string itemName, int amount)
	{
		foreach (Reward reward in list)
		{
			if (reward.item ? (reward.item.name == itemName && reward.itemCount == amount) :
				(itemName == CoinsRewardName && reward.coins == amount))
			{
				return reward;
			}
		}
		return null;
	}

	public void ClaimReward(Reward reward, string transactionId, Action<bool> finished)
	{
		List<PendingReward> gifts = new List<PendingReward>();
		gifts.Add(new PendingReward() { reward = reward, transactionId = transactionId, reason = string.Empty });
		StartCoroutine(ShowGifts(gifts, finished));
	}

	/// <summary>
	/// Gives the rewards and takes them out of the save game's pending list.
	/// </summary>
	public void ClaimPendingRewards(List<PendingReward> pendingRewards, Action<bool> finished)
	{
		StartCoroutine(ShowGifts(new List<PendingReward>(pendingRewards), finished));
	}

	/// <summary>
	/// Reveals a bought collection item by item; owning the collection already unlocks them.
	/// </summary>
	public void ShowCollection(Item_Collection collection, Action<bool> finished)
	{
		List<PendingReward> gifts = new List<PendingReward>();
		foreach (Item item in collection.items)
		{
			Reward reward = FindReward(item.name, 1);
			if (reward)
			{
				gifts.Add(new PendingReward() { reward = reward, transactionId = "collection_" + collection.name + "_" + item.name, reason = string.Empty });
			}
		}
		StartCoroutine(ShowGifts(gifts, finished));
	}

	//-------------------------------------------------------------------------
	// Video gifts
	//-------------------------------------------------------------------------
	public bool IsGiftAdAvailable(string zoneId)
	{
		return videoGifts.Length > 0 && AdManager.CanShowAd(zoneId);
	}

	/// <summary>
	/// Plays a video for the zone and, when it was watched, gives one of the video gifts.
	/// </summary>
	public void WatchVideoForGift(string zoneId, Action<bool> finished)
	{
		AdManager.ShowAd(zoneId, delegate(bool shown)
		{
			if (!shown || videoGifts.Length == 0)
			{
				finished(false);
				return;
			}

			Reward gift = videoGifts[UnityEngine.Random.Range(0, videoGifts.Length)];
			AnalyticsManager.SendEvent("video_gift", "zone", zoneId, "reward", gift.AnalyticsDescription);
			ClaimReward(gift, SaveGameManager.GenerateUniqueTransactionId("video_"), finished);
		});
	}

	//-------------------------------------------------------------------------
	private IEnumerator ShowGifts(List<PendingReward> gifts, Action<bool> finished)
	{
		GUIPiece_Gift giftPiece = GUIPiece.Get<GUIPiece_Gift>();
		bool hasFinishedShowing = gifts.Count == 0;
		Action onFinishedShowing = delegate { hasFinishedShowing = true; };
		giftPiece.FinishedShowingGifts += onFinishedShowing;

		foreach (PendingReward gift in gifts)
		{
			giftPiece.ShowGift(gift.reward, gift.transactionId, gift.reason);
		}

		while (!hasFinishedShowing)
		{
			yield return null;
		}
		giftPiece.FinishedShowingGifts -= onFinishedShowing;

		foreach (PendingReward gift in gifts)
		{
			if (SaveGameManager.HasPendingReward(gift.transactionId))
			{
				SaveGameManager.RemovePendingReward(gift.transactionId);
			}
		}
		SaveGameManager.Save();

		finished(true);
	}
}
