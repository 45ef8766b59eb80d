/*
 * Drives a shop pedestal that shows one selected item's 3D model with its name, description, buy
 * or equip buttons and an info panel. It also runs the coin and store purchases for that item. A
 * small state machine in m_state is advanced by UpdateState every frame. Selections go into
 * m_queuedItem, and ProcessItemQueue acts on them only in ReadyToLoadItem, where it loads the
 * item, or in ItemVisible, where it starts the hide. Loading leads through LoadingItem and
 * ShowingItem to ItemVisible, and hiding ends back in ReadyToLoadItem. OnShopOpened must run first
 * to subscribe to StoreManager's purchase events and leave the Closed state, and OnShopClosing
 * undoes both.
 */
using System;
using System.Collections;
using UnityEngine;

public class GUIShopItemPedestal : MonoBehaviour
{
	public float modelScale = 1f;

	/// <summary>
	/// Longest time in seconds that LoadingItem waits for the preview bundles. A bundle that loads
	/// early is still not shown before 0.25 seconds, so with 0.5 the model appears between 0.25 and
	/// 0.5 seconds after loading starts.
	/// </summary>
	public float modelLoadTimeout = 0.50f;
	/// <summary>
	/// Also the time ShowingItem waits before switching to ItemVisible.
	/// </summary>
	public float modelShowDuration = 0.50f;
	/// <summary>
	/// Used for the hide tween and as the time HidingItem waits before it unloads the model.
	/// </summary>
	public float modelHideDuration = 0.50f;
	/// <summary>
	/// The model node is placed here before it tweens to the origin on show. On hide it tweens to
	/// modelExitPosition.
	/// </summary>
	public Vector3 modelEnterPosition = new Vector3(0, 2000f);
	public Vector3 modelExitPosition = new Vector3(0, -2000f);

	public float modelOffsetTransitionDuration = 0.75f;
	public GoEaseType modelOffsetTransitionEaseType = GoEaseType.CubicInOut;

	/// <summary>
	/// These rates are multiplied by Time.deltaTime and used as Lerp factors. At 60 fps, 30 gives
	/// 0.5, so the shown angle closes half the gap to the target each frame, and 5 gives about
	/// 0.083 of speed lost per frame.
	/// </summary>
	public float modelRotationFilter = 30f;
	public float modelRotationSpeedFilter = 5f;
	/// <summary>
	/// Degrees per second taken off the accumulated spin. Once the accumulated spin goes above the
	/// threshold, the ItemVisible state plays idle animation 4.
	/// </summary>
	public float modelRotationCumulativeDecay = 100f;
	public float modelRotationCumulativeDizzyhreshold = 360f;
	/// <summary>
	/// Degrees of turn for a horizontal drag across the full screen width. A drag to the right
	/// across half the screen turns the target by -180 degrees.
	/// </summary>
	public float modelDragSensitivity = 360f;

	/// <summary>
	/// The shadow sprite's "color" property is tweened to these colours on show and on hide.
	/// </summary>
	public Color shadowShowColour = new Color(0, 0, 0, 1f);
	public Color shadowHideColour = new Color(0, 0, 0, 0f);

	[Header("Buy Animation")]
	public FloatRange buyCoinRainCountRange = new FloatRange(200f, 10000f);
	public FloatRange buyCoinRainDurationRange = new FloatRange(2f, 6f);
	public FloatRange buyModelScaleIncreaseRange = new FloatRange(1.1f, 1.2f);
	public Vector3Range buyModelShakeRange = new Vector3Range(-3f, -3f, -3f, 3f, 3f, 3f);
	/// <summary>
	/// Read at the shake progress ratio to drive the ice cube's _OverlayCutoff while it is being
	/// bought.
	/// </summary>
	public FloatRange buyIceCubeCutoffRange = new FloatRange(1f, 0.1f);
	public FloatRange iceHitSoundVolume = new FloatRange(0.6f, 1f);
	/// <summary>
	/// Random gap in seconds between ice hit sounds during the buy shake.
	/// </summary>
	public FloatRange iceHitSoundInterval = new FloatRange(0.15f, 0.25f);

	/// <summary>
	/// Unity does not serialize the fields marked NonSerialized, so they always keep these code
	/// defaults and never take inspector values.
	/// </summary>
	[NonSerialized]
	public int baseDescriptionOffset = 100;
	[NonSerialized]
	public int baseDescriptionMaxHeight = 160;
	[NonSerialized]
	public int collectionContainerHeight = 200;
	[NonSerialized]
	public int collectionDescriptionMaxHeightOffset = -80;
	[NonSerialized]
	public int boosterCountContainerHeight = 140;
	[NonSerialized]
	public int boosterCountPadding = 105;
	[NonSerialized]
	public Color boosterCountMaxActiveColour = new Color(0f, 1f, 0f);
	[NonSerialized]
	public Color boosterCountMaxInactiveColour = new Color(.17f, .17f, .17f);

	[NonSerialized]
	public int infoWindowMaxHeight = 900;
	[NonSerialized]
	public int infoWindowTopPadding = 20;
	[NonSerialized]
	public int infoWindowBottomPadding = 40;
	[NonSerialized]
	public int infoWindowElementPadding = 10;

	/// <summary>
	/// Heights and offsets used by SetupItemInfo to stack the info window sections from the top
	/// down.
	/// </summary>
	[NonSerialized]
	public int starCountHeight = 120;
	[NonSerialized]
	public int statDetailsHeightOffset = -40;
	[NonSerialized]
	public int minFlavourTextHeight = 200;
	[NonSerialized]
	public int collectionContentsLabelMaxHeight = 350;

	/// <summary>
	/// Raised to the owning screen. UserInteracted and ItemEquipped are checked for null first,
	/// while the others are called directly, so the owner is expected to assign them.
	/// </summary>
	public System.Action<Item_Product> StartedProductPurchase;
	public System.Action<Item_Collection> CollectionBuyRequiresConfirm;
	public System.Action<Item_Collection> CollectionPurchased;
	public System.Action<Item> ItemPurchased;
	public System.Action<string> ItemPurchaseFailed;
	public System.Action<Item, Item> ItemEquipped;
	public System.Action NeedMoreCoins;
	public System.Action UserInteracted;

	[Header("Name")]
	public GUITransition nameTransition;
	public UILabel nameLabel;

