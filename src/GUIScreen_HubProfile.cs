/*
 * Runs the hub's profile screen, which has three tabs (profile, friends and challenges) that tab
 * buttons switch between. Awake builds the tab list and binds each tab's Selected/Deselected
 * callbacks. OnOpening subscribes to the tab buttons and online events, checks the avatar and
 * force-selects the current tab. OnClosing undoes those subscriptions. While the screen is open,
 * OnUpdate keeps the player model shown and aims the camera's model look-at at the held touch.
 * Each tab rebuilds its widgets when selected: the friends tab updates its list in place from
 * OnlineManager, and the challenges tab adds up stars over missions and shop item sets.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class GUIScreen_HubProfile : GUIScreen
{
	/// <summary>
	/// Shared data for one tab. SelectTab calls Selected without a null check but checks Deselected
	/// first, so every tab passed to it needs Selected assigned; Awake assigns Selected for all
	/// three tabs.
	/// </summary>
	[Serializable]
	public class Tab
	{
		public string title;
		public GUIButton tabButton;
		public GUITransition transition;
		public Vector3 modelPosition;
		public Vector3 modelRotation;
		public float modelScale;

		public Action Selected;
		public Action Deselected;
	}
	
	[Serializable]
	public class ProfileTab : GUIScreen_HubProfile.Tab
	{
		/// <summary>
		/// The two paddings are added after the rank name label and after the star list when
		/// OnProfileTabSelected sizes the window; the minimum width applies only when all ranks are
		/// complete.
		/// </summary>
		public int windowNamePadding = 100;
		public int windowStarsPadding = 20;
		public int allRanksCompleteWindowMinWidth = 1148;
		public UIWidget window;
		public UILabel playerRankLabel;
		public UILabel playerRankNameLabel;
		public GameObject starsObject;
		public GUIElementList starsList;
		public GameObject allRanksCompleteObject;
		public GUIButton easyDifficultyButton;
		public UILabel easyDifficultyLabel;
		public Sound easyDifficultySound;
		public GUITransition[] difficultyHintTransitions;
		public GUIButton hardDifficultyButton;
		public UILabel hardDifficultyLabel;
		public Sound hardDifficultySound;
		public GUITransition[] hardDifficultyTransitions;
		/// <summary>
		/// UpdateDifficulty gives the selected difficulty's label the enabled size and theme, and
		/// the other label the disabled ones.
		/// </summary>
		public int enabledDifficultyLabelSize = 140;
		public int disabledDifficultyLabelSize = 120;
		public GUILabelTheme enabledDifficultyLabelTheme;
		public GUILabelTheme disabledDifficultyLabelTheme;
		public GUITransition comboTransition;
		public UILabel comboMaxLabel;
		public Renderer[] comboFillRenderers;
		public Texture easyComboFillTexture;
		public Texture hardComboFillTexture;
		public int minCombo = 2;
		/// <summary>
		/// A change of difficulty punches this pivot's scale up to comboPunchScale over
		/// comboPunchDuration with an elastic ease, starting from a scale of one.
		/// </summary>
		public Transform comboPunchPivot;
		public float comboPunchDuration = 0.35f;
		public float comboPunchScale = 1.2f;
	}
	
	[Serializable]
	public class FriendsTab : GUIScreen_HubProfile.Tab
	{
		/// <summary>
		/// Added below the rows when the background is sized, as spacing times player count plus
		/// this padding.
		/// </summary>
		public int friendListBackgroundPadding = 40;
		public GUITransition loadingTransition;
		public UIScrollView scrollView;
		public GUITransition friendListTransition;
		public GUIElementList friendList;
		public UIWidget friendListBackground;
		public GUIButton onlineNameButton;
		public GUITransition errorTransition;
		/// <summary>
		/// Localization term used for the error label, filled with the translated error message as
		/// its single argument.
		/// </summary>
		public string errorReasonText = "ERROR_CODE";
		public UILabel errorReasonLabel;
		public GUITransition noFriendsTransition;
		public GUIButton noFriendsAccountsButton;
	}
	
	[Serializable]
	public class ChallengesTab : GUIScreen_HubProfile.Tab
	{
		public GUIElementList challengesList;
		public GameObject noChallengesObject;
		public GameObject allChallengesCompleteObject;
		public GUIElementList itemList;
		public UIWidget itemListBackground;
		/// <summary>
		/// The background height is this base minus the item list's accumulated y offset, so a list
		/// that grows downward enlarges it; for example, a base of 200 and an offset of -300 give
		/// 500.
		/// </summary>
		public int itemListBackgroundBaseHeight;
		public PrefabReference starRef;
	}
	
	/// <summary>
	/// PlayerPrefs flag: 0 (also the result when the key was never set) keeps the difficulty hint
	/// visible on Easy, and 1 hides it for good.
	/// </summary>
	private const string ShownDifficultyHintKey = "shown_difficulty_hint";

	[Header("General")]
	public bool modelLookAtEnabled;
	public GUITouchInteraction touchInteraction;
	public GUITransition playerModelTransition;
	public ModelRenderer playerModel;
	public Transform playerModelPivot;
	public GoEaseType playerModelOffsetTransitionEaseType = GoEaseType.QuintOut;
	public float playerModelOffsetTransitionDuration = 0.5f;
	public GUIScreen_HubProfile.ProfileTab profileTab;
	public GUIScreen_HubProfile.FriendsTab friendsTab;
	public GUIScreen_HubProfile.ChallengesTab challengesTab;

	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	public GoEaseType cameraEaseType = GoEaseType.CubicOut;
	public float cameraEaseDuration = 0.5f;
	
	/// <summary>
	/// Filled once in Awake in the order profile, friends, challenges; Find and the subscribe loops
	/// rely on every tab being in it.
	/// </summary>
	private List<GUIScreen_HubProfile.Tab> m_tabs;
	/// <summary>
	/// Persists between openings, so the screen reopens on the last tab; it is null only before the
	/// first opening, when OnOpening falls back to the profile tab.
	/// </summary>
	private GUIScreen_HubProfile.Tab m_currentTab;
	/// <summary>
	/// At most one friend row is selected at a time; cleared on close, on leaving the friends tab,
	/// on removal, and when the row disappears from the list.
	/// </summary>
	private GUIElement_HubFriendsPlayer m_selectedFriend;
	
	public override bool ShouldLookAtUICamera
	{
		get
		{
			return true;
		}
	}
	
	/// <summary>
	/// Returns false, leaving the camera alone, while the hub screen is not in the stack. Otherwise
	/// it starts from the initial target, moves its position to the mission start, then eases
	/// toward cameraTargetSettings by elapsed time.
	/// </summary>
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		GUIScreen_Hub screenHub = GUIScreen.Get<GUIScreen_Hub>();
		
		// If the hub screen is not in the stack, do not update the camera target.
		if(!GUIScreenManager.IsScreenInStack(screenHub))
		{
			return false;
		}
		// Ease from the initial target to the setting's target.
		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;
		// The duration is clamped to at least 0.1 seconds, so a configured value of 0 eases over
		// 0.1 seconds instead.
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, Mathf.Max(0.1f, cameraEaseDuration));
		return true;
	}
	
	/// <summary>
	/// Only records the tab; it takes effect at the next OnOpening, which force-selects it, and
	/// does not update an already open screen.
	/// </summary>
	public void SetCurrentTab(GUIScreen_HubProfile.Tab tab)
	{
		m_currentTab = tab;
	}

	public override bool OnBack()
	{
		return GUIScreenManager.PopScreen();
	}
	
	public override void OnUpdate()
	{
		base.OnUpdate();
		
		MainCamera mainCamera = MainCamera.Instance;

		// Update player model.
		if(!playerModelTransition.IsShowing)
		{
			playerModelTransition.Show();
			Item_Equipment equipmentItem = ItemManager.Instance.GetItemSet("equipment").EquippedItem as Item_Equipment;
			playerModel.SetBool(equipmentItem.modelBooleanName, true);
		}
		
		// Update the camera to aim toward the touch position.
		if(touchInteraction.IsHeld == true)
		{
			// The depth is the UI camera's distance to z = 0; for example, a camera at z = -10
			// projects the touch 10 units in front of it.
			Vector3 touchPos = touchInteraction.LastTouchCenter;
			touchPos.z = -UICamera.mainCamera.transform.position.z;
			
			mainCamera.EnableModelLookAt = true;
			mainCamera.SetModelLookAtFixed(UICamera.mainCamera.ScreenToWorldPoint(touchPos));
		}
		else
		{
			// Every frame without a held touch turns look-at off and clears the fixed point, which
			// also replaces the value OnOpening set.
			mainCamera.EnableModelLookAt = false;
			mainCamera.ClearModelLookAtFixed();
		}
	}
	
	public override void OnOpening()
	{
		base.OnOpening();
		
		MainCamera mainCamera = MainCamera.Instance;
		mainCamera.EnableModelLookAt = modelLookAtEnabled;

		if(m_currentTab == null)
		{
			m_currentTab = profileTab;
		}
		
		foreach(Tab tab in m_tabs)
		{
			// Subscribed on every opening and removed in OnClosing, so openings and closings must
			// pair or the handler would fire more than once per click.
			tab.tabButton.Clicked += OnTabButtonClicked;
			tab.tabButton.IsSelected = (m_currentTab == tab);
		}
		
		// Both events only refresh the friends tab, and only when it is the current tab.
		OnlineManager.Instance.LoggedIn += OnLoggedIn;
		OnlineManager.Instance.FriendPlayersChanged += OnFriendPlayersChanged;
		
		// Verify the avatar is valid, otherwise choose the default one.
		string avatarName = OnlineManager.Instance.PlayerAvatar;
		// Linear search by name; if nothing matches, the set's default item is used and written
		// back as the player's avatar.
		Item foundItem = null;
		ItemSet avatarSet = ItemManager.Instance.GetItemSet("avatar");
		foreach(Item item in avatarSet.items)
		{
			if(item.name == avatarName)
			{
				foundItem = item;
				break;
			}
		}
		if(foundItem == null)
		{
			foundItem = avatarSet.items[avatarSet.defaultIndex];
			avatarName = foundItem.name;
			OnlineManager.Instance.PlayerAvatar = avatarName;
		}
		
		// force makes the current tab run its hide/Deselected/Selected/show cycle again, so its
		// contents are rebuilt on every opening even though it is already m_currentTab.
		SelectTab(m_currentTab, true);
	}
	
	public override void OnOpened()
	{
		base.OnOpened();
	}
	
	public override void OnClosing()
	{
		base.OnClosing();
		
		MainCamera mainCamera = MainCamera.Instance;
		mainCamera.EnableModelLookAt = false;
		mainCamera.ClearModelLookAtFixed();
		
		foreach(Tab tab in m_tabs)
		{
			tab.tabButton.Clicked -= OnTabButtonClicked;
		}
		
		m_selectedFriend = null;
		
		OnlineManager.Instance.LoggedIn -= OnLoggedIn;
		OnlineManager.Instance.FriendPlayersChanged -= OnFriendPlayersChanged;
		
		// Resetting the scale and killing the tween stops a punch cut short by closing from
		// leaving the pivot enlarged.
		profileTab.comboPunchPivot.localScale = Vector3.one;
		Go.killAllTweensWithTarget(profileTab.comboPunchPivot);
	}
	
	private void OnTabButtonClicked(GUIButton button)
	{
		// Clicking the tab that is already current does nothing; otherwise the tab whose button
		// matches is selected.
		if(button != m_currentTab.tabButton)
		{
			Tab tab = m_tabs.Find((Tab t) => { return t.tabButton == button; } );
			SelectTab(tab);
		}
	}
	
	/// <summary>
	/// Clicking the difficulty that is already active re-selects its button and returns with no
	/// sound or punch. A real change stores the difficulty, plays its sound, refreshes the labels
	/// and combo, then restarts the punch tween from a scale of one.
	/// </summary>
	private void OnDifficultyButtonClicked(GUIButton button)
	{
		// easy difficulty?
		if(button == profileTab.easyDifficultyButton)
		{
			if(Singleton<RankManager>.Instance.CurrentDifficulty == Difficulty.Easy)
			{
				// Already selected, so leave this selected.
				profileTab.easyDifficultyButton.IsSelected = true;
				return;
			}
	
			Singleton<RankManager>.Instance.CurrentDifficulty = Difficulty.Easy;
			SoundManager.Instance.PlaySound(profileTab.easyDifficultySound, SoundGroup.UI);
		}
		// hard difficulty
		else if(button == profileTab.hardDifficultyButton)
		{
			if(Singleton<RankManager>.Instance.CurrentDifficulty == Difficulty.Hard)
			{
				// Already selected, so leave this selected.
				profileTab.hardDifficultyButton.IsSelected = true;
				return;
			}
	
			Singleton<RankManager>.Instance.CurrentDifficulty = Difficulty.Hard;
			SoundManager.Instance.PlaySound(profileTab.hardDifficultySound, SoundGroup.UI);
		}
		
		UpdateDifficulty();
		UpdateMaxCombo();

		// Do a punch animation for the new difficulty.
		profileTab.comboPunchPivot.localScale = Vector3.one;
		Go.killAllTweensWithTarget(profileTab.comboPunchPivot);
		Go.to(profileTab.comboPunchPivot, profileTab.comboPunchDuration, new GoTweenConfig().scale(profileTab.comboPunchScale, false).setEaseType(GoEaseType.ElasticPunch));
	}
	
	/// <summary>
	/// Mirrors RankManager's difficulty into both buttons, labels and transitions. The hint shows
	/// only on Easy while the PlayerPrefs flag is 0; any other difficulty hides it and sets the
	/// flag to 1, so it never returns.
	/// </summary>
	private void UpdateDifficulty()
	{
		Difficulty currentDifficulty = Singleton<RankManager>.Instance.CurrentDifficulty;
		
		// easy difficulty?
		{
			profileTab.easyDifficultyButton.IsSelected = (currentDifficulty == Difficulty.Easy);
			profileTab.easyDifficultyLabel.ApplyTheme((currentDifficulty == Difficulty.Easy) ? profileTab.enabledDifficultyLabelTheme : profileTab.disabledDifficultyLabelTheme);
			profileTab.easyDifficultyLabel.fontSize = (currentDifficulty == Difficulty.Easy) ? profileTab.enabledDifficultyLabelSize : profileTab.disabledDifficultyLabelSize;
			if(currentDifficulty == Difficulty.Easy)
			{
				GUITransitionUtils.SetVisibleAll(profileTab.difficultyHintTransitions, (PlayerPrefs.GetInt(ShownDifficultyHintKey) == 0));
			}
			else
			{
				GUITransitionUtils.SetVisibleAll(profileTab.difficultyHintTransitions, false);
	
				// Once we've clicked on the hard difficulty, we never see the hint again.
				PlayerPrefs.SetInt(ShownDifficultyHintKey, 1);
			}
		}
		
		// hard difficulty
		{
			profileTab.hardDifficultyButton.IsSelected = (currentDifficulty == Difficulty.Hard);
			profileTab.hardDifficultyLabel.ApplyTheme((currentDifficulty == Difficulty.Hard) ? profileTab.enabledDifficultyLabelTheme : profileTab.disabledDifficultyLabelTheme);
			profileTab.hardDifficultyLabel.fontSize = (currentDifficulty == Difficulty.Hard) ? profileTab.enabledDifficultyLabelSize : profileTab.disabledDifficultyLabelSize;
			GUITransitionUtils.SetVisibleAll(profileTab.hardDifficultyTransitions, (currentDifficulty == Difficulty.Hard));
		}
	}
	
	/// <summary>
	/// Uses StuntManager's minimum combo and current difficulty state; it is called after every
	/// difficulty change and each time the profile tab is selected.
	/// </summary>
	private void UpdateMaxCombo()
	{
		int maxCombo = Singleton<StuntManager>.Instance.MaxCombo;
		// Below the minimum combo the combo transition is hidden, so another difficulty's combo
		// is not left showing.
		if(maxCombo >= Singleton<StuntManager>.Instance.MinCombo)
		{
			// Display combo label.
			profileTab.comboMaxLabel.text = maxCombo.ToString();
	
			float comboFill = Singleton<StuntManager>.Instance.MaxComboFillRatio;
	
			// Show only one of the combo renderers.
			int comboIndex = Mathf.FloorToInt(comboFill * (profileTab.comboFillRenderers.Length-1));
			for(int i = 0; i < profileTab.comboFillRenderers.Length; i++)
			{
				profileTab.comboFillRenderers[i].enabled = (i == comboIndex);
			}
	
			Difficulty d = Singleton<RankManager>.Instance.CurrentDifficulty;
	
			// Set the mesh's texture based on the difficulty selected.
			profileTab.comboFillRenderers[comboIndex].material.mainTexture = (d == Difficulty.Easy) ? profileTab.easyComboFillTexture : profileTab.hardComboFillTexture;
	
			profileTab.comboTransition.Show();
		}
		else
		{
			profileTab.comboTransition.Hide();
		}
	}
	
	private void OnLoggedIn()
	{
		RefreshFriendsTab();
	}
	
	private void OnFriendPlayersChanged()
	{
		RefreshFriendsTab();
	}
	
	/// <summary>
	/// Like the no-friends button, opens the settings screen on its online tab through the hub
	/// transition.
	/// </summary>
	private void OnOnlineNameButtonClicked(GUIButton button)
	{
		GUIScreen_HubSettings screenSettings = GUIScreen.Get<GUIScreen_HubSettings>();
		screenSettings.SetCurrentTab(screenSettings.onlineSettingsTab);
		GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(screenSettings, "settings");
	}
	
	private void OnNoFriendsAccountsButtonClicked(GUIButton button)
	{
		GUIScreen_HubSettings screenSettings = GUIScreen.Get<GUIScreen_HubSettings>();
		screenSettings.SetCurrentTab(screenSettings.onlineSettingsTab);
		GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(screenSettings, "settings");
	}
	
	/// <summary>
	/// Selecting a different friend clears the previous one; clicking the selected friend toggles
	/// it off, leaving nothing selected.
	/// </summary>
	private void OnFriendSelectToggleButtonClicked(GUIButton button)
	{
		GUIElement_HubFriendsPlayer friendElement = friendsTab.friendList.FindElement<GUIElement_HubFriendsPlayer>((GUIElement_HubFriendsPlayer f) => { return f.selectToggleButton == button; } );
		
		// Deselect any existing selections.
		if(friendElement != m_selectedFriend && m_selectedFriend != null)
		{
			m_selectedFriend.IsSelected = false;
		}
	
		friendElement.IsSelected = !friendElement.IsSelected;
		
		if(friendElement.IsSelected)
		{
			m_selectedFriend = friendElement;
		}
		else
		{
			m_selectedFriend = null;
		}
	}
	
	/// <summary>
	/// The element is captured before its removal so its Player can still be used to delete the
	/// friend from save data and from OnlineManager's FriendPlayers list; the remaining rows are
	/// then repositioned.
	/// </summary>
	private void OnFriendRemoveButtonClicked(GUIButton button)
	{
		GUIElement_HubFriendsPlayer friendElement = friendsTab.friendList.FindElement<GUIElement_HubFriendsPlayer>((GUIElement_HubFriendsPlayer f) => { return f.removeButton == button; } );
		
		friendsTab.friendList.RemoveElement<GUIElement_HubFriendsPlayer>((GUIElement_HubFriendsPlayer f) => { return f == friendElement; } );
		
		m_selectedFriend = null;
		
		// Remove the friend from the save data.
		SaveGameManager.RemoveFriend(friendElement.Player.id);
		
		// Update the friends list.
		OnlineManager.Instance.FriendPlayers.Remove(friendElement.Player);
		
		friendsTab.friendList.UpdateElementPositions();
	}
	
	/// <summary>
	/// Missions open the map screen and select that mission; any other item opens the shop and
	/// selects the item.
	/// </summary>
	private void OnHubItemProgressButtonClicked(GUIButton button)
	{
		GUIElement_HubItemProgress itemProgress = challengesTab.itemList.FindElement<GUIElement_HubItemProgress>((GUIElement_HubItemProgress i) => { return i.button == button; } );
		if(itemProgress.Item is Mission)
		{
			GUIScreen_HubMainMissions screenMainMissions = GUIScreen.Get<GUIScreen_HubMainMissions>();
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(screenMainMissions, "map");
			screenMainMissions.SelectMission((Mission)itemProgress.Item);
		}
		else
		{
			GUIScreen_HubShop screenShop = GUIScreen.Get<GUIScreen_HubShop>();
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(screenShop, "shop");
			screenShop.SelectItem(itemProgress.Item);
		}
	}
	
	/// <summary>
	/// Calls UpdateFriendsTab with hasLoaded true, so no loading indicator appears, and keeps the
	/// current scroll position.
	/// </summary>
	private void RefreshFriendsTab()
	{
		if(m_currentTab == friendsTab)
		{
			UpdateFriendsTab(false, true);
		}
	}
	
	/// <summary>
	/// Skipped when the tab is already current unless force is set. The old tab is hidden and
	/// deselected first; the new tab's Selected runs before its transition shows, so it appears
	/// already filled, and the screen title is set from its title.
	/// </summary>
	private void SelectTab(GUIScreen_HubProfile.Tab tab, bool force = false)
	{
		if(tab != m_currentTab || force)
		{
			if(m_currentTab != null)
			{
				m_currentTab.transition.Hide();
				m_currentTab.tabButton.IsSelected = false;
				if(m_currentTab.Deselected != null)
				{
					m_currentTab.Deselected();
				}
			}
			
			m_currentTab = tab;
			
			m_currentTab.tabButton.IsSelected = true;
			m_currentTab.Selected();
			m_currentTab.transition.Show();

			GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(m_currentTab.title);
		}
	}
	
	/// <summary>
	/// Rebuilds the rank text and stars, then sizes the window to the larger of the name extent and
	/// either the star extent or the all-ranks minimum. For example, a label at x 50 with width 300
	/// and padding 100 gives 450; stars at x 40 spanning 500 plus padding 20 give 560, so the width
	/// is 560.
	/// </summary>
	private void OnProfileTabSelected()
	{
		// update rank
		profileTab.playerRankLabel.text = Singleton<RankManager>.Instance.CurrentRank.ToString();
		GUIUtils.SetTerm(profileTab.playerRankNameLabel, Singleton<RankManager>.Instance.CurrentRankDescriptor.name);

		// update stars
		profileTab.starsList.ClearElements();
		float windowWidth = profileTab.playerRankNameLabel.transform.localPosition.x + profileTab.playerRankNameLabel.width + profileTab.windowNamePadding;
		bool allRanksComplete = ChallengeManager.Instance.HasAllStars;
		if(!allRanksComplete)
		{
			int currentStars = Singleton<RankManager>.Instance.StarsForCurrentRank;
			int numStars = Singleton<RankManager>.Instance.CurrentRankDescriptor.starsToComplete;
			
			// Add star elements.
			for(int i = 0; i < numStars; i++)
			{
				GUIElement_CommonStar star = profileTab.starsList.AddElement<GUIElement_CommonStar>();
				// The first currentStars stars are set up as earned and the rest as unearned.
				star.Setup((i < currentStars), true);
			}
			
			// Update stars positions.
			profileTab.starsList.UpdateElementPositions();
			
			profileTab.starsObject.SetActive(true);
			profileTab.allRanksCompleteObject.SetActive(false);
			
			windowWidth = Mathf.Max(windowWidth, profileTab.starsList.transform.localPosition.x + profileTab.starsList.AccumulatedSizeOffset.x + profileTab.windowStarsPadding);
		}
		else
		{
			profileTab.allRanksCompleteObject.SetActive(true);
			profileTab.starsObject.SetActive(false);
			windowWidth = Mathf.Max(windowWidth, profileTab.allRanksCompleteWindowMinWidth);
		}
		
		profileTab.window.width = (int)windowWidth;

		UpdateDifficulty();
		UpdateMaxCombo();
	}
	
	/// <summary>
	/// The combo indicator has its own transition and is hidden separately.
	/// </summary>
	private void OnProfileTabDeselected()
	{
		// Hide combo indicator.
		profileTab.comboTransition.Hide();
	}

	/// <summary>
	/// Starts a friend lookup, then draws the list at once with the scroll reset; hasLoaded is
	/// false, so the loading indicator shows while lookup tasks are pending.
	/// </summary>
	private void OnFriendsTabSelected()
	{
		OnlineManager.Instance.LookupFriends();
		UpdateFriendsTab(true, false);
	}
	
	private void OnFriendsTabDeselected()
	{
		m_selectedFriend = null;
	}
	
	/// <summary>
	/// The list always starts with the local player, so more than one element means at least one
	/// friend. Rows are matched by player id and reused; new rows get handlers assigned with =, so
	/// reused rows never gain duplicates. Rows whose id is gone are removed. Selection is cleared
	/// on all rows, then restored on m_selectedFriend if it survived.
	/// </summary>
	private void UpdateFriendsTab(bool resetScroll, bool hasLoaded)
	{
		List<OnlinePlayer> friends = new List<OnlinePlayer>();
		friends.Add(OnlineManager.Instance.Player);
		friends.AddRange(OnlineManager.Instance.FriendPlayers);
		
		// Add/Update the friends in the element list.
		foreach(OnlinePlayer friend in friends)
		{
			GUIElement_HubFriendsPlayer friendElement = friendsTab.friendList.FindElement<GUIElement_HubFriendsPlayer>((GUIElement_HubFriendsPlayer f) => { return f.Player.id == friend.id; } );
			if(!friendElement)
			{
				friendElement = friendsTab.friendList.AddElement<GUIElement_HubFriendsPlayer>();
				friendElement.selectToggleButton.Clicked = OnFriendSelectToggleButtonClicked;
				friendElement.removeButton.Clicked = OnFriendRemoveButtonClicked;
			}
			friendElement.Setup(friend);

			friendElement.IsSelected = false;
		}
		
		// Remove the friends that aren't in the friend players list.
		int numRemoved = friendsTab.friendList.RemoveAllElements<GUIElement_HubFriendsPlayer>((GUIElement_HubFriendsPlayer e) => { return friends.Find((OnlinePlayer f) => { return f.id == e.Player.id; } ) == null; } );
		if(numRemoved > 0 && m_selectedFriend != null)
		{
			if(friendsTab.friendList.FindElement<GUIElement_HubFriendsPlayer>((GUIElement_HubFriendsPlayer f) => { return f == m_selectedFriend; } ) == null)
			{
				m_selectedFriend = null;
			}
		}
		if(m_selectedFriend)
		{
			m_selectedFriend.IsSelected = true;
		}
		
		// Sort the list.
		friendsTab.friendList.SortElements<GUIElement_HubFriendsPlayer>((GUIElement_HubFriendsPlayer a, GUIElement_HubFriendsPlayer b) => { return a.CompareTo(b); } );
		
		friendsTab.friendList.UpdateElementPositions();
		
		// For example, a spacing of 80 with 4 players and a padding of 40 gives a height of 360.
		friendsTab.friendListBackground.height = (int)(friendsTab.friendList.spacing * friends.Count) + friendsTab.friendListBackgroundPadding;

		// Check online errors.
		{
			// Loading counts only when not told the lookup has finished and a login or either
			// friend lookup task is still running.
			bool loading = (!hasLoaded && (OnlineManager.Instance.IsLoggingIn || OnlineManager.Instance.FindTask<OnlineTask_LookupAccountFriends>() != null || OnlineManager.Instance.FindTask<OnlineTask_LookupFriendsById>() != null));
			
			if(friendsTab.friendList.ElementCount > 1)
			{
				friendsTab.friendListTransition.SetVisible(true);
				friendsTab.loadingTransition.SetVisible(false);
				friendsTab.errorTransition.SetVisible(false);
				friendsTab.noFriendsTransition.SetVisible(false);
			}
			else
			{
				// Once logged in, the friend lookup error is shown; otherwise the login error is
				// shown. OK and InProgress are not treated as errors.
				OnlineClient.Result error = (OnlineManager.Instance.IsLoggedIn) ? OnlineManager.Instance.LastFriendLookupError : OnlineManager.Instance.LastLoginError;
				bool isError = (error != OnlineClient.Result.OK && error != OnlineClient.Result.InProgress);
				
				friendsTab.friendListTransition.SetVisible(false);
				friendsTab.loadingTransition.SetVisible(loading);
				// Error and no-friends panels stay hidden while loading, and exactly one of them
				// shows once loading ends.
				friendsTab.errorTransition.SetVisible(!loading && isError);
				friendsTab.noFriendsTransition.SetVisible(!loading && !isError);
				
				if(isError)
				{
					string localizedErrorReason = GUIUtils.GetTermTranslation(OnlineClient.GetDisplayErrorMessage(error));
					GUIUtils.SetTerm(friendsTab.errorReasonLabel, friendsTab.errorReasonText, new object[] { localizedErrorReason });
				}
			}
		}
		
		// A reset scrolls back to the start before clamping; otherwise only the clamp runs,
		// keeping the current position.
		if(resetScroll)
		{
			friendsTab.scrollView.SetDragAmount(0f, 0f, false);
			friendsTab.scrollView.SetDragAmount(0f, 0f, true);
			friendsTab.scrollView.RestrictWithinBounds(true);
		}
		else
		{
			friendsTab.scrollView.RestrictWithinBounds(true);
		}
	}
	
	/// <summary>
	/// Item progress rows are matched by Item and reused, never cleared here, while the challenge
	/// list is cleared and rebuilt each time. Missions and items with no stars are skipped, and the
	/// stars of the rest are added into two totals.
	/// </summary>
	private void OnChallengesTabSelected()
	{
		// First figure out the current items' stars available/max and add/update the item list UI.
		int totalCurrentStarsForAllItems = 0;
		int totalMaxStarsForAllItems = 0;
		
		// Missions
		{
			foreach(Mission mission in Singleton<MissionManager>.Instance.mainMissions)
			{
				int maxStarsForItem = mission.MaxStars;
				if(maxStarsForItem > 0)
				{
					GUIElement_HubItemProgress itemProgress = challengesTab.itemList.FindElement<GUIElement_HubItemProgress>((GUIElement_HubItemProgress i) => { return i.Item == mission; } );
					if(itemProgress == null)
					{
						itemProgress = challengesTab.itemList.AddElement<GUIElement_HubItemProgress>();
						itemProgress.button.Clicked = OnHubItemProgressButtonClicked;
					}
					itemProgress.Item = mission;
					
					totalCurrentStarsForAllItems += mission.CurrentStars;
					totalMaxStarsForAllItems += mission.MaxStars;
				}
			}
		}
		
		// Setup challenges.
		{
			challengesTab.challengesList.ClearElements();
			bool allStarsCollected = ChallengeManager.Instance.HasAllStars;
			List<Challenge> challenges = Mission.Instance.GenerateChallengeList();
			for(int i = 0; i < challenges.Count; i++)
			{
				GUIElement_HubChallenge challenge = challengesTab.challengesList.AddElement<GUIElement_HubChallenge>();
				challenge.Challenge = challenges[i];
			}
			// An empty challenge list shows the all-complete object when every star is collected,
			// and the no-challenges object otherwise.
			if(challengesTab.challengesList.ElementCount == 0)
			{
				challengesTab.noChallengesObject.SetActive(!allStarsCollected);
				challengesTab.allChallengesCompleteObject.SetActive(allStarsCollected);
			}
			else
			{
				challengesTab.noChallengesObject.SetActive(false);
				challengesTab.allChallengesCompleteObject.SetActive(false);
				challengesTab.challengesList.UpdateElementPositions();
			}
		}
		
		// Items
		{
			// Walks every item set named by any shop tab and adds its available items that have
			// stars.
			GUIScreen_HubShop shopScreen = GUIScreen.Get<GUIScreen_HubShop>();
			foreach(GUIScreen_HubShop.Tab tab in shopScreen.tabs)
			{
				foreach(string itemSetName in tab.itemSetNames)
				{
					ItemSet itemSet = ItemManager.Instance.GetItemSet(itemSetName);
					AddItemSetItems(itemSet, ref totalCurrentStarsForAllItems, ref totalMaxStarsForAllItems);
				}
			}
		}
		
		challengesTab.itemList.UpdateElementPositions();
		
		// Update item list background height.
		challengesTab.itemListBackground.height = challengesTab.itemListBackgroundBaseHeight - (int)challengesTab.itemList.AccumulatedSizeOffset.y;
		
		// Set total stars.
		challengesTab.starRef.GetInstance<GUIElement_CommonStar>().Setup(totalCurrentStarsForAllItems, totalMaxStarsForAllItems);
	}
	
	/// <summary>
	/// Adds or updates one row per available item with stars, adding to the caller's totals through
	/// the ref parameters.
	/// </summary>
	private void AddItemSetItems(ItemSet itemSet, ref int currentTotalStars, ref int maxTotalStars)
	{
		foreach(Item item in itemSet.items)
		{
			if(item.IsAvailable)
			{
				int maxStarsForItem = item.MaxStars;
				if(maxStarsForItem > 0)
				{
					GUIElement_HubItemProgress itemProgress = challengesTab.itemList.FindElement<GUIElement_HubItemProgress>((GUIElement_HubItemProgress i) => { return i.Item == item; } );
					if(itemProgress == null)
					{
						itemProgress = challengesTab.itemList.AddElement<GUIElement_HubItemProgress>();
						itemProgress.button.Clicked = OnHubItemProgressButtonClicked;
					}
					itemProgress.Item = item;
					
					currentTotalStars += item.CurrentStars;
					maxTotalStars += item.MaxStars;
				}
			}
		}
	}
	
	/// <summary>
	/// Runs once: the difficulty and online buttons are subscribed here for the screen's lifetime,
	/// unlike the tab buttons, which are subscribed per opening. The challenges tab has no
	/// Deselected, which SelectTab allows.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		
		m_tabs = new List<Tab>(5);
		m_tabs.Add(profileTab);
		m_tabs.Add(friendsTab);
		m_tabs.Add(challengesTab);

		profileTab.Selected = OnProfileTabSelected;
		profileTab.Deselected = OnProfileTabDeselected;
		friendsTab.Selected = OnFriendsTabSelected;
		friendsTab.Deselected = OnFriendsTabDeselected;
		challengesTab.Selected = OnChallengesTabSelected;
		
		profileTab.easyDifficultyButton.Clicked += OnDifficultyButtonClicked;
		profileTab.hardDifficultyButton.Clicked += OnDifficultyButtonClicked;

		friendsTab.onlineNameButton.Clicked += OnOnlineNameButtonClicked;
		friendsTab.noFriendsAccountsButton.Clicked += OnNoFriendsAccountsButtonClicked;
	}
}
