using UnityEngine;

/// <summary>
/// A named group of items (costumes, avatars, equipment, boosters...). When the set can equip
/// items, the equipped one is kept in the save game by name, falling back to the default item.
/// </summary>
public class ItemSet : MonoBehaviour
{
	public Item[] items;
	public int defaultIndex;
	public bool canEquipItems = true;

	private string EquippedKey
	{
		get { return "equipped_" + name; }
	}

	public Item DefaultItem
	{
		get { return items.Length > 0 ? items[Mathf.Clamp(defaultIndex, 0, items.Length - 1)] : null; }
	}

	public Item EquippedItem
	{
		get
		{
			if (!canEquipItems)
			{
				return null;
			}

			Item item = GetItem(SaveGameManager.GetString(EquippedKey));
			return item ? item : DefaultItem;
		}
	}

	public Item GetItem(string itemName)
	{
		if (string.IsNullOrEmpty(itemName))
		{
			return null;
		}

		foreach (Item item in items)
		{
			if (item.name == itemName)
			{
				return item;
			}
		}
		return null;
	}

	public bool Contains(Item item)
	{
		foreach (Item setItem in items)
		{
			if (setItem == item)
			{
				return true;
			}
		}
		return false;
	}

	public void EquipItem(string itemName)
	{
		if (canEquipItems && GetItem(itemName))
		{
			SaveGameManager.SetString(EquippedKey, itemName);
		}
	}

	/// <summary>
	/// Puts the default item back when the equipped one is no longer owned.
	/// </summary>
	public void ValidateEquippedItem()
	{
		Item item = GetItem(SaveGameManager.GetString(EquippedKey));
		if (item && !item.Unlocked)
		{
			SaveGameManager.SetString(EquippedKey, DefaultItem ? DefaultItem.name : string.Empty);
		}
	}
}