	[Header("Model")]
	public Transform modelNode;
	public UIWidget modelEffectsWidget;
	public GameObject modelShowEffect;
	public Transform modelOffsetNode;
	public Transform modelRotationNode;
	public GUIDragProxy modelDragProxy;
	/// <summary>
	/// Sent to the model instance in SetupItemDetails: shopEvent every time, then lockedEvent or
	/// unlockedEvent.
	/// </summary>
	public ModelMesh.ModelEvent shopEvent;
	public ModelMesh.ModelEvent lockedEvent;
	public ModelMesh.ModelEvent unlockedEvent;
	/// <summary>
	/// Shown over locked items that are not products. Its active state is also read by
	/// HideCurrentItem and by the ItemVisible idle logic.
	/// </summary>
	public GameObject lockedObject;
	public ParticleSystem lockedParticles;
	public Renderer iceCubeRenderer;
	public Transform modelExtrasScaleNode;
	public Transform shadowScaleNode;
	public SpriteRenderer shadowSprite;
	/// <summary>
	/// Only one of the unlocked or selected effects is spawned at a time and kept in
	/// m_currentModelEffects. The booster effect is spawned once per booster purchase and is not
	/// tracked.
	/// </summary>
	public FXEmissionController modelUnlockedEffectsPrefab;
	public FXEmissionController modelSelectedEffectsPrefab;
	public FXEmissionController modelBoosterAddEffectsPrefab;
	public GameObject buyEffect;

	[Header("Audio")]
	public AudioSourceSettings audioSourceSettings;
	public Sound coinRainLoop;
	public Sound coinRainCompleteSound;
	public Sound[] iceHitSounds;

	[Header("Description")]
	public GUITransition descriptionTransition;
	public UILabel descriptionLabel;
	public UIWidget descriptionBackground;

	public GameObject buyContainer;
	public UILabel costLabel;
	public GUIButton buyButton;

	public GameObject buyDiscountedContainer;
	public UILabel costDiscountedLabel;
	public UILabel costNormalLabel;
	public GUIButton buyDiscountedButton;

	public GameObject selectContainer;
	public GUIButton selectButton;
	public GameObject selectedContainer;

	public GameObject lockedContainer;
	public GUIButton lockedButton;
	public GameObject lockedDefaultContainer;
	public GameObject lockedRankContainer;
	public UILabel lockedRankLabel;
	public GameObject lockedItemContainer;
	public UISprite lockedItemSprite;

	[Header("Products")]
	public GameObject buyProductContainer;
	public GUIButton buyProductButton;
	public GameObject buyProductDefaultContainer;
	public GameObject buyProductCostContainer;
	public UILabel buyProductCostLabel;
	public UILabel buyProductCurrencyLabel;

	public GameObject buyDiscountedProductContainer;
	public GUIButton buyDiscountedProductButton;
	public GameObject buyDiscountedProductDefaultContainer;
	public GameObject buyDiscountedProductCostContainer;
	public UILabel buyDiscountedProductCostLabel;
	public UILabel buyDiscountedProductCurrencyLabel;

	public GameObject productUnlockedContainer;

	[Header("Collection")]
	public GameObject collectionContainer;
	public GUIButton collectionButton;
	public UISprite collectionIconSprite;
	public UILabel collectionNameLabel;
	public GameObject collectionDiscountedObject;

	[Header("Boosters")]
	public UIWidget boosterCountContainer;
	public GUIElementList boosterCountList;
	public UILabel boosterCountMaxLabel;
	public GameObject boosterFullContainer;

	[Header("More Info")]
	public GUIButton infoButton;
	public GUIButtonTheme infoButtonEnabledTheme;
	public GUIButtonTheme infoButtonEnabledAltTheme;
	public GUIButtonTheme infoButtonDisabledTheme;
	public GUITransition infoTransition;

	public UIWidget infoWindow;
	public GameObject starCountContainer;
	public PrefabReference starRef;
	public UILabel lockedDetailsLabel;
	public GameObject statDetailsContainer;
	public GUIElementList statDetailsList;
	public GameObject flavourTextContainer;
	public UILabel flavourTextLabel;
	public GameObject collectionInfoContainer;
	public UILabel collectionContentsLabel;
	public UILabel collectionValueLabel;
	public UISprite collectionCoinSprite;

	/// <summary>
	/// UpdateState polls this. SetState stamps m_stateStartTime in real time, so every state timer
	/// ignores Time.timeScale.
	/// </summary>
	private State m_state;
	private float m_stateStartTime;
	/// <summary>
	/// The item on show. It holds a preview bundle reference from LoadQueuedItem until
	/// UnloadCurrentItem releases it.
	/// </summary>
	private Item m_currentItem;
	/// <summary>
	/// Only the most recent selection waits here. A later SelectItem overwrites an earlier one that
	/// was not yet loaded.
	/// </summary>
	private Item m_queuedItem;
	private GUIModel m_currentItemModelInstance;
	private bool m_useIdleAnimations;
	private Bounds m_currentItemModelBounds;
	private FXEmissionController m_currentModelEffects;
	private bool m_isDraggingModel;
	/// <summary>
	/// The displayed angle, the angle it eases toward, the inertia speed in degrees per second, and
	/// the decaying total of spin used for the dizzy animation.
	/// </summary>
	private float m_modelRotation;
	private float m_modelRotationTarget;
	private float m_modelRotationSpeed;
	private float m_modelRotationCumulative;
	private AudioSource m_audio;
	/// <summary>
	/// Set after a challenge star is bought. While it is set, user input is locked and the end of
	/// the hide moves to the rank screen instead of loading another item.
	/// </summary>
	private bool m_shouldShowRankUp;

	/// <summary>
	/// True during a coin purchase animation or a pending store purchase, and while a rank-up
	/// transition is pending.
	/// </summary>
	public bool LockUserInput
	{
		get
		{
			return m_state == State.BuyingItem || m_shouldShowRankUp;
		}
	}

	/// <summary>
	/// Subscribes before leaving Closed so that a purchase started later gets its callbacks. Then
	/// it loads any item selected while the shop was closed.
	/// </summary>
	public void OnShopOpened()
	{
		Singleton<StoreManager>.Instance.OnPurchaseProductSucceeded += OnPurchaseProductSucceeded;
		Singleton<StoreManager>.Instance.OnPurchaseProductFailed += OnPurchaseProductFailed;

		SetState(State.ReadyToLoadItem);
		ProcessItemQueue();
	}

	/// <summary>
	/// Must pair with OnShopOpened, or the store handlers would be added twice. The Closed state
	/// stops both UpdateState and ProcessItemQueue from acting.
	/// </summary>
	public void OnShopClosing()
	{
		Singleton<StoreManager>.Instance.OnPurchaseProductSucceeded -= OnPurchaseProductSucceeded;
		Singleton<StoreManager>.Instance.OnPurchaseProductFailed -= OnPurchaseProductFailed;

		if (m_currentModelEffects)
		{
			m_currentModelEffects.DisableEmissionAndDespawn();
			m_currentModelEffects = null;
		}

		m_shouldShowRankUp = false;

		SetState(State.Closed);
	}

