using System;
using System.Collections.Generic;
using System.Net;
using TNet;
using UnityEngine;

/// <summary>
/// This copy of the game's connection to a versus server: the host's own server (NetCommType.None,
/// reached through NetServer directly) or another copy's over Wi-Fi (TCP on NetManager.TCP_PORT).
/// It negotiates, answers pings, and keeps the ClientBlackboard the server sends.
/// </summary>
public class NetClient : Singleton<NetClient>
{
	private const float ConnectTimeout = 10.0f;

	public event Action<string, NetCommType> Connecting;
	public event Action Ready;
	public event Action<NetDisconnectReason> Disconnected;
	public event Action<ClientBlackboard> BlackboardUpdated;
	public event Action<BlackboardMessage> BlackboardMessageReceived;

	private NetState m_state = NetState.None;
	private NetCommType m_commType = NetCommType.None;
	private string m_gameCode = string.Empty;
	private string m_address = string.Empty;
	private TcpProtocol m_tcp;
	private bool m_hasSentNegotiation;
	private bool m_hasChallengeCleared;
	private float m_connectStartTime;
	private ClientBlackboard m_clientBlackboard;
	private NetMsgRouter m_netMsgRouter = new NetMsgRouter();
	private Queue<KeyValuePair<NetMessageType, object[]>> m_localMessages = new Queue<KeyValuePair<NetMessageType, object[]>>();
	private List<int> m_readMessageIds = new List<int>();
	private List<string> m_unlockedMissions = new List<string>();

	public ClientBlackboard ClientBlackboard
	{
		get { return m_clientBlackboard; }
	}

	/// <summary>
	/// True once the server has accepted us.
	/// </summary>
	public bool IsConnected
	{
		get { return m_state == NetState.Ready; }
	}

	public bool IsReadyToConnect
	{
		get { return m_state == NetState.None; }
	}

	public NetCommType CommType
	{
		get { return m_commType; }
	}

	public string GameCode
	{
		get { return m_gameCode; }
	}

	/// <summary>
	/// The multiplayer missions that some player in the session has unlocked.
	/// </summary>
	public List<string> UnlockedMissions
	{
		get { return m_unlockedMissions; }
	}

	private int LocalPlayerUID
	{
		get { return NetManager.Instance.LocalPlayerUID; }
	}

	/// <summary>
	/// Connects to a server: with NetCommType.None the address is our own server's game code,
	/// with WiFi it is the host's IP address.
	/// </summary>
	public bool Connect(string address, NetCommType commType)
	{
		if (m_state != NetState.None)
		{
			return false;
		}

		switch (commType)
		{
			case NetCommType.None:

				if (!Singleton<NetServer>.Instance.IsHosting)
				{
					return false;
				}
				m_gameCode = address;

				break;

			case NetCommType.WiFi:

				IPAddress ipAddress;
				if (!IPAddress.TryParse(address, out ipAddress))
				{
					return false;
				}
				m_gameCode = NetUtilsTNet.GenerateGameCode(ipAddress);
				m_tcp = new TcpProtocol();
				m_tcp.Connect(new IPEndPoint(ipAddress, NetManager.TCP_PORT));

				break;

			default:

				// the game connects over Wi-Fi alone: Multipeer has no transport
				return false;
		}

		m_address = address;
		m_commType = commType;
		m_state = NetState.Starting;
		m_hasSentNegotiation = false;
		m_connectStartTime = Time.realtimeSinceStartup;
		m_localMessages.Clear();
		m_readMessageIds.Clear();
		m_unlockedMissions.Clear();
		m_clientBlackboard.Reset();

		if (Connecting != null)
		{
			Connecting(address, commType);
		}

		return true;
	}

	/// <summary>
	/// Connects again to the server last connected to, as after a lost connection.
	/// </summary>
	public bool Reconnect()
	{
		return Connect(m_address, m_commType);
	}

	public void Disconnect()
	{
		if (m_state == NetState.Ready)
		{
			Send(NetMessageType.UserQuitting, LocalPlayerUID);
		}

		Close(NetDisconnectReason.Requested);
	}

	public void Send(NetMessageType messageType, params object[] args)
	{
		if (m_state == NetState.None)
		{
			return;
		}

		byte[] packet = NetUtils.WritePacket(messageType, args);
		if (m_commType == NetCommType.None)
		{
			Singleton<NetServer>.Instance.ProcessLocalClientPacket(packet);
		}
		else if (m_tcp != null)
		{
			m_tcp.SendTcpPacket(packet);
		}
	}

	/// <summary>
	/// A message from our own server, handled on our next update as a remote one would be.
	/// </summary>
	public void Receive(NetMessageType messageType, object[] args)
	{
		if (m_commType == NetCommType.None && m_state != NetState.None)
		{
			m_localMessages.Enqueue(new KeyValuePair<NetMessageType, object[]>(messageType, args));
		}
	}

	private void Close(NetDisconnectReason reason)
	{
		if (m_state == NetState.None)
		{
			return;
		}

		if (m_tcp != null)
		{
			m_tcp.Disconnect();
			m_tcp = null;
		}

		m_state = NetState.None;
		m_localMessages.Clear();

		if (Disconnected != null)
		{
			Disconnected(reason);
		}
	}

	private void SendNegotiation()
	{
		m_hasSentNegotiation = true;

		Item avatar = NetManager.Instance.LocalPlayerAvatar;

		NetNegotiationData negotiationData = new NetNegotiationData();
		negotiationData.PlayerName = SaveGameManager.LocalPlayerName;
		negotiationData.AvatarName = avatar ? avatar.name : string.Empty;

		// the server knows a Wi-Fi client by the address it connects from
		string protocolUserData = m_tcp != null ? m_tcp.localAddress : string.Empty;

		Send(NetMessageType.NegotiateConnection, NetManager.PROTOCOL_VERSION, protocolUserData, LocalPlayerUID, negotiationData.ToHashtable().toJson());
	}

