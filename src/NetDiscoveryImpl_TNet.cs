/*
 * Finds LAN servers by listening on NetManager.UDP_SEARCH_PORT with a TNet UdpProtocol. Each
 * Update drains up to 100 packets and parses announce and remove messages. It keeps one entry per
 * sender IP address and drops entries not heard from for 10 seconds. A WiFi multicast lock is held
 * while running and is released while the app is paused.
 */
#define LOCAL_DEBUG

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using TNet;
using UnityEngine;

public class NetDiscoveryImpl_TNet : NetDiscoveryImpl
{
	/// <summary>
	/// Seconds since the last announce after which a server counts as gone.
	/// </summary>
	private const float DiscoveryTimeout = 10.0f;

	private const int DiscoveryMagic = 322420463;
	/// <summary>
	/// Message type bytes compared against the first byte of each packet.
	/// </summary>
	private const byte DiscoverAnnounce = 240;
	private const byte DiscoverRemove = 241;

	private System.Collections.Generic.List<NetDiscoveryServer> m_servers = new System.Collections.Generic.List<NetDiscoveryServer>();
	private UdpProtocol m_udpSocket = new UdpProtocol();

	public NetDiscoveryImpl_TNet()
	{

	}

	public override bool Init()
	{
		m_servers.Clear();

		// Binds to the default local address when one is known, otherwise to any interface.
		UdpProtocol.defaultNetworkInterface = NetUtilsTNet.DefaultLocalAddress ?? IPAddress.Any;

		// start udp server for discovery
		bool success = false;
		try
		{
			// A socket exception or a false result both make Init fail, so NetDiscovery destroys
			// this back end.
			success = m_udpSocket.Start(NetManager.UDP_SEARCH_PORT);
		}
		catch (SocketException)
		{
		}
		catch (Exception)
		{
		}

		if (!success)
		{
			return false;
		}

		LocalLog("[NetDiscovery:TNet] Starting wifi discovery; my IP: " + NetUtilsTNet.DefaultLocalAddress);

		// Taken only after the socket started, so a failed Init never holds the lock.
		WiFiUtils.AcquireMulticastLock();

		return true;
	}

	public override void Shutdown()
	{
		LocalLog("[NetDiscovery:TNet] Stopping wifi discovery");

		WiFiUtils.ReleaseMulticastLock();

		m_udpSocket.Stop();
	}

	private void OnApplicationPause(bool paused)
	{
		// disable multicast lock when suspended
		if (paused)
		{
			WiFiUtils.ReleaseMulticastLock();
		}
		// but re-enable if you're reloading the app later
		else
		{
			WiFiUtils.AcquireMulticastLock();
		}
	}

	private void OnApplicationQuit()
	{
		// Stop is also called from OnDestroy, so the socket is stopped whichever event comes
		// first.
		m_udpSocket.Stop();
	}

	private void OnDestroy()
	{
		m_udpSocket.Stop();
	}

	private void Update()
	{
		ProcessPackets(m_udpSocket);

		// look for any servers that haven't responded recently and treat that as a disconnect
		float realtimeNow = Time.realtimeSinceStartup;
		// The index only advances when nothing was removed, so RemoveAt does not skip the next
		// entry. Example: LastSeenTime 5.0 expires once realtime passes 15.0.
		for (int i = 0; i < m_servers.Count;)
		{
			NetDiscoveryServer server = m_servers[i];

			if (realtimeNow > (server.LastSeenTime + DiscoveryTimeout))
			{
				LocalLog("[NetDiscovery:TNet] Server timed out: {0}", server.Address);
				m_servers.RemoveAt(i);
				ServerRemoved(server);
			}
			else
			{
				++i;
			}
		}
	}

	private void ProcessPackets(UdpProtocol udpSocket)
	{
		IPEndPoint ip;
		int processedCount = 0;
		// Caps the work per frame; the counter is incremented before ReceivePacket, so at most 100
		// packets are taken per Update and the rest wait for later frames.
		const int PACKET_LIMIT = 100;

		TNet.Buffer buffer;

		while (udpSocket != null && (++processedCount) <= PACKET_LIMIT && udpSocket.ReceivePacket(out buffer, out ip))
		{
			// Five bytes is the fixed header: one type byte plus a 32-bit magic value.
			if (buffer.size >= 5)
			{
				// A packet that throws while reading, for example one with truncated strings, is
				// dropped here and the loop goes on to Recycle and the next packet.
				try
				{
					var reader = buffer.BeginReading();

					byte messageType = reader.ReadByte();
					int packetHash = reader.ReadInt32();
					if (packetHash == DiscoveryMagic)
					{
						switch (messageType)
						{
							case DiscoverAnnounce:
							{
								string serverName = reader.ReadString();
								string avatarName = reader.ReadString();

								LocalLog("[NetDiscovery:TNet] Found server: {0} at {1}", serverName, ip.Address.ToString());

								// Entries are keyed by sender IP, so repeat announces refresh the
								// names and LastSeenTime without raising ServerAdded again.
								NetDiscoveryServer server = m_servers.Find(s => s.Address == ip.Address.ToString());
								if (server == null)
								{
									server = new NetDiscoveryServer();

									server.CommType = NetCommType.WiFi;
									server.Address = ip.Address.ToString();
									server.ServerName = serverName;
									server.AvatarName = avatarName;
									server.GameCode = NetUtilsTNet.GenerateGameCode(ip.Address);
									server.LastSeenTime = Time.realtimeSinceStartup;

									m_servers.Add(server);

									ServerAdded(server);
								}
								else
								{
									server.ServerName = serverName;
									server.AvatarName = avatarName;
									server.LastSeenTime = Time.realtimeSinceStartup;
								}

								break;
							}

							case DiscoverRemove:
							{
								NetDiscoveryServer server = m_servers.Find(s => s.Address == ip.Address.ToString());
								if (server != null)
								{
									LocalLog("[NetDiscovery:TNet] Server shut down: {0} at {1}", server.ServerName, server.Address);

									m_servers.Remove(server);
									ServerRemoved(server);
								}
								else
								{
									LocalLog("[NetDiscovery:TNet] Received shutdown message from unknown server: {0}", ip.ToString());
								}

								break;
							}
						}
					}
					else
					{
						LocalLog("[NetDiscovery:TNet] Ignoring packet from {0} that did not contain discovery magic", ip.Address.ToString());
					}
				}
				catch (Exception)
				{
				}
			}
			else
			{
				LocalLog("[NetDiscovery:TNet] Ignoring packet that was too small ({0}) from {1}", buffer.size, ip.Address.ToString());
			}

			// Runs for every received buffer, whether it was parsed, ignored or threw.
			buffer.Recycle();
		}
	}

	[Conditional("LOCAL_DEBUG")]
	private static void LocalLog(string format, params object[] args)
	{
	}
}
