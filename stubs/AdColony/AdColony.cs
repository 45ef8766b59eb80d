// Stand-in for the AdColony SDK (video ads): no ad is ever ready; a show request finishes at once
// as not shown.
using UnityEngine;

public static class AdColony
{
	public delegate void VideoFinishedDelegate(bool adShown);

	public static VideoFinishedDelegate OnVideoFinished;

	public static void Configure(string appVersion, string appId, params string[] zoneIds)
	{
		Debug.Log(string.Format("[AdColony] configured app {0} ({1}) with {2} zones", appId, appVersion, zoneIds.Length));
	}

	public static bool IsVideoAvailable(string zoneId)
	{
		return false;
	}

	public static void ShowVideoAd(string zoneId)
	{
		if (OnVideoFinished != null)
			OnVideoFinished(false);
	}
}