	private void Update()
	{
		m_hasChallengeCleared = false;

		if (m_state == NetState.Starting)
		{
			if (!m_hasSentNegotiation && (m_commType == NetCommType.None || m_tcp.isConnected))
			{
				SendNegotiation();
			}

			if (Time.realtimeSinceStartup > m_connectStartTime + ConnectTimeout)
			{
				Close(NetDisconnectReason.ConnectionFailed);
				return;
			}
		}

		if (m_commType == NetCommType.None)
		{
			while (m_state != NetState.None && !m_hasChallengeCleared && m_localMessages.Count > 0)
			{
				KeyValuePair<NetMessageType, object[]> message = m_localMessages.Dequeue();
				m_netMsgRouter.Route(this, message.Key, message.Value);
			}

			if (m_state != NetState.None && !Singleton<NetServer>.Instance.IsHosting)
			{
				Close(NetDisconnectReason.ServerShutdown);
			}
		}
		else if (m_tcp != null)
		{
			TNet.Buffer buffer;
			while (m_tcp != null && !m_hasChallengeCleared && m_tcp.ReceivePacket(out buffer))
			{
				byte[] data = buffer.ToArray();
				buffer.Recycle();

				NetUtils.RouteRawPacket(this, m_netMsgRouter, data);
			}

			if (m_tcp != null && m_tcp.stage == TcpProtocol.Stage.NotConnected)
			{
				Close(m_state == NetState.Ready ? NetDisconnectReason.ConnectionLost : NetDisconnectReason.ConnectionFailed);
			}
		}
	}

	protected override void Awake()
	{
		base.Awake();

		m_clientBlackboard = gameObject.AddComponent<ClientBlackboard>();
		m_netMsgRouter.InitNetMsgHandlers(this);
	}

	private void OnApplicationQuit()
	{
		Disconnect();
	}

	//-------------------------------------------------------------------------
	// Messages from the server
	//-------------------------------------------------------------------------
	[NetMsgHandler(NetMessageType.AcceptConnection)]
	private void Msg_AcceptConnection(int playerUID)
	{
		if (m_state != NetState.Starting || playerUID != LocalPlayerUID)
		{
			return;
		}

		m_state = NetState.Ready;

		m_clientBlackboard.SetPlayerOnlinePlayerId(OnlineManager.Instance ? OnlineManager.Instance.LastPlayerId : string.Empty);
		foreach (Mission_Multiplayer mission in Singleton<MissionManager>.Instance.multiplayerMissions)
		{
			if (mission.Unlocked)
			{
				m_clientBlackboard.SetMissionUnlocked(mission.name);
			}
		}

		if (Ready != null)
		{
			Ready();
		}
	}

	[NetMsgHandler(NetMessageType.RejectConnection)]
	private void Msg_RejectConnection(int playerUID, byte reason)
	{
		// only a player still negotiating can be turned away
		if (m_state != NetState.Starting || playerUID != LocalPlayerUID)
		{
			return;
		}

		Close((NetRejectConnectionReason)reason == NetRejectConnectionReason.PlayerIDTaken ? NetDisconnectReason.PlayerIDTaken : NetDisconnectReason.WrongVersion);
	}

	[NetMsgHandler(NetMessageType.ServerQuitting)]
	private void Msg_ServerQuitting()
	{
		Close(NetDisconnectReason.ServerShutdown);
	}

	[NetMsgHandler(NetMessageType.PingRequest)]
	private void Msg_PingRequest(float requestTime)
	{
		if (m_state == NetState.Ready)
		{
			Send(NetMessageType.PingResponse, LocalPlayerUID, requestTime);
		}
	}

	[NetMsgHandler(NetMessageType.BlackboardUpdate)]
	private void Msg_BlackboardUpdate(byte[] data)
	{
		if (m_state != NetState.Ready)
		{
			return;
		}

		// An update that ends a round is the last one read this frame, so the mission sees the round
		// with no challenge before the next one, which may be the same challenge again.
		bool hadChallenge = m_clientBlackboard.HasChallenge;
		m_clientBlackboard.ApplyUpdate(data);
		m_hasChallengeCleared = hadChallenge && !m_clientBlackboard.HasChallenge;

		m_unlockedMissions.Clear();
		foreach (BlackboardPlayer player in m_clientBlackboard.Players)
		{
			ListUtils.AddRangeUnique(m_unlockedMissions, player.unlockedMissions);
		}

		// each message left for us is passed on once, and the server told it has been read
		BlackboardPlayer localPlayer = m_clientBlackboard.GetLocalPlayer();
		if (localPlayer != null)
		{
			m_readMessageIds.RemoveAll(id => !localPlayer.messages.Exists(m => m.id == id));
			foreach (BlackboardMessage message in localPlayer.messages)
			{
				if (!m_readMessageIds.Contains(message.id))
				{
					m_readMessageIds.Add(message.id);
					m_clientBlackboard.MarkMessageRead(message.id);

					if (message.type == BlackboardMessageType.PowerupUsed)
					{
						Singleton<PowerupManager>.Instance.HandleClientPowerupUsed(message.dataInt, message.dataString);
					}

					if (BlackboardMessageReceived != null)
					{
						BlackboardMessageReceived(message);
					}
				}
			}
		}

		if (BlackboardUpdated != null)
		{
			BlackboardUpdated(m_clientBlackboard);
		}
	}
} // NetClient