	/// <summary>
	/// Selecting the item already shown does nothing, unless that item is being hidden. In that
	/// case it is queued so it comes back once the hide ends. UserInteracted fires only when a
	/// selection is actually queued.
	/// </summary>
	public void SelectItem(Item item)
	{
		if (item != m_currentItem || m_state == State.HidingItem)
		{
			m_queuedItem = item;
			ProcessItemQueue();

			if (UserInteracted != null)
			{
				UserInteracted();
			}
		}
	}

	/// <summary>
	/// Called after every state change that can accept a new item. Only ReadyToLoadItem and
	/// ItemVisible act on the queue, and other states leave it until they end and call again. For
	/// example, picking B while A is ShowingItem keeps B queued. When A turns visible this call
	/// starts hiding A, and when the hide ends B is loaded.
	/// </summary>
	private void ProcessItemQueue()
	{
		if (!m_queuedItem)
		{
			return;
		}

		// Clears a queue that points back at the item already visible, such as picking B then A
		// again while A is still showing.
		if (m_currentItem == m_queuedItem && m_state != State.HidingItem)
		{
			m_queuedItem = null;
			return;
		}

		switch(m_state)
		{
			case State.ReadyToLoadItem:
			{
				LoadQueuedItem();
			}
			break;

			case State.ItemVisible:
			{
				HideCurrentItem();
			}
			break;
		}
	}

	/// <summary>
	/// Old tweens are killed first so a show tween still running can't fight the hide. The model
	/// stays loaded until HidingItem times out in UpdateState.
	/// </summary>
	private void HideCurrentItem()
	{
		descriptionTransition.Hide();
		infoTransition.Hide();

		Go.killAllTweensWithTarget(modelNode);
		Go.killAllTweensWithTarget(shadowSprite);
		Go.to(modelNode, modelHideDuration, new GoTweenConfig().scale(Vector3.zero).localPosition(modelExitPosition).setEaseType(GoEaseType.QuintOut));
		Go.to(shadowSprite, modelHideDuration, new GoTweenConfig().colorProp("color", shadowHideColour).setEaseType(GoEaseType.QuintOut));
		nameTransition.Hide();

		if (lockedObject.activeSelf)
		{
			lockedParticles.Clear(true);
			lockedParticles.Stop(true);
		}

		if (m_currentModelEffects)
		{
			m_currentModelEffects.DisableEmissionAndDespawn();
			m_currentModelEffects = null;
		}

		SetState(State.HidingItem);
	}

	/// <summary>
	/// Destroys the instance and releases the bundle reference taken in LoadQueuedItem. Each part
	/// is checked, so calling it with nothing loaded has no effect.
	/// </summary>
	private void UnloadCurrentItem()
	{
		if (m_currentItemModelInstance)
		{
			GameObject.Destroy(m_currentItemModelInstance.gameObject);
			m_currentItemModelInstance = null;
		}

		if (m_currentItem)
		{
			BundleManager.Instance.RemoveReference(m_currentItem.previewBundles, this);
			m_currentItem = null;
		}
	}

	/// <summary>
	/// Needs a non-null m_queuedItem, which ProcessItemQueue checks. The bundle reference is added
	/// before the model is built. The model waits at the enter position with the scale the hide or
	/// OnEnable left, which is zero, until LoadingItem starts the show tween.
	/// </summary>
	private void LoadQueuedItem()
	{
		m_currentItem = m_queuedItem;
		m_queuedItem = null;

		BundleManager.Instance.AddReference(m_currentItem.previewBundles, this);

		SetupItemModel();
		SetupItemDetails();

		modelNode.localPosition = modelEnterPosition;
		Go.killAllTweensWithTarget(modelNode);

		SetState(State.LoadingItem);
	}

	/// <summary>
	/// Items without a model leave no instance. The offset node tweens to the model's pivot offset
	/// separately from the modelNode show tween.
	/// </summary>
	private void SetupItemModel()
	{
		if (m_currentItem.model)
		{
			m_currentItemModelInstance = TransformUtils.Instantiate(m_currentItem.model, modelNode);
			m_currentItemModelInstance.transform.localScale = Vector3.one * modelScale;
			m_currentItemModelBounds = m_currentItemModelInstance.localBounds;

			Go.killAllTweensWithTarget(modelOffsetNode);
			Go.to(modelOffsetNode, modelOffsetTransitionDuration, new GoTweenConfig().localPosition(m_currentItemModelInstance.pivotOffset).setEaseType(modelOffsetTransitionEaseType));
		}
	}

