// The launcher scene's GUI: NGUI's root and camera, the screen manager with every screen and piece under it
// (each an object named after its type), and what the screens need beyond blank widgets.
using System;
using UnityEngine;

namespace Host
{
	public static partial class Scenes
	{
		// The element script of each list (GUIElementList.AddElement<T> / GetElementAt<T> at its callers) and of
		// each PrefabReference (GetInstance<T>).
		private static readonly string[,] s_listElements =
		{
			{ "GUIScreen_Title.accountsList", "GUIElement_TitleAccount" },
			{ "GUIScreen_HubSettings.accountsList", "GUIElement_TitleAccount" },
			{ "GUIScreen_Rank.objectiveList", "GUIElement_RankUpObjective" },
			{ "GUIScreen_Rank.currentStarsList", "GUIElement_CommonStar" },
			{ "GUIScreen_GameDead.boosterList", "GUIElement_GameBooster" },
			{ "GUIPiece_GameChallengeList.challengeList", "GUIElement_HubChallenge" },
			{ "GUILeaderboard.entryList", "GUIElement_LeaderboardEntry" },
			{ "GUILinkConflictPlayer.accountList", "GUIElement_AccountLinkConflictAccount" },
			{ "GUIPlayerName.recentNamesList", "GUIElement_RecentPlayer" },
			{ "GUIScreen_GameNetChallengeResult.playerList", "GUIElement_GameNetPlayerPoints" },
			{ "GUIScreen_GameNetPodium.playerList", "GUIElement_GameNetPlayerPoints" },
			{ "GUIPiece_GameNetPoints.playerList", "GUIElement_GameNetPlayerPoints" },
			{ "GUIScreen_HubMainMissions.introMapOverlayList", "GUIElement_HubMainMissionOverlay" },
			{ "GUIScreen_HubNews.newsItemList", "GUIElement_HubNewsItem" },
			{ "GUIScreen_HubPhotos.photoList", "GUIElement_HubPhotoThumbnail" },
			{ "ProfileTab.starsList", "GUIElement_CommonStar" },
			{ "FriendsTab.friendList", "GUIElement_HubFriendsPlayer" },
			{ "ChallengesTab.itemList", "GUIElement_HubItemProgress" },
			{ "ChallengesTab.challengesList", "GUIElement_HubChallenge" },
			{ "GUIShopItemPedestal.starRef", "GUIElement_CommonStar" },
			{ "ChallengesTab.starRef", "GUIElement_CommonStar" },
			{ "InfoTab.starRef", "GUIElement_CommonStar" },
			{ "LeaderboardsTab.leaderboardRef", "GUILeaderboard" },
			{ "GUIElement_HubItemProgress.starRef", "GUIElement_CommonStar" },
			{ "GUIScreen_HubShop.itemSetList", "GUIElement_ShopItemSet" },
			{ "GUIScreen_HubShop.tabList", "GUIElement_ShopTab" },
			{ "GUIElement_ShopItemSet.itemList", "GUIElement_ShopItem" },
			{ "GUIShopItemPedestal.boosterCountList", "GUIElement_CommonToggleSprite" },
			{ "GUIShopItemPedestal.statDetailsList", "GUIElement_ShopItemStat" },
			{ "GUIScreen_HubSupport.categoryList", "GUIElement_HubSupportCategory" },
			{ "GUIScreen_HubVersus.netAddressList", "GUIElement_NetAddress" },
			{ "GUIScreen_HubVersus.serverList", "GUIElement_HubNetLobbyServer" },
			{ "GUIScreen_HubVersus.playerList", "GUIElement_HubNetLobbyPlayer" },
			{ "GUIScreen_HubVersus.missionList", "GUIElement_HubNetLobbyMission" },
		};

