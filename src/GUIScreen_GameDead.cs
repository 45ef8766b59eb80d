/*
 * Runs the death sequence as a state machine stepped each update, with time-scale changes under
 * the "game_dead" key. Time slows to timeScale, and if boosters qualify a shaking countdown offers
 * them for secondChanceDuration. Picking an unowned booster freezes time and opens a popup to buy
 * it or watch an ad. A used booster raises SecondChanceUsed, restores time and pops the screen.
 * Otherwise time speeds back up and Finished is raised after finishDuration.
 */
using System;
using UnityEngine;

public class GUIScreen_GameDead : GUIScreen
{
	private enum State
	{
		SlowingDown,
		WaitingForSecondChance,
		WaitingToBuySecondChance,
		WatchingVideoForSecondChance,
		WaitingForABit,
		SpeedingUp,
		Finishing
	}

	public GUITransition secondChanceTransition;

	public GUIElementList boosterList;

	public Transform timerPivot;

	public UISprite fillSprite;

	[Header("Buy popup")]
	public GUITransition buyPopupTransition;

	public UISprite boosterIconSprite;

	public UILabel boosterNameLabel;

	public UILabel boosterCostLabel;

	public GUIButton watchVideoButton;

	public GUIButton buyBoosterButton;

	public GUIButton cancelButton;

	public Action<Item_Booster> SecondChanceUsed;

	public Action Finished;

	private Item_Booster m_selectedBoosterItem;

	private bool m_canShowAd;

	public float timeScale = 0.15f;

	public float slowDownDuration = 1f;

	public float waitDuration = 1f;

	public float speedUpDuration = 1f;

	public float finishDuration = 1f;

	[Header("Second chance")]
	public int minRankForSecondChance = 2;

	public float secondChanceDuration = 3f;

	public float timerShakeAngle = 7f;

	public float timerShakeOffset = 5f;

	/// <summary>
	/// Ad zone id used both to check availability and to show the reward video.
	/// </summary>
	public string videoZoneId = "second_chance";

	public int giftBoosterCount = 1;

	private SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();

