using UnityEngine;

/// <summary>
/// Counts the run's tricks and the combo they build; a combo ends when the player crashes. The
/// best combo is kept in the save game for each difficulty.
/// </summary>
public class StuntManager : Singleton<StuntManager>
{
	public int minCombo = 2;
	public int maxComboForFill = 20;

	private int m_combo;
	private int m_trickCount;

	public int Combo
	{
		get { return m_combo; }
	}

	public int MinCombo
	{
		get { return minCombo; }
	}

	public int TrickCount
	{
		get { return m_trickCount; }
	}

	private string MaxComboKey
	{
		get { return "max_combo_" + Singleton<RankManager>.Instance.CurrentDifficulty.ToString().ToLower(); }
	}

	/// <summary>
	/// The best combo on the current difficulty.
	/// </summary>
	public int MaxCombo
	{
		get { return SaveGameManager.GetProperty(MaxComboKey); }
	}

	public float MaxComboFillRatio
	{
		get { return Mathf.Clamp01((float)(MaxCombo - minCombo) / Mathf.Max(1, maxComboForFill - minCombo)); }
	}

	public void ResetRun()
	{
		m_combo = 0;
		m_trickCount = 0;
	}

	/// <summary>
	/// A trick landed: it counts, and the combo grows, in every mission. Where the mission allows
	/// stunt points, its pop-up shows on the score and hands its points, times the combo, to the run.
	/// </summary>
	public void AddTrick(string stuntName, int points)
	{
		m_trickCount++;
		m_combo++;
		if (m_combo > MaxCombo)
		{
			SaveGameManager.SetProperty(MaxComboKey, m_combo);
		}

		Mission mission = Mission.Instance;
		if (mission && mission.AllowStuntPoints)
		{
			FlamePowerup flame = Player.Instance ? Player.Instance.FlamePowerup : null;
			bool ignited = flame && flame.IgnitionLevel != FlamePowerup.Level.None;
			GUIPiece.Get<GUIPiece_GameScore>().ShowStunt(points, m_combo, stuntName, ignited, mission.AddStuntPoints);
		}
	}

	public void BreakCombo()
	{
		m_combo = 0;
	}
}