		// The panels the screens show and hide, each with the widgets it holds: a tap reaches them only while it shows.
		private static readonly string[,] s_panels =
		{
			{ "GUIScreen_GameDead", "secondChanceTransition", "boosterList timerPivot fillSprite" },
			{ "GUIScreen_GameDead", "buyPopupTransition", "boosterIconSprite boosterNameLabel boosterCostLabel watchVideoButton buyBoosterButton cancelButton" },
			{ "GUIScreen_GamePhoto", "videoRecordingTransition", "stopVideoButton" },
			{ "GUIScreen_HubSupport", "categoryTransition", "categoryList" },
			{ "GUIScreen_HubSupport", "composeTransition", "bodyInput bodyTypePromptObject sendButton cancelButton" },
			{ "GUIScreen_HubSupport", "failedTransition", "failedReasonLabel failedRetryButton failedCancelButton" },
			{ "GUIScreen_Rank", "noObjectivesObject", "noObjectivesHelpObject allChallengesCompleteObject" },
			{ "GUIScreen_Rank", "noObjectivesHelpObject", "noObjectivesChallengesButton" },
			{ "GUIScreen_HubVersus", "mainTransitions", "playerName" },
			{ "GUIScreen_HubVersus", "overlayTransition", "overlayButton" },
			{ "GUIScreen_HubVersus", "discoveryTransition", "enterGameCodeButton searchingForGamesNode serverList" },
			{ "GUIScreen_HubVersus", "gameCodeTransition", "gameCodeEditButton gameCodeInput gameCodeJoinButton gameCodeCancelButton" },
			{ "GUIScreen_HubVersus", "connectingTransition", "connectingCancelButton" },
			{ "GUIScreen_HubVersus", "helpTransitions", "helpLabel helpShowWebsiteButton netAddressList wifiSsidLabel" },
			{ "GUIScreen_HubVersus", "errorTransition", "errorTitleLabel errorMessageLabel" },
			{ "GUIScreen_HubVersus", "lobbyTransitions", "playerList missionList commTypeSprite gameCodeLabel missionTransition goButton goButtonMessageTransition countdownTransition" },
			{ "GUIScreen_HubVersus", "goButtonMessageTransition", "goButtonMessageLabel" },
			{ "GUIScreen_HubVersus", "countdownTransition", "countdownLabel" },
			{ "GUIPiece_GameChallengeAttack", "challengeTransition", "iconSprite descriptionLabel timerSprite" },
			{ "GUIPiece_GameChallengeAttack", "pointsTransition", "pointsLabel" },
			{ "GUIPlayerName", "avatarEditTransition", "avatarGrid" },
			{ "GUIPlayerName", "recentNamesTransition", "recentNamesBackground recentNamesList" },
			{ "GUITitleNotification_News", "transition", "newsCountLabel" },
			{ "ProfileTab", "transition", "window playerRankLabel playerRankNameLabel starsObject allRanksCompleteObject easyDifficultyButton easyDifficultyLabel hardDifficultyButton hardDifficultyLabel comboTransition comboPunchPivot" },
			{ "ProfileTab", "starsObject", "starsList" },
			{ "ProfileTab", "comboTransition", "comboMaxLabel" },
			{ "FriendsTab", "transition", "loadingTransition friendListTransition onlineNameButton errorTransition noFriendsTransition" },
			{ "FriendsTab", "friendListTransition", "scrollView friendListBackground" },
			{ "FriendsTab", "scrollView", "friendList" },
			{ "FriendsTab", "errorTransition", "errorReasonLabel" },
			{ "FriendsTab", "noFriendsTransition", "noFriendsAccountsButton" },
			{ "ChallengesTab", "transition", "challengesList noChallengesObject allChallengesCompleteObject itemList itemListBackground starRef" },
			{ "GUIElement_HubMainMissionOverlay", "transition", "button iconSprite nameLabel" },
			{ "InfoTab", "transition", "descriptionLabel starContainer collectionContainer buttonContainerPivot selectedContainer background" },
			{ "InfoTab", "starContainer", "starRef" },
			{ "InfoTab", "buttonContainerPivot", "buyContainer buyDiscountedContainer selectContainer" },
			{ "InfoTab", "buyContainer", "buyCostLabel" },
			{ "InfoTab", "buyDiscountedContainer", "buyDiscountedCostLabel buyDiscountedNormalCostLabel" },
			{ "InfoTab", "collectionContainer", "collectionIconSprite collectionNameLabel collectionDiscountedObject" },
			{ "SettingsTab", "transition", "startingMountTitle startingMountSignModel" },
			{ "SettingsTab", "musicTrackObject", "musicTrackLabel" },
			{ "GUIShopItemPedestal", "nameTransition", "nameLabel" },
			{ "GUIShopItemPedestal", "descriptionTransition", "descriptionLabel descriptionBackground" },
			{ "GUIShopItemPedestal", "buyContainer", "costLabel" },
			{ "GUIShopItemPedestal", "buyDiscountedContainer", "costDiscountedLabel costNormalLabel" },
			{ "GUIShopItemPedestal", "lockedContainer", "lockedDefaultContainer lockedRankContainer lockedItemContainer" },
			{ "GUIShopItemPedestal", "lockedRankContainer", "lockedRankLabel" },
			{ "GUIShopItemPedestal", "lockedItemContainer", "lockedItemSprite" },
			{ "GUIShopItemPedestal", "buyProductContainer", "buyProductDefaultContainer buyProductCostContainer" },
			{ "GUIShopItemPedestal", "buyProductCostContainer", "buyProductCostLabel buyProductCurrencyLabel" },
			{ "GUIShopItemPedestal", "buyDiscountedProductContainer", "buyDiscountedProductDefaultContainer buyDiscountedProductCostContainer" },
			{ "GUIShopItemPedestal", "buyDiscountedProductCostContainer", "buyDiscountedProductCostLabel buyDiscountedProductCurrencyLabel" },
			{ "GUIShopItemPedestal", "collectionContainer", "collectionIconSprite collectionNameLabel collectionDiscountedObject" },
			{ "GUIShopItemPedestal", "boosterCountContainer", "boosterCountList boosterCountMaxLabel" },
			{ "GUIShopItemPedestal", "infoTransition", "infoWindow starCountContainer lockedDetailsLabel statDetailsContainer flavourTextContainer collectionInfoContainer" },
			{ "GUIShopItemPedestal", "starCountContainer", "starRef" },
			{ "GUIShopItemPedestal", "statDetailsContainer", "statDetailsList" },
			{ "GUIShopItemPedestal", "flavourTextContainer", "flavourTextLabel" },
			{ "GUIShopItemPedestal", "collectionInfoContainer", "collectionContentsLabel collectionValueLabel collectionCoinSprite" },
		};

