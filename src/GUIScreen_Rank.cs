using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class GUIScreen_Rank : GUIScreen
{
	[Header("Main Window")]
	public GUITransition mainWindowTransition;
	public UIWidget rankWidget;
	public UILabel rankNumberLabel;
	public UILabel rankNameLabel;
	public Color rankNameNormalColour = Color.white;
	public Color rankNameHighlightColour = Color.yellow;
	public GUIElementList currentStarsList;

	[Header("Objectives")]
	public GUITransition objectivesWindowTransition;
	public UIWidget objectivesWindow;
	public GUIElementList objectiveList;
	public GameObject noObjectivesObject;
	public GameObject noObjectivesHelpObject;
	public GameObject allChallengesCompleteObject;
	public GUIButton noObjectivesChallengesButton;
	public int maxObjectives = 8;
	public int minObjectivesForNoObjectives = 2;
	public int objectivesWindowBaseHeight = 226;
	public int objectivesWindowItemSize = 172;
	public int objectivesWindowNoObjectivesOffset = 320;

	public CameraTargetSettings cameraTargetSettings;
	public float cullPlayerOffScreenThreshold = 10.0f;

	[Header("Sounds & Effects")]
	public Sound addStarMoveSound;
	public GameObject addStarPreDetachEffect;
	public GameObject addStarDetachEffect;	
	public GameObject addStarHoverEffect;
	public GameObject addStarSpinEffect;
	public GameObject addStarBeginLandEffect;
	public GameObject addStarLandEffect;
	public GameObject rankUpStarLandEffect;
	public Sound changeRankSound;
	public Sound changeRankCheerSound;
	public GameObject changeRankEffect;
	public Sound rewardMoveSound;
	public GameObject giftSwapEffect;
	public Sound showNextObjectivesWindowSound;
	public Sound[] showNextObjectiveSounds;

	[Header("Other")]
	public GUITransition buttonShowTransition;
	public GUIButton homeButton;
	public GUITransition homeButtonTransition;
	public GUIButton restartButton;
	public GUITransition restartButtonTransition;

	private float m_stateChangedTime;

	private List<GameObject> m_activeMainWindowEffects = new List<GameObject>();
	private List<GameObject> m_activeRankUpEffects = new List<GameObject>();

	private GUIModel m_rewardModel;

	public static int PreviewChallengeCount = 3;

	public override bool ShouldLookAtUICamera { get { return true; } }

	//-------------------------------------------------------------------------
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		currentTarget.Copy(initialTarget);
		currentTarget.EaseToSettings(this.cameraTargetSettings, GoEaseType.QuintOut, elapsedTime);

		return true;
	}

	//-------------------------------------------------------------------------
	public static bool CanSkipScreen()
	{
		// The screen can be skipped only when no objective is waiting to be finalised.
		List<IObjective> objectives = ChallengeManager.Instance.GetAllUnfinalisedObjectives();
		return objectives.Count == 0;
	}

	//-------------------------------------------------------------------------
	public static void Show()
	{
		// The title screen is set together with this one.
		GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_Rank>(), GUIScreen.Get<GUIScreen_Title>());
	}

	//-------------------------------------------------------------------------
	// This is called when the screen is either becoming visible or has been set to transition in.
	//-------------------------------------------------------------------------
	public override void OnOpening()
	{
		base.OnOpening();

		// Update all display fields to match the current rank
		this.rankNumberLabel.text = Singleton<RankManager>.Instance.CurrentRank.ToString();
		GUIUtils.SetTerm(this.rankNameLabel, Singleton<RankManager>.Instance.CurrentRankDescriptor.name);

		this.UpdateStarDisplay(Singleton<RankManager>.Instance.CurrentRankDescriptor.starsToComplete, Singleton<RankManager>.Instance.StarsForCurrentRank);

		// UI Events
		this.homeButton.Clicked += OnButtonClick;
		this.restartButton.Clicked += OnButtonClick;
		this.noObjectivesChallengesButton.Clicked += OnButtonClick;

		// Listen to the gift acquired event. 
		GUIPiece.Get<GUIPiece_Gift>().FinishedShowingGifts += OnFinishedShowingGifts;

		// Start animating the completed objectives
		this.StartCoroutine(AnimateCompletedObjectives());
	}

	//-------------------------------------------------------------------------
	public override void OnClosing()
	{
		base.OnClosing();

		// Cancel all effects
		m_activeMainWindowEffects.ForEach(e => Pool.Despawn(e));
		m_activeMainWindowEffects.Clear();

		m_activeRankUpEffects.ForEach(e => Pool.Despawn(e));
		m_activeRankUpEffects.Clear();

		// Save the user save game to finalise the rank up, etc
		SaveGameManager.Save();

		// UI Events
		this.homeButton.Clicked -= OnButtonClick;
		this.restartButton.Clicked -= OnButtonClick;
		this.noObjectivesChallengesButton.Clicked -= OnButtonClick;

		GUIPiece.Get<GUIPiece_Gift>().FinishedShowingGifts -= OnFinishedShowingGifts;
	}

	//-------------------------------------------------------------------------
	private bool SetupNextObjectives()
	{
		var mission = Mission.Instance;

		// Clear the objectives list
		objectiveList.ClearElements();

		if (mission)
		{
			List<Challenge> challenges = mission.GenerateChallengeList();
			foreach (var challenge in challenges)
			{
				var objectiveElem = objectiveList.AddElement<GUIElement_RankUpObjective>();
				objectiveElem.Setup(challenge);
			}

			MissionMedal targetMedal = mission.GetNextTargetMedal();
			if (targetMedal != null)
			{
				var objectiveElem = objectiveList.AddElement<GUIElement_RankUpObjective>();
				objectiveElem.Setup(targetMedal);
			}

			// Update the objective layout
			this.objectiveList.UpdateElementPositions();
		}

		// Adjust window size, first by adjusting out window height based on objective count
		this.objectivesWindow.height = this.objectivesWindowBaseHeight + (this.objectivesWindowItemSize * this.objectiveList.ElementCount);

		// Set the state of custom objective ui fields
		if (mission && mission.AllowItemChallenges && this.objectiveList.ElementCount < this.minObjectivesForNoObjectives)
		{
			this.noObjectivesObject.SetActive(true);

			// Resize the elements to take into account the no objectives element
			this.noObjectivesObject.transform.localPosition = this.objectivesWindow.transform.localPosition - new Vector3(0.0f, this.objectivesWindow.height);
			this.objectivesWindow.height += this.objectivesWindowNoObjectivesOffset;

			var allChallengesComplete = ChallengeManager.Instance.HasAllStars;
			noObjectivesHelpObject.SetActive(!allChallengesComplete);
			allChallengesCompleteObject.SetActive(allChallengesComplete);

			// Returning true still shows the window so the no-objectives message can appear with
			// fewer than the minimum entries.
			return true;
		}

		// Only show challenges window if there are challenges to show.
		if (objectiveList.ElementCount > 0)
		{
			return true;
		}

		return false;
	}

	//-------------------------------------------------------------------------
	private void UpdateStarDisplay(int starCount, int starsOwned)
	{
		// Update the star count to match the current rank's star count
		this.currentStarsList.Resize(starCount);

		// Set the star's ownership state
		for (int i = 0; i < starCount; ++i)
		{
			GUIElement_CommonStar star = currentStarsList.GetElementAt<GUIElement_CommonStar>(i);

			// Hide stars that we don't own
			star.Setup(i < starsOwned, true);
			star.transform.localRotation = Quaternion.identity;
		}

		this.currentStarsList.UpdateElementPositions();
	}

	//-------------------------------------------------------------------------
	private IEnumerator WaitForSecondsOrInteraction(float duration)
	{
		// Unscaled time is used so the wait still runs when timeScale is zero.
		while(duration > 0f)
		{
			duration -= Time.unscaledDeltaTime;

			// Any screen interaction skips the wait
			if (GUIScreenManager.FallThroughPressCount > 0 ||
			    duration <= 0f)
			{
				yield break;
			}

			yield return null;
		}
	}

	//-------------------------------------------------------------------------
	private IEnumerator AnimateCompletedObjectives()
	{
		// Intro animation for the main window
		this.mainWindowTransition.Show();

		// Hide the 'no objectives' window by default. It will only be shown when it's state is determined
		this.noObjectivesObject.SetActive(false);

		// Get any challenges owned by the player, that is has reached or passed, but was not previously awarded.
		List<IObjective> objectives = ChallengeManager.Instance.GetAllUnfinalisedObjectives();

		// Objectives are taken in batches of at most maxObjectives, removed from the front as each
		// element is made.
		while (objectives.Count > 0)
		{
			// Clear any remaining objective objects from the last set of animations
			this.objectiveList.ClearElements();

			// Create view elements for the offered objectives
			while (this.objectiveList.ElementCount < this.maxObjectives &&
				   objectives.Count > 0)
			{
				var objectiveElem = this.objectiveList.AddElement<GUIElement_RankUpObjective>();
				objectiveElem.Setup(objectives[0]);
				objectives.RemoveAt(0);
			}

			// Update the objective layout
			this.objectiveList.UpdateElementPositions();

			// Adjust window size, first by adjusting out window height based on objective count
			this.objectivesWindow.height = this.objectivesWindowBaseHeight + (this.objectivesWindowItemSize * this.objectiveList.ElementCount);

			// Intro animation for the objectives window
			this.objectivesWindowTransition.Show();

			// Wait for intro anim to complete
			yield return new WaitForSeconds(this.mainWindowTransition.showDuration);

			// Wait for intro anim to complete, or the user to interact.
			yield return this.StartCoroutine(this.WaitForSecondsOrInteraction(1.5f));

			// Animate each objective, one at a time
			for (int i = 0; i < this.objectiveList.ElementCount; ++i)
			{
				// This is a hack, specially for the demo, as the task user commands can send us back to the game immediately.
				if (!this.objectivesWindowTransition.IsShowing ||
				    !this.mainWindowTransition.IsShowing)
				{
					this.objectivesWindowTransition.Show();
					this.mainWindowTransition.Show();

					yield return new WaitForSeconds(1.0f);
				}

				// Get the objective element and animate it
				GUIElement_RankUpObjective objectiveElem = this.objectiveList.GetElementAt<GUIElement_RankUpObjective>(i);
				yield return StartCoroutine(this.AnimateObjectiveCompletion(objectiveElem));

				// Wait before animating the next objective 
				yield return StartCoroutine(this.WaitForSecondsOrInteraction(0.5f));
			}

			// If another challenge is about to be displayed, hide the window first
			if (this.objectivesWindowTransition.IsShowing)
			{
				// Send notice to hide the challenges window
				float hideDuration = this.objectivesWindowTransition.Hide();

				// Wait until the window is hidden before continueing
				yield return new WaitForSeconds(hideDuration);
			}
		}

		// Show the main window (which will be largely visible at this point)
		mainWindowTransition.Show();

		// Setup the next set of objectives and determine whether to show them.
		bool showObjectives = SetupNextObjectives();
		if (showObjectives)
		{
			// Animate the next set of objectives (incase any could be completed, etc)

			// Show the objectives window with an additional initial delay
			float showDuration = objectivesWindowTransition.Show() + 0.5f;

			// Time between the next objective 'entering' the screen
			float delayBetweenRevealingObjectives = 0.3f;

			// How long to fade in for
			float objectiveFadeInDuration = 0.2f;

			// show all of the objective items, staggered by some delay
			GoTween lastObjectiveRevealTween = null;
			for (int i = 0; i < objectiveList.ElementCount; i++)
			{
				UIWidget objectiveWidget = objectiveList.GetElementAt<GUIElement_RankUpObjective>(i).GetComponent<UIWidget>();

				// Hide the object before the tween does
				objectiveWidget.alpha = 0.0f;

				// Each item waits the window's show time plus 0.3 s per index; with a 0.4 s show
				// the first starts at 0.9 s and the third at 1.5 s.
				lastObjectiveRevealTween = Go.to(objectiveWidget, objectiveFadeInDuration, new GoTweenConfig().floatProp("alpha", 1.0f).setEaseType(GoEaseType.QuintOut).setDelay(showDuration + (i * delayBetweenRevealingObjectives)));
			}

			// Animate the no objectives text if we're showingit
			if (noObjectivesObject.activeSelf)
			{
				// Hide the object before the tween does
				noObjectivesObject.transform.localScale = new Vector3(1.0f, 0.0f, 1.0f);

				// Begins after the last objective's delay, so the message appears after the list.
				lastObjectiveRevealTween = Go.to(noObjectivesObject.transform, 0.5f, new GoTweenConfig().scale(1.0f, false).setEaseType(GoEaseType.BackOut).setDelay(showDuration + (objectiveList.ElementCount * delayBetweenRevealingObjectives)));
			}
			else
			{
				// Animate the main display elements
				SoundManager.Instance.PlaySound(showNextObjectivesWindowSound, SoundGroup.UI);
			}

			int showObjectiveSoundCount = 0;
			float nextObjectiveSoundTime = Time.unscaledTime + showDuration;

			// Wait for the tweens to end
			if (lastObjectiveRevealTween != null)
			{
				// The tween kept last is the one that finishes last, so its first completed
				// iteration marks the end of the reveal.
				while (lastObjectiveRevealTween.completedIterations == 0)
				{
					if (Time.unscaledTime >= nextObjectiveSoundTime)
					{
						if (showNextObjectiveSounds.Length > 0)
						{
							// Once the index passes the end of the sounds array, the last sound
							// repeats for every further item.
							SoundManager.Instance.PlaySound(showNextObjectiveSounds[Mathf.Min(showObjectiveSoundCount, showNextObjectiveSounds.Length - 1)], SoundGroup.UI);
						}

						showObjectiveSoundCount++;
						nextObjectiveSoundTime += delayBetweenRevealingObjectives;
					}

					// Skip if anything is pressed
					if (GUIScreenManager.FallThroughPressCount > 0)
					{
						// A press jumps every item to its final state and stops its tween, so the
						// loop's end condition is left to the break.
						for (int i = 0; i < objectiveList.ElementCount; i++)
						{
							UIWidget objectiveWidget = objectiveList.GetElementAt<GUIElement_RankUpObjective>(i).GetComponent<UIWidget>();
							objectiveWidget.alpha = 1.0f;
							Go.killAllTweensWithTarget(objectiveWidget);
						}

						if (noObjectivesObject.activeSelf)
						{
							noObjectivesObject.transform.localScale = Vector3.one;
							Go.killAllTweensWithTarget(noObjectivesObject.transform);
						}

						break;
					}

					yield return null;
				}
			}

		}


		// Only narrow aspect ratios such as 4:3 (1.33) show the extra button transition; 16:9
		// (1.78) does not.
		if (((float)Screen.width / Screen.height) <= 1.35f)
		{
			buttonShowTransition.Show();
		}

		// Animate final ui elements
		homeButtonTransition.Show();
		if (Mission.Instance && Mission.Instance.IsRunningOrStopped)
		{
			restartButtonTransition.Show();
		}
	}

	//-------------------------------------------------------------------------
	public IEnumerator AnimateObjectiveCompletion(GUIElement_RankUpObjective objectiveElem) 
	{
		// Mark the objective as finalised, this time with user confirmation.
		var objective = objectiveElem.Objective;
		// Set before any animation so the objective counts as finalised even if the screen closes
		// partway through.
		objective.IsFinalised = true;

		// Handle object animation based on type.
		if (objectiveElem.Objective.RewardStars > 0)
		{
			yield return this.StartCoroutine(this.AnimateObjectiveStar(objectiveElem));
		}
		else if (objectiveElem.Objective.Reward)
		{
			yield return this.StartCoroutine(this.AnimateObjectiveReward(objectiveElem));
		}
	}

	//-------------------------------------------------------------------------
	private IEnumerator AnimateObjectiveStar(GUIElement_RankUpObjective objectiveElem)
	{
		// Get a reference to the star to animate
		UISprite star = objectiveElem.starSprite;

		GameObject addStarPreDetachEffectInstance = GUIUtils.Instantiate(this.addStarPreDetachEffect, star, true, false);

		objectiveElem.starGlowSprite.enabled = true;
		objectiveElem.starGlowSprite.alpha = 0.0f;
		Go.to(objectiveElem.starGlowSprite, 0.5f, new GoTweenConfig().floatProp("alpha", 1.0f).setEaseType(GoEaseType.QuintOut));

		yield return new WaitForSeconds(0.5f);

		// Parent the element to the current stars container (so it moves with it)
		star.transform.parent = currentStarsList.transform;
		star.ParentHasChanged();
		star.Invalidate(true);
		star.depth = 100;

		// Play the new star effects
		GameObject addStarDetachEffectInstance = GUIUtils.Instantiate(this.addStarDetachEffect, star, true, false);
		GameObject addStarHoverEffectInstance = GUIUtils.Instantiate(this.addStarHoverEffect, star, true, false);

		// Hide the star object's sprites (since we don't have a child prefab)
		objectiveElem.starBackgroundSprite.enabled = false;
		objectiveElem.starGlowSprite.enabled = false;

		// Move the new star object's into place
		int tweenCompleteCount = 0;

		SoundManager.Instance.PlaySound(this.addStarMoveSound, SoundGroup.UI);

		tweenCompleteCount = 0;
		// Clamped so that a full or overfilled rank still targets the last star slot instead of
		// indexing past the list; with 5 stars and 5 owned the target is index 4.
		int targetStarIndex = Mathf.Clamp(Singleton<RankManager>.Instance.StarsForCurrentRank, 0, currentStarsList.ElementCount-1);

		star.transform.localScale = Vector3.one * 1.35f;
		star.transform.localEulerAngles = new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-15.0f, 15.0f));

		Vector3 targetPos = currentStarsList.GetElementAt<GUIElement_CommonStar>(targetStarIndex).transform.position;
		// Position and rotation tweens each bump the counter once, and the loop below waits until
		// both have reported.
		Go.to(star.transform, 0.6f, new GoTweenConfig().position(targetPos, false).setEaseType(GoEaseType.QuadIn).onComplete(t => 
		{
			tweenCompleteCount++;
		}));

		Go.to(star.transform, 0.6f, new GoTweenConfig().localRotation(Vector3.zero, false).setEaseType(GoEaseType.QuadOut).onComplete(t => 
		{
			tweenCompleteCount++;
		}));

		GameObject addStarSpinEffectInstance = GUIUtils.Instantiate(this.addStarSpinEffect, star, true, false);

		// Stop the hover effect emitting
		if (addStarHoverEffectInstance != null)
		{
			var emitters = addStarHoverEffectInstance.GetComponentsInChildren<ParticleSystem>();
			foreach (var emitter in emitters)
			{
				emitter.enableEmission = false;
			}
		}

		// Wait for both star tweens to finish
		while(tweenCompleteCount < 2)
		{
			yield return null;
		}

		if (addStarHoverEffectInstance != null)
		{
			addStarHoverEffectInstance.transform.parent = currentStarsList.GetElementAt<GUIElement_CommonStar>(targetStarIndex).transform;
		}

		// Execute visual updates to the star display
		UpdateStarDisplay(Singleton<RankManager>.Instance.CurrentRankDescriptor.starsToComplete, targetStarIndex + 1);

		if (this.addStarLandEffect)
		{
			m_activeMainWindowEffects.Add(GUIUtils.Instantiate(this.addStarLandEffect, currentStarsList.GetElementAt<GUIElement_CommonStar>(targetStarIndex).filledSprite));
		}

		// Hide the falling star element, since it will be shown as part of the currentStarsList (as a filled star)
		star.gameObject.SetActive(false);

		// The rank's star count rises only after the star has landed, so the display above uses
		// targetStarIndex + 1 rather than this value.
		RankManager.Instance.StarsForCurrentRank++;

		// Remove the star effects
		Pool.Despawn(addStarPreDetachEffectInstance);

		Pool.Despawn(addStarDetachEffectInstance);
		Pool.Despawn(addStarHoverEffectInstance);
		Pool.Despawn(addStarSpinEffectInstance);

		// Check if we can rank-up
		if (RankManager.Instance.StarsForCurrentRank >= RankManager.Instance.CurrentRankDescriptor.starsToComplete)
		{
			yield return StartCoroutine(AnimateRankUp());
		}
	}

	//-------------------------------------------------------------------------
	private IEnumerator AnimateObjectiveReward(GUIElement_RankUpObjective objectiveElem)
	{
		// Play the pre-detach effect
		if (this.addStarPreDetachEffect)
		{
			m_activeMainWindowEffects.Add(GUIUtils.Instantiate(this.addStarPreDetachEffect, objectiveElem.rewardIconSprite));
		}

		yield return new WaitForSeconds(0.6f);

		UIWidget rewardIcon = objectiveElem.rewardIconSprite;

		// Remove the icon from the objective items list
		rewardIcon.transform.parent = this.transform;
		rewardIcon.ParentHasChanged();
		rewardIcon.Invalidate(true);

		SoundManager.Instance.PlaySound(rewardMoveSound, SoundGroup.UI);

		// Wait a frame to be sure the parent has changed and widget is invalidated
		yield return null;

		// Hide the star object's sprites (since we don't have a child prefab)
		objectiveElem.rewardIconBackgroundSprite.enabled = false;

		// Move the new star object's into place
		rewardIcon.transform.localScale = Vector3.one;

		// Play effects
		m_activeMainWindowEffects.Add(GUIUtils.Instantiate(this.addStarDetachEffect, rewardIcon));
		Go.to(rewardIcon.transform, 0.5f, new GoTweenConfig().localPosition(Vector3.zero, false).setEaseType(GoEaseType.CubicOut));
		Go.to(rewardIcon.transform, 0.4f, new GoTweenConfig().scale(1.5f, false).setEaseType(GoEaseType.CubicOut));

		mainWindowTransition.Hide();
		objectivesWindowTransition.Hide();

		yield return new WaitForSeconds(0.5f);

		Go.to(rewardIcon.transform, 0.4f, new GoTweenConfig().scale(0.01f, false).setEaseType(GoEaseType.BackIn));
		yield return new WaitForSeconds(0.3f);
		m_activeMainWindowEffects.Add(GUIUtils.Instantiate(this.giftSwapEffect, rewardIcon));

		yield return new WaitForSeconds(0.1f);

		// Show the gift, this also awards the player the reward.
		m_finishedShowingGifts = false;
		GUIPiece.Get<GUIPiece_Gift>().ShowGift(objectiveElem.Objective.Reward, objectiveElem.Objective.UniqueId, objectiveElem.Objective.Description);
		// Waits with no timeout, so this coroutine only continues after the gift piece raises its
		// finished event.
		while(m_finishedShowingGifts == false)
		{
			yield return null;
		}
	}

	private bool m_finishedShowingGifts = false;

	//-------------------------------------------------------------------------
	private IEnumerator AnimateRankUp()
	{
		// Reload the managers, forcing save state to be reconstructed.
		Singleton<RankManager>.Instance.Load();

		m_activeRankUpEffects.ForEach(e => Pool.Despawn(e));
		m_activeRankUpEffects.Clear();

		// Delay slightly so that the player can see the final star falling
		yield return new WaitForSeconds(1.0f);

		// Fling each of the stars back upto the top where the rank symbol is
		AbstractGoTween tween;
		for (int i = 0; i < currentStarsList.ElementCount; i++)
		{
			GUIElement_CommonStar star = currentStarsList.GetElementAt<GUIElement_CommonStar>(i);

			// Tween the start into the rank symbol
			tween = Go.to(star.transform, 0.25f, new GoTweenConfig().position(rankNumberLabel.transform.position, false).localRotation(new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-45, 45)), false).setEaseType(GoEaseType.QuintIn));
			yield return StartCoroutine(tween.waitForCompletion());

			// Play the star landing on rank effect
			m_activeMainWindowEffects.Add(GUIUtils.Instantiate(this.rankUpStarLandEffect, rankNumberLabel));

			// Hide the star (it will be destroyed on the new rank state setup)
			star.gameObject.SetActive(false);

			SoundManager.Instance.PlaySound(this.changeRankSound, SoundGroup.UI);

			// Colour moves towards the highlight as each star lands; with 4 stars the blend is
			// 0.25, 0.5, 0.75, then 1.
			rankNameLabel.color = Color.Lerp(rankNameNormalColour, rankNameHighlightColour, (float)(i+1)/currentStarsList.ElementCount);

			// Trigger the rank change effect when the star hits the rank target display
			Go.to(rankWidget.transform, 0.25f, new GoTweenConfig().localPosition(new Vector3(UnityEngine.Random.Range(-50, 50), UnityEngine.Random.Range(-50, 50)), true).localRotation(new Vector3(0.0f, 0.0f, UnityEngine.Random.Range(-10, 10)), false).scale(1.1f).setEaseType(GoEaseType.Punch));
		}

		// Hide any remaining stars over the rank symbol
		currentStarsList.ClearElements();

		tween = Go.to(rankWidget, 0.35f, new GoTweenConfig().floatProp("alpha", 0.0f).setEaseType(GoEaseType.CubicOut));
		yield return StartCoroutine(tween.waitForCompletion());

		// Execute rank number change, animate à la 6 o'clock news style
		this.rankNumberLabel.text = Singleton<RankManager>.Instance.CurrentRank.ToString();
		GUIUtils.SetTerm(this.rankNameLabel, Singleton<RankManager>.Instance.CurrentRankDescriptor.name);
		rankNameLabel.color = rankNameNormalColour;

		UpdateStarDisplay(Singleton<RankManager>.Instance.CurrentRankDescriptor.starsToComplete, Singleton<RankManager>.Instance.StarsForCurrentRank);

		m_activeRankUpEffects.Add(GUIUtils.Instantiate(changeRankEffect, rankNumberLabel));

		SoundManager.Instance.PlaySound(Singleton<RankManager>.Instance.CurrentRankDescriptor.rankUpSound, SoundGroup.UI);

		// Animate the rank element dropping into place
		rankWidget.alpha = 0.0f;
		rankWidget.transform.localRotation = Quaternion.identity;
		rankWidget.transform.localScale = Vector3.one * 1.25f;
		Go.to(rankWidget.transform, 0.5f, new GoTweenConfig().scale(1.0f, false).setEaseType(GoEaseType.CubicOut));
		tween = Go.to(rankWidget, 0.5f, new GoTweenConfig().floatProp("alpha", 1.0f).setEaseType(GoEaseType.CubicOut));
		yield return StartCoroutine(tween.waitForCompletion());

		SoundManager.Instance.PlaySound(changeRankCheerSound, SoundGroup.UI);

		// Hide the objectives window
		objectivesWindowTransition.Hide();

		// The rank is padded to two digits, so rank 7 is sent as "Rank07".
		AnalyticsManager.SendEvent("rank_up", "rank", string.Format("Rank{0:00}", Singleton<RankManager>.Instance.CurrentRank));

		// Wait a little before changing visuals
		yield return new WaitForSeconds(1.0f);

		// Get any rewards for the rank and continue
		Reward[] rewards = Singleton<RankManager>.Instance.GetRewardsForRank(Singleton<RankManager>.Instance.CurrentRank);
		if (rewards != null &&
		    rewards.Length > 0)
		{
			mainWindowTransition.Hide();

			// One flag covers every gift queued below, so the wait ends on the first finished
			// event the gift piece raises.
			m_finishedShowingGifts = false;
			for (int i = 0; i < rewards.Length; i++)
			{
				var reward = rewards[i];
				// Ids run from 1, so rank 3's second reward becomes "rank_3_reward_2".
				string rewardTransactionId = "rank_" + Singleton<RankManager>.Instance.CurrentRank.ToString() + "_reward_" + (i+1).ToString();
				GUIPiece.Get<GUIPiece_Gift>().ShowGift(reward, rewardTransactionId, string.Empty);
			}

			while (m_finishedShowingGifts == false)
			{
				yield return null;
			}

			mainWindowTransition.Show();
		}
	}

	//-------------------------------------------------------------------------
	private void OnButtonClick(GUIButton button)
	{
		if (button == this.restartButton)
		{
			Mission.Instance.Restart();
		}
		else if (button == this.homeButton)
		{
			// Check the gameplay state
			if (Mission.Instance && Mission.Instance.IsRunningOrStopped)
			{
				GUIScreenManager.SetScreen<GUIScreen_GameRestart>();
			}
			else
			{
				GUIScreenManager.PopScreen();
			}
		}
		else if (button == this.noObjectivesChallengesButton)
		{
			GUIScreen_HubProfile challenges = GUIScreen.Get<GUIScreen_HubProfile>();

			// Open up the challenges screen.
			challenges.SetCurrentTab(challenges.challengesTab);
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(challenges, "profile");
		}
	}

	//-------------------------------------------------------------------------
	private void OnFinishedShowingGifts()
	{
		m_finishedShowingGifts = true;
	}

	//-------------------------------------------------------------------------
	// Returns whether we want other screens to process the back key too.
	public override bool OnBack()
	{
		// False keeps the back key from reaching other screens.
		return false;
	}

	//-------------------------------------------------------------------------
	private void OnDisable()
	{
		// Stopping the coroutines first keeps a running animation from adding effects after the
		// lists have been cleared.
		base.StopAllCoroutines();

		m_activeMainWindowEffects.ForEach(e => Pool.Despawn(e));
		m_activeMainWindowEffects.Clear();

		m_activeRankUpEffects.ForEach(e => Pool.Despawn(e));
		m_activeRankUpEffects.Clear();
	}

	//-------------------------------------------------------------------------
	public override void OnUpdate()
	{
		// manage camera culling of off-screen player avatar
		if (Player.Instance)
		{
			int cameraLeft = MainCamera.Instance.GetCameraLeftPosX();
			int cameraRight = MainCamera.Instance.GetCameraRightPosX();

			// The player is removed once it is more than the threshold beyond either camera edge.
			bool isPlayerOutsideOfCameraX = (Player.Instance.transform.position.x < (cameraLeft - cullPlayerOffScreenThreshold)) ||
											(Player.Instance.transform.position.x > (cameraRight + cullPlayerOffScreenThreshold));

			if (isPlayerOutsideOfCameraX)
			{
				PlayerManager.RemovePlayer(PlayerManager.PlayerType.Human_Local);
			}
		}
	}
}
