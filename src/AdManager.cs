using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Generic interface to managing video ads.
/// </summary>
public abstract class AdManager : MonoBehaviour
{
    /// <summary>
    /// The key used to match online config queue entries and per-manager caps.
    /// </summary>
    public abstract string Id { get; }
    
    /// <summary>
    /// Views allowed before this manager rotates to the back of the queue; a session cap below 0
    /// means unlimited.
    /// </summary>
    int m_cycleCap = 1;
    int m_cycleViews;
    int m_sessionCap = -1;
    int m_sessionViews;

    static List<AdManager> s_instances = new List<AdManager> ();
    /// <summary>
    /// Queue order is the priority: the first manager able to serve a zone wins.
    /// </summary>
    static List<AdManager> s_queue = new List<AdManager> ();
    static bool s_isShowingAd;
    static string s_lastRequestedZoneId;
    static string s_lastShownZoneId;
    static AdManager s_lastShownInstance;
    static ShowAdFinishedDelegate s_videoCallback;
    static ShowOfferFinishedDelegate s_offerCallback;
    static bool s_cycle = true;
    // zones that are ignored, allows an auto shown ad to appear in some situation, but not others
    static List<string> s_ignoredZones = new List<string> ();
    static List<Reward> s_pendingRewards = new List<Reward> ();
    static List<Reward> s_claimedRewards = new List<Reward> ();

    public delegate void ShowAdFinishedDelegate (bool shown);
    public delegate void ShowOfferFinishedDelegate ();

    public static List<AdManager> Instances { get { return s_instances; } }
    public static bool IsShowingAd { get { return s_isShowingAd; } }

    /// <summary>
    /// Applies an online configuration for ads.
    /// </summary>
    public static void SetConfig (OnlineAdsConfig config)
    {
        // replace queue with ids that exist in instances
        if (config.Queue.Count > 0)
        {
            s_queue.Clear ();
            foreach(string id in config.Queue)
            {
                AdManager manager = s_instances.Find (i => i.Id == id);
                if (manager)
                {
                    s_queue.Add (manager);
                }
            }
        }

        // apply manager configs by id
        foreach (var pair in config.ManagerConfigDict)
        {
            AdManager manager = s_instances.Find (i => i.Id == pair.Key);
            if (manager)
            {
                // The cycle view count is not reset here, so a lower cap can trigger rotation on
                // the next view.
                manager.m_cycleCap = pair.Value.cycleCap;
                manager.m_sessionCap = pair.Value.sessionCap;
            }
        }

        s_cycle = config.Cycle;

        s_ignoredZones.Clear ();
        s_ignoredZones.AddRange (config.IgnoredZones);
    }

