/*
 * Drives a world-map screen where the player browses main missions, views each one's info,
 * settings and leaderboard tabs, buys or selects a mission and then travels to it. OnOpening sets
 * State.LoadingMap, and OnUpdate steps a SimpleStateMachine whose OnStateUpdated handler moves
 * through the intro, camera tweens, preview-bundle loading and the mission display. Each mission
 * change runs ShowMission, TransitionCamera, LoadMission and FinishShowMission in that order,
 * sharing m_currentMission, m_lastMission and m_currentCameraTransitionDuration. Button handlers
 * feed back into this chain, and bundle references for previews, starting-mount signs and music
 * tracks are swapped as the selection changes and released in OnClosed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class GUIScreen_HubMainMissions : GUIScreen
{
    /// <summary>
    /// Save property read in the LoadingMap state: a value of 0 sends the opening through the
    /// intro, and OnContinueButtonClicked writes 1 so later openings go straight to a mission.
    /// </summary>
    public static string ShownIntroKey = "world_map_intro_shown";

    /// <summary>
    /// Shape shared by every tab: its toggle button, the transition shown or hidden with it, and
    /// optional callbacks that AddTab fills and SelectTab and HideCurrentMission invoke.
    /// </summary>
    [Serializable]
    public class Tab
    {
        public GUIButton button;
        public GUITransition transition;
        public Action Selected;
        public Action Deselected;
    }
    /// <summary>
    /// The layout offsets below are added to the position under the printed description, so every
    /// element beneath it moves with the text height.
    /// </summary>
    [Serializable]
    public class InfoTab : Tab
    {
        public UILabel descriptionLabel;
        public Transform starContainer;
        public PrefabReference starRef;
        public GameObject collectionContainer;
        public GUIButton collectionButton;
        public UISprite collectionIconSprite;
        public UILabel collectionNameLabel;
        public GameObject collectionDiscountedObject;
        public Transform buttonContainerPivot;
        public GameObject buyContainer;
        public GUIButton buyButton;
        public UILabel buyCostLabel;
        public Sound buySound;
        public GameObject buyDiscountedContainer;
        public GUIButton buyDiscountedButton;
        public UILabel buyDiscountedCostLabel;
        public UILabel buyDiscountedNormalCostLabel;
        public GameObject selectContainer;
        public GUIButton selectButton;
        public Sound selectSound;
        public GameObject selectedContainer;

        public UIWidget background;
        /// <summary>
        /// Height at which the description stops growing and shrinks its text instead.
        /// </summary>
        public int maxDescriptionHeight = 360;
        public float starContainerDescriptionOffset = -50.0f;
        public float collectionContainerDescriptionOffset = -250.0f;
        public float buttonContainerDescriptionOffset = -400.0f;
        /// <summary>
        /// Added to buttonContainerDescriptionOffset only when the collection row is visible,
        /// giving -520 with the defaults.
        /// </summary>
        public float buttonContainerCollectionOffset = -120.0f;
        public int backgroundHeightBase = 310;
    }
    /// <summary>
    /// Controls for cycling a mission's starting mount and music track; the sign model is revealed
    /// by the ShowingMission state after startingMountShowDelay with a punch-scale tween.
    /// </summary>
    [Serializable]
    public class SettingsTab : Tab
    {
        public UILabel startingMountTitle;
        public GUIButton startingMountLeftButton;
        public GUIButton startingMountRightButton;
        public ModelRenderer startingMountSignModel;
        public GameObject musicTrackObject;
        public GUIButton musicTrackLeftButton;
        public GUIButton musicTrackRightButton;
        public UILabel musicTrackLabel;
        /// <summary>
        /// Base y of the sign model, to which each mount's signMapOffset is added in
        /// UpdateStartingMountUI.
        /// </summary>
        public int startingMountSignBaseOffset = -120;
        public float startingMountShowDelay = 0.25f;
        public float startingMountAnimPunchDuration = 0.6f;
        public float startingMountAnimPunchScale = 1.15f;
    }
    /// <summary>
    /// Holds the leaderboard prefab, which is set up at most once per shown mission.
    /// </summary>
    [Serializable]
    public class LeaderboardsTab : Tab
    {
        public PrefabReference leaderboardRef;
    }

    /// <summary>
    /// Only some states have a case in OnStateUpdated; FinishedTravellingToMission and Closing have
    /// none, so the machine idles there, and LoadingMission waits on bundles rather than on time.
    /// </summary>
    enum State
    {
        LoadingMap,
        TransitioningToIntro,
        ShowingIntro,
        TransitioningCamera,
        LoadingMission,
        ShowingMission,
        TravellingToMission,
        FinishedTravellingToMission,
        Closing
    }

    [Header("General")]
    public string titleText = "World Map";

    public float headerTransitionOutOffset = 800.0f;
    public float headerTransitionOutDuration = 0.35f;
    public GoEaseType headerTransitionOutEaseType = GoEaseType.QuintOut;
    /// <summary>
    /// Added to the camera tween duration; being negative, it makes the offset-node tween and the
    /// LoadMission trigger come before the main camera tween ends, e.g. 1.0 + -0.75 = 0.25 seconds
    /// for a normal move.
    /// </summary>
    public float headerCameraTransitionInDelay = -0.75f;
    public float headerTransitionInOffset = 800.0f;
    public float headerTransitionInDuration = 0.35f;
    public GoEaseType headerTransitionInEaseType = GoEaseType.QuintOut;
    public Color fogColour = Color.white;
    public float fogStartDistance = 300.0f;
    public float fogEndDistance = 500.0f;
    public Color ambientColour = Color.black;
    public float ambientAmount = 0.5f;

    public float screenOverlayHideDuration = 0.5f;
    public float screenOverlayShowDuration = 0.5f;
    /// <summary>
    /// Used instead of cameraTransitionDuration when m_lastMission is null, which is the first
    /// camera move after opening.
    /// </summary>
    public float cameraInitialTransitionDuration = 2.0f;
    public GoEaseType cameraInitialTransitionEaseType = GoEaseType.QuintOut;
    public float cameraTransitionDuration = 1.0f;
    public GoEaseType cameraTransitionEaseType = GoEaseType.QuintOut;
    public float cameraExitTransitionDuration = 1.0f;
    public GoEaseType cameraExitTransitionEaseType = GoEaseType.QuintOut;
    public float cameraZoomTransitionDuration = 1.0f;
    public GoEaseType cameraZoomTransitionEaseType = GoEaseType.QuintOut;
    public float travelFadeOutDelay = 0.5f;

    /// <summary>
    /// A horizontal drag beyond this distance, or a drag speed beyond missionChangeDragSpeed,
    /// switches to the neighbouring mission.
    /// </summary>
    public float missionChangeDragDistance = 600.0f;
    public float missionChangeDragSpeed = 2000.0f;

    public GUITransition[] mainTransitions;
    [Header("Intro")]
    public GUITransition[] introTransitions;
    public CommentMessage[] introComments;
    public Transform introCommentatorPosition;
    public GUIElementList introMapOverlayList;
    public GUIButton continueButton;

    [Header("Header")]
    public UIWidget header;
    public UILabel missionNameLabel;
    public UISprite missionIconSprite;
    public GUIButton leftButton;
    public GUITransition leftButtonTransition;
    public GUIButton rightButton;
    public GUITransition rightButtonTransition;

    public GUITransition[] tabTransitions;
    [Header("Tabs")]
    public InfoTab infoTab;
    public SettingsTab settingsTab;
    public LeaderboardsTab leaderboardsTab;

    [Header("Map")]
    public ModelRenderer mapModel;

    [Header("Touch interaction")]
    public GUITouchInteraction touchInteraction;

    /// <summary>
    /// Used by UpdateCameraTarget to ease the world camera toward cameraTargetSettings.
    /// </summary>
    public GoEaseType cameraEaseType = GoEaseType.SineInOut;
    public float cameraEaseDuration = 0.5f;
    [Header("Camera")]
    public CameraTargetSettings cameraTargetSettings;

    GUIMap m_map;

    /// <summary>
    /// Previous shown mission; null right after OnOpening, which selects the longer initial camera
    /// tween and skips releasing preview bundles in LoadMission.
    /// </summary>
    Mission m_lastMission;
    Mission m_currentMission;
    /// <summary>
    /// Mission to show when the map finishes loading or the intro is dismissed.
    /// </summary>
    Mission m_nextMission;
    /// <summary>
    /// Sign of the header slide-in offset: -1 for a left move, 1 for right, 0 for a fade without
    /// slide.
    /// </summary>
    float m_nextTransitionDirection;

    /// <summary>
    /// Set by TransitionCamera and read back by the TransitioningToIntro and TransitioningCamera
    /// states to decide when to move on.
    /// </summary>
    float m_currentCameraTransitionDuration;

    List<Tab> m_tabs;
    Tab m_initialTab;
    /// <summary>
    /// Persists across mission changes so the same tab reopens for the next mission; cleared in
    /// OnClosing.
    /// </summary>
    Tab m_currentTab;

    /// <summary>
    /// Reset in ShowMission so the leaderboard is set up again for each new mission.
    /// </summary>
    bool m_isLeaderboardSetUp;

    SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();

    /// <summary>
    /// Frame counter for the LoadingMap wait, reset to 0 in OnOpening.
    /// </summary>
    int m_hackWaitSomeFrames;

    /// <summary>
    /// Bundles currently referenced under the screen's name for the sign and the music; the
    /// previous set is released whenever a new one is added.
    /// </summary>
    Bundle[] m_startingMountSignBundles;
    Bundle[] m_musicTrackBundles;
    /// <summary>
    /// False after each music track change until the ShowingMission state sees the track bundles
    /// loaded and starts the music.
    /// </summary>
    public bool m_musicIsLoaded;

    public override bool UseCustomWorldCamera
    {
        get { return true; }
    }
    
    /// <summary>
    /// Takes over the world camera only while the hub screen is in the stack, otherwise returns
    /// false. It starts from the initial target, moves it to the mission's start position and eases
    /// to cameraTargetSettings, with the ease duration floored at 0.1 seconds, so 0.05 or 0 both
    /// become 0.1.
    /// </summary>
    public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
    {
        if (!GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_Hub>()))
        {
            return false;
        }

        currentTarget.Copy(initialTarget);
        currentTarget.pos = Mission.Instance.StartPos;        

        currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, Mathf.Max(0.1f, cameraEaseDuration));
        
        return true;
    }

    public override Transform CurrentCommentatorPosition
    {
        get { return introCommentatorPosition; }
    }

    /// <summary>
    /// Setting m_lastMission as well makes GetInitialMission return this mission on the next
    /// OnOpening, which reads it before clearing it.
    /// </summary>
    public void SelectMission(Mission mission)
    {
        m_nextMission = mission;
        m_lastMission = mission;
    }

    /// <summary>
    /// Used only when no tab is current, which is for the first mission shown after opening.
    /// </summary>
    public void SetInitialTab(Tab tab)
    {
        m_initialTab = tab;
    }

    /// <summary>
    /// Does nothing before any mission is shown. Running header tweens are killed and the header
    /// snapped to full alpha at zero before tweening out, so a second hide mid-transition restarts
    /// from a known pose; the header slides to headerTransitionOutOffset times the direction, e.g.
    /// -800 for a direction of -1.
    /// </summary>
    void HideCurrentMission(float transitionDirection)
    {
        if (m_currentMission != null)
        {
            Go.killAllTweensWithTarget(header);
            Go.killAllTweensWithTarget(header.transform);

            header.alpha = 1.0f;
            header.transform.localPosition = Vector3.zero;

            Go.to(header, headerTransitionOutDuration, new GoTweenConfig().floatProp("alpha", 0.0f).setEaseType(headerTransitionOutEaseType));
            Go.to(header.transform, headerTransitionOutDuration, new GoTweenConfig().localPosition(new Vector3(headerTransitionOutOffset * transitionDirection, 0.0f)).setEaseType(headerTransitionOutEaseType));

            GUITransitionUtils.HideAll(tabTransitions);
            leftButtonTransition.Hide();
            rightButtonTransition.Hide();

            GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();
            GUIPiece.Get<GUIPiece_HubCoinCount>().Hide();

            // The tab stays current and only its Deselected callback runs; FinishShowMission
            // reshows it for the next mission.
            if ((m_currentTab != null) && (m_currentTab.Deselected != null))
            {
                m_currentTab.Deselected();
            }
        }
    }

    /// <summary>
    /// The old header leaves opposite to the new one's entry: moving right (1) sends it to x -800,
    /// while the new header later starts at +800 and slides to 0.
    /// </summary>
    void ShowMission(Mission mission, float transitionDirection)
    {
        HideCurrentMission(-transitionDirection);

        m_currentMission = mission;
        m_currentMission.IsNew = false;
        m_isLeaderboardSetUp = false;

        m_nextTransitionDirection = transitionDirection;

        // SetLocation returns the config whose cameraNodeName names the node the camera tweens to.
        var locationConfig = m_map.SetLocation(mission.mapCameraNode, false);

        TransitionCamera(locationConfig.cameraNodeName);

        // From here OnStateUpdated calls LoadMission once the camera duration plus
        // headerCameraTransitionInDelay has passed.
        m_stateMachine.SetState(State.TransitioningCamera);
    }

    /// <summary>
    /// Tweens the camera node to the named node and, in parallel, the camera_offset node back to
    /// zero so any drag or zoom offset is undone; killing existing tweens first lets a new move
    /// interrupt one in progress.
    /// </summary>
    void TransitionCamera(string nodeName)
    {
        var cameraNode = mapModel.FindNode("camera");
        var destinationNode = mapModel.FindNode(nodeName);

        // With the defaults: 2.0 seconds with QuintOut for the first move after opening, 1.0
        // seconds afterwards.
        m_currentCameraTransitionDuration = (m_lastMission == null ? cameraInitialTransitionDuration : cameraTransitionDuration);
        GoEaseType easeType = (m_lastMission == null ? cameraInitialTransitionEaseType : cameraTransitionEaseType);

        Go.killAllTweensWithTarget(cameraNode);
        Go.to(cameraNode, m_currentCameraTransitionDuration, new GoTweenConfig().position(destinationNode.position).rotation(destinationNode.rotation).setEaseType(easeType));

        var offsetNode = mapModel.FindNode("camera_offset");

        Go.killAllTweensWithTarget(offsetNode);
        // Shorter by headerCameraTransitionInDelay, e.g. 2.0 + -0.75 = 1.25 seconds on the first
        // move.
        Go.to(offsetNode, m_currentCameraTransitionDuration + headerCameraTransitionInDelay, new GoTweenConfig().localPosition(Vector3.zero).localRotation(Quaternion.identity).setEaseType(easeType));
        
        GUIPiece.Get<GUIPiece_HubCoinCount>().Hide();
    }

    /// <summary>
    /// Swaps preview bundle references from the previous mission to the current one, with the
    /// screen object as owner, then waits in LoadingMission until the new bundles report loaded.
    /// </summary>
    void LoadMission()
    {
        if (m_lastMission)
        {
            BundleManager.Instance.RemoveReference(m_lastMission.previewBundles, this, true);
        }

        BundleManager.Instance.AddReference(m_currentMission.previewBundles, this, true);
        // Music is refreshed here because the track list and selection belong to the mission.
        UpdateMusicTrack();
        m_stateMachine.SetState(State.LoadingMission);
    }

    /// <summary>
    /// Fills the header and info tab for m_currentMission, restores the tab, slides the header in
    /// from the side given by m_nextTransitionDirection and enables the left and right buttons by
    /// list position. Setting m_lastMission at the end makes the next ShowMission use the normal
    /// duration and lets LoadMission release these preview bundles.
    /// </summary>
    void FinishShowMission()
    {
        if (m_currentTab != null)
        {
            m_currentTab.transition.Show();

            if (m_currentTab.Selected != null)
            {
                m_currentTab.Selected();
            }
        }

        GUITransitionUtils.ShowAll(mainTransitions);
        GUITransitionUtils.ShowAll(tabTransitions);

        GUIPiece.Get<GUIPiece_HubScreenTitle>().Show();

        GUIUtils.SetTerm(missionNameLabel, m_currentMission.displayName);
        missionIconSprite.spriteName = m_currentMission.iconName;

        // Info tab

        infoTab.descriptionLabel.overflowMethod = UILabel.Overflow.ResizeHeight;
        // The label first grows to fit the text; at or past maxDescriptionHeight it is clamped to
        // that height and the text shrunk instead.
        infoTab.descriptionLabel.text = m_currentMission.Description;

        if (infoTab.descriptionLabel.height >= infoTab.maxDescriptionHeight)
        {
            infoTab.descriptionLabel.overflowMethod = UILabel.Overflow.ShrinkContent;
            infoTab.descriptionLabel.height = infoTab.maxDescriptionHeight;
        }

        // offset marks the spot below the printed text: for a label at y 0 with a printed height
        // of 200, stars go to -250 and buttons to -600, or -720 with a collection row.
        Vector3 offset = infoTab.descriptionLabel.transform.localPosition;
        offset.y -= infoTab.descriptionLabel.printedSize.y;

        // Stars

        int total = m_currentMission.MaxStars;
        int current = m_currentMission.CurrentStars;

        infoTab.starRef.GetInstance<GUIElement_CommonStar>().Setup(current, total);
        infoTab.starContainer.transform.localPosition = offset + new Vector3(0.0f, infoTab.starContainerDescriptionOffset);

        // Unlocked missions get the select or selected state; locked ones get the collection row
        // and buy buttons instead.
        bool showAsUnlocking = m_currentMission.Unlocked;
        bool isMissionSelected = (m_currentMission == Singleton<MissionManager>.Instance.CurrentMainMission);

        infoTab.selectContainer.SetActive(showAsUnlocking && (!isMissionSelected));
        infoTab.selectedContainer.SetActive(showAsUnlocking && isMissionSelected);

        // Collection

        float buttonContainerOffset = infoTab.buttonContainerDescriptionOffset;

        // Only the first collection is shown, and only for locked missions with at least one
        // collection; OnCollectionButtonClicked reads the same index.
        if ((!showAsUnlocking) && (m_currentMission.collections != null) && (m_currentMission.collections.Length > 0))
        {
            Item_Collection collection = m_currentMission.collections[0];

            infoTab.collectionContainer.SetActive(true);
            infoTab.collectionContainer.transform.localPosition = offset + new Vector3(0, infoTab.collectionContainerDescriptionOffset);
            infoTab.collectionIconSprite.spriteName = collection.iconName;

            GUIUtils.SetTerm(infoTab.collectionNameLabel, collection.displayName);
            infoTab.collectionDiscountedObject.SetActive(!collection.Unlocked && collection.IsDiscounted);

            buttonContainerOffset += infoTab.buttonContainerCollectionOffset;
        }
        else
        {
            infoTab.collectionContainer.SetActive(false);
        }

        // Info buttons

        infoTab.buttonContainerPivot.localPosition = offset + new Vector3(0.0f, buttonContainerOffset);

        // The buy button is disabled when coins are below CurrentCost; OnBuyButtonClicked checks
        // that same flag to choose between buying and the out-of-coins message.
        if (showAsUnlocking == false)
        {
            bool isDiscounted = m_currentMission.IsDiscounted;
            if (!isDiscounted)
            {
                infoTab.buyContainer.SetActive(true);
                infoTab.buyButton.IsDisabled = SaveGameManager.Coins < m_currentMission.CurrentCost;
                infoTab.buyCostLabel.text = m_currentMission.CurrentCost.ToString("N0");

                infoTab.buyDiscountedContainer.SetActive(false);
            }
            else
            {
                infoTab.buyDiscountedContainer.SetActive(true);
                infoTab.buyDiscountedButton.IsDisabled = SaveGameManager.Coins < m_currentMission.CurrentCost;
                infoTab.buyDiscountedCostLabel.text = m_currentMission.CurrentCost.ToString("N0");
                // The discounted variant shows both the current price and the base cost.
                infoTab.buyDiscountedNormalCostLabel.text = m_currentMission.cost.ToString("N0");

                infoTab.buyContainer.SetActive(false);
            }
            
            GUIPiece.Get<GUIPiece_HubCoinCount>().Show();
        }
        else
        {
            infoTab.buyContainer.SetActive(false);
            infoTab.buyDiscountedContainer.SetActive(false);
        }

        // Only true for the first mission after opening; later missions keep the tab the player
        // had open.
        if (m_currentTab == null)
        {
            if (m_initialTab != null)
            {
                m_currentTab = m_initialTab;
            }
            else
            {
                m_currentTab = infoTab;
            }
        }
        
        // Forced so the unchanged tab is shown and its Selected callback runs again for the new
        // mission, e.g. the leaderboard setup after m_isLeaderboardSetUp was reset.
        SelectTab(m_currentTab, true);
        
        Go.killAllTweensWithTarget(header);
        Go.killAllTweensWithTarget(header.transform);

        header.alpha = 0.0f;
        header.transform.localPosition = new Vector3(headerTransitionInOffset * m_nextTransitionDirection, 0.0f);

        Go.to(header, headerTransitionInDuration, new GoTweenConfig().floatProp("alpha", 1.0f).setEaseType(headerTransitionInEaseType));
        Go.to(header.transform, headerTransitionInDuration, new GoTweenConfig().localPosition(Vector3.zero).setEaseType(headerTransitionInEaseType));

        // Left is available unless this is the first main mission, right unless it is the last;
        // with three missions, index 0 shows only right.
        int index = Singleton<MissionManager>.Instance.mainMissions.IndexOf(m_currentMission);

        leftButtonTransition.SetVisible(index > 0, false);
        rightButtonTransition.SetVisible(index < Singleton<MissionManager>.Instance.mainMissions.Count - 1, false);
        touchInteraction.Reset();

        m_lastMission = m_currentMission;

        m_stateMachine.SetState(State.ShowingMission);
    }

    /// <summary>
    /// Runs every ShowingMission frame: a rightward drag past 600 or faster than 2000 goes to the
    /// next mission, a leftward one to the previous. ShowMission leaves ShowingMission, so later
    /// frames of the same drag are ignored by OnNavigationButtonClicked.
    /// </summary>
    void UpdateMapCameraSwipeGestures()
    {
        if ((touchInteraction.DragX > missionChangeDragDistance) || (touchInteraction.DragX.Speed > missionChangeDragSpeed))
        {
            OnNavigationButtonClicked(rightButton);
        }
        else if ((touchInteraction.DragX < -missionChangeDragDistance) || (touchInteraction.DragX.Speed < -missionChangeDragSpeed))
        {
            OnNavigationButtonClicked(leftButton);
        }
    }

    /// <summary>
    /// Maps touch input onto the camera_offset node: zoom moves it along local z, DragY pitches and
    /// DragX yaws it. It runs only in ShowingIntro and ShowingMission, leaving the node to
    /// TransitionCamera's reset tween in the other states.
    /// </summary>
    void UpdateMapCameraOffset()
    {
        Vector3 offsetPosition = new Vector3(0.0f, 0.0f, touchInteraction.zoom);
        Vector3 offsetRotation = new Vector3(touchInteraction.DragY, touchInteraction.DragX);

        var offsetNode = mapModel.FindNode("camera_offset");
        offsetNode.localPosition = offsetPosition;
        offsetNode.localEulerAngles = offsetRotation;
    }

    /// <summary>
    /// Finds the overlay owning the clicked button and continues with its mission instead of the
    /// default m_nextMission.
    /// </summary>
    void OnMissionOverlayClicked(GUIButton button)
    {
        m_nextMission = introMapOverlayList.FindElement<GUIElement_HubMainMissionOverlay>(e => e.button == button).Mission;

        OnContinueButtonClicked(button);
    }

    /// <summary>
    /// Hides the intro, records it as shown so later openings skip it, and shows m_nextMission with
    /// direction 0, so the header only fades in without sliding.
    /// </summary>
    void OnContinueButtonClicked(GUIButton button)
    {
        GUITransitionUtils.HideAll(introTransitions);

        for (int index = 0; index < introMapOverlayList.ElementCount; ++index)
        {
            var element = introMapOverlayList.GetElementAt<GUIElement_HubMainMissionOverlay>(index);
            element.transition.Hide();
        }

        SaveGameManager.SetProperty(ShownIntroKey, 1);

        ShowMission(m_nextMission, 0.0f);
    }

    /// <summary>
    /// Locked missions send the player to the info tab, where the buy buttons are.
    /// </summary>
    void OnSelectButtonClicked(GUIButton button)
    {
        if (m_currentMission.Unlocked)
        {
            TravelToCurrentMission();
        }
        else
        {
            SelectTab(infoTab);
        }
    }

    /// <summary>
    /// Ignored outside ShowingMission so clicks or swipes during a camera move or load cannot start
    /// a second change; at either end of the list the press does nothing.
    /// </summary>
    void OnNavigationButtonClicked(GUIButton button)
    {
        if (m_stateMachine.State != State.ShowingMission)
        {
            return;
        }

        List<Mission> missions = Singleton<MissionManager>.Instance.mainMissions;
        int index = missions.IndexOf(m_currentMission);

        if (button == leftButton)
        {
            if (index > 0)
            {
                ShowMission(missions[index - 1], -1.0f);
            }
        }
        else if (button == rightButton)
        {
            if (index < missions.Count - 1)
            {
                ShowMission(missions[index + 1], 1.0f);
            }
        }
    }
    
    /// <summary>
    /// Hands the mission's first collection to the shop screen and transitions there; the button is
    /// only visible when that collection exists.
    /// </summary>
    void OnCollectionButtonClicked(GUIButton button)
    {
        GUIScreen_HubShop shopScreen = GUIScreen.Get<GUIScreen_HubShop>();
        shopScreen.SelectItem(m_currentMission.collections[0]);
        GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(shopScreen, "shop", false, false);
    }

    /// <summary>
    /// Shared by both buy buttons. A purchase charges CurrentCost, equips dependent items and goes
    /// straight into travelling to the mission.
    /// </summary>
    void OnBuyButtonClicked(GUIButton button)
    {
        if (button.IsDisabled == false)
        {
            AnalyticsManager.SendEvent("buy_location", new object[] { "name", m_currentMission.MissionId });
            SaveGameManager.BuyItem(m_currentMission.CurrentCost, m_currentMission.name, 1, string.Empty);

            SoundManager.Instance.PlaySound(infoTab.buySound, SoundGroup.UI);

            ItemManager.Instance.EquipDependentItems(m_currentMission);

            TravelToCurrentMission();
        }
        else
        {
            GUIPiece.Get<GUIPiece_HubCoinCount>().ShowOutOfCoins();
        }
    }

    /// <summary>
    /// Steps through startingMounts with wraparound, skipping mounts that are not finalised, capped
    /// at 100 steps. With 4 mounts and index 0, left gives (-1 + 4) % 4 = 3 and right gives 1. If
    /// no other mount is finalised the loop returns to the original index after one full cycle and
    /// nothing changes.
    /// </summary>
    void OnStartingMountButtonClicked(GUIButton button)
    {
        if (m_currentMission == null)
        {
            return;
        }

        int originalIndex = m_currentMission.GetSelectedStartingMountIndex();
        int index = originalIndex;
        int iteration = 0;
        List<MissionStartingMount> startingMounts = m_currentMission.startingMounts;

        if (button == settingsTab.startingMountLeftButton)
        {
            do
            {
                --index;
                index = (index + startingMounts.Count) % startingMounts.Count;
                ++iteration;
            }
            while ((startingMounts[index].IsFinalised == false) && (iteration < 100)); // Infinite loop protection

        }
        else if (button == settingsTab.startingMountRightButton)
        {
            do
            {
                ++index;
                index = index % startingMounts.Count;
                ++iteration;
            }
            while ((startingMounts[index].IsFinalised == false) && (iteration < 100)); // Infinite loop protection
        }

        // The IsFinalised check also covers the loop stopping at the 100-step cap on a mount that
        // is not finalised.
        if ((index != originalIndex) && (startingMounts[index].IsFinalised))
        {
            m_currentMission.SelectStartingMount(index);
            startingMounts[index].SendVOEvent2D(VOEvent.Select);

            UpdateStartingMountUI();
        }
    }

    /// <summary>
    /// Applies the selected mount's title and sign model, disables both arrows when at most one
    /// mount is finalised, and swaps sign bundle references inside a reference scope named after
    /// the screen, releasing the old set before referencing the new. The sign model itself is shown
    /// later by the ShowingMission state once these bundles load.
    /// </summary>
    void UpdateStartingMountUI()
    {
        MissionStartingMount startingMount = m_currentMission.GetCurrentStartingMountConfig();

        GUIUtils.SetTerm(settingsTab.startingMountTitle, startingMount.selectTitle);

        settingsTab.startingMountSignModel.model = startingMount.signModel;
        settingsTab.startingMountSignModel.transform.localPosition = new Vector3(0, settingsTab.startingMountSignBaseOffset + startingMount.signMapOffset, 0);

        int finalisedMountCount = ListUtils.Count(m_currentMission.startingMounts, m => m.IsFinalised);

        settingsTab.startingMountLeftButton.IsDisabled = finalisedMountCount <= 1;
        settingsTab.startingMountRightButton.IsDisabled = finalisedMountCount <= 1;

        BundleManager.Instance.BeginReferenceScope(name);

        if (m_startingMountSignBundles != null)
        {
            BundleManager.Instance.RemoveReference(m_startingMountSignBundles, name, false);
        }

        m_startingMountSignBundles = startingMount.signBundles;

        BundleManager.Instance.AddReference(m_startingMountSignBundles, name, false);

        BundleManager.Instance.EndReferenceScope(name);
    }

    /// <summary>
    /// Any button other than the left music button selects the next track.
    /// </summary>
    public void OnMusicTrackButtonClicked(GUIButton button)
    {
        if (button == settingsTab.musicTrackLeftButton)
        {
            m_currentMission.SelectPreviousMusicTrack();
        }
        else
        {
            m_currentMission.SelectNextMusicTrack();
        }

        UpdateMusicTrack();
    }

    /// <summary>
    /// Hides the music controls when the mission has no selected track. Otherwise it swaps track
    /// bundle references as UpdateStartingMountUI does and clears m_musicIsLoaded so ShowingMission
    /// starts the music once the bundles load; the arrows are disabled when there is one track or
    /// none.
    /// </summary>
    void UpdateMusicTrack()
    {
        MusicTrack track = m_currentMission.GetSelectedMusicTrack();

        if (track != null)
        {
            settingsTab.musicTrackObject.SetActive(true);
            settingsTab.musicTrackLabel.text = track.displayName;
            settingsTab.musicTrackLeftButton.IsDisabled = m_currentMission.musicTracks.Count <= 1;
            settingsTab.musicTrackRightButton.IsDisabled = m_currentMission.musicTracks.Count <= 1;
            
            BundleManager.Instance.BeginReferenceScope(name);

            if (m_musicTrackBundles != null)
            {
                BundleManager.Instance.RemoveReference(m_musicTrackBundles, name, false);
            }
            
            m_musicTrackBundles = track.bundles;
            
            BundleManager.Instance.AddReference(m_musicTrackBundles, name, false);
            
            BundleManager.Instance.EndReferenceScope(name);

            m_musicIsLoaded = false;
        }
        else
        {
            settingsTab.musicTrackObject.SetActive(false);
        }
    }

    /// <summary>
    /// Hiding the sign lets the ShowingMission check on activeSelf show it again with the punch
    /// animation the next time the tab is selected.
    /// </summary>
    void OnSettingsTabDeselected()
    {
        settingsTab.startingMountSignModel.gameObject.SetActive(false);
    }

    void OnSettingsTabSelected()
    {
        UpdateStartingMountUI();        
    }
    
    /// <summary>
    /// Sets the leaderboard up once per mission, using that mission's id to choose the group and
    /// keeping the leaderboard's current scope.
    /// </summary>
    void OnLeaderboardsTabSelected()
    {
        if (m_isLeaderboardSetUp == false)
        {
            GUILeaderboard leaderboard = leaderboardsTab.leaderboardRef.GetInstance<GUILeaderboard>();
            leaderboard.Setup(Singleton<LeaderboardManager>.Instance.GetLeaderboardGroup(m_currentMission.MissionId), leaderboard.LeaderboardScope, null);

            m_isLeaderboardSetUp = true;
        }
    }

    /// <summary>
    /// Reads the button's IsSelected after the click: selected switches to its tab, unselected
    /// leaves no tab open.
    /// </summary>
    void OnTabButtonClicked(GUIButton button)
    {
        Tab tab = m_tabs.Find(t => t.button == button);

        if (button.IsSelected)
        {
            SelectTab(tab);
        }
        else
        {
            SelectTab(null);
        }
    }

    /// <summary>
    /// Hides and deselects the old tab only when it differs from the new one, then shows the new
    /// one and runs its Selected callback. Passing null closes every tab; force repeats the show
    /// step for the same tab.
    /// </summary>
    void SelectTab(Tab tab, bool force = false)
    {
        if ((tab != m_currentTab) || force)
        {
            if ((m_currentTab != null) && (m_currentTab != tab))
            {
                m_currentTab.transition.Hide();
                m_currentTab.button.IsSelected = false;

                if (m_currentTab.Deselected != null)
                {
                    m_currentTab.Deselected();
                }
            }

            m_currentTab = tab;

            if (m_currentTab != null)
            {
                m_currentTab.transition.Show();
                m_currentTab.button.IsSelected = true;

                if (m_currentTab.Selected != null)
                {
                    m_currentTab.Selected();
                }
            }
        }
    }

    /// <summary>
    /// A tab must be added here before OnTabButtonClicked can find it, as that handler looks it up
    /// by button in m_tabs.
    /// </summary>
    void AddTab(Tab tab, Action onSelected, Action onDeselected)
    {
        m_tabs.Add(tab);

        tab.Selected = onSelected;
        tab.Deselected = onDeselected;
        tab.button.Clicked += OnTabButtonClicked;
    }

    /// <summary>
    /// Builds one overlay per main mission, each placed from its location_ node and the camera on
    /// camera_offset; the Clicked handler is set by assignment, replacing any handler the element
    /// already had.
    /// </summary>
    void ShowIntro()
    {
        GUITransitionUtils.ShowAll(introTransitions);
        CommentManager.Instance.ShowMessages(introComments, true);

        var offsetNode = mapModel.FindNode("camera_offset");

        var offsetCamera = offsetNode.GetComponent<Camera>();

        introMapOverlayList.ClearElements();

        foreach (var mission in Singleton<MissionManager>.Instance.mainMissions)
        {
            var overlay = introMapOverlayList.AddElement<GUIElement_HubMainMissionOverlay>();
		    overlay.Setup(mission, mapModel.FindNode("location_" + mission.mapCameraNode), offsetCamera);
		    overlay.button.Clicked = OnMissionOverlayClicked;	
        }

        m_stateMachine.SetState(State.ShowingIntro);
    }

    /// <summary>
    /// Hides the mission UI and zooms the camera to the camera_&lt;node&gt;_zoom node; the
    /// TravellingToMission state then selects the mission as main after travelFadeOutDelay.
    /// </summary>
    void TravelToCurrentMission()
    {
        HideCurrentMission(0.0f);

        var cameraNode = mapModel.FindNode("camera");
        var destinationNode = mapModel.FindNode("camera_" + m_currentMission.mapCameraNode + "_zoom");

        Go.killAllTweensWithTarget(cameraNode);
        Go.to(cameraNode, cameraZoomTransitionDuration, new GoTweenConfig().position(destinationNode.position).rotation(destinationNode.rotation).setEaseType(cameraZoomTransitionEaseType));

        GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();
        GUIPiece.Get<GUIPiece_HubCoinCount>().Hide();

        SoundManager.Instance.PlaySound(infoTab.selectSound, SoundGroup.UI);

        m_stateMachine.SetState(State.TravellingToMission);
    }

    /// <summary>
    /// Order of preference: the mission passed to SelectMission or the last one shown, then
    /// MissionManager's NextDiscountedOrNewMission, then the current main mission.
    /// </summary>
    Mission GetInitialMission()
    {
        if (m_lastMission)
        {
            return m_lastMission;
        }

        // Set the map to the most recently unlocked mission            
        Mission mission = Singleton<MissionManager>.Instance.NextDiscountedOrNewMission;

        if (mission)
        {
            return mission;
        }
        else
        {                    
            return Singleton<MissionManager>.Instance.CurrentMainMission;
        }
    }

    /// <summary>
    /// Called through StateUpdated for the current state on each UpdateState from OnUpdate; most
    /// cases wait on stateRealTime or bundle loading and then call the next step, which sets the
    /// following state.
    /// </summary>
    void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
    {
        switch (state)
        {
            // The counter starts at 0, so the first three updates only count and the fourth,
            // reaching 4, runs the setup.
            case State.LoadingMap:

                // HACK: Just wait 3 frames for the map to become visible 

                if ((++m_hackWaitSomeFrames) > 3)
                {
                    GUIPiece.Get<GUIPiece_HubScreenBackground>().HideCurrentScreenOverlay(screenOverlayHideDuration);

                    // Bring camera to initial zoom position

                    var cameraNode = mapModel.FindNode("camera");
                    var destinationNode = mapModel.FindNode("camera_none");

                    Go.killAllTweensWithTarget(cameraNode);
                    // The camera is snapped, not tweened, to camera_none so every opening starts
                    // its move from the same pose.
                    cameraNode.position = destinationNode.position;
                    cameraNode.rotation = destinationNode.rotation;

                    // Set up scene

                    m_map = mapModel.Mesh.GetComponent<GUIMap>();

                    // A first-time player sees the intro camera move before any mission; otherwise
                    // the map location is set at once and the initial mission is shown.
                    if (SaveGameManager.GetProperty(ShownIntroKey) == 0)
                    {
                        TransitionCamera("camera_intro");

                        m_stateMachine.SetState(State.TransitioningToIntro);
                    }
                    else
                    {
                        m_map.SetLocation(m_nextMission.mapCameraNode, true);

                        ShowMission(m_nextMission, 0.0f);
                    }
                }

                break;

            case State.TransitioningToIntro:

                if (stateRealTime >= m_currentCameraTransitionDuration)
                {
                    ShowIntro();
                }

                break;

            case State.ShowingIntro:

                UpdateMapCameraOffset();
                break;

            case State.TransitioningCamera:

                // Fires before the camera tween ends because headerCameraTransitionInDelay is
                // negative.
                if (stateRealTime >= (m_currentCameraTransitionDuration + headerCameraTransitionInDelay))
                {
                    LoadMission();
               }

                break;

            case State.LoadingMission:

                // No timeout: the state stays here until the preview bundles report loaded.
                if (BundleManager.Instance.IsLoaded(m_currentMission.previewBundles))
                {
                    FinishShowMission();
                }

                break;

            case State.ShowingMission:

                // Shows the starting-mount sign once the settings tab is open, the delay has
                // passed, the sign is hidden and its bundles are loaded; the activeSelf test stops
                // the punch from replaying every frame.
                if ((m_currentTab == settingsTab) && 
                    (m_startingMountSignBundles != null) && 
                    (stateRealTime >= settingsTab.startingMountShowDelay) && 
                    (settingsTab.startingMountSignModel.gameObject.activeSelf == false) && 
                    BundleManager.Instance.IsLoaded(m_startingMountSignBundles))
                {
                    settingsTab.startingMountSignModel.gameObject.SetActive(true);

                    settingsTab.startingMountSignModel.transform.localScale = Vector3.one;
                    Go.killAllTweensWithTarget(settingsTab.startingMountSignModel.transform);
                    Go.to(settingsTab.startingMountSignModel.transform, settingsTab.startingMountAnimPunchDuration, new GoTweenConfig().scale(settingsTab.startingMountAnimPunchScale).setEaseType(GoEaseType.Punch));
                }

                // Starts the music once per track change, after its bundles load.
                if (!m_musicIsLoaded && m_musicTrackBundles != null && BundleManager.Instance.IsLoaded(m_musicTrackBundles))
                {
                    SoundManager.Instance.PlayMusic(music, true);
                    m_musicIsLoaded = true;
                }

                UpdateMapCameraOffset();

                UpdateMapCameraSwipeGestures();

                break;

            case State.TravellingToMission:

                // Moving to FinishedTravellingToMission, which has no case, makes the
                // SelectMainMission call happen only once.
                if (stateRealTime > travelFadeOutDelay)
                {
                    m_stateMachine.SetState(State.FinishedTravellingToMission);
                    Singleton<MissionManager>.Instance.SelectMainMission(m_currentMission, false);
                }

                break;
        }
    }

    /// <summary>
    /// GetInitialMission is called before m_lastMission is cleared, as it reads that field;
    /// clearing it then makes the first camera move use the initial duration and ease.
    /// </summary>
    public override void OnOpening()
    {
        base.OnOpening();

        GUIPiece.Get<GUIPiece_HubScreenTitle>().SetTitleText(titleText);

        header.alpha = 0.0f;

        m_nextMission = GetInitialMission();        
        m_lastMission = null;
        m_currentMission = null;

        m_hackWaitSomeFrames = 0;
        m_stateMachine.SetState(State.LoadingMap);
    }

    public override void OnOpened()
    {
        base.OnOpened();
        
        AnalyticsManager.SendEvent("open_map");
    }

    /// <summary>
    /// Moves to Closing so no state case runs, snaps the tab hidden and forgets both tabs so the
    /// next opening starts on the initial or info tab, tweens the camera back to camera_none and
    /// saves the game.
    /// </summary>
    public override void OnClosing()
    {
        base.OnClosing();

        m_stateMachine.SetState(State.Closing);

        if (m_currentTab != null)
        {
            m_currentTab.button.IsSelected = false;
            m_currentTab.transition.SnapHide();
        }
        
        m_currentTab = null;
        m_initialTab = null;

        Go.killAllTweensWithTarget(settingsTab.startingMountSignModel.transform);

        var cameraNode = mapModel.FindNode("camera");
        var destinationNode = mapModel.FindNode("camera_none");

        Go.killAllTweensWithTarget(cameraNode);
        Go.to(cameraNode, cameraExitTransitionDuration, new GoTweenConfig().position(destinationNode.position).rotation(destinationNode.rotation).setEaseType(cameraExitTransitionEaseType));

        GUIPiece.Get<GUIPiece_HubScreenTitle>().Hide();
        GUIPiece.Get<GUIPiece_HubScreenBackground>().ShowCurrentScreenOverlay(screenOverlayShowDuration);
        GUIPiece.Get<GUIPiece_HubCoinCount>().Hide();

        for (int index = 0; index < introMapOverlayList.ElementCount; ++index)
        {
            var element = introMapOverlayList.GetElementAt<GUIElement_HubMainMissionOverlay>(index);
            element.transition.Hide();
        }

        SaveGameManager.Save();
    }

    /// <summary>
    /// Releases the sign and music bundles under the screen's name and the last mission's preview
    /// bundles under the screen object, matching the owners used when they were added.
    /// </summary>
    public override void OnClosed()
    {
        base.OnClosed();

		BundleManager.Instance.BeginReferenceScope(this.name);

        if (m_startingMountSignBundles != null)
        {
            BundleManager.Instance.RemoveReference(m_startingMountSignBundles, name, false);
            m_startingMountSignBundles = null;
        }

        if (m_musicTrackBundles != null)
        {
            BundleManager.Instance.RemoveReference(m_musicTrackBundles, name, false);
            m_musicTrackBundles = null;
        }

		if (m_lastMission)
		{
    		BundleManager.Instance.RemoveReference(m_lastMission.previewBundles, this, false);
		}

		BundleManager.Instance.EndReferenceScope(this.name);
    }

    public override bool OnBack()
    {
        return GUIScreenManager.PopScreen();
    }

    /// <summary>
    /// Each frame advances the state machine, which calls OnStateUpdated.
    /// </summary>
    public override void OnUpdate()
    {
        base.OnUpdate();

        m_stateMachine.UpdateState();
    }

    /// <summary>
    /// Registers the three tabs, the info tab without callbacks, and wires each button handler
    /// once; both buy buttons share a handler, as do the two arrows of each settings control.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        m_tabs = new List<Tab>(3);

        AddTab(infoTab, null, null);
        AddTab(settingsTab, OnSettingsTabSelected, OnSettingsTabDeselected);
        AddTab(leaderboardsTab, OnLeaderboardsTabSelected, null);

        continueButton.Clicked += OnContinueButtonClicked;

        leftButton.Clicked += OnNavigationButtonClicked;
        rightButton.Clicked += OnNavigationButtonClicked;

        infoTab.collectionButton.Clicked += OnCollectionButtonClicked;
        infoTab.buyButton.Clicked += OnBuyButtonClicked;
        infoTab.buyDiscountedButton.Clicked += OnBuyButtonClicked;
        infoTab.selectButton.Clicked += OnSelectButtonClicked;

        settingsTab.startingMountLeftButton.Clicked += OnStartingMountButtonClicked;
        settingsTab.startingMountRightButton.Clicked += OnStartingMountButtonClicked;
        settingsTab.musicTrackLeftButton.Clicked += OnMusicTrackButtonClicked;
        settingsTab.musicTrackRightButton.Clicked += OnMusicTrackButtonClicked;

        m_stateMachine.StateUpdated += OnStateUpdated;
    }
}