	public override bool UpdateCameraTarget(float deltaTime, float elapsedTime, CameraTarget initialTarget, ref CameraTarget currentTarget)
	{
		if (!Player.Instance)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Shake is off only while the buy popup or the reward video is up.
	/// </summary>
	public override bool UseCameraShake()
	{
		State state = m_stateMachine.State;
		if (state != State.WaitingToBuySecondChance)
		{
			return state != State.WatchingVideoForSecondChance;
		}
		return false;
	}

	public override void OnOpening()
	{
		base.OnOpening();
		m_stateMachine.SetState(State.SlowingDown, false);
	}

	private void OnBoosterButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State != State.WaitingForSecondChance)
		{
			return;
		}
		GUIElement_GameBooster boosterElement = boosterList.FindElement((GUIElement_GameBooster b) => b.button == button);
		// With none owned, game time is frozen at scale 0 and the buy popup is shown; otherwise an
		// owned booster is used at once.
		if (boosterElement.BoosterItem.CurrentCount <= 0)
		{
			TimeScaleManager.SetTimeScale("game_dead", 0f);
			m_selectedBoosterItem = boosterElement.BoosterItem;
			GUIUtils.SetTerm(boosterNameLabel, m_selectedBoosterItem.displayName);
			boosterIconSprite.spriteName = m_selectedBoosterItem.iconName;
			boosterCostLabel.text = m_selectedBoosterItem.CurrentCost.ToString("N0");
			// Watch is disabled when no ad was available at BeginWaiting, and buy is disabled when
			// coins fall short of the cost.
			watchVideoButton.IsDisabled = !m_canShowAd;
			buyBoosterButton.IsDisabled = SaveGameManager.Coins < m_selectedBoosterItem.CurrentCost;
			buyPopupTransition.Show();
			secondChanceTransition.Hide();
			m_stateMachine.SetState(State.WaitingToBuySecondChance, false);
		}
		else
		{
			UseSecondChance(boosterElement.BoosterItem);
		}
	}

	private void OnWatchVideoButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.WaitingToBuySecondChance)
		{
			buyPopupTransition.Hide();
			m_stateMachine.SetState(State.WatchingVideoForSecondChance, false);
			AdManager.ShowAd(videoZoneId, delegate(bool result)
			{
				if (result)
				{
					// On success the reward adds giftBoosterCount boosters for free and then uses
					// one; a failed or skipped ad resumes time via SpeedingUp.
					AnalyticsManager.SendEvent("video_gift", "zone", videoZoneId, "reward", string.Format("{0}+{1}", m_selectedBoosterItem.name, giftBoosterCount));
					string transactionId = SaveGameManager.GenerateUniqueTransactionId("ad-");
					// An ad reward adds giftBoosterCount boosters at zero cost under a unique ad
					// transaction id, then uses one.
					SaveGameManager.BuyItem(0, m_selectedBoosterItem.name, giftBoosterCount, transactionId);
					UseSecondChance(m_selectedBoosterItem);
				}
				else
				{
					m_stateMachine.SetState(State.SpeedingUp, false);
				}
			});
		}
	}

	private void OnBuyBoosterButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.WaitingToBuySecondChance && SaveGameManager.Coins >= m_selectedBoosterItem.CurrentCost)
		{
			buyPopupTransition.Hide();
			// Coins are checked again before buying one booster at its current cost.
			SaveGameManager.BuyItem(m_selectedBoosterItem.CurrentCost, m_selectedBoosterItem.name, 1, string.Empty);
			UseSecondChance(m_selectedBoosterItem);
		}
	}

	private void OnCancelButtonClicked(GUIButton button)
	{
		if (m_stateMachine.State == State.WaitingToBuySecondChance)
		{
			buyPopupTransition.Hide();
			m_stateMachine.SetState(State.SpeedingUp, false);
		}
	}

	/// <summary>
	/// Order: consume the booster, notify listeners, restore normal time, pop this screen, then
	/// enter Finishing.
	/// </summary>
	private void UseSecondChance(Item_Booster booster)
	{
		booster.Use();
		SecondChanceUsed(booster);
		TimeScaleManager.SetTimeScale("game_dead", 1f);
		GUIScreenManager.PopScreen();
		m_stateMachine.SetState(State.Finishing, false);
	}

	private void BeginWaiting()
	{
		// Owned usable boosters are always listed. Unowned ones need the rank, or must not be new,
		// and also need an ad or enough coins. Coins are read after mission coins are committed.
		// An empty list skips straight to WaitingForABit.
		if (Mission.Instance.AllowSecondChanceItem && !Mission.Instance.HasUsedSecondChance)
		{
			boosterList.ClearElements();
			if (Mission.Instance.secondChanceBoosters.Count > 0)
			{
				Mission.Instance.CommitCoinsAndTokens();
				m_canShowAd = AdManager.CanShowAd(videoZoneId);
				int coins = SaveGameManager.Coins;
				bool hasSecondChanceRank = Singleton<RankManager>.Instance.CurrentRank >= minRankForSecondChance;
				foreach (Item_Booster secondChanceBooster in Mission.Instance.secondChanceBoosters)
				{
					if (!secondChanceBooster.CanUse)
					{
						continue;
					}
					if (secondChanceBooster.CurrentCount > 0)
					{
						ShowBooster(secondChanceBooster);
					}
					else if (hasSecondChanceRank || !secondChanceBooster.IsNew)
					{
						if (m_canShowAd || secondChanceBooster.CurrentCost <= coins)
						{
							ShowBooster(secondChanceBooster);
						}
					}
				}
			}
			if (boosterList.ElementCount > 0)
			{
				boosterList.UpdateElementPositions();
				secondChanceTransition.Show();
				fillSprite.fillAmount = 1f;
				m_stateMachine.SetState(State.WaitingForSecondChance, false);
				return;
			}
		}
		m_stateMachine.SetState(State.WaitingForABit, false);
	}

	private void ShowBooster(Item_Booster boosterItem)
	{
		GUIElement_GameBooster boosterElement = boosterList.AddElement<GUIElement_GameBooster>();
		boosterElement.BoosterItem = boosterItem;
		// Assigned rather than added, so each element's button has exactly this one handler.
		boosterElement.button.Clicked = OnBoosterButtonClicked;
	}

	private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
	{
		switch (state)
		{
		case State.SlowingDown:
			if (stateRealTime < slowDownDuration)
			{
				// With slowDownDuration 1 and timeScale 0.15, 0.5 s in gives a scale of 0.575.
				TimeScaleManager.SetTimeScale("game_dead", Mathf.Lerp(1f, timeScale, stateRealTime / slowDownDuration));
			}
			else
			{
				TimeScaleManager.SetTimeScale("game_dead", timeScale);
				BeginWaiting();
			}
			break;
		case State.WaitingForSecondChance:
			if (stateRealTime < secondChanceDuration)
			{
				// The fill drains from 1 to 0 over the window while the timer jitters randomly
				// within ±timerShakeAngle degrees and ±timerShakeOffset units every frame.
				fillSprite.fillAmount = Mathf.Clamp01(1f - stateRealTime / secondChanceDuration);
				timerPivot.localRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(0f - timerShakeAngle, timerShakeAngle), Vector3.forward);
				timerPivot.localPosition = new Vector3(UnityEngine.Random.Range(0f - timerShakeOffset, timerShakeOffset), UnityEngine.Random.Range(0f - timerShakeOffset, timerShakeOffset));
			}
			else
			{
				// On timeout the fill resets and the offer closes without using a booster.
				fillSprite.fillAmount = 1f;
				secondChanceTransition.Hide();
				m_stateMachine.SetState(State.WaitingForABit, false);
			}
			break;
		case State.WaitingForABit:
			if (stateRealTime >= waitDuration)
			{
				m_stateMachine.SetState(State.SpeedingUp, false);
			}
			break;
		case State.SpeedingUp:
			if (stateRealTime < speedUpDuration)
			{
				TimeScaleManager.SetTimeScale("game_dead", Mathf.Lerp(timeScale, 1f, stateRealTime / speedUpDuration));
				break;
			}
			TimeScaleManager.SetTimeScale("game_dead", 1f);
			m_stateMachine.SetState(State.Finishing, false);
			break;
		case State.Finishing:
			// Finished is invoked on each update from finishDuration onward while this state
			// lasts.
			if (stateRealTime >= finishDuration)
			{
				Finished();
			}
			break;
		}
	}

	public override void OnUpdate()
	{
		base.OnUpdate();
		m_stateMachine.UpdateState();
	}

	protected override void Awake()
	{
		base.Awake();
		// Popup buttons and the state callback are wired once here; booster buttons are wired per
		// element in ShowBooster.
		m_stateMachine.StateUpdated += OnStateUpdated;
		watchVideoButton.Clicked += OnWatchVideoButtonClicked;
		buyBoosterButton.Clicked += OnBuyBoosterButtonClicked;
		cancelButton.Clicked += OnCancelButtonClicked;
	}
}