	/// <summary>
	/// Works out per item type whether the item is locked, equipped, equippable or buyable with
	/// coins or in the store, then switches the matching containers on or off. It runs again after
	/// a purchase or an equip to refresh the buttons.
	/// </summary>
	public void SetupItemDetails()
	{
		Item item = m_currentItem;

		GUIUtils.SetTerm(nameLabel, item.displayName);

		bool isLocked = false;
		bool isEquipped = false;
		bool canEquip = false;
		bool canPurchase = false;
		// A discounted item uses the discounted coin buttons and the discounted product buttons.
		bool canPurchaseProduct = item.IsDiscounted;
		bool isProduct = false;
		bool canBePurchased = false;
		bool isAlreadyPurchased = false;
		bool supportsBoosterCounts = false;
		bool isBoosterCountMaxed = false;
		bool hasCollections = false;
		int descriptionOffset = baseDescriptionOffset;
		int descriptionMaxHeight = baseDescriptionMaxHeight;

		// Example: maxCount 3 and CurrentCount 1 builds three toggles with only the first on. The
		// item can still be bought and is not maxed.
		if (item is Item_Booster)
		{
			Item_Booster booster = item as Item_Booster;
			descriptionOffset += boosterCountContainerHeight;

			int maxCount = booster.maxCount;
			int currentCount = booster.CurrentCount;
			canPurchase = currentCount < maxCount;

			boosterCountList.ClearElements();
			
			for (int i = 0; i < maxCount; ++i)
			{
				GUIElement_CommonToggleSprite element = boosterCountList.AddElement<GUIElement_CommonToggleSprite>();
				element.SetToggled(i < currentCount);
			}

			boosterCountList.UpdateElementPositions();
			supportsBoosterCounts = true;
			isBoosterCountMaxed = currentCount >= maxCount;

			boosterCountMaxLabel.color = isBoosterCountMaxed ? boosterCountMaxActiveColour : boosterCountMaxInactiveColour;
		}
		else if (item is Item_ChallengeStar)
		{
			isLocked = false;
			canPurchase = true;
		}
		else if (item is Item_ConsumableProduct)
		{
			isProduct = true;
			isAlreadyPurchased = false;
			isLocked = false;
			Item_Product product = item as Item_Product;
			canBePurchased = product.CanBePurchased;
		}
		else if (item is Item_NonConsumableProduct)
		{
			Item_NonConsumableProduct product = item as Item_NonConsumableProduct;
			isProduct = true;
			isLocked = !product.Unlocked;
			isAlreadyPurchased = !isLocked;
			canBePurchased = product.CanBePurchased;
		}
		else
		{
			ItemSet itemSet = ItemManager.Instance.GetItemSet(item);
			isEquipped = itemSet.canEquipItems && itemSet.EquippedItem == item;

			if (item.Unlocked)
			{
				canPurchase = false;
				canEquip = itemSet.canEquipItems;
			}
			else
			{
				canPurchase = item.CurrentCost > 0 && 
							  Singleton<RankManager>.Instance.CurrentRank >= item.requirements.rank && 
							  (!item.requirements.item || item.requirements.item.Unlocked);
				isLocked = true;
				hasCollections = item.collections != null && item.collections.Length > 0;
			}
		}

		boosterCountContainer.gameObject.SetActive(supportsBoosterCounts);
		boosterFullContainer.SetActive(isBoosterCountMaxed);

		// Only the first collection the item belongs to is shown.
		if (hasCollections)
		{
			Item_Collection collection = item.collections[0];

			collectionContainer.SetActive(true);
			collectionIconSprite.spriteName = collection.iconName;
			GUIUtils.SetTerm(collectionNameLabel, collection.displayName);
			collectionDiscountedObject.SetActive(collection.IsDiscounted);

			descriptionOffset += collectionContainerHeight;
			descriptionMaxHeight += collectionDescriptionMaxHeightOffset;
		}
		else
		{
			collectionContainer.SetActive(false);
		}

		// The label first grows to fit the text so its height can be measured. If that reaches the
		// cap, it switches to shrinking the text into the capped height.
		descriptionLabel.transform.localPosition = new Vector3(0, descriptionOffset);
		descriptionLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
		descriptionLabel.text = item.Description;

		if (descriptionLabel.height >= descriptionMaxHeight)
		{
			descriptionLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
			descriptionLabel.height = descriptionMaxHeight;
		}

		// The locked panel appears only for a locked non-product that can't be bought now.
		lockedContainer.SetActive(isLocked && !canPurchase && !isProduct);

		if (lockedContainer.activeSelf)
		{
			// isRankLocked is true when the rank requirement is met. The default panel shows when
			// both requirements are met, for example when the cost is zero. The rank panel shows
			// when the rank is too low, and the item panel when the rank is met but the required
			// item is still locked.
			bool isRankLocked = Singleton<RankManager>.Instance.CurrentRank >= item.requirements.rank;
			bool isItemLocked = !item.requirements.item || item.requirements.item.Unlocked;
			lockedDefaultContainer.SetActive(isRankLocked && isItemLocked);
			lockedRankContainer.SetActive(!isRankLocked);
			lockedItemContainer.SetActive(isRankLocked && !isItemLocked);

			if (item.requirements.rank > 0)
			{
				lockedRankLabel.text = item.requirements.rank.ToString();
			}

			if (item.requirements.item)
			{
				lockedItemSprite.spriteName = item.requirements.item.iconName;
			}
		}

		bool shouldBeLocked = isLocked && !isProduct;

		lockedObject.SetActive(shouldBeLocked);

		if (shouldBeLocked)
		{
			lockedParticles.Play(true);
		}

		// Extras and shadow scale to the model's bounds extents.
		modelExtrasScaleNode.transform.localScale = m_currentItemModelBounds.extents;
		shadowScaleNode.transform.localScale = m_currentItemModelBounds.extents;

		// An item may have no model (see SetupItemModel); then there is nothing to animate.
		if (m_currentItemModelInstance)
		{
			m_currentItemModelInstance.SetEffectsEnabled(!shouldBeLocked);
			m_currentItemModelInstance.SetLookAtEnabled(!shouldBeLocked);
		}

		// Collections, locked items and items without a model get no idle animation from
		// UpdateState.
		if (item is Item_Collection || shouldBeLocked || !m_currentItemModelInstance)
		{
			m_useIdleAnimations = false;
		}
		else
		{
			m_currentItemModelInstance.SetInteger("idle", shouldBeLocked ? 0 : 1);
			m_useIdleAnimations = true;
		}

		if (m_currentItemModelInstance)
		{
			m_currentItemModelInstance.SendEvents(shopEvent);

			if (shouldBeLocked)
			{
				m_currentItemModelInstance.SendEvents(lockedEvent);
			}
			else
			{
				m_currentItemModelInstance.SendEvents(unlockedEvent);
			}
		}

		selectedContainer.SetActive(isEquipped);
		selectContainer.SetActive(!isEquipped && canEquip);
		// When coins are short, the coin buttons stay visible but disabled, and OnBuyClick checks
		// the coins again.
		buyContainer.SetActive(canPurchase && !canPurchaseProduct);
		buyDiscountedContainer.SetActive(canPurchase && canPurchaseProduct);

		if (canPurchase)
		{
			if (canPurchaseProduct)
			{
				buyDiscountedButton.IsDisabled = SaveGameManager.Coins < item.CurrentCost;
				costDiscountedLabel.text = item.CurrentCost.ToString("N0");
				costNormalLabel.text = item.cost.ToString("N0");
			}
			else
			{
				buyButton.IsDisabled = SaveGameManager.Coins < item.CurrentCost;
				costLabel.text = item.CurrentCost.ToString("N0");
			}
		}

		// productUnlockedContainer appears only for an owned non-consumable product. Consumables
		// are never marked as purchased, so their buy button always stays.
		buyProductContainer.SetActive(isProduct && !isAlreadyPurchased && !canPurchaseProduct);
		buyDiscountedProductContainer.SetActive(isProduct && !isAlreadyPurchased && canPurchaseProduct);
		productUnlockedContainer.SetActive(isProduct && isAlreadyPurchased && !isLocked);

		if (buyProductContainer.activeSelf)
		{
			Item_Product product = item as Item_Product;

			// An empty price string shows the default container instead of a price and currency.
			if (!string.IsNullOrEmpty(product.CurrentCostString))
			{
				buyProductDefaultContainer.SetActive(false);
				buyProductCostContainer.SetActive(true);
				buyProductCostLabel.text = product.CurrentCostString;
				buyProductCurrencyLabel.text = product.CurrentCurrencyString;
			}
			else
			{
				buyProductDefaultContainer.SetActive(true);
				buyProductCostContainer.SetActive(false);
			}
			buyProductButton.IsDisabled = !canBePurchased;
		}
		else if (buyDiscountedProductContainer.activeSelf)
		{
			Item_Product product = item as Item_Product;

			if (!string.IsNullOrEmpty(product.CurrentCostString))
			{
				buyDiscountedProductDefaultContainer.SetActive(false);
				buyDiscountedProductCostContainer.SetActive(true);
				buyDiscountedProductCostLabel.text = product.CurrentCostString;
				buyDiscountedProductCurrencyLabel.text = product.CurrentCurrencyString;
			}
			else
			{
				buyDiscountedProductDefaultContainer.SetActive(true);
				buyDiscountedProductCostContainer.SetActive(false);
			}
			buyDiscountedProductButton.IsDisabled = !canBePurchased;
		}

		// The previous effect is despawned before a new one is chosen. A locked item ends with no
		// effect.
		if (m_currentModelEffects)
		{
			m_currentModelEffects.DisableEmissionAndDespawn();
		}

		if (isEquipped)
		{
			m_currentModelEffects = GUIUtils.Instantiate(modelSelectedEffectsPrefab, modelEffectsWidget);
		}
		else if (!isLocked)
		{
			m_currentModelEffects = GUIUtils.Instantiate(modelUnlockedEffectsPrefab, modelEffectsWidget);
		}
		else
		{
			m_currentModelEffects = null;
		}

		SetupItemInfo();
	}

