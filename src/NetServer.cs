/*
 * Hosts a game session. Update steps the state through None, Starting, Ready, Stopping and back to
 * None. Init creates the TNet server back end as a child GameObject and connects a local client.
 * Packets from a back end or from the local client go through NetMsgRouter to the NetMsgHandler
 * methods, which change the ServerBlackboard. Send fans each message out to every back end and
 * also passes it straight to the local NetClient. While Ready, pings are sent every 2 seconds and
 * player ping states are refreshed every second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetServer : Singleton<NetServer>
{
	/// <summary>
	/// Seconds the back ends keep running after ServerQuitting is sent, so the message can go out.
	/// </summary>
	private const float DisconnectOnQuitDelay = 0.5f;

	private const float PingRequestPeriod = 2.0f;
	private const float PingUpdatePeriod = 1.0f;

	/// <summary>
	/// Round-trip thresholds in seconds for the Medium and High ping states.
	/// </summary>
	private const float PingTimeMedium = 0.4f;
	private const float PingTimeHigh = 0.8f;

	private NetState m_internalState = NetState.None;
	private ServerBlackboard m_serverBlackboard;
	/// <summary>
	/// Back end whose packet is being routed right now; it is set only during OnDataReceived, and
	/// is null for local client packets.
	/// </summary>
	private NetServerImpl m_msgImpl;
	private float m_sendQuitMessageTime;
	private bool m_hasShutdownImpl;
	private string m_errorMessage;
	private float m_lastPingRequestTime;
	private float m_lastPingUpdateTime;

	public ServerBlackboard ServerBlackboard
	{
		get { return m_serverBlackboard ; }
	}

	public NetState State
	{
		get { return m_internalState; }
	}

	public bool IsHosting
	{
		get { return State == NetState.Starting || State == NetState.Ready; }
	}

	public string GameCode
	{
		get
		{
			// The first back end with a non-empty code wins; with no back ends the result is
			// empty.
			foreach (var impl in m_impl)
			{
				if (!string.IsNullOrEmpty(impl.GameCode))
				{
					return impl.GameCode;
				}
			}

			return string.Empty;
		}
	}

	public NetCommType FirstCommType
	{
		get
		{
			foreach(var impl in m_impl)
			{
				if (impl.IsInitComplete)
				{
					return impl.CommType;
				}
			}
			return NetCommType.None;
		}
	}

	/// <summary>
	/// The server's own error wins; otherwise the first non-empty back end error is returned.
	/// </summary>
	public string ErrorMessage
	{
		get
		{
			// return our error message
			if (!string.IsNullOrEmpty(m_errorMessage))
			{
				return m_errorMessage;
			}

			// otherwise return the first real error we can find
			foreach (var impl in m_impl)
			{
				if (!string.IsNullOrEmpty(impl.ErrorMessage))
				{
					return impl.ErrorMessage;
				}
			}

			return string.Empty;
		}
		protected set
		{
			m_errorMessage = value;
		}
	}

	private List<NetServerImpl> m_impl = new List<NetServerImpl>();
	private NetMsgRouter m_netMsgRouter = new NetMsgRouter();

	/// <summary>
	/// Fails with an ErrorMessage unless the state is None and no back ends remain from a previous
	/// run.
	/// </summary>
	public bool Init()
	{
		ErrorMessage = string.Empty;

		if (m_internalState != NetState.None)
		{
			ErrorMessage = "Expected internal state to be None";
			return false;
		}
		if (m_impl.Count > 0)
		{
			ErrorMessage = "Expected to have no existing impl";
			return false;
		}

		// On failure, InitImplementation has already set ErrorMessage and destroyed the
		// GameObject, and the state stays None.
		var success = InitImplementation<NetServerImpl_TNet>();
		if (!success)
		{
			return false;
		}

		m_serverBlackboard.Reset();
		m_internalState = NetState.Starting;
		// Both timers count from zero, so the first Ready update sends a ping and refreshes states
		// as soon as unscaled time passes the periods.
		m_lastPingRequestTime = 0f;
		m_lastPingUpdateTime = 0f;

		// create local client
		if (!Singleton<NetClient>.Instance.Connect(GameCode, NetCommType.None))
		{
			// not a big deal if this fails, assume we'll never have a local client
		}

		return true;
	}

	private bool InitImplementation<T>() where T : NetServerImpl
	{
		GameObject implGO = new GameObject(typeof(T).Name, typeof(T));

		NetServerImpl impl = implGO.GetComponent<T>();

		if (!impl.Init())
		{
			ErrorMessage = !string.IsNullOrEmpty(impl.ErrorMessage) ? impl.ErrorMessage : "Init failed for impl";
			Destroy(implGO);
			return false;
		}
		else
		{
			m_impl.Add(impl);
			implGO.transform.parent = transform;

			InitCallbacks(impl);
			return true;
		}
	}

	/// <summary>
	/// ServerQuitting is sent only from Ready. Stopping from Starting reuses the previous
	/// m_sendQuitMessageTime (0 on first use) as the start of the 0.5 s wait. Calls in None or
	/// Stopping are ignored.
	/// </summary>
	public void Shutdown()
	{
		switch (m_internalState)
		{
			case NetState.None:
			case NetState.Stopping:

				break;

			default:

				if (m_internalState == NetState.Ready)
				{
					Send(NetMessageType.ServerQuitting, NetMessageRecipient.All);
					m_sendQuitMessageTime = Time.realtimeSinceStartup;
				}

				m_hasShutdownImpl = false;
				m_internalState = NetState.Stopping;

				break;
		}
	}

	public bool IsPlayerConnected(int playerUID)
	{
		return (m_serverBlackboard.GetPlayerConnectionState(playerUID) == BlackboardPlayer.ConnectionState.Connected);
	}

	/// <summary>
	/// Run a packet that was generated from our local client through the server so we can handle it
	/// </summary>
	public void ProcessLocalClientPacket(byte[] data)
	{
		// The null back end tells the handlers this packet came from the local client.
		OnDataReceived(null, data);
	}

	private void Update()
	{
		switch (m_internalState)
		{
			case NetState.Starting:

				// Requires at least one back end, and every back end must report IsInitComplete
				// before the state becomes Ready.
				if (m_impl.Count > 0 && m_impl.TrueForAll(i => i.IsInitComplete))
				{
					m_internalState = NetState.Ready;
				}

				break;

			case NetState.Ready:

				UpdateReady();

				break;

			case NetState.Stopping:

				// first stage: give time for quit message to be sent out
				if (!m_hasShutdownImpl)
				{
					// Example: quit sent at 12.0 means the back ends are shut down on the first
					// update after 12.5.
					if (Time.realtimeSinceStartup > m_sendQuitMessageTime + DisconnectOnQuitDelay)
					{
						foreach (var impl in m_impl)
						{
							impl.Shutdown();
							ResetCallbacks(impl);
						}

						m_hasShutdownImpl = true;
					}
				}
				// second stage: wait for corresponding components to tell us they're shutdown
				else if (m_impl.Count == 0 || m_impl.TrueForAll(i =>i.IsShutdownComplete))
				{
					// Destroying the back ends waits until they report completion, and only then
					// does the state return to None so Init can run again.
					InternalCleanUp();
					m_internalState = NetState.None;
				}

				break;
		}
	}

	private void UpdateReady()
	{
		// Uses unscaled time, so the ping schedule keeps running when the time scale is changed.
		float realtimeNow = Time.unscaledTime;

		// ping all clients
		if (realtimeNow >= m_lastPingRequestTime + PingRequestPeriod)
		{
			Send(NetMessageType.PingRequest, NetMessageRecipient.All, realtimeNow);
			m_lastPingRequestTime = realtimeNow;
		}

		// update ping timers
		if (realtimeNow >= m_lastPingUpdateTime + PingUpdatePeriod)
		{
			for (int i = 0; i < m_serverBlackboard.Players.Count; i++)
			{
				BlackboardPlayer player = m_serverBlackboard.Players[i];

				if (player.connectionState == BlackboardPlayer.ConnectionState.Connected && player.lastPingResponse != 0.0f)
				{
					float timeSinceLastPingResponse = realtimeNow - player.lastPingResponse;
					int extraTimeBuckets = Mathf.FloorToInt((timeSinceLastPingResponse - PingTimeMedium) / PingRequestPeriod);

                    if (player.ping >= PingTimeHigh || extraTimeBuckets >= 2)
					{
						m_serverBlackboard.SetPingState(player.uid, BlackboardPlayer.PingState.High);
					}
					else if (player.ping >= PingTimeMedium || extraTimeBuckets >= 1)
					{
						m_serverBlackboard.SetPingState(player.uid, BlackboardPlayer.PingState.Medium);
					}
					else
					{
						m_serverBlackboard.SetPingState(player.uid, BlackboardPlayer.PingState.Low);
					}
				}
				else
				{
					// Players not connected, or with no ping response yet, are shown as Low.
					m_serverBlackboard.SetPingState(player.uid, BlackboardPlayer.PingState.Low);
				}
			}

			m_lastPingUpdateTime = realtimeNow;
		}
	}

	protected override void Awake()
	{
		base.Awake();

		m_lastPingRequestTime = 0;
		m_lastPingUpdateTime = 0;

		// The blackboard is added here, so it exists before any Init or Reset call.
		m_serverBlackboard = gameObject.AddComponent<ServerBlackboard>();
		m_netMsgRouter.InitNetMsgHandlers(this);
	}

	private void OnApplicationQuit()
	{
		// Cleans up at once without the staged wait, because the application is quitting.
		Shutdown();
		InternalCleanUp();
	}

	protected void InternalCleanUp()
	{
		foreach (var impl in m_impl)
		{
			ResetCallbacks(impl);

			Destroy(impl.gameObject);
		}

		m_impl.Clear();

		ErrorMessage = string.Empty;
	}

	private void InitCallbacks(NetServerImpl impl)
	{
		impl.DataReceived += OnDataReceived;
		impl.PlayerDisconnected += OnPlayerDisconnected;
	}

	private void ResetCallbacks(NetServerImpl impl)
	{
		impl.DataReceived -= OnDataReceived;
		impl.PlayerDisconnected -= OnPlayerDisconnected;
	}

	/// <summary>
	/// With no back ends this returns early, so the local client gets nothing either. Otherwise
	/// every back end gets the message and the local client gets a direct copy of the same args.
	/// </summary>
	public void Send(NetMessageType messageType, NetMessageRecipient recipients, params object[] args)
	{
		// send to our impl (if it exists)
		if (m_impl.Count == 0)
		{
			return;
		}

		m_impl.ForEach(i => i.Send(messageType, recipients, args));

		Singleton<NetClient>.Instance.Receive(messageType, args);
	}

	private void OnDataReceived(NetServerImpl impl, byte[] data)
	{
		// Set and cleared around routing so that handlers such as Msg_NegotiateConnection can
		// reply to the right back end.
		m_msgImpl = impl;
		NetUtils.RouteRawPacket(this, m_netMsgRouter, data);
		m_msgImpl = null;
	}

	private void OnPlayerDisconnected(int playerUID)
	{
		m_serverBlackboard.RemovePlayer(playerUID);
	}

	[NetMsgHandler(NetMessageType.NegotiateConnection)]
	private void Msg_NegotiateConnection(byte protocolVersion, string protocolUserData, int playerUID, string extraData)
	{
		// validate client protocol version
		if (protocolVersion != NetManager.PROTOCOL_VERSION)
		{
			Send(NetMessageType.RejectConnection, NetMessageRecipient.All, playerUID, (byte)NetRejectConnectionReason.WrongVersion);
			return;
		}

		Hashtable data = null;
		try
		{
			data = MiniJsonExtensions.hashtableFromJson(extraData);
		}
		catch (Exception)
		{
			// ignore parsing failures
		}
		if (data == null)
		{
			Send(NetMessageType.RejectConnection, NetMessageRecipient.All, playerUID, (byte)NetRejectConnectionReason.WrongVersion);
			return;
		}

		NetNegotiationData negotiationData = new NetNegotiationData();
		negotiationData.FromHashtable(data);

		// validate player is not already in the blackboard
		if (!m_serverBlackboard.AddPlayer(playerUID))
		{
			Send(NetMessageType.RejectConnection, NetMessageRecipient.All, playerUID, (byte)NetRejectConnectionReason.PlayerIDTaken);
			return;
		}

		if (m_msgImpl != null)
		{
			m_msgImpl.OnConnectionAccepted(protocolUserData, playerUID);
		}

		m_serverBlackboard.SetPlayerConnectionState(playerUID, BlackboardPlayer.ConnectionState.Connected);
		m_serverBlackboard.SetPlayerDisplayName(playerUID, negotiationData.PlayerName);
		m_serverBlackboard.SetPlayerAvatarName(playerUID, negotiationData.AvatarName);

		Send(NetMessageType.AcceptConnection, NetMessageRecipient.All, playerUID);
	}

	[NetMsgHandler(NetMessageType.UserQuitting)]
	private void Msg_UserQuitting(int playerUID)
	{
		m_serverBlackboard.SetPlayerConnectionState(playerUID, BlackboardPlayer.ConnectionState.ManualQuit);
	}

	[NetMsgHandler(NetMessageType.SetPlayerDisplayName)]
	private void Msg_SetPlayerDisplayName(int playerUID, string displayName)
	{
		m_serverBlackboard.SetPlayerDisplayName(playerUID, displayName);
	}

	[NetMsgHandler(NetMessageType.SetPlayerOnlinePlayerId)]
	private void Msg_SetPlayerOnlinePlayerId(int playerUID, string onlinePlayerId)
	{
		m_serverBlackboard.SetPlayerOnlinePlayerId(playerUID, onlinePlayerId);
	}

	[NetMsgHandler(NetMessageType.SetPlayerAvatarName)]
	private void Msg_SetPlayerAvatarName(int playerUID, string avatarName)
	{
		m_serverBlackboard.SetPlayerAvatarName(playerUID, avatarName);
	}

	[NetMsgHandler(NetMessageType.SetPlayerState)]
	private void Msg_SetPlayerState(int playerUID, BlackboardPlayer.State state)
	{
		m_serverBlackboard.SetPlayerState(playerUID, state);
	}

	[NetMsgHandler(NetMessageType.SetMission)]
	private void Msg_SetMission(int playerUID, string missionName)
	{
		// Mission changes are only taken in the Lobby or Podium screens; at other times the
		// request is dropped.
		if (m_serverBlackboard.ScreenState == BlackboardScreenState.Lobby || m_serverBlackboard.ScreenState == BlackboardScreenState.Podium)
		{
			m_serverBlackboard.SetMission(missionName);
		}
	}

	[NetMsgHandler(NetMessageType.VoteForMission)]
	private void Msg_VoteForMission(int playerUID, string locationName)
	{
		m_serverBlackboard.VoteForMission(playerUID, locationName);
	}

	[NetMsgHandler(NetMessageType.RequestStartGame)]
	private void Msg_RequestStartGame(int playerUID)
	{
		// Starting the countdown needs the Lobby screen and at least two players on the
		// blackboard.
		if (m_serverBlackboard.ScreenState == BlackboardScreenState.Lobby && m_serverBlackboard.Players.Count >= 2)
		{
			m_serverBlackboard.SetScreenState(BlackboardScreenState.Countdown);
		}
	}

	[NetMsgHandler(NetMessageType.CancelStartGame)]
	private void Msg_CancelStartGame(int playerUID)
	{
		// Only a running countdown can be cancelled; the cancelling player is recorded before the
		// screen returns to Lobby.
		if (m_serverBlackboard.ScreenState == BlackboardScreenState.Countdown)
		{
			m_serverBlackboard.SetCountdownCancelPlayer(playerUID);
			m_serverBlackboard.SetScreenState(BlackboardScreenState.Lobby);
		}
	}

	[NetMsgHandler(NetMessageType.SetMissionUnlocked)]
	private void Msg_SetMissionUnlocked(int playerUID, string itemName)
	{
		m_serverBlackboard.SetMissionUnlocked(playerUID, itemName);
	}

	[NetMsgHandler(NetMessageType.ChallengeComplete)]
	private void Msg_ChallengeComplete(int playerUID, string challengeName)
	{
		m_serverBlackboard.SetPlayerChallengeComplete(playerUID, challengeName);
	}

	[NetMsgHandler(NetMessageType.AddPoints)]
	private void Msg_AddPoints(int playerUID, int points)
	{
		m_serverBlackboard.AddPoints(playerUID, points);
	}

	[NetMsgHandler(NetMessageType.PowerupPickedUp)]
	private void Msg_PowerupPickedUp(int playerUID, string powerupName)
	{
		m_serverBlackboard.GivePowerupToPlayer(playerUID, powerupName);
	}

	[NetMsgHandler(NetMessageType.PowerupUsed)]
	private void Msg_PowerupUsed(int playerUID, int targetPlayerUID)
	{
		m_serverBlackboard.ApplyPlayerPowerup(playerUID, targetPlayerUID);
	}

	[NetMsgHandler(NetMessageType.PlayerDead)]
	private void Msg_PlayerDead(int playerUID)
	{
		m_serverBlackboard.SetPlayerDead(playerUID);
	}

	[NetMsgHandler(NetMessageType.SendSpeech)]
	private void Msg_SendSpeech(int playerUID, int toPlayerUID, string speechText, string speechParameter)
	{
		m_serverBlackboard.HandleSpeech(playerUID, toPlayerUID, speechText, speechParameter);
	}

	[NetMsgHandler(NetMessageType.MessageRead)]
	private void Msg_MessageRead(int playerUID, int messageId)
	{
		m_serverBlackboard.RemovePlayerMessage(playerUID, messageId);
	}

	[NetMsgHandler(NetMessageType.IsPaused)]
	private void Msg_IsPaused(bool isPaused, int playerUID, NetPauseReason pauseReason)
	{
		m_serverBlackboard.SetIsPaused(isPaused, playerUID, pauseReason);
	}

	[NetMsgHandler(NetMessageType.PingResponse)]
	private void Msg_PingResponse(int playerUID, float requestTime)
	{
		float realtimeNow = Time.unscaledTime;
		// requestTime is the timestamp the server put in its PingRequest and the client sent back.
		// Example: sent at 10.0 and answered at 10.3 gives a ping of 0.3 s.
		float pingTime = realtimeNow - requestTime;

		m_serverBlackboard.SetPingTime(playerUID, requestTime, pingTime);
	}
} // NetServer
