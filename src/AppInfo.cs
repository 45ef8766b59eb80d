using UnityEngine;

/// <summary>
/// What the app bundle says about this build.
/// </summary>
public static class AppInfo
{
	public const int BuildVersionCode = 1;

	public static string Version
	{
		get { return Application.version; }
	}

	public static int VersionCode
	{
		get { return BuildVersionCode; }
	}

	public static string Build
	{
		get { return string.Format("{0}.{1}", Version, VersionCode); }
	}

	/// <summary>
	/// The store this build was made for, as the server and the ad networks name it.
	/// </summary>
	public static string StoreName
	{
		get { return "google"; }
	}
}
