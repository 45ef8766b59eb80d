using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Counts who refers to each bundle: a bundle is loaded from its first reference and let go at
/// its last. Inside a reference scope a bundle that loses its last reference stays until the
/// scope ends, so swapping one reference for another keeps what both share. The game's assets
/// ship with its scenes, so a referenced bundle is loaded at once.
/// </summary>
public class BundleManager : Singleton<BundleManager>
{
	private Dictionary<Bundle, List<object>> m_owners = new Dictionary<Bundle, List<object>>();
	private List<string> m_scopes = new List<string>();

	/// <summary>
	/// immediate loads the bundles now rather than in the background; the game's bundles always load at once.
	/// </summary>
	public void AddReference(IList<Bundle> bundles, object owner, bool immediate = false)
	{
		foreach (Bundle bundle in bundles)
		{
			List<object> owners;
			if (!m_owners.TryGetValue(bundle, out owners))
			{
				owners = new List<object>();
				m_owners[bundle] = owners;
			}
			if (!owners.Contains(owner))
			{
				owners.Add(owner);
			}
		}
	}

	/// <summary>
	/// immediate lets the bundles go now, even inside a scope.
	/// </summary>
	public void RemoveReference(IList<Bundle> bundles, object owner, bool immediate = false)
	{
		foreach (Bundle bundle in bundles)
		{
			List<object> owners;
			if (m_owners.TryGetValue(bundle, out owners))
			{
				owners.Remove(owner);
				if (owners.Count == 0 && (immediate || m_scopes.Count == 0))
				{
					m_owners.Remove(bundle);
				}
			}
		}
	}

	public bool IsLoaded(IList<Bundle> bundles)
	{
		foreach (Bundle bundle in bundles)
		{
			if (!m_owners.ContainsKey(bundle))
				return false;
		}
		return true;
	}

	/// <summary>
	/// Joins the loaded bundles' assets to the objects that show them. The game's scene objects hold
	/// their assets already, so there is nothing left to join.
	/// </summary>
	public void ForceLink(IList<Bundle> bundles)
	{
	}

	public void BeginReferenceScope(string scopeName)
	{
		m_scopes.Add(scopeName);
	}

	public void EndReferenceScope(string scopeName)
	{
		m_scopes.Remove(scopeName);
		if (m_scopes.Count > 0)
			return;

		List<Bundle> unreferenced = new List<Bundle>();
		foreach (KeyValuePair<Bundle, List<object>> entry in m_owners)
		{
			if (entry.Value.Count == 0)
			{
				unreferenced.Add(entry.Key);
			}
		}
		foreach (Bundle bundle in unreferenced)
		{
			m_owners.Remove(bundle);
		}
	}
}
