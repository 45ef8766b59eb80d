/*
 * Runs the hub shop screen, where tabs group item sets, an item list shows the selected tab's
 * sets, and a pedestal shows and buys the chosen item. A state machine orders the flow: picking a
 * tab sets the pedestal item, hides the list (HidingTab), then rebuilds it in ShowTab and settles
 * in TabVisible. The pedestal's purchase, equip and coin events move the machine into modal
 * states, each shown over an overlay and returned to TabVisible by a button, a timer or Back. The
 * tab and item chosen while closed are stored per tab and applied by OnOpened. An idle timer in
 * OnUpdate makes the comment bag speak now and then.
 */
using UnityEngine;
using System;

public class GUIScreen_HubShop : GUIScreen
{
	[Serializable]
	public class Tab
	{
		public string iconName;
 		public string[] itemSetNames;
 		public bool hasProducts;
 		public bool showOffers;
		public Item defaultItem;

		public Item LastItem
		{
			get;
			set;
		}
	}

	/// <summary>
	/// The list states cycle HidingTab, ShowingTab, TabVisible; every other state except Closed and
	/// Closing is a modal panel over the list.
	/// </summary>
	private enum State
	{
		Closed,
		ShowingTab,
		TabVisible,
		PurchaseProductProcessing,
		PurchaseProductComplete,
		EarningCoins,
		RestoreTransactionsProcessing,
		RestoreTransactionsComplete,
		CollectionBuyConfirm,
		CollectionPreparingToShow,
		CollectionShowing,
		GetCoins,
		Error,
		HidingTab,
		Closing
	}

	/// <summary>
	/// Offer zone checked before showing either earn-coins button and passed to the offer screen
	/// when one is clicked.
	/// </summary>
	private const string OfferZoneId = "offer_shop";

	[Header("Shop")]
	public string titleText = "Shop";
	public float scrollToSelectedItemOffset = 800F;
	public float tabShowDuration = 0.5F;
	public float tabHideDuration = 0.5F;
	public float earnCoinsButtonListOffset = -100F;
	public float earnCoinsButtonHeight = 200F;
	public float restoreTransactionsButtonListOffset = -100F;
	public float getCoinsBuyButtonEarnOffsetX = 400F;
	public float getCoinsCancelButtonEarnOffsetX = -400F;
	public GUITransition pedestalTransition;
	public GUIElementList tabList;
	public GUITransition tabListTransition;
	public GUITransition itemListTransition;
	public GUIElementList itemSetList;
	public UIScrollView itemListScrollView;
	public GUIShopItemPedestal itemPedestal;

	public Tab[] tabs;

	public GUITransition overlayTransition;

	// Product purchasing
	[Header("Product purchasing")]
	public GUITransition purchaseProductTransition;
	public UISprite productIconSprite;
	public UILabel productNameLabel;
	public GameObject productProcessingObject;
	public GameObject productCompletedObject;
	public Sound[] productCompletedSounds;

	// Earn coins
	[Header("Earn coins")]
	public GUIButton earnCoinsButton;
	public GUITransition earnCoinsTransition;

	// Restore transactions
	[Header("Restore transactions")]
	public GUIButton restoreTransactionsButton;
	public GUITransition restoreTransactionsTransition;
	public GameObject restoreTransactionsProcessingObject;
	public GameObject restoreTransactionsCompletedObject;
	public Sound[] restoreTransactionsCompletedSounds;

	// Collection
	[Header("Collection")]
	public GUITransition collectionBuyPartialConfirmTransition;
	public UISprite collectionIconSprite;
	public UILabel collectionNameLabel;
	public GUIButton collectionBuyCancelButton;
	public GUIButton collectionBuyConfirmButton;

	// Get Coins
	[Header("Get Coins")]
	public GUITransition getCoinsTransition;
	public Sound[] getCoinsSounds;
	public GUIButton getCoinsBuyButton;
	public Item_CoinPack getCoinsBuyCoinPack;
	public GUIButton getCoinsEarnButton;
	public GUIButton getCoinsCancelButton;

	// Error
	[Header("Error")]
	public GUITransition errorTransition;
	public UILabel errorLabel;
	public Sound[] errorSounds;
	public GUIButton errorCloseButton;

	// Comments
	public CommentMessageBag commentBag;
	[Header("Comments")]
	public float noInteractionCommentTime = 15F;
	public float generalCommentTime = 45F;

