using UnityEngine;
using System.Collections;

/// <summary>
/// Sends this device's details (language, version, store, model and what the notification manager
/// adds, e.g. its push id) to the server.
/// </summary>
public class OnlineTask_UpdateDevice : OnlineTask
{
	protected override void DoStart()
	{
		Hashtable body = new Hashtable();
		body["language"] = I2.Loc.LocalizationManager.CurrentLanguageCode;
		body["version"] = AppInfo.Version;
		body["store"] = AppInfo.StoreName;
		body["device_model"] = SystemInfo.deviceModel;
		body["device_os"] = SystemInfo.operatingSystem;
		NotificationManager.AppendDeviceData(body);
		SendRequest("/device", body);
	}
}
