// Stand-in for Prime31's Etcetera for Android (local notifications, sharing): prints what it would
// do. A scheduled notification gets the next id.
using UnityEngine;

namespace Prime31
{
	public class AndroidNotificationConfiguration
	{
		public long secondsFromNow;
		public string title;
		public string subtitle;
		public string tickerText;
		public string extraData;
		public string smallIcon;

		public AndroidNotificationConfiguration(long secondsFromNow, string title, string subtitle, string tickerText)
		{
			this.secondsFromNow = secondsFromNow;
			this.title = title;
			this.subtitle = subtitle;
			this.tickerText = tickerText;
		}
	}

	public static class EtceteraAndroid
	{
		static int s_lastId;

		public static int scheduleNotification(AndroidNotificationConfiguration config)
		{
			int id = ++s_lastId;
			Debug.Log(string.Format("[Etcetera] notification {0} in {1} s: \"{2}\" / \"{3}\" data {4}", id, config.secondsFromNow, config.title, config.subtitle, config.extraData));
			return id;
		}

		public static void cancelNotification(int notificationId)
		{
			Debug.Log("[Etcetera] cancel notification " + notificationId);
		}

		public static void cancelAllNotifications()
		{
			Debug.Log("[Etcetera] cancel all notifications");
		}

		public static void shareWithNativeShareIntent(string text, string subject, string chooserText, string fullPathToImage)
		{
			Debug.Log(string.Format("[Etcetera] share \"{0}\" / \"{1}\" ({2}) image {3}", subject, text, chooserText, fullPathToImage));
		}
	}
}
