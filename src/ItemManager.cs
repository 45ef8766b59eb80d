using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Owns the item sets, finds items and products by name, equips items, and applies the server's
/// item config (discounts) to the current costs.
/// </summary>
public class ItemManager : Singleton<ItemManager>
{
	public ItemSet[] itemSets;

	private List<OnlineItemConfig> m_itemConfigs = new List<OnlineItemConfig>();

	//-------------------------------------------------------------------------
	// Lookup
	//-------------------------------------------------------------------------
	public ItemSet GetItemSet(string setName)
	{
		foreach (ItemSet itemSet in itemSets)
		{
			if (itemSet.name == setName)
			{
				return itemSet;
			}
		}
		return null;
	}

	public ItemSet GetItemSet(Item item)
	{
		foreach (ItemSet itemSet in itemSets)
		{
			if (itemSet.Contains(item))
			{
				return itemSet;
			}
		}
		return null;
	}

	public Item GetItem(string setName, string itemName)
	{
		ItemSet itemSet = GetItemSet(setName);
		return itemSet != null ? itemSet.GetItem(itemName) : null;
	}

	/// <summary>
	/// Finds an item by name in every set, and among the missions, which are items too.
	/// </summary>
	public Item FindItem(string itemName)
	{
		foreach (Item item in GetAllItems())
		{
			if (item.name == itemName)
			{
				return item;
			}
		}
		return null;
	}

	public Item_Product FindProduct(string productId)
	{
		foreach (Item item in GetAllItems())
		{
			Item_Product product = item as Item_Product;
			if (product && product.productId == productId)
			{
				return product;
			}
		}
		return null;
	}

	public List<Item> GetAllItems()
	{
		List<Item> allItems = new List<Item>();
		foreach (ItemSet itemSet in itemSets)
		{
			allItems.AddRange(itemSet.items);
		}

		MissionManager missionManager = Singleton<MissionManager>.Instance;
		if (missionManager)
		{
			allItems.AddRange(missionManager.mainMissions);
			allItems.AddRange(missionManager.eventMissions);
			allItems.AddRange(missionManager.multiplayerMissions);
		}
		return allItems;
	}

	//-------------------------------------------------------------------------
	// Equipping
	//-------------------------------------------------------------------------
	/// <summary>
	/// Equips the item in its set. An avatar becomes the player's avatar, as a pick on the profile does.
	/// </summary>
	public void EquipItem(Item item)
	{
		ItemSet itemSet = GetItemSet(item);
		if (itemSet != null && itemSet.name == SaveGameManager.AvatarItemSetName)
		{
			SaveGameManager.LocalPlayerAvatar = item;
		}
		else if (itemSet != null)
		{
			itemSet.EquipItem(item.name);
		}
	}

	/// <summary>
	/// Equips the owned items that go with this one (a location's costume, say).
	/// </summary>
	public void EquipDependentItems(Item item)
	{
		if (item.dependentItems == null)
		{
			return;
		}

		foreach (Item dependentItem in item.dependentItems)
		{
			if (dependentItem && dependentItem.Unlocked)
			{
				EquipItem(dependentItem);
			}
		}
	}

	//-------------------------------------------------------------------------
	// Loading and config
	//-------------------------------------------------------------------------
	/// <summary>
	/// Checks every set's equipped item against the save game; with resetEquippedItems each set
	/// goes back to its default item.
	/// </summary>
	public void Load(bool resetEquippedItems)
	{
		foreach (ItemSet itemSet in itemSets)
		{
			if (resetEquippedItems && itemSet.DefaultItem)
			{
				itemSet.EquipItem(itemSet.DefaultItem.name);
			}
			itemSet.ValidateEquippedItem();
		}
	}

	public void SetConfig(List<OnlineItemConfig> itemConfigs)
	{
		m_itemConfigs = itemConfigs ?? new List<OnlineItemConfig>();
		RefreshCurrentCosts();
	}

	public void RefreshCurrentCosts()
	{
		foreach (Item item in GetAllItems())
		{
			item.ApplyConfig(m_itemConfigs.Find(c => c.itemName == item.name));
		}
	}

	/// <summary>
	/// Asks the store for the prices of every product.
	/// </summary>
	public void LoadProductList()
	{
		if (!Singleton<StoreManager>.Instance)
		{
			return;
		}

		List<Item_Product> products = new List<Item_Product>();
		foreach (Item item in GetAllItems())
		{
			Item_Product product = item as Item_Product;
			if (product)
			{
				products.Add(product);
			}
		}
		Singleton<StoreManager>.Instance.LoadProducts(products);
	}
}
