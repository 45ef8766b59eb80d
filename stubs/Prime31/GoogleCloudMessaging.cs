// Stand-in for Prime31's Google Cloud Messaging plug-in (push notifications): registering succeeds
// on the next frame with a registration id made from the sender id and this device's data folder;
// no push ever arrives. A check for notifications finds the one the app was brought to the front
// from (Prime31StandIn.OpenedNotification), once, and reports it on the next frame.
#pragma warning disable 0067 // events the plug-in would raise and this stand-in never does
using System;
using System.Collections.Generic;
using P31;
using UnityEngine;

namespace Prime31
{
	public static class GoogleCloudMessagingManager
	{
		public static event Action<Dictionary<string, object>> notificationReceivedEvent;
		public static event Action<string> registrationSucceededEvent;
		public static event Action<string> registrationFailedEvent;
		public static event Action unregistrationSucceededEvent;
		public static event Action<string> unregistrationFailedEvent;

		internal static void RaiseRegistrationSucceeded(string registrationId) { if (registrationSucceededEvent != null) registrationSucceededEvent(registrationId); }
		internal static void RaiseNotificationReceived(Dictionary<string, object> data) { if (notificationReceivedEvent != null) notificationReceivedEvent(data); }
	}

	public static class GoogleCloudMessaging
	{
		public static void register(string gcmSenderId)
		{
			string registrationId = Prime31StandIn.LocalId("gcm-", gcmSenderId + "|" + Application.persistentDataPath);
			Debug.Log("[GCM] registered as " + registrationId);
			Prime31StandIn.Post(() => GoogleCloudMessagingManager.RaiseRegistrationSucceeded(registrationId));
		}

		public static void checkForNotifications()
		{
			Dictionary<string, object> data = Prime31StandIn.OpenedNotification;
			Prime31StandIn.OpenedNotification = null;
			if (data != null)
			{
				Debug.Log("[GCM] opened from a notification: " + string.Join(", ", data));
				Prime31StandIn.Post(() => GoogleCloudMessagingManager.RaiseNotificationReceived(data));
			}
		}
	}
}
