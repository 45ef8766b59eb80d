/*
 * Holds Countly connection and queue settings as inspector fields, while inheriting event sending
 * unchanged from AnalyticsManager_None.
 */
using UnityEngine;

public class AnalyticsManager_Countly : AnalyticsManager_None
{
	public string appKey;
	public string appHost = "https://cloud.count.ly";
	public float updateInterval = 60f;
	public int eventSendThreshold = 10;
	public int queueLimit = 1024;
	public bool queueUsesStorage = true;
}
