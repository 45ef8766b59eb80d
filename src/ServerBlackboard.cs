using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The host's blackboard. The server's message handlers and the host's screens and mission change
/// it; at the end of each frame in which it changed, the whole of it goes to every client.
/// </summary>
public class ServerBlackboard : Blackboard
{
	private NetServer m_server;
	private bool m_isDirty;
	private int m_lastMessageId;
	private int m_startingPoints;
	private float m_screenStateTime;
	private float m_missionStartTime;
	private float m_challengeStartTime;
	private float m_challengeDuration;
	private bool m_challengeFailOnComplete;

	/// <summary>
	/// Real seconds since the screen state last changed.
	/// </summary>
	public float ScreenStateRealTime
	{
		get { return Time.realtimeSinceStartup - m_screenStateTime; }
	}

	public override void Reset()
	{
		base.Reset();

		m_lastMessageId = 0;
		m_startingPoints = 0;
		m_screenStateTime = Time.realtimeSinceStartup;
		m_missionStartTime = Time.realtimeSinceStartup;
		ClearChallenge();
		m_isDirty = true;
	}

	//-------------------------------------------------------------------------
	// Players
	//-------------------------------------------------------------------------
	/// <summary>
	/// A new player, or one whose connection was lost in the match coming back to its place; false
	/// while the id is someone's.
	/// </summary>
	public bool AddPlayer(int playerUID)
	{
		BlackboardPlayer existing = GetPlayer(playerUID);
		if (existing != null)
		{
			return existing.connectionState == BlackboardPlayer.ConnectionState.Lost;
		}

		BlackboardPlayer player = new BlackboardPlayer();
		player.uid = playerUID;
		player.points = m_startingPoints;
		m_players.Add(player);
		m_isDirty = true;
		return true;
	}

