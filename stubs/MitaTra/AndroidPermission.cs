// Stand-in for MitaTra's AndroidPermission (runtime permissions): a desktop grants every
// permission, so a request is answered with Granted at once.
#pragma warning disable 0067 // events the plug-in would raise and this stand-in never does
using System;

namespace MitaTra
{
	public static class AndroidPermission
	{
		public const string GET_ACCOUNTS = "android.permission.GET_ACCOUNTS";

		public static event Action<string> Granted;
		public static event Action<string> Denied;

		static AndroidPermission()
		{
			UnityEngine.EngineLoop.Resetting += () => { Granted = null; Denied = null; };
		}

		public static bool IsGranted(string permission)
		{
			return true;
		}

		public static void Request(string permission)
		{
			if (Granted != null)
				Granted(permission);
		}
	}
}