	/// <summary>
	/// Measures each section of the info window that has content, sizes the window to their total
	/// plus padding, and stacks them from the top. With no sections, the info button is made into a
	/// non-toggling, disabled-themed button.
	/// </summary>
	private void SetupItemInfo()
	{
		Item item = m_currentItem;
		int containersUsed = 0;

		float starCountOffset = 0;
		float flavourTextOffset = 0;
		float statDetailsOffset = 0;
		float collectionInfoOffset = 0;

		if (item.challenges.Count > 0)
		{
			int currentStars = item.CurrentStars;
			int maxStars = item.MaxStars;

			starCountContainer.SetActive(true);
			starRef.GetInstance<GUIElement_CommonStar>().Setup(currentStars, maxStars);
			starCountOffset = starCountHeight;
			containersUsed++;
		}
		else
		{
			starCountContainer.SetActive(false);
		}

		if (!string.IsNullOrEmpty(item.flavourText))
		{
			flavourTextContainer.SetActive(true);
			flavourTextLabel.text = string.Empty;
			flavourTextLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
			GUIUtils.SetTerm(flavourTextLabel, item.flavourText);

			// printedSize is read after the text is set with ResizeHeight, so it is the full
			// height of the text.
			flavourTextOffset = flavourTextLabel.printedSize.y + infoWindowElementPadding;
			containersUsed++;
		}
		else
		{
			flavourTextContainer.SetActive(false);
		}

		if (item.statLines.Length > 0 || item.negativeStatLines.Length > 0)
		{
			statDetailsContainer.SetActive(true);
			statDetailsList.ClearElements();

			foreach (string statLine in item.statLines)
			{
				GUIElement_ShopItemStat element = statDetailsList.AddElement<GUIElement_ShopItemStat>();
				GUIUtils.SetTerm(element.descriptionLabel, statLine);
				element.iconSprite.spriteName = element.positiveIconSpriteName;
				element.descriptionLabel.ApplyTheme(element.positiveLabelTheme);
			}

			foreach (string statLine in item.negativeStatLines)
			{
				GUIElement_ShopItemStat element = statDetailsList.AddElement<GUIElement_ShopItemStat>();
				GUIUtils.SetTerm(element.descriptionLabel, statLine);
				element.iconSprite.spriteName = element.negativeIconSpriteName;
				element.descriptionLabel.ApplyTheme(element.negativeLabelTheme);
			}

			statDetailsList.UpdateElementPositions();
			// The list's accumulated Y offset is negated. For example, -200 gives 200 - 40 + 10 =
			// 170.
			statDetailsOffset = -statDetailsList.AccumulatedSizeOffset.y + statDetailsHeightOffset + infoWindowElementPadding;
			containersUsed++;
		}
		else
		{
			statDetailsContainer.SetActive(false);
		}

		if (item is Item_Collection)
		{
			Item_Collection collection = item as Item_Collection;

			collectionInfoContainer.SetActive(true);

			string contentsString = string.Empty;
			int totalValue = 0;

			foreach (Item i in collection.items)
			{
				if (!string.IsNullOrEmpty(contentsString))
				{
					contentsString += ", ";
				}

				contentsString += GUIUtils.GetTermTranslation(i.displayName);
				totalValue += i.CurrentCost;
			}

			collectionContentsLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
			collectionContentsLabel.text = contentsString;

			if (collectionContentsLabel.height >= collectionContentsLabelMaxHeight)
			{
				collectionContentsLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
				collectionContentsLabel.height = collectionContentsLabelMaxHeight;
			}

			collectionValueLabel.text = totalValue.ToString("N0");
			collectionCoinSprite.UpdateAnchors();
			collectionInfoOffset = GUIUtils.CalculateHeight(collectionInfoContainer.transform) + infoWindowElementPadding;
			containersUsed++;

		}
		else
		{
			collectionInfoContainer.SetActive(false);
		}

		if (containersUsed > 0)
		{
			// Example: stars 120, flavour 300 and stats 170 with no collection give 40 + 120 + 300
			// + 170 + 0 + 20 = 650, which is under the 900 cap.
			float totalHeight = infoWindowBottomPadding + starCountOffset + flavourTextOffset + statDetailsOffset + collectionInfoOffset + infoWindowTopPadding;

			// Example: a total of 1000 is 100 over the cap, so flavour drops from 300 to 200. With
			// the label at local Y -30, minHeight is 40, and 200 is not above 240, so the flavour
			// text is hidden. The window is capped at 900 either way.
			if (totalHeight > infoWindowMaxHeight)
			{
				if (flavourTextOffset > 0)
				{
					flavourTextOffset -= (totalHeight - infoWindowMaxHeight);

					int minHeight = infoWindowElementPadding - (int)flavourTextLabel.transform.localPosition.y;

					if (flavourTextOffset > minHeight + minFlavourTextHeight)
					{
						flavourTextLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
						flavourTextLabel.height = (int)flavourTextOffset - minHeight;
						flavourTextOffset = flavourTextLabel.printedSize.y + infoWindowElementPadding;
					}
					else
					{
						flavourTextOffset = 0;
						flavourTextContainer.SetActive(false);
					}
				}

				totalHeight = infoWindowMaxHeight;
			}

			infoWindow.height = (int)totalHeight;
			// Starts at the window's left edge, one top padding below its top, and moves down by
			// each section's offset as that section is placed.
			Vector3 panelPosition = new Vector3(-infoWindow.width * 0.5f, totalHeight - infoWindowTopPadding);

			if (starCountOffset > 0)
			{
				starCountContainer.transform.localPosition = panelPosition;
				panelPosition.y -= starCountOffset;
			}

			if (flavourTextOffset > 0)
			{
				flavourTextContainer.transform.localPosition = panelPosition;
				panelPosition.y -= flavourTextOffset;
			}

			if (statDetailsOffset > 0)
			{
				statDetailsContainer.transform.localPosition = panelPosition;
				panelPosition.y -= statDetailsOffset;
			}

			if (collectionInfoOffset > 0)
			{
				collectionInfoContainer.transform.localPosition = panelPosition;
				panelPosition.y -= statDetailsOffset;
			}

			infoButton.Theme = (item is Item_Collection) ? infoButtonEnabledAltTheme : infoButtonEnabledTheme;
			infoButton.toggleMode = GUIButton.ToggleMode.Toggle;
		}
		else
		{
			infoButton.Theme = infoButtonDisabledTheme;
			infoButton.toggleMode = GUIButton.ToggleMode.None;
		}

		// Every new item starts with the info panel closed.
		infoButton.IsSelected = false;

		UIWidget infoButtonWidget = infoButton.GetComponent<UIWidget>();

		if (infoButtonWidget)
		{
			infoButtonWidget.ResetAndUpdateAnchors();
		}
	}