		/// <summary>
		/// First loads the two tables into Placeholders, then builds the NGUI root, then one object
		/// per screen and piece, and finally wires the fields the screens read. It reads data
		/// through FindData, so BuildData must have run; FinishGui then works on the returned root.
		/// </summary>
		private static GameObject BuildGui()
		{
			for (int i = 0; i < s_listElements.GetLength(0); i++)
			{
				// Each key "Type.field" maps to a Type found by name in the assembly holding
				// GUIScreen. throwOnError true makes a misspelled element name fail here with a
				// TypeLoadException instead of later.
				Placeholders.ElementTypes[s_listElements[i, 0]] = typeof(GUIScreen).Assembly.GetType(s_listElements[i, 1], true);
			}
			// Flattens each panel row into one entry per widget. For example, the row
			// GUIScreen_HubVersus / countdownTransition / "countdownLabel" yields key
			// "GUIScreen_HubVersus.countdownLabel" with value "countdownTransition". Panels nest:
			// countdownTransition is itself a widget of lobbyTransitions.
			for (int i = 0; i < s_panels.GetLength(0); i++)
			{
				// Splits on single spaces, so the widget lists must use exactly one space between
				// names. A double space yields an empty name and a key ending in ".".
				foreach (string widget in s_panels[i, 2].Split(' '))
				{
					Placeholders.Panels[s_panels[i, 0] + "." + widget] = s_panels[i, 1];
				}
			}

			GameObject root = new GameObject("UI Root");
			UIRoot uiRoot = root.AddComponent<UIRoot>();
			GameObject uiCamera = new GameObject("Camera", typeof(Camera));
			uiCamera.transform.SetParent(root.transform, false);
			// NGUI's camera: orthographic over the UI's height (the widgets sit in UI units, the root unscaled).
			uiCamera.GetComponent<Camera>().orthographic = true;
			// Orthographic size is half the visible height, so half of manualHeight makes the view
			// span exactly the UI's height. For example, a manualHeight of 720 gives size 360.
			uiCamera.GetComponent<Camera>().orthographicSize = uiRoot.manualHeight * 0.5f;
			UICamera nguiCamera = uiCamera.AddComponent<UICamera>();

			GUIScreenManager manager = Add<GUIScreenManager>("GUIScreenManager", uiCamera);
			manager.uiCamera = nguiCamera;
			// Creates one object per concrete GUIScreen or GUIPiece subclass in that assembly,
			// named after its type, under the manager. IsSubclassOf leaves out the base classes
			// themselves, and the abstract check leaves out intermediate bases, so a new screen
			// class appears here with no change to this loop.
			foreach (Type type in typeof(GUIScreen).Assembly.GetTypes())
			{
				if (!type.IsAbstract && (type.IsSubclassOf(typeof(GUIScreen)) || type.IsSubclassOf(typeof(GUIPiece))))
				{
					GameObject go = new GameObject(type.Name);
					go.transform.SetParent(manager.transform, false);
					go.AddComponent(type);
				}
			}

			// Screen and Piece find the objects made above. Without that pass they return null and
			// the field writes below throw.
			GUIScreen_Game game = Screen<GUIScreen_Game>(manager);
			// These three game pieces are tied to the game screen alone.
			Piece<GUIPiece_GameScore>(manager).autoShowScreens = new GUIScreen[] { game };
			Piece<GUIPiece_GameCoinCount>(manager).autoShowScreens = new GUIScreen[] { game };
			Piece<GUIPiece_GamePauseToggle>(manager).autoShowScreens = new GUIScreen[] { game };
			// The hub's coins show with the screens that hide them as they close.
			Piece<GUIPiece_HubCoinCount>(manager).autoShowScreens = new GUIScreen[] { Screen<GUIScreen_HubShop>(manager), Screen<GUIScreen_HubGift>(manager), Screen<GUIScreen_HubNews>(manager) };
			Piece<GUIPiece_HubScreenTitle>(manager).gameObject.AddComponent<UIPanel>();

			GUIScreen_Tutorials tutorials = Screen<GUIScreen_Tutorials>(manager);
			// The tutorials' default equipment, costumes and avatars come from the data by set and
			// item name. A renamed item leaves its field null.
			tutorials.defaultSnowboard = FindData("equipment", "snowboard");
			tutorials.defaultSkis = FindData("equipment", "skis");
			tutorials.maleCostume = FindData("costume", "costume_male");
			tutorials.maleAvatar = FindData("avatar", "avatar_male");
			tutorials.femaleCostume = FindData("costume", "costume_female");
			tutorials.femaleAvatar = FindData("avatar", "avatar_female");
			// Each builder wires its own screens and only needs them to exist. BuildHub's map also
			// needs BuildMapData to have run inside BuildData.
			BuildShop(manager);
			BuildProfile(manager);
			BuildPhotos(manager);
			BuildHub(manager);
			BuildVersus(manager);
			BuildOnlineGui(manager);
			return root;
		}

