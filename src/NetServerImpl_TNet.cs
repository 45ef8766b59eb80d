/*
 * Runs the Wi-Fi host. Init opens a TCP listener and a UDP socket on the local address and sets
 * the game code. Update is called each frame: it accepts pending sockets, passes every received
 * packet to DataReceived, drops closed connections, and broadcasts the announcement every
 * AnnouncePeriod seconds. A connection is tied to a player uid only when OnConnectionAccepted
 * matches its endpoint string, and only such connections raise PlayerDisconnected when they close.
 * Shutdown returns early once the listener is null, so the second of repeated calls, such as the
 * one from OnDestroy, does nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TNet;
using UnityEngine;

/// <summary>
/// The Wi-Fi server: takes TCP connections on NetManager.TCP_PORT at our local address, and
/// announces itself by UDP broadcast on NetManager.UDP_SEARCH_PORT for NetDiscoveryImpl_TNet.
/// </summary>
public class NetServerImpl_TNet : NetServerImpl
{
	private const float AnnouncePeriod = 1.0f;

	// the packets NetDiscoveryImpl_TNet listens for
	private const int DiscoveryMagic = 322420463;
	private const byte DiscoverAnnounce = 240;
	private const byte DiscoverRemove = 241;

	/// <summary>
	/// Pairs a TCP link with its player; playerUID stays 0 until the connection is accepted.
	/// </summary>
	private class Connection
	{
		public TcpProtocol tcp = new TcpProtocol();
		public int playerUID;
	}

	private TcpListener m_listener;
	private UdpProtocol m_udpSocket = new UdpProtocol();
	private List<Connection> m_connections = new List<Connection>();
	private float m_lastAnnounceTime;

	public override NetCommType CommType
	{
		get { return NetCommType.WiFi; }
	}

	public override bool Init()
	{
		// Falls back to loopback when there is no default local address.
		IPAddress address = NetUtilsTNet.DefaultLocalAddress ?? IPAddress.Loopback;

		try
		{
			m_listener = new TcpListener(address, NetManager.TCP_PORT);
			m_listener.Start();
		}
		catch (SocketException e)
		{
			m_listener = null;
			m_errorMessage = "Could not host a game at " + address + ": " + e.Message;
			return false;
		}

		// This is a static setting, so it applies to every UdpProtocol started after this point.
		UdpProtocol.defaultNetworkInterface = address;
		if (!m_udpSocket.Start(0))
		{
			// If UDP fails, the listener is stopped too, so a failed Init leaves nothing open.
			m_listener.Stop();
			m_listener = null;
			m_errorMessage = "Could not announce a game at " + address;
			return false;
		}

		m_gameCode = NetUtilsTNet.GenerateGameCode(address);
		// Starting at -AnnouncePeriod makes the first Update announce at once, since
		// realtimeSinceStartup is already at least -1 + 1 = 0.
		m_lastAnnounceTime = -AnnouncePeriod;

		return true;
	}

	public override void Shutdown()
	{
		if (m_listener == null)
		{
			return;
		}

		// the game's sockets close first: when the whole scene goes, the announce's managers may be gone already
		m_listener.Stop();
		m_listener = null;

		foreach (Connection connection in m_connections)
		{
			connection.tcp.Disconnect();
		}
		m_connections.Clear();

		// After the connections close, one remove packet is broadcast before the UDP socket stops.
		Announce(DiscoverRemove);
		m_udpSocket.Stop();
	}

	public override void Send(NetMessageType messageType, NetMessageRecipient recipients, object[] args)
	{
		// The packet is encoded once, and the same bytes go to every open connection.
		byte[] packet = NetUtils.WritePacket(messageType, args);

		foreach (Connection connection in m_connections)
		{
			connection.tcp.SendTcpPacket(packet);
		}
	}

	public override void OnConnectionAccepted(string protocolUserData, int playerUID)
	{
		// Matched by the endpoint's text; if nothing matches, no connection changes.
		Connection connection = m_connections.Find(c => c.tcp.tcpEndPoint.ToString() == protocolUserData);
		if (connection != null)
		{
			connection.playerUID = playerUID;
		}
	}

	private void Update()
	{
		if (m_listener == null)
		{
			return;
		}

		// Every pending socket is accepted in the same frame.
		while (m_listener != null && m_listener.Pending())
		{
			Connection connection = new Connection();
			connection.tcp.StartReceiving(m_listener.AcceptSocket());
			m_connections.Add(connection);
		}

		// The index advances only when the connection is kept, because RemoveAt moves the next
		// connection into slot i.
		for (int i = 0; i < m_connections.Count;)
		{
			Connection connection = m_connections[i];

			TNet.Buffer buffer;
			while (connection.tcp.ReceivePacket(out buffer))
			{
				// The bytes are copied out before Recycle hands the buffer back for reuse.
				byte[] data = buffer.ToArray();
				buffer.Recycle();

				if (DataReceived != null)
				{
					DataReceived(this, data);
				}
			}

			if (connection.tcp.isConnected)
			{
				++i;
			}
			else
			{
				m_connections.RemoveAt(i);

				// Connections that were never accepted are dropped without any event.
				if (connection.playerUID != 0 && PlayerDisconnected != null)
				{
					PlayerDisconnected(connection.playerUID);
				}
			}
		}

		// For example, with the last announce at 10.0 seconds, the next one goes out on the first
		// Update at 11.0 or later.
		if (Time.realtimeSinceStartup >= m_lastAnnounceTime + AnnouncePeriod)
		{
			Announce(DiscoverAnnounce);
			m_lastAnnounceTime = Time.realtimeSinceStartup;
		}
	}

	private void Announce(byte messageType)
	{
		Item avatar = NetManager.Instance.LocalPlayerAvatar;

		TNet.Buffer buffer = TNet.Buffer.Create();
		BinaryWriter writer = buffer.BeginWriting();
		// Layout: the type byte, the magic int, the host name, then the avatar name; the discovery
		// side must read them in this order.
		writer.Write(messageType);
		writer.Write(DiscoveryMagic);
		writer.Write(SaveGameManager.LocalPlayerName ?? string.Empty);
		writer.Write(avatar ? avatar.name : string.Empty);

		m_udpSocket.Broadcast(buffer, NetManager.UDP_SEARCH_PORT);
		buffer.Recycle();
	}

	private void OnDestroy()
	{
		Shutdown();
	}
} // NetServerImpl_TNet
