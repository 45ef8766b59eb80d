/*
 * Runs one gifting flow each time this hub screen opens. The flow is a free reward, queued pending
 * rewards, an item collection, or a prompt to watch a video for a gift. Callers store the request
 * through the setters, then push or transition to the screen. OnOpening picks the first source
 * present and hands it to GiftManager with OnFinishedGifting as the callback. That callback raises
 * a flag that OnUpdate polls to leave the screen or load a mission. OnClosing clears the request
 * fields and stops any coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GUIScreen_HubGift : GUIScreen
{
    [Header("Watch Video Prompt")]
	public GUITransition videoWindowTransition;
	public GUIButton videoButton;
	public GUITransition backButtonTransition;
	public CommentMessageBag promptComments;
	
	[Header("Camera")]
	public CameraTargetSettings cameraTargetSettings;
	public GoEaseType cameraEaseType = GoEaseType.CubicOut;
	public float cameraEaseDuration = 0.5f;
	
	/// <summary>
	/// When set, DoWatchVideoForReward goes straight to the video. OnClosing resets it, so it must
	/// be set again before each opening.
	/// </summary>
	private bool m_skipPrompt = false;
	private bool m_hasClickedVideoButton = false;
	private bool m_hasFinishedGifting = false;
	private string m_zoneId;
	private Reward m_freeReward;
	private string m_freeRewardTransactionId;
	private Item_Collection m_collection;
	/// <summary>
	/// Both Show methods append to this list, and only OnFinishedGifting empties it. Calling them
	/// twice before opening queues rewards from both calls.
	/// </summary>
	private List<PendingReward> m_pendingRewards = new List<PendingReward>();
	/// <summary>
	/// When set, OnUpdate selects this mission after gifting instead of popping the screen.
	/// </summary>
	private Mission m_queuedMissionToLoad;

	public void SkipPrompt()
	{
		m_skipPrompt = true;
	}

	public void SetZoneId(string zoneId)
	{
		m_zoneId = zoneId;
	}

	public void SetFreeReward(Reward reward, string transactionId)
	{
		m_freeReward = reward;
		m_freeRewardTransactionId = transactionId;
	}

	public void ShowCollection(Item_Collection collection)
	{
		m_collection = collection;
		GUIScreenManager.PushScreen(this);
	}
	
	public void ShowPendingAdRewards(bool replaceCurrentScreen = false)
	{
		if(GUIScreenManager.IsBlocked)
			return;

		// Add pending rewards from ads
		if(!AdManager.HasPendingRewards())
			return;
		// Each ad reward gets a fresh transaction id with an "ad_" prefix and an empty reason.
		List<Reward> rewards = AdManager.GetRewards();
		if(rewards.Count > 0)
		{
			foreach(Reward reward in rewards)
			{
				m_pendingRewards.Add(new PendingReward() {
					reward = reward,
					transactionId = SaveGameManager.GenerateUniqueTransactionId("ad_"),
					reason = string.Empty
				});
			}
			
            // Replacing pops the current screen and pushes this one. Otherwise the hub transition
            // screen moves here through "shop".
            if (replaceCurrentScreen)
            {
                GUIScreenManager.PopAndPushScreen(this);
            }
            else
            {
                GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(this, "shop");
            }
		}
	}

	public bool HasPendingRewards()
	{
		return SaveGameManager.HasPendingRewards();
	}
	
	public void ShowPendingRewards()
	{
		if(GUIScreenManager.IsBlocked)
			return;

		// Add pending rewards from save game
		if(!SaveGameManager.HasPendingRewards())
			return;
		List<SaveGamePendingReward> savedRewards = SaveGameManager.GetPendingRewards();
		foreach(SaveGamePendingReward savedReward in savedRewards)
		{
			Reward reward = Singleton<GiftManager>.Instance.FindReward(savedReward.itemName, savedReward.itemCount);
			// Saved rewards that GiftManager cannot resolve from item name and count are skipped
			// silently.
			if(!reward) continue;
			
			m_pendingRewards.Add(new PendingReward() {
				reward = reward,
				transactionId = savedReward.transactionId,
				reason = savedReward.reason
			});
		}
		
		// This tests the whole list, so ad rewards queued earlier but not yet claimed also trigger
		// the transition.
		if(m_pendingRewards.Count > 0)
		{
			GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(this, "shop");
		}
	}

	public override bool ShouldLookAtUICamera
	{
		get { return true; }
	}
	
	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		// If the hub is not in the full GUI stack (ie. during mission transitions), leave the camera alone
		if (!GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_Hub>()))
			return false;
		
		if(!GUIScreenManager.IsScreenInStack(GUIScreen.Get<GUIScreen_Hub>()))
			return false;
		
		// Apply settings
		currentTarget.Copy(initialTarget);
		currentTarget.pos = Mission.Instance.StartPos;
		// The duration is clamped to at least 0.1 s, so a configured 0 eases over 0.1 s.
		currentTarget.EaseToSettings(cameraTargetSettings, cameraEaseType, elapsedTime, Mathf.Max(0.1f, this.cameraEaseDuration));
		
		return true;
	}
	
	private void OnVideoButtonClicked(GUIButton button)
	{
		m_hasClickedVideoButton = true;
	}
	
	private void OnFinishedGifting(bool success)
	{
		m_hasFinishedGifting = true;
		m_pendingRewards.Clear();
	}

	private IEnumerator DoWatchVideoForReward()
	{
		// Show the video prompt
		if (!m_skipPrompt)
		{
			videoWindowTransition.Show();
			backButtonTransition.Show();

			// Await choice
			m_hasClickedVideoButton = false;
			// The button handler sets this flag, and the loop checks it once per frame.
			while (!m_hasClickedVideoButton)
				yield return 0;

			// Hide the prompt
			videoWindowTransition.Hide();
			backButtonTransition.Hide();

			// Wait a bit
			yield return new WaitForSeconds(0.5f);
		}
		
		// Show the video
		Singleton<GiftManager>.Instance.WatchVideoForGift(m_zoneId, OnFinishedGifting);
	}

	public override bool OnBack()
	{
		// Back is only handled while the prompt's back button is visible. At other points in the
		// flow it is ignored.
		if(backButtonTransition.IsShowing)
		{
			return GUIScreenManager.PopScreen();
		}
		
		return false;
	}
	
	public override void OnOpening()
	{
		base.OnOpening ();
		
		// Wait for a reward
		m_hasFinishedGifting = false;
		// The order sets the priority: free reward, then pending rewards, then collection, then
		// the video prompt.
		if(m_freeReward)
		{
			Singleton<GiftManager>.Instance.ClaimReward(m_freeReward, m_freeRewardTransactionId, OnFinishedGifting);
		}
		else if(m_pendingRewards.Count > 0)
		{
			Singleton<GiftManager>.Instance.ClaimPendingRewards(m_pendingRewards, OnFinishedGifting);
		}
		else if(m_collection)
		{
			// If the collection holds several missions, the last one wins.
			foreach(Item item in m_collection.items)
			{
				if(item is Mission)
				{
					m_queuedMissionToLoad = item as Mission;
				}
			}

			Singleton<GiftManager>.Instance.ShowCollection(m_collection, OnFinishedGifting);
		}
		else
		{
			StartCoroutine(DoWatchVideoForReward());
		}
	}

	/// <summary>
	/// videoWindowTransition is only showing here when OnOpening chose the prompt path without
	/// skipping it.
	/// </summary>
	public override void OnOpened()
	{
		base.OnOpened ();

		// Speak when showing the offer
		if (videoWindowTransition.IsShowing)
		{
			promptComments.Speak();
		}
	}

	public override void OnClosing()
	{
		base.OnClosing();

		// Hide the coin count
		GUIPiece.Get<GUIPiece_HubCoinCount>().Hide();
		
		// Reset state
		m_skipPrompt = false;
		m_zoneId = null;
		m_freeReward = null;
		m_collection = null;
		m_queuedMissionToLoad = null;
		
		// Ensure all coroutines have stopped
		StopAllCoroutines();
	}

	public override void OnUpdate()
	{
		base.OnUpdate();

		// The pop or mission selection waits until the opening transition has finished.
		if (m_hasFinishedGifting && !IsTransitioning)
		{
			if(m_queuedMissionToLoad)
			{
				Singleton<MissionManager>.Instance.SelectMainMission(m_queuedMissionToLoad);
			}
			else
			{
				GUIScreenManager.PopScreen();
			}
		}
	}
	
	protected override void Awake()
	{
		base.Awake();
		
		// The handler is attached once in Awake, so it is in place before any prompt coroutine
		// waits on the click.
		videoButton.Clicked += OnVideoButtonClicked;
	}
}
