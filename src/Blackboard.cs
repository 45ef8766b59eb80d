using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// The shared state of a local multiplayer session: the players, the screen everyone is on, the
/// mission and the current challenge. The server's ServerBlackboard owns it and sends it whole
/// whenever it changes; each client's ClientBlackboard holds the last copy received.
/// </summary>
public abstract class Blackboard : MonoBehaviour
{
	protected List<BlackboardPlayer> m_players = new List<BlackboardPlayer>();
	protected BlackboardScreenState m_screenState = BlackboardScreenState.None;
	protected string m_missionName = string.Empty;
	protected int m_countdown;
	protected int m_countdownCancelPlayerUID;
	protected bool m_enablePowerups;
	protected string m_challengeName = string.Empty;
	protected int m_maxPoints;

	public List<BlackboardPlayer> Players
	{
		get { return m_players; }
	}

	public BlackboardScreenState ScreenState
	{
		get { return m_screenState; }
	}

	public string MissionName
	{
		get { return m_missionName; }
	}

	public int Countdown
	{
		get { return m_countdown; }
	}

	public int CountdownCancelPlayerUID
	{
		get { return m_countdownCancelPlayerUID; }
	}

	public bool EnablePowerups
	{
		get { return m_enablePowerups; }
	}

	public string ChallengeName
	{
		get { return m_challengeName; }
	}

	public bool HasChallenge
	{
		get { return !string.IsNullOrEmpty(m_challengeName); }
	}

	/// <summary>
	/// True while any connected player has paused.
	/// </summary>
	public bool IsPaused
	{
		get { return m_players.Exists(p => p.isPaused && p.connectionState == BlackboardPlayer.ConnectionState.Connected); }
	}

	/// <summary>
	/// True from the match's loading until its podium.
	/// </summary>
	public bool IsInGame
	{
		get
		{
			switch (m_screenState)
			{
				case BlackboardScreenState.Loading:
				case BlackboardScreenState.Game:
				case BlackboardScreenState.Pause:
				case BlackboardScreenState.Challenge:
				case BlackboardScreenState.Points:
					return true;

				default:
					return false;
			}
		}
	}

	public BlackboardPlayer GetPlayer(int playerUID)
	{
		return m_players.Find(p => p.uid == playerUID);
	}

	public bool IsAnyPlayerWinner()
	{
		return m_maxPoints > 0 && m_players.Exists(p => p.points >= m_maxPoints);
	}

	/// <summary>
	/// True when no connected player is still alive.
	/// </summary>
	public bool AreAllPlayersDead()
	{
		return m_players.TrueForAll(p => p.isDead || p.connectionState != BlackboardPlayer.ConnectionState.Connected);
	}

	public virtual void Reset()
	{
		m_players.Clear();
		m_screenState = BlackboardScreenState.None;
		m_missionName = string.Empty;
		m_countdown = 0;
		m_countdownCancelPlayerUID = 0;
		m_enablePowerups = false;
		m_challengeName = string.Empty;
		m_maxPoints = 0;
	}

	protected byte[] Write()
	{
		using (MemoryStream stream = new MemoryStream())
		{
			BinaryWriter writer = new BinaryWriter(stream);

			writer.Write((int)m_screenState);
			writer.Write(m_missionName ?? string.Empty);
			writer.Write(m_countdown);
			writer.Write(m_countdownCancelPlayerUID);
			writer.Write(m_enablePowerups);
			writer.Write(m_challengeName ?? string.Empty);
			writer.Write(m_maxPoints);

			writer.Write(m_players.Count);
			foreach (BlackboardPlayer player in m_players)
			{
				player.Write(writer);
			}

			writer.Flush();
			return stream.ToArray();
		}
	}

	protected void Read(byte[] data)
	{
		using (MemoryStream stream = new MemoryStream(data))
		{
			BinaryReader reader = new BinaryReader(stream);

			m_screenState = (BlackboardScreenState)reader.ReadInt32();
			m_missionName = reader.ReadString();
			m_countdown = reader.ReadInt32();
			m_countdownCancelPlayerUID = reader.ReadInt32();
			m_enablePowerups = reader.ReadBoolean();
			m_challengeName = reader.ReadString();
			m_maxPoints = reader.ReadInt32();

			m_players.Clear();
			for (int i = reader.ReadInt32(); i > 0; i--)
			{
				BlackboardPlayer player = new BlackboardPlayer();
				player.Read(reader);
				m_players.Add(player);
			}
		}
	}
} // Blackboard
