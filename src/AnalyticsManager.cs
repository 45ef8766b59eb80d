/*
 * Static calls forward events and transactions to the singleton instance and do nothing when there
 * is none. Subclasses override the protected Do methods to deliver them; by default a transaction
 * becomes a "transaction" event, and Start sends "app_start" with the build.
 */
using UnityEngine;

/// <summary>
/// Merger of analytics that combines events of all other analytics instances.
/// </summary>
public class AnalyticsManager : Singleton<AnalyticsManager>
{

    public AnalyticsManager ()
    {

    }
    
    public static void SendEvent (string eventName)
    {
        if (Instance)
        {
            Instance.DoSendEvent (eventName);
        }
    }

    public static void SendEvent (string eventName, params object[] keyValueParams)
    {
        if (Instance)
        {
            Instance.DoSendEvent (eventName, keyValueParams);
        }
    }
    
    public static void SendTransaction (string productId, string cost, string currency, string receipt = null, string signature = null)
    {
        if (Instance)
        {
            Instance.DoSendTransaction (productId, cost, currency, receipt, signature);
        }
    }

    /// <summary>
    /// Turns a value into a coarse label: with bucketSize 10, 37 gives "30" and 5 gives "&lt;10".
    /// Without an instance, or with bucketing off, the plain value string is returned.
    /// </summary>
    public static string GetBucketValue (float value, int bucketSize)
    {
        if (!Instance || !Instance.RequiresBucketing)
            return value.ToString ();

        // Zero and any negative value give "none".
        if (value <= float.Epsilon)
            return "none";

        if (value < bucketSize)
            return "<" + bucketSize;

        return (Mathf.FloorToInt(value / bucketSize) * bucketSize).ToString();
    }

    /// <summary>
    /// Subclasses return false to receive raw values.
    /// </summary>
    protected virtual bool RequiresBucketing { get { return true; } }

    protected virtual void DoSendEvent (string eventName)
    {
    }

    protected virtual void DoSendEvent (string eventName, params object[] keyValueParams)
    {
    }

    protected virtual void DoSendTransaction (string productId, string cost, string currency, string receipt, string signature)
    {
        DoSendEvent ("transaction", "id", productId, "cost", cost, "currency", currency);
    }

    // Unity Methods
    void Start ()
    {
        DoSendEvent ("app_start", "build", AppInfo.Build);
    }
}