	// Camera
	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	public GoEaseType cameraEaseType = GoEaseType.QuartOut;
	public float cameraEaseDuration = 0.5F;

	/// <summary>
	/// Index of the tab whose list is built, or -1 just before OnOpened picks one.
	/// </summary>
	SimpleStateMachine<State> m_stateMachine;
	float m_transitionDuration;
	
	int m_selectedTabIndex;
	/// <summary>
	/// Tab to select on the next open; SelectTab and SetLastTabAndItem both keep it.
	/// </summary>
	int m_lastTabIndex;

	/// <summary>
	/// Highlighted list element; cleared on tab change until ShowTab finds the tab's LastItem
	/// again.
	/// </summary>
	GUIElement_ShopItem m_currentItemElement;

	float m_lastInteractTime;
	float m_lastCommentTime;

	/// <summary>
	/// Collection kept from OnCollectionPurchased until CollectionPreparingToShow hands it to the
	/// gift screen.
	/// </summary>
	Item_Collection m_collectionToShow;

	/// <summary>
	/// Layout positions cached in Awake, so the GetCoins offsets are always added to the original
	/// spots and never pile up over repeated opens.
	/// </summary>
	Vector3 m_getCoinsBuyButtonInitialPos;
	Vector3 m_getCoinsCancelButtonInitialPos;

	public override bool ShouldLookAtUICamera
	{
		get { return true; }
	}

