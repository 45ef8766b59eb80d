// Stand-in for Unity Analytics and Unity Ads: each analytics event is printed; no ad is ever ready.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine.Analytics
{
	/// <summary>
	/// Unity's AnalyticsResult also has failure values; this stub has only Ok, which every call
	/// returns.
	/// </summary>
	public enum AnalyticsResult
	{
		Ok = 0
	}

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			StringBuilder sb = new StringBuilder("Analytics event " + customEventName);
			if (eventData != null)
			{
				foreach (KeyValuePair<string, object> pair in eventData)
				{
					sb.Append(' ').Append(pair.Key).Append('=').Append(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
				}
			}
			Console.Out.WriteLine(sb.ToString());
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
		{
			Console.Out.WriteLine("Analytics transaction " + productId + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency);
			return AnalyticsResult.Ok;
		}
	}
}

namespace UnityEngine.Advertisements
{
	/// <summary>
	/// Unity's ShowResult also has Skipped (1), which this stub never gives.
	/// </summary>
	public enum ShowResult
	{
		Failed = 0,
		Finished = 2
	}

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback { get; set; }
	}

	public static class Advertisement
	{
		public static bool IsReady(string placementId) { return false; }

		public static void Show(string placementId, ShowOptions showOptions)
		{
			if (showOptions != null && showOptions.resultCallback != null)
			{
				showOptions.resultCallback(ShowResult.Failed);
			}
		}
	}
}