	/// <summary>
	/// Timers use realtimeSinceStartup, so they keep running while the game is paused by timeScale.
	/// </summary>
	private void UpdateState()
	{
		float timer = Time.realtimeSinceStartup - m_stateStartTime;

		switch(m_state)
		{
			case State.Closed:
			{
			}
			break;

			case State.LoadingItem:
			{
				// ForceLink runs whether the bundles finished loading or the timeout was reached.
				if (timer > modelLoadTimeout || (timer > 0.25f && BundleManager.Instance.IsLoaded(m_currentItem.previewBundles)))
				{
					BundleManager.Instance.ForceLink(m_currentItem.previewBundles);
					descriptionTransition.Show();

					Go.killAllTweensWithTarget(modelNode);
					Go.killAllTweensWithTarget(shadowSprite);
					Go.to(modelNode, modelShowDuration, new GoTweenConfig().scale(Vector3.one).localPosition(Vector3.zero).setEaseType(GoEaseType.QuintOut));
					Go.to(shadowSprite, modelHideDuration, new GoTweenConfig().colorProp("color", shadowShowColour).setEaseType(GoEaseType.QuintOut));

					GUIUtils.Instantiate(modelShowEffect, modelEffectsWidget);
					nameTransition.Show();

					// A zero target lets m_modelRotation ease the new model back to face front.
					m_modelRotationTarget = 0f;

					SetState(State.ShowingItem);
				}
			}
			break;

			case State.ShowingItem:
			{
				// The queue is checked here because a selection made during the show tween was
				// left waiting.
				if (timer >= modelShowDuration)
				{
					SetState(State.ItemVisible);
					ProcessItemQueue();
				}
			}
			break;

			case State.ItemVisible:
			{
				// Runs every frame while visible. Random.Range with integers leaves out the upper
				// bound, so it picks idle 1 to 3, or 4 once the accumulated spin passes the
				// threshold.
				if (!lockedObject.activeSelf && m_useIdleAnimations)
				{
					if (m_modelRotationCumulative > modelRotationCumulativeDizzyhreshold)
					{
						m_currentItemModelInstance.SetInteger("idle", 4);
					}
					else
					{
						m_currentItemModelInstance.SetInteger("idle", UnityEngine.Random.Range(1, 4));
					}
				}
			}
			break;

			case State.HidingItem:
			{
				// When the hide ends the model is shrunk to zero and released. If a rank-up is
				// pending, the state is not changed here, so no further item is loaded.
				if (timer >= modelHideDuration)
				{
					modelNode.localScale = Vector3.zero;
					UnloadCurrentItem();

					if (m_shouldShowRankUp)
					{
						GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_Rank>(), "shop");
					}
					else
					{
						SetState(State.ReadyToLoadItem);
						ProcessItemQueue();
					}
				}
			}
			break;
		}
	}

	/// <summary>
	/// Runs every frame in every state. When released, the speed decays toward zero while still
	/// pushing the target, which gives inertia. Spinning at 360 degrees per second adds 360 - 100 =
	/// 260 of net spin per second, so a 360 threshold is passed after about 1.4 seconds.
	/// </summary>
	private void UpdateModelRotation()
	{
		if (!m_isDraggingModel)
		{
			m_modelRotationSpeed = Mathf.Lerp(m_modelRotationSpeed, 0f, modelRotationSpeedFilter * Time.deltaTime);
			m_modelRotationTarget += m_modelRotationSpeed * Time.deltaTime;
		}

		m_modelRotationCumulative += Mathf.Abs(m_modelRotationSpeed) * Time.deltaTime;
		m_modelRotationCumulative = Mathf.Max(0f, m_modelRotationCumulative - modelRotationCumulativeDecay * Time.deltaTime);

		m_modelRotation = Mathf.LerpAngle(m_modelRotation, m_modelRotationTarget, modelRotationFilter * Time.deltaTime);
		modelRotationNode.localRotation = Quaternion.AngleAxis(m_modelRotation, Vector3.up);
	}

	/// <summary>
	/// Outside ItemVisible the toggle is undone so the button doesn't stay selected without a
	/// panel.
	/// </summary>
	private void OnInfoButtonClicked(GUIButton button)
	{
		if (m_state == State.ItemVisible)
		{
			infoTransition.SetVisible(button.IsSelected);

			if (UserInteracted != null)
			{
				UserInteracted();
			}
		}
		else
		{
			button.IsSelected = false;
		}
	}

	/// <summary>
	/// Coin purchase. The coins are spent and saved before branching. A booster refreshes in place
	/// and stays ItemVisible. A challenge star completes its challenge, sets the rank-up flag and
	/// hides the item. Any other item runs AnimateBuyItem.
	/// </summary>
	private void OnBuyClick(GUIButton button)
	{
		if (m_state != State.ItemVisible)
		{
			return;
		}

		if (SaveGameManager.Coins < m_currentItem.CurrentCost)
		{
			NeedMoreCoins();
			return;
		}

		if (infoButton.IsSelected)
		{
			infoButton.IsSelected = false;
			infoTransition.SetVisible(false);
		}

		Item item = m_currentItem;
		SaveGameManager.BuyItem(item.CurrentCost, item.name, 1);
		SaveGameManager.Save();

		if (item is Item_Booster)
		{
			AnalyticsManager.SendEvent("buy_booster", new object[] { "item", item.name});

			SetupItemDetails();
			GUIUtils.Instantiate(modelBoosterAddEffectsPrefab, modelEffectsWidget);
			if (m_currentItemModelInstance)
			{
				m_currentItemModelInstance.SendVOEvent2D(VOEvent.Select, true);
			}

			ItemPurchased(item);

			if (UserInteracted != null)
			{
				UserInteracted();
			}
		}
		else if (item is Item_ChallengeStar)
		{
			Item_ChallengeStar challengeStar = item as Item_ChallengeStar;
			Challenge challenge = challengeStar.Challenge;
			challenge.Complete();

			AnalyticsManager.SendEvent("buy_challenge_star", new object[] { "item", item.name, "challenge", challenge.name });
			m_shouldShowRankUp = true;
			HideCurrentItem();
		}
		else
		{
			AnalyticsManager.SendEvent("buy_item", new object[] { "item", item.name});

			StartCoroutine(AnimateBuyItem(item));
		}
	}

	/// <summary>
	/// BuyingItem locks input and makes ProcessItemQueue ignore selections until the state returns
	/// to ItemVisible at the end.
	/// </summary>
	IEnumerator AnimateBuyItem(Item item)
	{
		SetState(State.BuyingItem);

		SoundManager.Instance.StopMusic();
		m_audio.Stop();
		m_audio.clip = coinRainLoop.clip;
		m_audio.volume = 1f;
		m_audio.Play();

		// The ratio comes from the cost. buyCoinRainDurationRange turns it into the rain and shake
		// duration, and buyModelScaleIncreaseRange turns it into the peak scale.
		float coinCountRatio = buyCoinRainCountRange.GetNormalisedValue(item.CurrentCost);
		float coinRainDuration = buyCoinRainDurationRange.GetValue(coinCountRatio);

		GUIPiece_HubCoinCount coinCountPiece = GUIPiece.Get<GUIPiece_HubCoinCount>();
		coinCountPiece.RainCoins(item.CurrentCost, coinRainDuration);

		// Wait for the coins to fly
		yield return new WaitForSeconds(coinCountPiece.coinRainTravelTime);

		iceCubeRenderer.material.SetFloat("_OverlayAlpha", 1f);

		float minScale = 1f;
		float maxScale = buyModelScaleIncreaseRange.GetValue(coinCountRatio);
		float shakeTimer = 0f;
		float iceHitSoundTimer = 0f;

		// The ratio goes from 0 toward 1 over the rain duration, growing the model toward maxScale
		// and driving the ice cutoff. The shake angle is random each frame.
		while (shakeTimer < coinRainDuration)
		{
			float ratio = shakeTimer / coinRainDuration;

			modelNode.localEulerAngles = buyModelShakeRange.GetRandomValue();
			modelNode.localScale = Vector3.one * Mathf.Lerp(minScale, maxScale, ratio);
			iceCubeRenderer.material.SetFloat("_OverlayCutoff", buyIceCubeCutoffRange.GetValue(ratio));

			// An interval of 0.15 to 0.25 seconds gives about four to seven ice hits per second.
			if (iceHitSoundTimer <= 0)
			{
				m_audio.PlayOneShot(iceHitSounds[UnityEngine.Random.Range(0, iceHitSounds.Length)].clip, iceHitSoundVolume.GetRandomValue());
				iceHitSoundTimer += iceHitSoundInterval.GetRandomValue();
			}

			yield return null;

			// Unscaled time is added after the yield, so the first frame runs at ratio 0 and the
			// shake keeps going while the game is paused.
			shakeTimer += Time.unscaledDeltaTime;
			iceHitSoundTimer -= Time.unscaledDeltaTime;
		}	

		// Puts back the model pose and ice overlay that the shake loop changed.
		modelNode.localEulerAngles = Vector3.zero;
		modelNode.localScale = Vector3.one;
		iceCubeRenderer.material.SetFloat("_OverlayAlpha", 0f);

		GUIUtils.Instantiate(buyEffect, modelEffectsWidget);

		m_audio.Stop();
		m_audio.PlayOneShot(coinRainCompleteSound.clip, 1f);

		// The previous equipped item is read before EquipItem so ItemEquipped can report both
		// items.
		Item lastEquippedItem = ItemManager.Instance.GetItemSet(item).EquippedItem;

		ItemSet itemSet = ItemManager.Instance.GetItemSet(item);

		if (itemSet.canEquipItems)
		{
			ItemManager.Instance.EquipItem(item);
			if (m_currentItemModelInstance)
			{
				m_currentItemModelInstance.SendVOEvent2D(VOEvent.Select, true);
			}
		}

		// Refreshed after equipping so the buttons and effects show the item as owned and
		// equipped.
		SetupItemDetails();

		ItemPurchased(item);

		if (itemSet.canEquipItems && ItemEquipped != null)
		{
			ItemEquipped(item, lastEquippedItem);
		}

		if (UserInteracted != null)
		{
			UserInteracted();
		}

		// So that it sorts the NextItemUnequipped after purchasing the now equipped item
		ItemManager.Instance.EquipDependentItems(item);

		SoundManager.Instance.PlayMusic(GUIScreen.Get<GUIScreen_HubShop>().music);
		SetState(State.ItemVisible);
	}

	/// <summary>
	/// Store purchase. A collection that is fully owned does nothing. A partly owned one asks for
	/// confirmation through CollectionBuyRequiresConfirm without changing state, and
	/// OnCollectionBuyConfirmed or OnCollectionBuyCancelled finishes it. Otherwise the pedestal
	/// stays in BuyingItem until a StoreManager callback arrives.
	/// </summary>
	private void OnBuyProductClick(GUIButton button)
	{
		if (m_state != State.ItemVisible)
		{
			return;
		}

		Item_Product product = m_currentItem as Item_Product;

		if (!product)
		{
			return;
		}

		Item_Collection collection = product as Item_Collection;

		if (collection)
		{
			int numPurchased = collection.CountUnlockedItems();

			// Don't purchase any more if they already purchased all the current items
			if (numPurchased >= collection.items.Length)
			{
				return;
			}

			// If they've purchased items from this collection before, that means we need to ask if they're sure before allowing it
			if (numPurchased > 0)
			{
				CollectionBuyRequiresConfirm(collection);
				return;
			}
		}

		SetState(State.BuyingItem);
		StartedProductPurchase(product);
		Singleton<StoreManager>.Instance.PurchaseProduct(product);
	}

	/// <summary>
	/// The product is looked up by its store id, and ids not found are ignored. A collection is
	/// handed to CollectionPurchased and returns before the state change below. A coin pack first
	/// shows its coin increase.
	/// </summary>
	private void OnPurchaseProductSucceeded(string productId, string transactionId)
	{
		Item_Product product = ItemManager.Instance.FindProduct(productId);

		if (!product)
		{
			return;
		}

		if (product is Item_Collection)
		{
			CollectionPurchased(product as Item_Collection);
			return;
		}

		if (product is Item_CoinPack)
		{
			GUIPiece.Get<GUIPiece_HubCoinCount>().ShowCoinIncrease((product as Item_CoinPack).CoinCount);
		}

		SetupItemDetails();
		ItemPurchased(product);
		SetState(State.ItemVisible);
		ProcessItemQueue();
	}

	/// <summary>
	/// Reports the reason, then reopens the pedestal and applies any selection queued during the
	/// purchase.
	/// </summary>
	public void OnPurchaseProductFailed(string reason)
	{
		ItemPurchaseFailed(reason);
		SetState(State.ItemVisible);
		ProcessItemQueue();
	}

	/// <summary>
	/// Starts the same store purchase OnBuyProductClick would have, once the owner has confirmed.
	/// </summary>
	public void OnCollectionBuyConfirmed()
	{
		Item_Product product = m_currentItem as Item_Product;

		if (!product)
		{
			return;
		}

		SetState(State.BuyingItem);
		StartedProductPurchase(product);
		Singleton<StoreManager>.Instance.PurchaseProduct(product);
	}

	public void OnCollectionBuyCancelled()
	{
		SetState(State.ItemVisible);
		ProcessItemQueue();
	}

	/// <summary>
	/// The previous item is read before equipping so ItemEquipped gets both items. The current
	/// effect is cleared so SetupItemDetails can spawn the selected effect.
	/// </summary>
	private void OnSelectClick(GUIButton button)
	{
		Item lastEquippedItem = ItemManager.Instance.GetItemSet(m_currentItem).EquippedItem;
		ItemManager.Instance.EquipItem(m_currentItem);

		if (m_currentItemModelInstance)
		{
			m_currentItemModelInstance.SendVOEvent2D(VOEvent.Select, true);
		}

		if (m_currentModelEffects)
		{
			m_currentModelEffects.DisableEmissionAndDespawn();
			m_currentModelEffects = null;
		}

		SetupItemDetails();

		if (ItemEquipped != null)
		{
			ItemEquipped(m_currentItem, lastEquippedItem);
		}

		if (UserInteracted != null)
		{
			UserInteracted();
		}
	}

	/// <summary>
	/// Goes through the hub shop's SelectItem so the shop screen moves to the first collection as
	/// well as the pedestal.
	/// </summary>
	private void OnCollectionClick(GUIButton button)
	{
		GUIScreen_HubShop hubShop = GUIScreen.Get<GUIScreen_HubShop>();
		hubShop.SelectItem(m_currentItem.collections[0]);
	}

	/// <summary>
	/// Sends the player to the profile for a rank lock. For an item lock it goes to a required
	/// mission on the map, or selects any other required item in the shop.
	/// </summary>
	private void OnLockedClicked(GUIButton button)
	{
		if (lockedRankContainer.activeSelf)
		{
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_HubProfile>(), "profile");
		}
		else if (lockedItemContainer.activeSelf)
		{
			if (m_currentItem.requirements.item is Mission)
			{
				GUIScreen_HubMainMissions hubMissions = GUIScreen.Get<GUIScreen_HubMainMissions>();
				GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(hubMissions, "map");
				hubMissions.SelectMission(m_currentItem.requirements.item as Mission);
			}
			else
			{
				GUIScreen.Get<GUIScreen_HubShop>().SelectItem(m_currentItem.requirements.item);
			}
		}
	}

	/// <summary>
	/// Example: on a 1000 px wide screen, a 100 px drag turns the target -36 degrees. At 1/60 s per
	/// frame that sets a speed of -2160 degrees per second, which is used as inertia when the
	/// finger lifts.
	/// </summary>
	private void OnModelDragged(Vector2 delta)
	{
		float percentMoved = delta.x / Screen.width;
		float degreesMoved = -percentMoved * modelDragSensitivity;

		m_modelRotationTarget += degreesMoved;

		// Avoids dividing by a zero-length frame.
		if (Time.deltaTime > float.Epsilon)
		{
			m_modelRotationSpeed = degreesMoved / Time.deltaTime;
		}
		else
		{
			m_modelRotationSpeed = 0;
		}
	}

	/// <summary>
	/// While pressed, UpdateModelRotation skips inertia, so only drags move the target.
	/// </summary>
	private void OnModelPressed(bool pressed)
	{
		m_isDraggingModel = pressed;
	}

	private void SetState(State state)
	{
		m_state = state;
		m_stateStartTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Both coin buttons share OnBuyClick and both product buttons share OnBuyProductClick. The
	/// audio source made here plays the coin rain loop and the ice hits.
	/// </summary>
	private void Awake()
	{
		infoButton.Clicked += OnInfoButtonClicked;
		buyButton.Clicked += OnBuyClick;
		buyDiscountedButton.Clicked += OnBuyClick;
		buyProductButton.Clicked += OnBuyProductClick;
		buyDiscountedProductButton.Clicked += OnBuyProductClick;
		selectButton.Clicked += OnSelectClick;
		collectionButton.Clicked += OnCollectionClick;
		lockedButton.Clicked += OnLockedClicked;
		modelDragProxy.Dragged += OnModelDragged;
		modelDragProxy.Pressed += OnModelPressed;

		m_audio = audioSourceSettings.CreateSource(this.gameObject);
	}

	/// <summary>
	/// Each enable starts with the model hidden at the enter position, the shadow clear and the
	/// rotation facing front.
	/// </summary>
	private void OnEnable()
	{
		modelNode.localScale = Vector3.zero;
		modelNode.localPosition = modelEnterPosition;
		shadowSprite.color = shadowHideColour;

		m_modelRotationTarget = 0;
		m_modelRotation = 0;
		m_isDraggingModel = false;

		boosterCountContainer.gameObject.SetActive(false);
		starCountContainer.SetActive(false);
	}

	/// <summary>
	/// Sets Closed directly and drops both items, so nothing resumes on the next enable until
	/// OnShopOpened runs.
	/// </summary>
	private void OnDisable()
	{
		UnloadCurrentItem();
		m_state = State.Closed;
		m_currentItem = null;
		m_queuedItem = null;

		m_audio.Stop();
	}

	/// <summary>
	/// The state runs before rotation each frame. Rotation keeps updating in every state, including
	/// Closed.
	/// </summary>
	private void Update()
	{
		UpdateState();
		UpdateModelRotation();
	}

	/// <summary>
	/// Normal flow is ReadyToLoadItem, LoadingItem, ShowingItem, ItemVisible, HidingItem and back
	/// to ReadyToLoadItem. BuyingItem comes off ItemVisible, and Closed is entered from
	/// OnShopClosing or OnDisable.
	/// </summary>
	private enum State
	{
		Closed,
		ReadyToLoadItem,
		LoadingItem,
		ShowingItem,
		ItemVisible,
		BuyingItem,
		HidingItem
	}
}
