/*
 * Base component for one discovery back end: Init reports whether it started, Shutdown stops it,
 * and the two events report servers appearing and disappearing to NetDiscovery.
 */
using System;
using TNet;
using UnityEngine;

public abstract class NetDiscoveryImpl : MonoBehaviour
{
	public Action<NetDiscoveryServer> ServerAdded;
	public Action<NetDiscoveryServer> ServerRemoved;

	public abstract bool Init();
	public abstract void Shutdown();

	protected NetDiscoveryImpl()
	{
	}

	/// <summary>
	/// Defaults to true, so NetDiscovery stops waiting on the next update unless a subclass
	/// overrides this.
	/// </summary>
	public virtual bool IsShutdownComplete { get { return true; } }
}
