/*
 * Drives the tutorial screen as a per-frame state machine. OnUpdate advances m_stateMachine, and
 * its StateUpdated callback, OnStateUpdated, dispatches to one update method per state. After an
 * opening delay the screen gathers page sets and pages through them with tweened enter and exit
 * animations, triggered by buttons or swipes; each hide tween completes into ShowNextPage or
 * ShowPreviousPage. Past the last page it marks the sets viewed. On a first run it then walks the
 * player through costume and equipment choices, loading preview bundles before each choice and
 * releasing them once the hide transition ends. It then eases the camera back to the title
 * settings and either starts the mission or pops the screen.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Class that controls the tutorial background
/// shown on the Tutorials screen. 
/// </summary>
public class GUIScreen_Tutorials : GUIScreen
{
	// Definitions
	public const string HasShownIntroKey = "has_shown_intro";
	
	/// <summary>
	/// States with an empty case in OnStateUpdated do nothing per frame and wait for a click
	/// handler or tween callback to move the machine on.
	/// </summary>
	private enum State
	{
		Opening,
		LoadingPage,
		ShowingPage,
		HidingPage,
		ChoosingLanguage,
		LoadingEquipment,
		ChoosingEquipment,
		HidingEquipment,
		LoadingCostumes,
		ChoosingCostume,
		HidingCostumes,
		ReturningToTitle,
		StartingMission
	}
	
	// Inspector assigned
	[Header("Page")]
	public Transform pagePivot;
	public GUITouchInteraction pageTouchInteraction;
	public TextureResourceLoader pageTextureLoader;
	public GameObject pageDescriptionObject;
	public UILabel pageDescriptionLabel;
	public Hover pageHover;
	public Transform pageEnterNode;
	public Transform pageShowNode;
	public Transform pageExitNode;
	
	[Header("Buttons")]
	public GUITransition nextButtonTransition;
	public GUIButton nextButton;
	public GUITransition prevButtonTransition;
	public GUIButton prevButton;
	public GUITransition continueButtonTransition;
	public GUIButton continueButton;
	public GUITransition[] pageButtonTransitions;
	public GUIButton pageButton;
	public UILabel pageButtonLabel;
	
	[Header("Choose language")]
	public CommentMessage[] chooseLanguageComments;
	public GUITransition chooseLanguageTransition;
	public GUIButton_Language[] languageButtons;

	[Header("Choose equipment")]
	public CommentMessage[] chooseEquipmentComments;
	public GUITransition chooseEquipmentTransition;
	public GUIButton snowboardButton;
	public Item defaultSnowboard;
	public GUIButton skisButton;
	public Item defaultSkis;

	[Header("Choose costume")]
	public CommentMessage[] chooseCostumeComments;
	public GUITransition chooseCostumeTransition;
	public GUIButton maleButton;
	public Item maleCostume;
	public Item maleAvatar;
	public ModelRenderer maleModel;
	public GUIButton femaleButton;
	public Item femaleCostume;
	public Item femaleAvatar;
	public ModelRenderer femaleModel;
	
	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	
	// Member data
	private SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();
	/// <summary>
	/// Copy of the page sets being shown; the cursor below indexes into it.
	/// </summary>
	private List<TutorialManager.PageSet> m_pageSets = new List<TutorialManager.PageSet>();
	private int m_totalPageCount = 0;
	/// <summary>
	/// Set index of the cursor; it reaches m_pageSets.Count once paging has run past the last set.
	/// </summary>
	private int m_pageSetIndex;
	/// <summary>
	/// Page index within the current set; ShowPageSets sets it to -1 so the first ShowNextPage
	/// lands on page 0.
	/// </summary>
	private int m_pageIndex;
	private TutorialManager.Page m_currentPage = null;
	/// <summary>
	/// True once the current page's commentary has played or is to be skipped; LoadPage sets it
	/// from skipPageCommentary.
	/// </summary>
	private bool m_hasShownPageCommentary = false;
	/// <summary>
	/// While true, the Opening state keeps the existing page list and cursor instead of rebuilding
	/// them; OnPageButtonClicked sets it and OnClosing clears it.
	/// </summary>
	private bool m_wasShowingButtonLink = false;
	/// <summary>
	/// Updates counted in LoadingPage before the page tween starts.
	/// </summary>
	private int m_loadFrameCount = 0;
	
	public float firstPageShowDelay = 1f;
	public float pageCommentaryDelay = 1f;
	public float pageEnterScale = 0.8f;
	public float pageEnterDuration = 0.35f;
	public GoEaseType pageEnterEaseType = GoEaseType.BackEaseOut;
	public float pageExitScale = 0.1f;
	public float pageExitDuration = 0.35f;
	public GoEaseType pageExitEaseType = GoEaseType.BackEaseIn;
	public GoEaseType pageSwipeExitEaseType = GoEaseType.BackEaseOut;
	public float pageChangeDistance = 600f;
	public float pageChangeSpeed = 2000f;
	
	[Header("Return to title")]
	public float returnToTitleDuration = 1f;
	public GoEaseType returnToTitleCameraEaseType = GoEaseType.QuadEaseOut;
	
	public GoEaseType cameraEaseType = GoEaseType.BackEaseOut;
	public float cameraEaseDuration = 0.5f;
	
	public bool HasNewTutorials
	{
		// There is something new if any page set is unviewed or the intro has never finished.
		get { return Singleton<TutorialManager>.Instance.HasUnviewedPageSets() || !HasShownIntro; }
	}
	public bool HasShownIntro
	{
		get { return (SaveGameManager.GetProperty(HasShownIntroKey) == 1); }
		set { SaveGameManager.SetProperty(HasShownIntroKey, value ? 1 : 0); }
	}
	
	public override bool ShouldLookAtUICamera
	{
		get { return true; }
	}
	
	// Methods
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		// The camera starts from the initial target at the mission start position and eases to
		// this screen's settings; the 0.1 floor keeps the ease duration above zero.
		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, Mathf.Max(0.1f, cameraEaseDuration));
		// While returning to title, a second ease toward the title screen's settings is applied on
		// top, timed by the state's real time, so it takes over from the first.
		if (m_stateMachine.State == State.ReturningToTitle)
		{
			currentTarget.EaseToSettings(GUIScreen.Get<GUIScreen_Title>().cameraTargetSettings, returnToTitleCameraEaseType, m_stateMachine.StateRealTime, returnToTitleDuration);
		}
		return true;
	}
	
	private void ShowPageSets(List<TutorialManager.PageSet> pageSets)
	{
		// Resets the cursor to just before the first page; m_totalPageCount is only added to here
		// and is zeroed in OnClosing.
		m_pageSets.Clear();
		m_pageSetIndex = 0;
		m_pageIndex = -1;
		m_pageSets.AddRange(pageSets);
		pageSets.ForEach(delegate(TutorialManager.PageSet pageSet)
		{
			m_totalPageCount += pageSet.pages.Length;
		});
	}
	
	private void ShowNextPage()
	{
		m_currentPage = null;
		
		// Advances the cursor; e.g. with sets of 2 and 3 pages, from (0,1) the index becomes 2,
		// which is past set 0, so the cursor moves to (1,0).
		m_pageIndex++;
		if (m_pageSetIndex < m_pageSets.Count)
		{
			if (m_pageIndex < m_pageSets[m_pageSetIndex].pages.Length)
			{
				m_currentPage = m_pageSets[m_pageSetIndex].pages[m_pageIndex];
			}
			else
			{
				m_pageSetIndex++;
				if (m_pageSetIndex < m_pageSets.Count)
				{
					m_pageIndex = 0;
					// If the next set has no pages, m_currentPage stays null and the branch below
					// treats it as the end of paging.
					if (m_pageIndex < m_pageSets[m_pageSetIndex].pages.Length)
					{
						m_currentPage = m_pageSets[m_pageSetIndex].pages[m_pageIndex];
					}
				}
			}
		}
		
		if (m_currentPage != null)
		{
			// Forward pages enter from the enter node at the enter scale, with commentary enabled.
			LoadPage(pageEnterNode.position, pageEnterScale, false);
		}
		else
		{
			// End of paging: every shown set is marked viewed, then first-run players go on to
			// costume choice and others return to title.
			foreach (TutorialManager.PageSet pageSet in m_pageSets)
			{
				Singleton<TutorialManager>.Instance.MarkPageSetViewed(pageSet);
			}
			if (!HasShownIntro)
			{
				LoadCostumes();
			}
			else
			{
				m_stateMachine.SetState(State.ReturningToTitle);
			}
		}
	}
	
	private void ShowPreviousPage()
	{
		// At the first page of the first set there is nothing to step back to.
		if (m_pageSetIndex == 0 && m_pageIndex == 0)
		{
			return;
		}
		
		m_currentPage = null;
		
		// When the cursor has run past the last set, step back onto the last page of the last set.
		if (m_pageSetIndex >= m_pageSets.Count)
		{
			m_pageSetIndex--;
			m_pageIndex = m_pageSets[m_pageSetIndex].pages.Length - 1;
		}
		else
		{
			m_pageIndex--;
		}
		
		// Stepping below page 0 moves to the last page of the previous set, e.g. (1,0) becomes
		// (1,-1) and then (0, length-1).
		if (m_pageIndex >= 0)
		{
			m_currentPage = m_pageSets[m_pageSetIndex].pages[m_pageIndex];
		}
		else
		{
			m_pageSetIndex--;
			m_pageIndex = m_pageSets[m_pageSetIndex].pages.Length - 1;
			m_currentPage = m_pageSets[m_pageSetIndex].pages[m_pageIndex];
		}
		
		// A previous page enters from the exit node, the side the forward exit went to, and its
		// commentary is skipped.
		LoadPage(pageExitNode.position, pageExitScale, true);
	}
	
	private void LoadPage(Vector3 position, float scale, bool skipPageCommentary)
	{
		// Assigning TextureName starts the texture load that UpdateLoadingPage gives a frame to
		// begin.
		pageTextureLoader.TextureName = m_currentPage.textureName;
		
		if (!string.IsNullOrEmpty(m_currentPage.description))
		{
			GUIUtils.SetTerm(pageDescriptionLabel, m_currentPage.description);
			pageDescriptionObject.SetActive(true);
		}
		else
		{
			pageDescriptionObject.SetActive(false);
		}
		
		// The page action button and its label are shown only for pages with an action other than
		// None.
		if (m_currentPage.buttonAction != TutorialButtonAction.None)
		{
			GUITransitionUtils.ShowAll(pageButtonTransitions);
			GUIUtils.SetTerm(pageButtonLabel, m_currentPage.buttonText);
		}
		else
		{
			GUITransitionUtils.HideAll(pageButtonTransitions);
		}
		
		pagePivot.gameObject.SetActive(true);
		pagePivot.position = position;
		pagePivot.localScale = Vector3.one * scale;
		m_hasShownPageCommentary = skipPageCommentary;
		m_loadFrameCount = 0;
		m_stateMachine.SetState(State.LoadingPage);
	}
	
	private void UpdateLoadingPage()
	{
		// waiting 1 frame to ensure the texture has started loading
		m_loadFrameCount++;
		// The tween starts on the second update in LoadingPage, so the texture load has had one
		// frame to begin.
		if (m_loadFrameCount > 1)
		{
			Go.killAllTweensWithTarget(pagePivot);
			Go.to(pagePivot, pageEnterDuration, new GoTweenConfig()
				.position(pageShowNode.position, false)
				.scale(1f, false)
				.setEaseType(pageEnterEaseType)
				.onComplete(OnShowPageComplete)
			);
			
			// On the last page of the last set, Continue is shown in place of Next; both lead to
			// HideAndShowNextPage.
			if (m_pageSetIndex >= m_pageSets.Count - 1 && m_pageIndex >= m_pageSets[m_pageSetIndex].pages.Length - 1)
			{
				continueButtonTransition.Show();
			}
			else
			{
				nextButtonTransition.Show();
			}
			
			// The Prev button appears only off the first page, and only once the intro has been
			// completed.
			if (m_pageIndex > 0 || m_pageSetIndex > 0)
			{
				if (HasShownIntro)
				{
					prevButtonTransition.Show();
				}
			}
			
			m_stateMachine.SetState(State.ShowingPage);
		}
	}
	
	private void OnShowPageComplete(AbstractGoTween tween)
	{
		// Clears drag and zoom so the drag-driven placement in UpdateShowingPage starts from the
		// show node.
		pageTouchInteraction.Reset();
	}
	
	private void UpdateShowingPage(float time)
	{
		// show page commentary after a delay
		if (!m_hasShownPageCommentary && time >= pageCommentaryDelay)
		{
			m_hasShownPageCommentary = true;
			CommentManager.Instance.ShowMessages(m_currentPage.commentMessages, true);
		}

		// wait for page show animation to finish
		if (time >= pageEnterDuration)
		{
			pageHover.enabled = !pageTouchInteraction.IsPressed;
			
			// based on page input, adjust pivot position
			pagePivot.transform.localPosition = pageShowNode.localPosition + new Vector3(pageTouchInteraction.DragX, pageTouchInteraction.DragY);
			pagePivot.transform.localScale = pageShowNode.localScale * pageTouchInteraction.zoom;
			
			// if page far enough to the side, or there is a sideway flick, go to next page
			if (pageTouchInteraction.DragX < -pageChangeDistance || (!pageTouchInteraction.IsPressed && pageTouchInteraction.DragX.Speed < -pageChangeSpeed))
			{
				HideAndShowNextPage(pageSwipeExitEaseType);
			}
			// go to previous page
			else if (m_pageSetIndex > 0 || m_pageIndex > 0)
			{
				if (pageTouchInteraction.DragX > pageChangeDistance || (!pageTouchInteraction.IsPressed && pageTouchInteraction.DragX.Speed > pageChangeSpeed))
				{
					HideAndShowPreviousPage(pageSwipeExitEaseType);
				}
			}
		}
	}

	private void OnNextButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.ShowingPage)
		{
			HideAndShowNextPage(pageExitEaseType);
		}
	}

	private void OnPrevButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.ShowingPage)
		{
			HideAndShowPreviousPage(pageExitEaseType);
		}
	}

	private void OnContinueButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.ShowingPage)
		{
			HideAndShowNextPage(pageExitEaseType);
		}
	}
	
	/// <summary>
	/// Hides all buttons and tweens the page back to the enter node; the state change to HidingPage
	/// makes the click handlers ignore input until OnFinishedHiding moves the cursor.
	/// </summary>
	private void HideAndShowPreviousPage(GoEaseType easeType)
	{
		continueButtonTransition.Hide();
		nextButtonTransition.Hide();
		prevButtonTransition.Hide();
		GUITransitionUtils.HideAll(pageButtonTransitions);
		
		Go.killAllTweensWithTarget(pagePivot);
		Go.to(pagePivot, pageExitDuration, new GoTweenConfig()
			.position(pageEnterNode.position, false)
			.scale(pageEnterScale, false)
			.setEaseType(easeType)
			.onComplete((t) => OnFinishedHiding(false))
		);
		
		m_stateMachine.SetState(State.HidingPage);
	}
	
	/// <summary>
	/// Mirror of HideAndShowPreviousPage: the page exits toward the exit node, and on completion
	/// the cursor advances.
	/// </summary>
	private void HideAndShowNextPage(GoEaseType easeType)
	{
		continueButtonTransition.Hide();
		nextButtonTransition.Hide();
		prevButtonTransition.Hide();
		GUITransitionUtils.HideAll(pageButtonTransitions);

		Go.killAllTweensWithTarget(pagePivot);
		Go.to(pagePivot, pageExitDuration, new GoTweenConfig()
			.position(pageExitNode.position, false)
			.scale(pageExitScale, false)
			.setEaseType(easeType)
			.onComplete((t) => OnFinishedHiding(true))
		);

		m_stateMachine.SetState(State.HidingPage);
	}
	
	private void OnFinishedHiding(bool showNextPage)
	{
		// Runs from the hide tween's completion, so the pivot is deactivated only after the page
		// is off screen.
		CommentManager.Instance.Hide();
		pagePivot.gameObject.SetActive(false);
		
		if (showNextPage)
		{
			ShowNextPage();
		}
		else
		{
			ShowPreviousPage();
		}
	}

	private void ChooseLanguage()
	{
		chooseLanguageTransition.Show();
		CommentManager.Instance.ShowMessages(chooseLanguageComments, true);
		m_stateMachine.SetState(State.ChoosingLanguage);
	}

	private void OnLanguageClicked(GUIButton button)
	{
		// The handler is subscribed only to languageButtons, so the cast yields the clicked
		// language button.
		GUIButton_Language languageButton = button as GUIButton_Language;
		
		// analytics language setup
		AnalyticsManager.SendEvent("language_init",
			"language", languageButton.languageName);
		
		CommentManager.Instance.Hide();
		chooseLanguageTransition.Hide();
		ShowNextPage();
	}
	
	private void LoadCostumes()
	{
		// Preview bundles are referenced under the screen's name as the scope and per-gender keys;
		// UpdateHidingCostumes removes them with the same keys.
		BundleManager.Instance.BeginReferenceScope(name);
		BundleManager.Instance.AddReference(maleCostume.previewBundles, "choose_male_costume");
		BundleManager.Instance.AddReference(femaleCostume.previewBundles, "choose_female_costume");
		BundleManager.Instance.EndReferenceScope(name);

		MainCamera.Instance.EnableModelLookAt = true;
		m_stateMachine.SetState(State.LoadingCostumes);
	}

	private void UpdateLoadingCostumes()
	{
		// Polled every frame until both costume previews are loaded; only then is the choice
		// shown.
		if (BundleManager.Instance.IsLoaded(maleCostume.previewBundles) && BundleManager.Instance.IsLoaded(femaleCostume.previewBundles))
		{
			BundleManager.Instance.ForceLink(maleCostume.previewBundles);
			chooseCostumeTransition.Show();
			CommentManager.Instance.ShowMessages(chooseCostumeComments, true);
			MainCamera.Instance.EnableModelLookAt = true;
			m_stateMachine.SetState(State.ChoosingCostume);
		}
	}

	private void UpdateChoosingCostume()
	{
	}

	private void OnCostumeButtonClicked(GUIButton button)
	{
		ItemSet costumeItemSet = ItemManager.Instance.GetItemSet("costume");
		ItemSet avatarItemSet = ItemManager.Instance.GetItemSet("avatar");
		if (button == maleButton)
		{
			costumeItemSet.EquipItem(maleCostume.name);
			avatarItemSet.EquipItem(maleAvatar.name);
			maleModel.SendVOEvent2D(VOEvent.Select, true);
			// The player's name becomes the translated display name of the chosen costume, and the
			// matching avatar is stored.
			SaveGameManager.LocalPlayerName = GUIUtils.GetTermTranslation(maleCostume.displayName);
			SaveGameManager.LocalPlayerAvatar = maleAvatar;
		}
		else
		{
			costumeItemSet.EquipItem(femaleCostume.name);
			avatarItemSet.EquipItem(femaleAvatar.name);
			femaleModel.SendVOEvent2D(VOEvent.Select, true);
			SaveGameManager.LocalPlayerName = GUIUtils.GetTermTranslation(femaleCostume.displayName);
			SaveGameManager.LocalPlayerAvatar = femaleAvatar;
		}
		chooseCostumeTransition.Hide();
		CommentManager.Instance.Hide();
		MainCamera.Instance.EnableModelLookAt = false;
		// HidingCostumes waits for the transition to finish hiding before releasing the bundles
		// and moving on.
		m_stateMachine.SetState(State.HidingCostumes);
	}

	private void UpdateHidingCostumes()
	{
		if (chooseCostumeTransition.IsHidden)
		{
			BundleManager.Instance.BeginReferenceScope(name);
			BundleManager.Instance.RemoveReference(maleCostume.previewBundles, "choose_male_costume");
			BundleManager.Instance.RemoveReference(femaleCostume.previewBundles, "choose_female_costume");
			BundleManager.Instance.EndReferenceScope(name);
			MainCamera.Instance.EnableModelLookAt = false;
			// Costume choice is followed by equipment choice.
			LoadEquipment();
		}
	}

	private void  LoadEquipment()
	{
		BundleManager.Instance.BeginReferenceScope(name);
		// Here the screen name serves as the reference key for both items, matching the removals
		// in UpdateHidingEquipment.
		BundleManager.Instance.AddReference(defaultSkis.previewBundles, name);
		BundleManager.Instance.AddReference(defaultSnowboard.previewBundles, name);
		BundleManager.Instance.EndReferenceScope(name);
		m_stateMachine.SetState(State.LoadingEquipment);
	}

	private void UpdateLoadingEquipment()
	{
		if (BundleManager.Instance.IsLoaded(defaultSkis.previewBundles) && BundleManager.Instance.IsLoaded(defaultSnowboard.previewBundles))
		{
			chooseEquipmentTransition.Show();
			CommentManager.Instance.ShowMessages(chooseEquipmentComments, true);
			m_stateMachine.SetState(State.ChoosingEquipment);
		}
	}

	private void OnEquipmentButtonClicked(GUIButton button)
	{
		ItemSet equipmentItemSet = ItemManager.Instance.GetItemSet("equipment");
		if (button == skisButton)
		{
			equipmentItemSet.EquipItem(defaultSkis.name);
		}
		else
		{
			equipmentItemSet.EquipItem(defaultSnowboard.name);
		}
		chooseEquipmentTransition.Hide();
		m_stateMachine.SetState(State.HidingEquipment);
	}

	private void UpdateHidingEquipment()
	{
		if (chooseEquipmentTransition.IsHidden)
		{
			BundleManager.Instance.BeginReferenceScope(name);
			BundleManager.Instance.RemoveReference(defaultSkis.previewBundles, name);
			BundleManager.Instance.RemoveReference(defaultSnowboard.previewBundles, name);
			BundleManager.Instance.EndReferenceScope(name);
			// Equipment choice is the last first-run step before returning to title.
			m_stateMachine.SetState(State.ReturningToTitle);
		}
	}

	private void OnPageButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State != State.ShowingPage)
		{
			return;
		}
		
		// Whether the Next button is currently showing is passed on as the hub transition's blink
		// flag.
		bool withBlink = nextButtonTransition.IsShowing;
		
		switch (m_currentPage.buttonAction)
		{
			case TutorialButtonAction.ShowWorldMap:
			{
				GUIScreen_HubMainMissions hubMainMissions = GUIScreen.Get<GUIScreen_HubMainMissions>();
				Mission mission = null;
				List<Mission> missions = Singleton<MissionManager>.Instance.mainMissions;
				// Picks the first main mission that is still locked and affordable with the
				// current coins, so the map opens with it selected.
				for (int i = 0; i < missions.Count; i++)
				{
					Mission m = missions[i];
					if (!m.Unlocked && m.cost <= SaveGameManager.Coins)
					{
						mission = m;
						break;
					}
				}
				if (mission)
				{
					hubMainMissions.SelectMission(mission);
				}
				GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(hubMainMissions, "map", false, withBlink);
				m_wasShowingButtonLink = true;
				break;
			}
			
			case TutorialButtonAction.ShowProfile:
			{
				GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_HubProfile>(), "profile", false, withBlink);
				m_wasShowingButtonLink = true;
				break;
			}
			
			case TutorialButtonAction.ShowShopBoosters:
			{
				GUIScreen_HubShop hubShop = GUIScreen.Get<GUIScreen_HubShop>();
				hubShop.SelectItemSet("booster");
				GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(hubShop, "shop", false, withBlink);
				m_wasShowingButtonLink = true;
				break;
			}
			
			case TutorialButtonAction.ShowPhotos:
			{
				GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_HubPhotos>(), "photos", false, withBlink);
				m_wasShowingButtonLink = true;
				break;
			}
		}
		
		// This exit tween has no completion callback, so the state stays ShowingPage while the hub
		// screen transition takes over.
		Go.killAllTweensWithTarget(pagePivot);
		Go.to(pagePivot, pageExitDuration, new GoTweenConfig()
			.position(pageExitNode.position, false)
			.scale(pageExitScale, false)
			.setEaseType(pageExitEaseType)
		);
	}

	private void UpdateReturningToTitle(float time)
	{
		// Waits the same returnToTitleDuration that the camera ease toward the title uses.
		if (time > returnToTitleDuration)
		{
			Title.Show(false);
			if (!HasShownIntro)
			{
				// First run: the intro flag is set and saved before the mission begins, and the
				// machine parks in StartingMission; later visits just pop this screen.
				HasShownIntro = true;
				// save progress
				SaveGameManager.Save();
				Mission.Instance.Begin();
				m_stateMachine.SetState(State.StartingMission);
			}
			else
			{
				GUIScreenManager.PopScreen();
			}
		}
	}
	
	private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
	{
		switch (state)
		{
			case State.Opening:
			{
				// Opening waits firstPageShowDelay real seconds before the first page.
				if (stateRealTime >= firstPageShowDelay)
				{
					// show new pages that need to be viewed, otherwise all pages
					if (!m_wasShowingButtonLink)
					{
						List<TutorialManager.PageSet> pageSets = Singleton<TutorialManager>.Instance.GetPageSetsToShow();
						// When there are no page sets to show, already viewed sets are shown
						// instead.
						if (pageSets == null || pageSets.Count == 0)
						{
							pageSets = Singleton<TutorialManager>.Instance.GetViewedPageSets();
						}
						
						ShowPageSets(pageSets);
					}
					
					// Runs even when the list was kept after a button link, continuing from the
					// kept cursor.
					ShowNextPage();
				}
				break;
			}
			
			case State.ChoosingLanguage:
			{
				break;
			}
			
			case State.LoadingPage:
			{
				UpdateLoadingPage();
				break;
			}
			
			case State.ShowingPage:
			{
				UpdateShowingPage(stateRealTime);
				break;
			}
			
			case State.HidingPage:
			{
				break;
			}

			case State.LoadingEquipment:
			{
				UpdateLoadingEquipment();
				break;
			}

			case State.ChoosingEquipment:
			{
				break;
			}

			case State.HidingEquipment:
			{
				UpdateHidingEquipment();
				break;
			}
			
			case State.LoadingCostumes:
			{
				UpdateLoadingCostumes();
				break;
			}
			
			case State.ChoosingCostume:
			{
				UpdateChoosingCostume();
				break;
			}

			case State.HidingCostumes:
			{
				UpdateHidingCostumes();
				break;
			}

			case State.ReturningToTitle:
			{
				UpdateReturningToTitle(stateRealTime);
				break;
			}
			
			case State.StartingMission:
			{
				break;
			}
		}
	}
	
	public override bool OnBack()
	{
		return false;
	}
	
	/// <summary>
	/// Handlers subscribed here are removed one for one in OnClosing, so each opening adds exactly
	/// one subscription per button.
	/// </summary>
	public override void OnOpening()
	{
		base.OnOpening();
		
		nextButton.Clicked += OnNextButtonClicked;
		prevButton.Clicked += OnPrevButtonClicked;
		continueButton.Clicked += OnContinueButtonClicked;
		ListUtils.ForEach(languageButtons, delegate(GUIButton_Language b)
		{
			b.Clicked += OnLanguageClicked;
		});
		skisButton.Clicked += OnEquipmentButtonClicked;
		snowboardButton.Clicked += OnEquipmentButtonClicked;
		maleButton.Clicked += OnCostumeButtonClicked;
		femaleButton.Clicked += OnCostumeButtonClicked;
		pageButton.Clicked += OnPageButtonClicked;
		
		GUIPiece.Get<GUIPiece_HubScreenBackground>().Hide();
		
		// Entering Opening restarts the state timer that firstPageShowDelay is measured against.
		m_stateMachine.SetState(State.Opening);
		
		// The page stays hidden until LoadPage activates it.
		pagePivot.gameObject.SetActive(false);
		
		// hide the title
		Title.Hide();
	}
	
	public override void OnOpened()
	{
		base.OnOpened();
		
		// analytics open screen by name
		AnalyticsManager.SendEvent("open_tutorials");
	}
	
	public override void OnClosing()
	{
		base.OnClosing();
		
		nextButton.Clicked -= OnNextButtonClicked;
		prevButton.Clicked -= OnPrevButtonClicked;
		continueButton.Clicked -= OnContinueButtonClicked;
		ListUtils.ForEach(languageButtons, delegate(GUIButton_Language b)
		{
			b.Clicked -= OnLanguageClicked;
		});
		skisButton.Clicked -= OnEquipmentButtonClicked;
		snowboardButton.Clicked -= OnEquipmentButtonClicked;
		maleButton.Clicked -= OnCostumeButtonClicked;
		femaleButton.Clicked -= OnCostumeButtonClicked;
		pageButton.Clicked -= OnPageButtonClicked;
		
		GUIPiece.Get<GUIPiece_CommonGoButton>().Hide();
		GUITransitionUtils.HideAll(pageButtonTransitions);
		
		// Cleared so that the next opening starts a fresh page count and rebuilds the page list.
		m_totalPageCount = 0;
		m_wasShowingButtonLink = false;
	}
	
	public override void OnClosed()
	{
		base.OnClosed();
	}
	
	public override void OnUpdate()
	{
		base.OnUpdate();
		// Each call advances the machine, which calls OnStateUpdated through the StateUpdated
		// event.
		m_stateMachine.UpdateState();
	}
	
	protected override void Awake()
	{
		base.Awake();
		// Subscribed once in Awake rather than per opening, so it is never added twice.
		m_stateMachine.StateUpdated += OnStateUpdated;
	}
}