		// After the placeholders: a blank touch area gets the one drag setting GUITouchInteraction needs.
		private static void FinishGui(GameObject gui)
		{
			// Inactive objects are included, since many transitions are built inactive. Only touch
			// areas with an empty dragSettings list get the default, so the world map's own
			// settings stay as they are.
			foreach (GUITouchInteraction touch in gui.GetComponentsInChildren<GUITouchInteraction>(true))
			{
				if (touch.dragSettings.Count == 0)
				{
					// Both axes get a MomentumScalar with its defaults, unlike the map's, which
					// return to default at sensitivity 45.
					touch.dragSettings.Add(new GUITouchInteraction.DragSettings { name = "default", dragX = new MomentumScalar(), dragY = new MomentumScalar() });
				}
			}
			FinishPlayerNames(gui);
			FinishVersus(gui);
			FinishRankAndTutorials(gui);
			FinishOnlineGui(gui);
		}

		private static T Screen<T>(GUIScreenManager manager) where T : GUIScreen
		{
			// Returns the first T in hierarchy order, inactive objects included. That can be a
			// subclass of T when one exists.
			return manager.GetComponentInChildren<T>(true);
		}

		private static T Piece<T>(GUIScreenManager manager) where T : GUIPiece
		{
			return manager.GetComponentInChildren<T>(true);
		}
	}
}
