// Stand-in for MitaTra's MultipeerDiscovery (Apple's peer-to-peer discovery): not available here;
// starting it reports that as an error and no peer is ever found.
#pragma warning disable 0067 // events the plug-in would raise and this stand-in never does
using System;
using System.Collections;

namespace MitaTra
{
	public static class MultipeerDiscovery
	{
		public static event Action<string> Error;
		public static event Action<string, Hashtable> PeerFound;
		public static event Action<string> PeerLost;

		public static void Start()
		{
			if (Error != null)
				Error("not available");
		}

		public static void Stop() {}
	}
}