    /// <summary>
    /// Whether ads have earned rewards pending.
    /// </summary>
    public static bool HasPendingRewards ()
    {
        for (int i = 0; i < s_instances.Count; i++)
        {
            AdManager manager = s_instances [i];
            if (manager.HasRewards ())
            {
                return true;
            }
        }
        if (s_pendingRewards.Count > 0)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Get rewards to apply to the player from watching ads.
    /// </summary>
    public static List<Reward> GetRewards ()
    {
        s_claimedRewards.Clear ();
        // Offer rewards are claimed first, then each manager appends its own. The returned list is
        // reused and overwritten by the next call, so callers must copy it if they keep it.
        s_claimedRewards.AddRange (s_pendingRewards);
        s_pendingRewards.Clear ();

        for (int i = 0; i < s_instances.Count; i++)
        {
            AdManager manager = s_instances [i];
            manager.DoGetRewards (ref s_claimedRewards);
        }
        return s_claimedRewards;
    }

    /// <summary>
    /// Requests that an ad be cached for a zone.
    /// </summary>
    public static void CacheAd (string zoneId)
    {
        if (s_ignoredZones.Contains (zoneId))
            return;
        
        foreach (AdManager manager in s_queue)
        {
            manager.CacheAdForZone (zoneId);
        }
    }

    /// <summary>
    /// Called to test whether this ad manager can show an ad for a zone.
    /// Call this before ShowAd to log request analytic event.
    /// </summary>
    public static bool CanShowAd (string zoneId)
    {
        if (s_ignoredZones.Contains (zoneId))
            return false;

        AdManager manager = s_queue.Find (i => i.CanShowAdForZone (zoneId));
        // The request event fires only when the zone changes, so repeated polling of the same zone
        // logs once. ShowAd clears the zone so the next request logs again.
        if (zoneId != s_lastRequestedZoneId)
        {
            AnalyticsManager.SendEvent ("video_request", "zone", zoneId, "network", manager ? manager.GetType ().Name : "none");
            s_lastRequestedZoneId = zoneId;
            // Records the chosen manager for analytics even when it is null, but not while an ad
            // or offer plays, whose finish reports the manager showing it.
            if (!s_isShowingAd)
                s_lastShownInstance = manager;
        }
        return manager != null;
    }

    /// <summary>
    /// Called to request that an ad be shown.
    /// </summary>
    public static void ShowAd (string zoneId, ShowAdFinishedDelegate callback)
    {
        if (s_ignoredZones.Contains (zoneId))
        {
            if (callback != null)
            {
                callback (false);
            }
            return;
        }
        
        for (int i = 0; i < s_queue.Count; i++)
        {
            AdManager manager = s_queue [i];
            if (manager.CanShowAdForZone (zoneId))
            {
                // send ga event that a video has started
                AnalyticsManager.SendEvent ("video_start", "zone_id", zoneId, "source", manager.name);

                s_videoCallback = callback;
                s_isShowingAd = true;
                s_lastRequestedZoneId = null;
                s_lastShownZoneId = zoneId;
                s_lastShownInstance = manager;
                manager.m_sessionViews++;
                manager.m_cycleViews++;
                // The session cap removes the manager from the queue for the rest of the session.
                // Otherwise, once the cycle cap is reached, it moves to the back and its cycle
                // count starts again.
                if (manager.m_sessionCap >= 0 && manager.m_sessionViews >= manager.m_sessionCap)
                {
                    s_queue.RemoveAt (i);
                } else if (s_cycle && manager.m_cycleViews >= manager.m_cycleCap)
                {
                    s_queue.RemoveAt (i);
                    s_queue.Add (manager);
                    manager.m_cycleViews = 0;
                }
                // The queue is changed before showing, and the method returns at once, so removing
                // during the loop never skips an entry.
                manager.DoShowAdForZone (zoneId);
                return;
            }
        }
        if (callback != null)
        {
            callback (false);
        }
    }

    /// <summary>
    /// Called when an ad has completed.
    /// </summary>
    protected static void HandleShowAdFinished (bool shown)
    {
        s_isShowingAd = false;
        if (s_videoCallback != null)
        {
            AnalyticsManager.SendEvent ("video_complete", "zone_id", s_lastShownZoneId, "source", s_lastShownInstance.name, "shown", shown);
            ShowAdFinishedDelegate callback = s_videoCallback;
            s_videoCallback = null;
            callback (shown);
        }
    }

    /// <summary>
    /// Called to test whether this ad manager can show an offer for a zone.
    /// </summary>
    public static bool CanShowOffer (string zoneId)
    {
        // Offers do not count toward view caps and do not rotate the queue.
        return s_queue.Find (i => i.CanShowOfferForZone (zoneId)) != null;
    }

    /// <summary>
    /// Called to request that an offer be shown.
    /// </summary>
    public static void ShowOffer (string zoneId, ShowOfferFinishedDelegate callback)
    {
        for (int i = 0; i < s_queue.Count; i++)
        {
            AdManager manager = s_queue [i];
            if (manager.CanShowOfferForZone (zoneId))
            {
                // send ga event that offer has started
                AnalyticsManager.SendEvent ("offer_show", "zone_id", zoneId, "source", manager.name);

                s_offerCallback = callback;
                s_isShowingAd = true;
                s_lastShownZoneId = zoneId;
                s_lastShownInstance = manager;
                manager.DoShowOfferForZone (zoneId);
                return;
            }
        }
        if (callback != null)
        {
            callback ();
        }
    }

    /// <summary>
    /// Called when an offer has completed.
    /// </summary>
    protected static void HandleShowOfferFinished ()
    {
        s_isShowingAd = false;
        if (s_offerCallback != null)
        {
            AnalyticsManager.SendEvent ("offer_finish", "zone_id", s_lastShownZoneId, "source", s_lastShownInstance.name);
            ShowOfferFinishedDelegate callback = s_offerCallback;
            s_offerCallback = null;
            callback ();
        }
    }
    
    // Offer Reward Methods
    protected void HandleOfferRewardReceived (string rewardName, int rewardAmount)
    {
        Reward rewardData = GiftManager.Instance.FindReward (rewardName, rewardAmount);

        // Rewards that GiftManager does not recognise are dropped.
        if (rewardData == null)
        {
            return;
        }

        s_pendingRewards.Add (rewardData);
    }

    protected virtual void CacheAdForZone (string zoneId)
    {
    }

    protected virtual bool CanShowAdForZone (string zoneId)
    {
        return false;
    }

    protected virtual void DoShowAdForZone (string zoneId)
    {
    }

    protected virtual bool CanShowOfferForZone (string zoneId)
    {
        return false;
    }

    protected virtual void DoShowOfferForZone (string zoneId)
    {
    }

    protected virtual bool HasRewards ()
    {
        return false;
    }

    protected virtual void DoGetRewards (ref List<Reward> rewards)
    {
    }

    protected virtual void Awake ()
    {
        // Every instance joins the queue in Awake order until a config replaces the queue.
        s_instances.Add (this);
        s_queue.Add (this);
    }

    [System.Diagnostics.Conditional("LOCAL_DEBUG")]
    protected void LocalLog (string format, params object[] args)
    {
    }

    [System.Diagnostics.Conditional("LOCAL_DEBUG")]
    protected static void StaticLocalLog (string format, params object[] args)
    {
    }
}
