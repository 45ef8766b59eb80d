/*
 * Title notification for the first locked collection item that is new or discounted; clicking
 * opens the shop with that item selected.
 */
using UnityEngine;

public class GUITitleNotification_Collection : GUITitleNotification {

	public UISprite itemSprite;
	public GameObject newObject;
	public GameObject discountedObject;

	Item m_item;

	/// <summary>
	/// Reading this stores the found item in m_item, which OnShow and OnButtonClicked then use, so
	/// it must be checked before Show.
	/// </summary>
	public override bool ShouldShow { get { 
			m_item = GetDiscountedOrNewItem();
			return m_item != null; 
		} }

	protected override void OnShow()
	{
		if (m_item) {
			itemSprite.spriteName = m_item.iconName;

			bool isDiscounted = m_item.IsDiscounted;
			discountedObject.SetActive(isDiscounted);
			// Discount wins over new: an item that is both shows only the discounted badge.
			newObject.SetActive(!isDiscounted);
		} else {
			transition.Hide();
		}
	}
	
	protected override void OnButtonClicked() {
		var shop = GUIScreen.Get<GUIScreen_HubShop>();
		GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(shop, "shop", false, false);
		shop.SelectItem(m_item);
	}
	
	private Item GetDiscountedOrNewItem() {
		ItemSet itemSet = ItemManager.Instance.GetItemSet("collection");
		
		for (int i = 0; i < itemSet.items.Length; i++) {
			var item = itemSet.items[i] as Item_Collection;
			if (!item.Unlocked) {
                
				if (item.IsNew || item.IsDiscounted)
					return item;

			}
		}
		
		return null;
	}
}