	/// <summary>
	/// Returns false without touching the target unless the hub screen is in the stack. Otherwise
	/// starts from the initial target moved to the mission start position and eases toward the shop
	/// settings; the duration is floored at 0.1 so a zero setting still eases.
	/// </summary>
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		// Only update the target if the hub is visible
		if (!GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_Hub>()))
			return false;

		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;

		currentTarget.EaseToSettings(
			cameraTargetSettings,
			cameraEaseType,
			elapsedTime,
			Mathf.Max(0.1F, cameraEaseDuration));

		return true;
	}

	/// <summary>
	/// Finds the first tab listing the set and targets that set's equipped item. While closed it
	/// only records tab and item for OnOpened. While open it switches tabs, or on the same tab
	/// highlights the item only when the tab already has a different LastItem; with no equipped
	/// item nothing changes on the same tab.
	/// </summary>
	public void SelectItemSet(string itemSetName)
	{
		int tabIndex = -1;
		Item item = null;
		for (int i = 0; i < tabs.Length; ++i)
		{
			if (ListUtils.Contains(tabs[i].itemSetNames, itemSetName))
			{
				tabIndex = i;
				item = ItemManager.Instance.GetItemSet(itemSetName).EquippedItem;
				break;
			}
		}

		if (tabIndex == -1)
			return;

		if (!IsOpen)
		{
			SetLastTabAndItem(tabIndex, item);
		}
		else
		{
			if (tabIndex != m_selectedTabIndex)
			{
				tabs[tabIndex].LastItem = item;
				SelectTab(tabIndex);
			}
			else
			{
				if (item)
				{
					Tab tab = tabs[m_selectedTabIndex];
					if (tab.LastItem && tab.LastItem != item)
					{
						GUIElement_ShopItem itemElement = FindItemElement(item);
						if (itemElement)
						{
							SelectItem(itemElement);
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Same routing as SelectItemSet but for a given item, located through its set. Ignored while
	/// the pedestal locks input or when the item has no set or no tab lists its set.
	/// </summary>
	public void SelectItem(Item item)
	{
		if (itemPedestal.LockUserInput)
			return;

		if (!item)
			return;

		ItemSet itemSet = ItemManager.Instance.GetItemSet(item);
		if (itemSet == null)
			return;


		int tabIndex = -1;
		for (int i = 0; i < tabs.Length; ++i)
		{
			if (ListUtils.Contains(tabs[i].itemSetNames, itemSet.name))
			{
				tabIndex = i;
				break;
			}
		}

		if (tabIndex == -1)
			return;

		if (!IsOpen)
		{
			SetLastTabAndItem(tabIndex, item);
			return;
		}

		if (tabIndex != m_selectedTabIndex)
		{
			tabs[tabIndex].LastItem = item;
			SelectTab(tabIndex);
		}
		else
		{
			if (item)
			{
				Tab tab = tabs[m_selectedTabIndex];
				if (tab.LastItem && tab.LastItem != item)
				{
					GUIElement_ShopItem itemElement = FindItemElement(item);
					if (itemElement)
					{
						SelectItem(itemElement);
					}
				}
			}
		}
	}

	/// <summary>
	/// Linear search through every set element of the built list; returns null for a null item or
	/// one not in the current tab's list.
	/// </summary>
	private GUIElement_ShopItem FindItemElement(Item item)
	{
		if (!item)
			return null;

		int itemSetCount = itemSetList.ElementCount;
		for (int i = 0; i < itemSetCount; ++i)
		{
			var itemSetElement = itemSetList.GetElementAt<GUIElement_ShopItemSet>(i);
			var itemElement = itemSetElement.FindItemElement(item);
			if (itemElement)
				return itemElement;
		}
		return null;
	}

	/// <summary>
	/// Used only while closed; OnOpened passes m_lastTabIndex to SelectTab, which then reads this
	/// LastItem.
	/// </summary>
	void SetLastTabAndItem(int tabIndex, Item item)
	{
		m_lastTabIndex = tabIndex;
		tabs[tabIndex].LastItem = item;
	}

	/// <summary>
	/// Also the click callback given to each set element in ShowTab. The old highlight is found
	/// through the tab's LastItem rather than m_currentItemElement, then LastItem is moved to the
	/// new item before the pedestal shows it.
	/// </summary>
	void SelectItem(GUIElement_ShopItem itemElement)
	{
		if (itemElement == m_currentItemElement)
			return;

		Tab currentTab = tabs[m_selectedTabIndex];

		GUIElement_ShopItem lastElement = FindItemElement(currentTab.LastItem);
		if (lastElement)
			lastElement.IsSelected = false;

		m_currentItemElement = itemElement;
		m_currentItemElement.IsSelected = true;

		currentTab.LastItem = m_currentItemElement.Item;

		itemPedestal.SelectItem(m_currentItemElement.Item);
	}

	/// <summary>
	/// Returns early for the current tab, which is why OnOpened first sets -1. Assumes tabList
	/// holds one button per tab, as built in OnOpening.
	/// </summary>
	void SelectTab(int tabIndex)
	{
		if (tabIndex == m_selectedTabIndex)
			return;

		m_selectedTabIndex = tabIndex;
		m_lastTabIndex = tabIndex;
		m_currentItemElement = null;
		for (int i = 0; i < tabs.Length; ++i)
		{
			GUIElement_ShopTab shopTab = tabList.GetElementAt<GUIElement_ShopTab>(i);
			shopTab.IsSelected = i == m_selectedTabIndex;
		}

		Tab tab = tabs[m_selectedTabIndex];

		// Star challenge items can only be selected if they exist
		Item tabCurrentItem = tab.LastItem;
		if (tabCurrentItem is Item_ChallengeStar)
		{
			var challengeStarItem = tabCurrentItem as Item_ChallengeStar;
			if (challengeStarItem.Challenge == null)
				tabCurrentItem = null;
		}

		// Default to last viewed item, followed by default item, then 1st item that is equipped, then 1st discounted item, then 1st item in set
		if (!tabCurrentItem)
		{
			if (tab.defaultItem)
			{
				tabCurrentItem = tab.defaultItem;
			}
			else
			{
				// Only the tab's first item set is used for the fallbacks; the final fallback is
				// that set's first item.
				ItemSet itemSet = ItemManager.Instance.GetItemSet(tab.itemSetNames[0]);
				if (itemSet.EquippedItem)
				{
					tabCurrentItem = itemSet.EquippedItem;
				}
				else
				{
					tabCurrentItem = ListUtils.Find(itemSet.items, i => i.IsDiscounted);
					if (!tabCurrentItem)
					{
						tabCurrentItem = itemSet.items[0];
					}
				}
			}

			tabs[m_selectedTabIndex].LastItem = tabCurrentItem;
		}

		// From TabVisible or ShowingTab the list is hidden and rebuilt after the hide delay; from
		// Closed, OnOpened calls ShowTab itself. In other states the pedestal changes here but the
		// list is not rebuilt.
		itemPedestal.SelectItem(tabCurrentItem);
		
		switch(m_stateMachine.State)
		{
		case State.TabVisible:
		case State.ShowingTab:
			HideTab();
			break;
		}
	}
	
	/// <summary>
	/// Only starts the hide; OnStateUpdated calls ShowTab once HidingTab has lasted longer than
	/// tabShowDuration.
	/// </summary>
	private void HideTab()
	{
		itemListTransition.Hide();
		m_stateMachine.SetState(State.HidingTab);
	}
	
	/// <summary>
	/// Rebuilds the list from scratch for m_selectedTabIndex, highlights LastItem, places the
	/// optional buttons under the list and scrolls to the highlighted item.
	/// </summary>
	private void ShowTab()
	{
		pedestalTransition.Show();
		
		tabListTransition.Show();
		itemSetList.ClearElements();

		if (itemListScrollView.panel)
			itemListScrollView.ResetPosition();

		Tab tab = tabs[m_selectedTabIndex];
		
		foreach(string itemSetName in tab.itemSetNames)
		{
			ItemSet itemSet = ItemManager.Instance.GetItemSet(itemSetName);

			GUIElement_ShopItemSet itemSetElement = itemSetList.AddElement<GUIElement_ShopItemSet>();
			itemSetElement.Setup(itemSet, SelectItem);
		}
		
		itemSetList.UpdateElementPositions();
		
		Vector3 itemElementPos = Vector3.zero;
		GUIElement_ShopItem itemElement = FindItemElement(tab.LastItem);
		if (itemElement)
		{
			m_currentItemElement = itemElement;
			m_currentItemElement.IsSelected = true;
			
			// Element position in the list's own space, used below to scroll to it; stays zero
			// when LastItem is not in the list.
			itemElementPos = itemSetList.transform.InverseTransformPoint(itemElement.transform.position);
		}
		
		itemListTransition.Show();

		// Buttons stack down from the end of the list. E.g. list y 0 and size offset y -1500: earn
		// coins goes to -1600, and restore to -1600 - 200 - 100 = -1900, or -1600 when earn coins
		// is hidden.
		float earnCoinsY = itemSetList.transform.localPosition.y + itemSetList.AccumulatedSizeOffset.y;

		if (AdManager.CanShowOffer(OfferZoneId) && tab.showOffers)
		{
		    earnCoinsY += earnCoinsButtonListOffset;
			Vector3 newPos = earnCoinsButton.transform.localPosition;
			newPos.y = earnCoinsY;
			earnCoinsButton.transform.localPosition = newPos;
			earnCoinsButton.gameObject.SetActive(true);
			earnCoinsY -= earnCoinsButtonHeight;
		}
		else
		{
		    earnCoinsButton.gameObject.SetActive(false);
		}

		if (Singleton<StoreManager>.Instance.IsRestoreTransactionsSupported && tab.hasProducts)
		{
		    earnCoinsY += restoreTransactionsButtonListOffset;
			Vector3 newPos = restoreTransactionsButton.transform.localPosition;
			newPos.y = earnCoinsY;
			restoreTransactionsButton.transform.localPosition = newPos;
			restoreTransactionsButton.gameObject.SetActive(true);
		}
		else
		{
		    restoreTransactionsButton.gameObject.SetActive(false);
		}

		// Scroll to the selected item element
		if (itemListScrollView.panel)
		{
			Vector3 offset = -itemElementPos;
			offset.y -= scrollToSelectedItemOffset;
			offset.x = 0F;
			offset.z = 0F;

			itemListScrollView.InvalidateBounds();
			itemListScrollView.ResetPosition();
			itemListScrollView.MoveRelative(offset);
			itemListScrollView.RestrictWithinBounds(true);
		}

		m_stateMachine.SetState(State.ShowingTab);
	}

	/// <summary>
	/// The overlay is hidden on entering list states and shown on entering modal ones. The Complete
	/// states swap the processing and completed objects inside the panel opened by the matching
	/// Processing state.
	/// </summary>
	private void OnStateEntered(State state)
	{
		switch(state)
		{
		case State.Closed:
			overlayTransition.Hide();
			break;
		case State.ShowingTab:
			overlayTransition.Hide();
			break;
		case State.TabVisible:
			overlayTransition.Hide();
			break;
		case State.Closing:
			overlayTransition.Hide();
			break;
		case State.PurchaseProductProcessing:
			overlayTransition.Show();
			purchaseProductTransition.Show();
			productProcessingObject.SetActive(true);
			productCompletedObject.SetActive(false);
			break;
		case State.PurchaseProductComplete:
			productProcessingObject.SetActive(false);
			productCompletedObject.SetActive(true);
			SoundManager.Instance.PlayRandomSound(productCompletedSounds, SoundGroup.UI);
			break;
		case State.RestoreTransactionsProcessing:
			overlayTransition.Show();
			restoreTransactionsTransition.Show();
			restoreTransactionsProcessingObject.SetActive(true);
			restoreTransactionsCompletedObject.SetActive(false);
			break;
		case State.RestoreTransactionsComplete:
			restoreTransactionsProcessingObject.SetActive(false);
			restoreTransactionsCompletedObject.SetActive(true);
			SoundManager.Instance.PlayRandomSound(restoreTransactionsCompletedSounds, SoundGroup.UI);
			break;
		case State.CollectionBuyConfirm:
			overlayTransition.Show();
			collectionBuyPartialConfirmTransition.Show();
			break;
		// With an offer available the earn button appears and buy and cancel shift sideways from
		// their cached spots to make room; without one they go back to those spots.
		case State.GetCoins:
			if (AdManager.CanShowOffer(OfferZoneId))
			{
				getCoinsEarnButton.gameObject.SetActive(true);
				getCoinsBuyButton.transform.localPosition = m_getCoinsBuyButtonInitialPos + new Vector3(getCoinsBuyButtonEarnOffsetX, 0);
				getCoinsCancelButton.transform.localPosition = m_getCoinsCancelButtonInitialPos + new Vector3(getCoinsCancelButtonEarnOffsetX, 0);
			}
			else
			{
				getCoinsEarnButton.gameObject.SetActive(false);
				getCoinsBuyButton.transform.localPosition = m_getCoinsBuyButtonInitialPos;
				getCoinsCancelButton.transform.localPosition = m_getCoinsCancelButtonInitialPos;
			}
			overlayTransition.Show();
			getCoinsTransition.Show();
			SoundManager.Instance.PlayRandomSound(getCoinsSounds, SoundGroup.UI);
			break;
		// An error can arrive during product or restore processing, so both of those panels are
		// closed here.
		case State.Error:
			overlayTransition.Show();
			errorTransition.Show();
			restoreTransactionsTransition.Hide();
			purchaseProductTransition.Hide();
			SoundManager.Instance.PlayRandomSound(errorSounds, SoundGroup.UI);
			break;
		}
	}

	/// <summary>
	/// Closes the panels left open by the Complete and Error states; the other states close their
	/// own panels in the button handlers.
	/// </summary>
	private void OnStateExited(State state, State nextState)
	{
		switch(state)
		{
		case State.PurchaseProductComplete:
			purchaseProductTransition.Hide();
			break;
		case State.RestoreTransactionsComplete:
			restoreTransactionsTransition.Hide();
			break;
		case State.Error:
			errorTransition.Hide();
			break;
		}
	}

	/// <summary>
	/// Timings use real time, so they run even when game time is scaled.
	/// </summary>
	private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
	{
		switch(state)
		{
		case State.Closed:
			break;
		case State.ShowingTab:
			if (stateRealTime > tabShowDuration)
			{
				m_stateMachine.SetState(State.TabVisible);
			}
			break;
		// Pending ad rewards are handed to the gift screen first, then ordinary pending rewards,
		// one kind per frame while the list is visible.
		case State.TabVisible:
			if (AdManager.HasPendingRewards())
			{
				GUIScreen.Get<GUIScreen_HubGift>().ShowPendingAdRewards(false);
			}
			else if (GUIScreen.Get<GUIScreen_HubGift>().HasPendingRewards())
			{
				GUIScreen.Get<GUIScreen_HubGift>().ShowPendingRewards();
			}
			break;
		case State.HidingTab:
			if (stateRealTime > tabShowDuration)
			{
				ShowTab();
			}
			break;
		case State.PurchaseProductComplete:
			if (stateRealTime >= 1F)
			{
				m_stateMachine.SetState(State.TabVisible);
		    }
			break;
		case State.RestoreTransactionsComplete:
			if (stateRealTime >= 1F)
			{
				m_stateMachine.SetState(State.TabVisible);
		    }
			break;
		// Waits at least one second and until the screen manager is not blocked before showing the
		// collection.
		case State.CollectionPreparingToShow:
			if (stateRealTime >= 1F && !GUIScreenManager.IsBlocked)
			{
				GUIScreen.Get<GUIScreen_HubGift>().ShowCollection(m_collectionToShow);
				m_stateMachine.SetState(State.CollectionShowing);
			}
			break;
		}
	}

	private void Close()
	{
		GUIScreenManager.PopScreen();
	}
	
	/// <summary>
	/// While the pedestal locks input, the clicked button's highlight is undone unless it was
	/// already the selected tab.
	/// </summary>
	private void OnTabClick(GUIButton button)
	{
		int tabIndex = tabList.FindElementIndex<GUIElement_ShopTab>(e => e.button == button);
		if (itemPedestal.LockUserInput)
		{
			if (tabIndex != m_selectedTabIndex)
			{
				button.IsSelected = false;
			}
			return;
		}

		SelectTab(tabIndex);
	}

	private void OnStartedProductPurchase(Item_Product product)
	{
		productIconSprite.spriteName = product.iconName;
		GUIUtils.SetTerm(productNameLabel, product.displayName);
		m_stateMachine.SetState(State.PurchaseProductProcessing);
	}

	/// <summary>
	/// Refreshes the highlighted element, ends product processing if it was running, and then
	/// raises the static ItemPurchased. A purchase that did not go through OnStartedProductPurchase
	/// leaves the state unchanged.
	/// </summary>
	private void OnItemPurchased(Item item)
	{
		if (m_currentItemElement)
		{
			m_currentItemElement.UpdateAfterPurchase();
		}

		if (m_stateMachine.State == State.PurchaseProductProcessing)
		{
			m_stateMachine.SetState(State.PurchaseProductComplete);
		}

		if (ItemPurchased != null)
		{
			ItemPurchased(item);
		}
	}

	private void OnItemPurchaseFailed(string reason)
	{
		errorLabel.text = reason;
		m_stateMachine.SetState(State.Error);
	}

	/// <summary>
	/// Moves the equipped mark; either item may be missing from the current list, in which case
	/// that side is skipped.
	/// </summary>
	private void OnItemEquipped(Item item, Item lastItem)
	{
		GUIElement_ShopItem lastElement = FindItemElement(lastItem);
		if (lastElement)
			lastElement.IsEquipped = false;

		GUIElement_ShopItem itemElement = FindItemElement(item);
		if (itemElement)
			itemElement.IsEquipped = true;
	}

	private void OnEarnCoinsButtonClicked(GUIButton button)
	{
		GUIScreen.Get<GUIScreen_HubOffer>().ShowForZone(OfferZoneId);
	}

	/// <summary>
	/// The state is set before the restore starts, so a success raised during the call still passes
	/// the check in OnRestoreTransactionsSucceeded.
	/// </summary>
	private void OnRestoreTransactionsButtonClicked(GUIButton button)
	{
		m_stateMachine.SetState(State.RestoreTransactionsProcessing);
		Singleton<StoreManager>.Instance.RestoreTransactions();
	}

	private void OnRestoreTransactionsSucceeded()
	{
		// A success arriving after the state has moved on is ignored. Restores can change
		// ownership of any item, so every element and the pedestal details are refreshed.
		if (m_stateMachine.State == State.RestoreTransactionsProcessing)
		{
			itemSetList.ForEachElement<GUIElement_ShopItemSet>(i => i.UpdateAllItemsAfterPurchase());
			itemPedestal.SetupItemDetails();
			m_stateMachine.SetState(State.RestoreTransactionsComplete);
		}
	}

	private void OnRestoreTransactionsFailed(string reason)
	{
		errorLabel.text = reason;
		m_stateMachine.SetState(State.Error);
	}

	private void OnCollectionBuyRequiresConfirm(Item_Collection collection)
	{
		// Only offered from TabVisible, so it cannot stack over another panel.
		if (m_stateMachine.State == State.TabVisible)
		{
			collectionBuyPartialConfirmTransition.Show();
			GUIUtils.SetTerm(collectionNameLabel, collection.displayName);
			collectionIconSprite.spriteName = collection.iconName;

			m_stateMachine.SetState(State.CollectionBuyConfirm);
		}
	}

	/// <summary>
	/// Closes the panel but leaves the state as CollectionBuyConfirm; the pedestal's following
	/// events drive what comes next.
	/// </summary>
	private void OnCollectionBuyConfirmButtonClicked(GUIButton obj)
	{
		if (m_stateMachine.State == State.CollectionBuyConfirm)
		{
			overlayTransition.Hide();
			collectionBuyPartialConfirmTransition.Hide();

			itemPedestal.OnCollectionBuyConfirmed();
		}
	}

	private void OnCollectionBuyCancelButtonClicked(GUIButton obj)
	{
		if (m_stateMachine.State == State.CollectionBuyConfirm)
		{
			overlayTransition.Hide();
			collectionBuyPartialConfirmTransition.Hide();
			m_stateMachine.SetState(State.TabVisible);
			itemPedestal.OnCollectionBuyCancelled();
		}
	}

	/// <summary>
	/// Acts only during product processing; the collection is shown after the
	/// CollectionPreparingToShow delay.
	/// </summary>
	private void OnCollectionPurchased(Item_Collection collection)
	{
		if (m_stateMachine.State == State.PurchaseProductProcessing)
		{
			m_collectionToShow = collection;
			m_stateMachine.SetState(State.CollectionPreparingToShow);
		}
	}

	private void OnNeedMoreCoins()
	{
		if (m_stateMachine.State == State.TabVisible)
		{
			m_stateMachine.SetState(State.GetCoins);
		}
	}

	/// <summary>
	/// Shared by the buy and cancel buttons. The state returns to TabVisible first, so if the coin
	/// pack lives in another tab, SelectItem's tab switch hides and rebuilds the list.
	/// </summary>
	private void OnGetCoinsButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.GetCoins)
		{
			overlayTransition.Hide();
			getCoinsTransition.Hide();
			m_stateMachine.SetState(State.TabVisible);

			if (button == getCoinsBuyButton)
			{
				SelectItem(getCoinsBuyCoinPack);
			}
		}
	}

	private void OnErrorCloseButtonClicked(GUIButton button)
	{
		overlayTransition.Hide();
		errorTransition.Hide();
		m_stateMachine.SetState(State.TabVisible);
	}

	/// <summary>
	/// Starts in Closed, so the SelectTab in OnOpened does not start a hide. Tab buttons are built
	/// only on the first open.
	/// </summary>
	public override void OnOpening()
	{
		base.OnOpening();
		
		m_stateMachine.SetState(State.Closed);
		
		GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(titleText);
		
		MainCamera.Instance.EnableModelLookAt = true;
		
		if (tabList.ElementCount == 0)
		{
			foreach(Tab tab in tabs)
			{
				GUIElement_ShopTab tabButton = tabList.AddElement<GUIElement_ShopTab>();
				tabButton.iconSprite.spriteName = tab.iconName;
				tabButton.button.Clicked = OnTabClick;
			}
			tabList.UpdateElementPositions();
		}

		// Matched by the unsubscribe in OnClosing under the same check.
		if (Singleton<StoreManager>.Instance.IsRestoreTransactionsSupported)
		{
			Singleton<StoreManager>.Instance.OnRestoreTransactionsFailed += OnRestoreTransactionsFailed;
			Singleton<StoreManager>.Instance.OnRestoreTransactionsSucceeded += OnRestoreTransactionsSucceeded;
		}

		// Star item i gets challenge i only when it exists and meets its basic requirements;
		// others get null, which SelectTab then treats as no choice.
		var itemSet = ItemManager.Instance.GetItemSet("challenge_star");
		var challengeList = Mission.Instance.GenerateChallengeList();
		for (var i = 0; i < itemSet.items.Length; i++)
		{
			var item = itemSet.items[i] as Item_ChallengeStar;
			if (i < challengeList.Count && challengeList[i].HasBasicRequirements)
			{
				item.Challenge = challengeList[i];
			}
			else
			{
				item.Challenge = null;
			}
		}
	}
	
	/// <summary>
	/// Forces SelectTab to run for the stored tab, then builds the list directly and resets both
	/// comment timers.
	/// </summary>
	public override void OnOpened()
	{
		base.OnOpened();

		AnalyticsManager.SendEvent("open_shop");

		m_selectedTabIndex = -1;
		SelectTab(m_lastTabIndex);

		m_lastInteractTime = TimeSinceOpen;
		m_lastCommentTime = TimeSinceOpen;

		itemPedestal.OnShopOpened();

		ShowTab();
	}
	
	public override void OnClosing()
	{
		base.OnClosing();
		
		MainCamera.Instance.EnableModelLookAt = false;
		
		m_stateMachine.SetState(State.Closing);
		
		itemPedestal.OnShopClosing();

		if (Singleton<StoreManager>.Instance.IsRestoreTransactionsSupported)
		{
			Singleton<StoreManager>.Instance.OnRestoreTransactionsFailed -= OnRestoreTransactionsFailed;
			Singleton<StoreManager>.Instance.OnRestoreTransactionsSucceeded -= OnRestoreTransactionsSucceeded;
		}
	}
	
	public override void OnClosed()
	{
		base.OnClosed();
	}
	
	/// <summary>
	/// Returns false without acting while the pedestal locks input. The two confirm panels are
	/// cancelled as if their cancel button were pressed; in every other state, Error included, Back
	/// closes the screen.
	/// </summary>
	public override bool OnBack()
	{
		if (itemPedestal.LockUserInput)
			return false;

		switch (m_stateMachine.State)
		{
			case State.CollectionBuyConfirm:
				OnCollectionBuyCancelButtonClicked(collectionBuyCancelButton);
				return true;
			case State.GetCoins:
				OnGetCoinsButtonClicked(getCoinsCancelButton);
				return true;
			default:
				Close();
				return true;
		}
	}

	/// <summary>
	/// Speaks after noInteractionCommentTime seconds without interaction or generalCommentTime
	/// seconds since the last comment. E.g. with 15 and 45, an idle user hears a comment every 15
	/// seconds. Both timers reset even when the overlay suppresses speech.
	/// </summary>
	public override void OnUpdate()
	{
		base.OnUpdate();
		m_stateMachine.UpdateState();

		if (TimeSinceOpen - m_lastInteractTime > noInteractionCommentTime ||
			TimeSinceOpen - m_lastCommentTime > generalCommentTime)
		{
			if (!overlayTransition.IsShowing)
			{
				commentBag.Speak();
			}
			m_lastInteractTime = TimeSinceOpen;
			m_lastCommentTime = TimeSinceOpen;
		}
	}
	
	/// <summary>
	/// Wires the state machine, pedestal events and panel buttons once for the screen's lifetime;
	/// only the restore events are re-subscribed per open.
	/// </summary>
	protected override void Awake ()
	{
		base.Awake();

		m_stateMachine = new SimpleStateMachine<State>();
		m_stateMachine.StateEntered += OnStateEntered;
		m_stateMachine.StateExited += OnStateExited;
		m_stateMachine.StateUpdated += OnStateUpdated;

		itemPedestal.StartedProductPurchase += OnStartedProductPurchase;
		itemPedestal.CollectionBuyRequiresConfirm += OnCollectionBuyRequiresConfirm;
		itemPedestal.CollectionPurchased += OnCollectionPurchased;
		itemPedestal.ItemPurchased += OnItemPurchased;
		itemPedestal.ItemPurchaseFailed += OnItemPurchaseFailed;
		itemPedestal.ItemEquipped += OnItemEquipped;
		itemPedestal.NeedMoreCoins += OnNeedMoreCoins;
		itemPedestal.UserInteracted += OnUserInteracted;

		errorCloseButton.Clicked += OnErrorCloseButtonClicked;

		earnCoinsButton.Clicked += OnEarnCoinsButtonClicked;
		getCoinsEarnButton.Clicked += OnEarnCoinsButtonClicked;

		restoreTransactionsButton.Clicked += OnRestoreTransactionsButtonClicked;

		collectionBuyCancelButton.Clicked += OnCollectionBuyCancelButtonClicked;
		collectionBuyConfirmButton.Clicked += OnCollectionBuyConfirmButtonClicked;

		getCoinsBuyButton.Clicked += OnGetCoinsButtonClicked;
		getCoinsCancelButton.Clicked += OnGetCoinsButtonClicked;
		m_getCoinsBuyButtonInitialPos = getCoinsBuyButton.transform.localPosition;
		m_getCoinsCancelButtonInitialPos = getCoinsCancelButton.transform.localPosition;
	}

	/// <summary>
	/// Resets only the idle timer, so the general comment timer still fires during steady
	/// interaction.
	/// </summary>
	private void OnUserInteracted()
	{
		m_lastInteractTime = TimeSinceOpen;
	}

	/// <summary>
	/// Raised after each purchase handled by OnItemPurchased; it is static, so listeners need no
	/// reference to the screen.
	/// </summary>
	public static Action<Item> ItemPurchased;
}