	/// <summary>
	/// A player whose connection has gone. During a match (and on its podium) the entry stays,
	/// marked Lost, so the results keep it; otherwise it is removed.
	/// </summary>
	public void RemovePlayer(int playerUID)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player == null)
		{
			return;
		}

		if (IsInGame || m_screenState == BlackboardScreenState.Podium)
		{
			if (player.connectionState == BlackboardPlayer.ConnectionState.Connected)
			{
				player.connectionState = BlackboardPlayer.ConnectionState.Lost;
			}
		}
		else
		{
			m_players.Remove(player);
		}
		m_isDirty = true;
	}

	public void RemoveDisconnectedPlayers()
	{
		if (m_players.RemoveAll(p => p.connectionState == BlackboardPlayer.ConnectionState.Lost || p.connectionState == BlackboardPlayer.ConnectionState.ManualQuit) > 0)
		{
			m_isDirty = true;
		}
	}

	public BlackboardPlayer.ConnectionState GetPlayerConnectionState(int playerUID)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		return player != null ? player.connectionState : BlackboardPlayer.ConnectionState.Lost;
	}

	public void SetPlayerConnectionState(int playerUID, BlackboardPlayer.ConnectionState connectionState)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.connectionState = connectionState;
			m_isDirty = true;
		}
	}

	public void SetPlayerDisplayName(int playerUID, string displayName)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.displayName = displayName;
			m_isDirty = true;
		}
	}

	public void SetPlayerAvatarName(int playerUID, string avatarName)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.avatarName = avatarName;
			m_isDirty = true;
		}
	}

	public void SetPlayerOnlinePlayerId(int playerUID, string onlinePlayerId)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.onlinePlayerId = onlinePlayerId;
			m_isDirty = true;
		}
	}

	public void SetPlayerState(int playerUID, BlackboardPlayer.State state)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.state = state;
			m_isDirty = true;
		}
	}

	public void SetAllPlayerStates(BlackboardPlayer.State state)
	{
		foreach (BlackboardPlayer player in m_players)
		{
			player.state = state;
		}
		m_isDirty = true;
	}

	public void SetMissionUnlocked(int playerUID, string missionName)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null && !player.unlockedMissions.Contains(missionName))
		{
			player.unlockedMissions.Add(missionName);
			m_isDirty = true;
		}
	}

	public void SetPingState(int playerUID, BlackboardPlayer.PingState pingState)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null && player.pingState != pingState)
		{
			player.pingState = pingState;
			m_isDirty = true;
		}
	}

	public void SetPingTime(int playerUID, float requestTime, float pingTime)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.ping = pingTime;
			player.lastPingResponse = requestTime + pingTime;
		}
	}

	//-------------------------------------------------------------------------
	// Lobby
	//-------------------------------------------------------------------------
	public void SetScreenState(BlackboardScreenState screenState)
	{
		if (m_screenState != screenState)
		{
			m_screenState = screenState;
			m_screenStateTime = Time.realtimeSinceStartup;
			m_isDirty = true;
		}
	}

	public void SetMission(string missionName)
	{
		m_missionName = missionName;
		m_isDirty = true;
	}

	public void VoteForMission(int playerUID, string missionName)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.votedMission = missionName;
			m_isDirty = true;
		}
	}

	public void SetCountdown(int countdown)
	{
		if (m_countdown != countdown)
		{
			m_countdown = countdown;
			m_isDirty = true;
		}
	}

	public void SetCountdownCancelPlayer(int playerUID)
	{
		m_countdownCancelPlayerUID = playerUID;
		m_isDirty = true;
	}

	public void SetEnablePowerups(bool enablePowerups)
	{
		m_enablePowerups = enablePowerups;
		m_isDirty = true;
	}

	//-------------------------------------------------------------------------
	// Match
	//-------------------------------------------------------------------------
	public void PrepareForNewGame(Mission_Multiplayer mission)
	{
		if (mission)
		{
			m_missionName = mission.name;
			m_startingPoints = mission.startingPoints;
			m_maxPoints = mission.maxPoints;
		}

		m_missionStartTime = Time.realtimeSinceStartup;
		ClearChallenge();

		foreach (BlackboardPlayer player in m_players)
		{
			player.points = m_startingPoints;
			player.challengePoints = 0;
			player.isChallengeComplete = false;
			player.isDead = false;
			player.deathTime = 0f;
			player.placement = 0;
			player.isPaused = false;
			player.powerupName = string.Empty;
		}
		m_isDirty = true;
	}

	/// <summary>
	/// Real seconds since PrepareForNewGame.
	/// </summary>
	public float GetElapsedMissionTime()
	{
		return Time.realtimeSinceStartup - m_missionStartTime;
	}

	/// <summary>
	/// True when every connected player has loaded the match.
	/// </summary>
	public bool IsLoadingComplete()
	{
		return m_players.TrueForAll(p => p.connectionState != BlackboardPlayer.ConnectionState.Connected || p.state == BlackboardPlayer.State.Loaded);
	}

	public void SetIsPaused(bool isPaused, int playerUID, NetPauseReason pauseReason)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.isPaused = isPaused;
			player.pauseReason = pauseReason;
			m_isDirty = true;
		}
	}

	public void AddPoints(int playerUID, int points)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.points = ClampPoints(player.points + points);
			m_isDirty = true;
		}
	}

	public void SetPlayerDead(int playerUID)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null && !player.isDead)
		{
			player.isDead = true;
			player.deathTime = GetElapsedMissionTime();
			m_isDirty = true;
		}
	}

	public void GivePowerupToPlayer(int playerUID, string powerupName)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null)
		{
			player.powerupName = powerupName;
			m_isDirty = true;
		}
	}

	/// <summary>
	/// The player uses the powerup it holds on the target; every player is told.
	/// </summary>
	public void ApplyPlayerPowerup(int playerUID, int targetPlayerUID)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player == null || string.IsNullOrEmpty(player.powerupName))
		{
			return;
		}

		foreach (BlackboardPlayer recipient in m_players)
		{
			BlackboardMessage message = AddMessage(recipient, BlackboardMessageType.PowerupUsed);
			message.dataInt = targetPlayerUID;
			message.dataString = player.powerupName;
			message.extraDataInt = playerUID;
		}

		player.powerupName = string.Empty;
	}

	/// <summary>
	/// A speech line from a player, to one player or, with toPlayerUID 0, to everyone.
	/// </summary>
	public void HandleSpeech(int playerUID, int toPlayerUID, string speechText, string speechParameter)
	{
		foreach (BlackboardPlayer recipient in m_players)
		{
			if (toPlayerUID == 0 || recipient.uid == toPlayerUID)
			{
				BlackboardMessage message = AddMessage(recipient, BlackboardMessageType.Speech);
				message.dataInt = playerUID;
				message.dataString = speechText;
				message.extraDataString = speechParameter;
			}
		}
	}

	public void RemovePlayerMessage(int playerUID, int messageId)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null && player.messages.RemoveAll(m => m.id == messageId) > 0)
		{
			m_isDirty = true;
		}
	}

	/// <summary>
	/// Places the players: most points first, then the living, then the later deaths.
	/// </summary>
	public void CalculateGamePlacements()
	{
		List<BlackboardPlayer> ranking = new List<BlackboardPlayer>(m_players);
		ranking.Sort((a, b) =>
		{
			int order = b.points.CompareTo(a.points);
			if (order == 0)
			{
				order = a.isDead.CompareTo(b.isDead);
			}
			if (order == 0)
			{
				order = b.deathTime.CompareTo(a.deathTime);
			}
			return order;
		});

		for (int i = 0; i < ranking.Count; i++)
		{
			ranking[i].placement = i + 1;
		}
		m_isDirty = true;
	}

	//-------------------------------------------------------------------------
	// Challenges
	//-------------------------------------------------------------------------
	public void SetChallenge(string challengeName, float activeDuration, bool failOnComplete, bool isFinal)
	{
		m_challengeName = challengeName;
		m_challengeDuration = activeDuration;
		m_challengeFailOnComplete = failOnComplete;
		m_challengeStartTime = Time.realtimeSinceStartup;

		foreach (BlackboardPlayer player in m_players)
		{
			player.isChallengeComplete = false;
			player.challengePoints = 0;
		}
		m_isDirty = true;
	}

	public void SetPlayerChallengeComplete(int playerUID, string challengeName)
	{
		BlackboardPlayer player = GetPlayer(playerUID);
		if (player != null && !player.isDead && HasChallenge && challengeName == m_challengeName)
		{
			player.isChallengeComplete = true;
			m_isDirty = true;
		}
	}

	/// <summary>
	/// A challenge is over when its time is up or when every living player has completed it.
	/// </summary>
	public bool IsChallengeResolved()
	{
		if (!HasChallenge)
		{
			return false;
		}
		if (Time.realtimeSinceStartup - m_challengeStartTime >= m_challengeDuration)
		{
			return true;
		}
		return m_players.TrueForAll(p => p.isChallengeComplete || p.isDead || p.connectionState != BlackboardPlayer.ConnectionState.Connected);
	}

	/// <summary>
	/// A point for each living player who met the challenge (or, for a challenge failed by
	/// completing it, who didn't complete it), a point off for the others.
	/// </summary>
	public void CalculateChallengeResults()
	{
		foreach (BlackboardPlayer player in m_players)
		{
			if (player.isDead || player.connectionState != BlackboardPlayer.ConnectionState.Connected)
			{
				player.challengePoints = 0;
			}
			else
			{
				bool success = m_challengeFailOnComplete ? !player.isChallengeComplete : player.isChallengeComplete;
				player.challengePoints = success ? 1 : -1;
			}
		}
		m_isDirty = true;
	}

	public void AddChallengePointsAndReset()
	{
		foreach (BlackboardPlayer player in m_players)
		{
			player.points = ClampPoints(player.points + player.challengePoints);
			player.challengePoints = 0;
			player.isChallengeComplete = false;
		}
		ClearChallenge();
		m_isDirty = true;

		// Sent at once, apart from the next challenge the same frame may set (which may be this one
		// again), so that every client sees the round end with no challenge.
		SendUpdate();
	}

	//-------------------------------------------------------------------------
	// Internal
	//-------------------------------------------------------------------------
	private void ClearChallenge()
	{
		m_challengeName = string.Empty;
		m_challengeDuration = 0f;
		m_challengeFailOnComplete = false;
	}

	private int ClampPoints(int points)
	{
		return Mathf.Clamp(points, 0, m_maxPoints > 0 ? m_maxPoints : int.MaxValue);
	}

	private BlackboardMessage AddMessage(BlackboardPlayer recipient, BlackboardMessageType type)
	{
		BlackboardMessage message = new BlackboardMessage();
		message.id = ++m_lastMessageId;
		message.type = type;
		recipient.messages.Add(message);
		m_isDirty = true;
		return message;
	}

	private void Awake()
	{
		m_server = GetComponent<NetServer>();
	}

	private void SendUpdate()
	{
		if (m_isDirty && m_server && m_server.IsHosting)
		{
			m_isDirty = false;
			m_server.Send(NetMessageType.BlackboardUpdate, NetMessageRecipient.All, Write());
		}
	}

	private void LateUpdate()
	{
		SendUpdate();
	}
} // ServerBlackboard
