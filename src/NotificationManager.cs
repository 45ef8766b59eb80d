/*
 * Static entry points forward local-notification requests to the single platform-specific subclass
 * instance, or pass an error message to LocalLogError when no instance exists. The class also
 * keeps a static queue of deep links shared by all callers. When the app regains focus,
 * OnApplicationFocus opens a short acceptance window and then asks the subclass to check for
 * notifications. During that window, ProcessExtraData turns a payload's "url" into a DeepLink and
 * queues it. OpenNextDeepLink later drains the queue from the front and opens the first link that
 * can open.
 */
using System.Diagnostics;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Debug = UnityEngine.Debug;

public abstract class NotificationManager : Singleton<NotificationManager>
{
    //  OneSignal calls OnApplicationFocus before deep link is delivered and deep link will never be cleared, so this is workaround for CheckForNotification won't be called on open from notification
    const float CheckForNotificationsDuration = 5f;
    /// <summary>
    /// Realtime-since-startup deadline for accepting notification URLs; it starts at zero, so no
    /// URL is accepted before the first focus.
    /// </summary>
    private float m_checkForNotificationsEndTime;
    
    /// <summary>
    /// First-in, first-out queue; ProcessExtraData never adds a URL that is already queued.
    /// </summary>
    private static List<DeepLink> s_deepLinks = new List<DeepLink>();
    /// <summary>
    /// URL of the most recently queued link; it blocks that same URL from being queued again even
    /// after it has left the queue.
    /// </summary>
    private static string s_lastOpenedDeepLinkUrl;
    
    protected NotificationManager()
    {
    }

    public static void ScheduleLocalNotification(string key, long secondsFromNow, string title, string subtitle,
        string icon, Hashtable data)
    {
        if (Instance != null)
            Instance.DoScheduleLocalNotification(key, secondsFromNow, title, subtitle, icon, data);
        else
            LocalLogError("No instance for ScheduleLocalNotification");
    }

    public static void ClearLocalNotification(string key)
    {
        if (Instance != null)
            Instance.DoClearLocalNotification(key);
        else
            LocalLogError("No instance for ClearLocalNotification");
    }

    public static void ClearAllLocalNotifications()
    {
        if (Instance != null)
            Instance.DoClearAllLocalNotifications();
        else
            LocalLogError("No instance for ClearAllLocalNotifications");
    }

    public static bool CanOpenDeepLink()
    {
        // Only inspects the queue; it removes nothing.
        return s_deepLinks.Find(d => d.CanOpen) != null;
    }

    public static bool OpenNextDeepLink()
    {
        // While screens are blocked, the queue is left untouched and false is returned.
        if (!GUIScreenManager.IsBlocked)
        {
            while (s_deepLinks.Count > 0)
            {
                DeepLink link = s_deepLinks[0];
                // Each link is removed before it is checked, so links that cannot open are
                // dropped, not retried: with [A cannot open, B can], A is discarded and B opens.
                s_deepLinks.RemoveAt(0);

                if (link.CanOpen)
                {
                    AnalyticsManager.SendEvent("open_deep_link", "type", link.GetType().Name);
                    link.Open();
                    return true;
                }
            }
        }

        return false;
    }

    public static void ClearDeepLinks()
    {
        s_deepLinks.Clear();
    }

    protected abstract void DoScheduleLocalNotification(string key, long secondsFromNow, string title, string subtitle,
        string icon, Hashtable data);

    protected abstract void DoClearLocalNotification(string key);

    protected abstract void DoClearAllLocalNotifications();


    public static void AppendDeviceData(Hashtable data)
    {
        if (Instance != null)
            Instance.DoAppendDeviceData(data);
    }

    protected virtual void DoAppendDeviceData(Hashtable data)
    {
    }

    protected virtual void DoCheckForNotifications()
    {
    }

    protected void ProcessExtraData(Hashtable data)
    {
          // Many problems with string comparisons, firstly issue with strings comparison on iOS
          // Https://stackoverflow.com/questions/5622404/comparing-strings-in-c-sharp-gives-false-when-should-be-true
          // Additional issue with string comparison with null value
          // https://stackoverflow.com/questions/8718841/c-sharp-string-comparison-with-null

        string url = HashtableUtils.GetString(data, "url", string.Empty);


        // Only within five seconds of regaining focus: focus at 10s accepts URLs until 15s. A
        // missing "url" arrives here as an empty string.
        if (Time.realtimeSinceStartup < m_checkForNotificationsEndTime)
        {
            if (url != s_lastOpenedDeepLinkUrl)
            {
                if (s_deepLinks.Find(d => d.Url == url) == null)
                {
                    DeepLink link = DeepLink.CreateFromUrl(url);
                    if (link != null)
                    {
                        if (link.IsValid)
                        {
                            // Recorded only for a valid link, using the link's own Url.
                            s_lastOpenedDeepLinkUrl = link.Url;
                            s_deepLinks.Add(link);
                        }
                    }
                }
            }
        }
    }

    void OnApplicationFocus(bool focused)
    {
        if (focused)
        {
            // The window is set before the check so that payloads delivered during the check pass
            // the time test.
            m_checkForNotificationsEndTime = Time.realtimeSinceStartup + CheckForNotificationsDuration;
            DoCheckForNotifications();
        }
    }

    /// <summary>
    /// Calls are compiled out unless LOCAL_DEBUG is defined.
    /// </summary>
    [Conditional("LOCAL_DEBUG")]
    protected static void LocalLog(string format, params object[] args)
    {
    }

    protected static void LocalLogError(string format, params object[] args)
    {
    }
}
