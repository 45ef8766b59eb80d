using UnityEngine;
using System;

/// <summary>
/// An item set in the shop's list: a heading and a row of its items. A click on an item goes to
/// the shop's handler.
/// </summary>
public class GUIElement_ShopItemSet : GUIElement_Base
{
	public UILabel nameLabel;
	public GUIElementList itemList;

	private ItemSet m_itemSet;
	private Action<GUIElement_ShopItem> m_onItemClicked;

	public void Setup(ItemSet itemSet, Action<GUIElement_ShopItem> onItemClicked)
	{
		m_itemSet = itemSet;
		m_onItemClicked = onItemClicked;

		GUIUtils.SetTerm(nameLabel, itemSet.name);

		itemList.ClearElements();
		foreach (Item item in itemSet.items)
		{
			// A challenge star is offered only while it has a challenge of the run's list to complete
			Item_ChallengeStar challengeStar = item as Item_ChallengeStar;
			if (challengeStar && challengeStar.Challenge == null)
				continue;

			GUIElement_ShopItem itemElement = itemList.AddElement<GUIElement_ShopItem>();
			itemElement.Item = item;
			itemElement.IsEquipped = itemSet.canEquipItems && (itemSet.EquippedItem == item);
			itemElement.button.Clicked = OnItemClicked;
		}
		itemList.UpdateElementPositions();
	}

	public GUIElement_ShopItem FindItemElement(Item item)
	{
		return itemList.FindElement<GUIElement_ShopItem>(e => e.Item == item);
	}

	/// <summary>
	/// Refreshes every item after something was bought or equipped.
	/// </summary>
	public void UpdateAllItemsAfterPurchase()
	{
		itemList.ForEachElement<GUIElement_ShopItem>(e =>
		{
			e.IsEquipped = m_itemSet.canEquipItems && (m_itemSet.EquippedItem == e.Item);
			e.UpdateAfterPurchase();
		});
	}

	private void OnItemClicked(GUIButton button)
	{
		GUIElement_ShopItem itemElement = itemList.FindElement<GUIElement_ShopItem>(e => e.button == button);
		if (itemElement && m_onItemClicked != null)
		{
			m_onItemClicked(itemElement);
		}
	}
}
