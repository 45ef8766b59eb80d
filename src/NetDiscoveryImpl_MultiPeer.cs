/*
 * Turns MultipeerDiscovery peer events into NetDiscoveryServer entries of Multipeer type. It keeps
 * its own list so a lost peer ID can be mapped back to the same object that was reported as added.
 * Init subscribes and starts the service, and Shutdown unsubscribes before stopping it.
 */
#define LOCAL_DEBUG

using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;

public class NetDiscoveryImpl_MultiPeer : NetDiscoveryImpl
{
	/// <summary>
	/// Holds the same instances passed to ServerAdded, so ServerRemoved can hand NetDiscovery the
	/// exact object to remove.
	/// </summary>
	List<NetDiscoveryServer> m_servers = new List<NetDiscoveryServer>();

	public NetDiscoveryImpl_MultiPeer()
	{
	}

	public override bool Init()
	{
		LocalLog("[NetDiscovery:Multipeer] Init");

		m_servers.Clear();

		MitaTra.MultipeerDiscovery.Error += OnError;
		MitaTra.MultipeerDiscovery.PeerFound += OnPeerFound;
		MitaTra.MultipeerDiscovery.PeerLost += OnPeerLost;

		MitaTra.MultipeerDiscovery.Start();

		// Always reports success; start-up errors arrive later through OnError, which only logs
		// them.
		return true;
	}

	public override void Shutdown()
	{
		LocalLog("[NetDiscovery:Multipeer] Shutdown");

		MitaTra.MultipeerDiscovery.Error -= OnError;
		MitaTra.MultipeerDiscovery.PeerFound -= OnPeerFound;
		MitaTra.MultipeerDiscovery.PeerLost -= OnPeerLost;

		MitaTra.MultipeerDiscovery.Stop();
	}

	private void OnError(string error)
	{
		LocalLog("[NetDiscovery:Multipeer] OnClientError: " + error);
	}

	/// <summary>
	/// Name and avatar fall back to empty strings when info lacks those keys. Each call appends a
	/// new entry and raises ServerAdded.
	/// </summary>
	private void OnPeerFound(string peer, Hashtable info)
	{
		LocalLog("[NetDiscovery:Multipeer] OnPeerFound: {0}, {1}, {2}", peer, HashtableUtils.GetString(info, "name", string.Empty), HashtableUtils.GetString(info, "avatar", string.Empty));

		NetDiscoveryServer server = new NetDiscoveryServer()
		{
			CommType = NetCommType.Multipeer,
			Address = peer,
			ServerName = HashtableUtils.GetString(info, "name", string.Empty),
			AvatarName = HashtableUtils.GetString(info, "avatar", string.Empty),
			LastSeenTime = Time.realtimeSinceStartup
		};

		m_servers.Add(server);

		ServerAdded(server);
	}

	private void OnPeerLost(string peerID)
	{
		LocalLog("[NetDiscovery:Multipeer] OnPeerLost: {0}", peerID);

		// The peer string stored as Address is the key; an unknown ID is ignored without raising
		// ServerRemoved.
		var server = m_servers.Find(s => s.Address == peerID);
		if (server == null)
		{
			return;
		}

		m_servers.Remove(server);
		ServerRemoved(server);
	}

	/// <summary>
	/// Calls to this method are compiled in only while LOCAL_DEBUG is defined, which the #define at
	/// the top of the file does.
	/// </summary>
	[Conditional("LOCAL_DEBUG")]
	private static void LocalLog(string format, params object[] args)
	{
	}
}
