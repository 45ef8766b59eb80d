using UnityEngine;

/// <summary>
/// The player's coins in the hub. After a purchase the coins rain from the counter and it counts
/// down to the new total; a coin pack counts it up.
/// </summary>
public class GUIPiece_HubCoinCount : GUIPiece
{
	public UILabel coinLabel;
	public GUITransition outOfCoinsTransition;
	public float coinRainTravelTime = 0.5f;
	public float increaseDuration = 1f;

	private float m_countFrom;
	private float m_countDelay;
	private float m_countDuration;
	private float m_countTimer;

	public override void Show()
	{
		base.Show();
		outOfCoinsTransition.SnapHide();
		m_countTimer = m_countDuration = 0f;
		UpdateLabel();
	}

	/// <summary>
	/// The coins already spent leave the counter over duration, after they have travelled.
	/// </summary>
	public void RainCoins(int coins, float duration)
	{
		StartCount(SaveGameManager.Coins + coins, coinRainTravelTime, duration);
	}

	public void ShowCoinIncrease(int coins)
	{
		StartCount(SaveGameManager.Coins - coins, 0f, increaseDuration);
	}

	public void ShowOutOfCoins()
	{
		outOfCoinsTransition.SnapShow();
		outOfCoinsTransition.Hide();
	}

	private void StartCount(int from, float delay, float duration)
	{
		m_countFrom = from;
		m_countDelay = delay;
		m_countDuration = Mathf.Max(0.01f, duration);
		m_countTimer = 0f;
		UpdateLabel();
	}

	private void UpdateLabel()
	{
		float coins = SaveGameManager.Coins;
		if (m_countTimer < m_countDelay + m_countDuration)
		{
			coins = Mathf.Lerp(m_countFrom, coins, (m_countTimer - m_countDelay) / m_countDuration);
		}
		coinLabel.text = Mathf.RoundToInt(coins).ToString("N0");
	}

	void Update()
	{
		if (IsShowing)
		{
			m_countTimer += Time.unscaledDeltaTime;
			UpdateLabel();
		}
	}
}
