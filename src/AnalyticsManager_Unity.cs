/*
 * Forwards events and purchases to Unity Analytics, turning the flat key/value parameter array
 * into a dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;

public class AnalyticsManager_Unity : AnalyticsManager 
{
	protected override bool RequiresBucketing { get { return false; } }

	#region implemented abstract members of AnalyticsManager

	protected override void DoSendEvent(string eventName)
	{
		Dictionary<string,object> parameters = new Dictionary<string, object>();
		Analytics.CustomEvent( eventName, parameters );
	}

	protected override void DoSendEvent(string eventName, params object[] keyValueParams)
	{
		Dictionary<string,object> parameters = new Dictionary<string, object>();
		// Each pair is read two at a time and stringified. A repeated key keeps its last value,
		// and an odd trailing element is dropped.
		for( int index = 0; index < keyValueParams.Length - 1; index += 2 )
		{
			parameters[keyValueParams[index].ToString()] = keyValueParams[index + 1].ToString();
		}
		Analytics.CustomEvent( eventName, parameters );
	}

	protected override void DoSendTransaction(string productId, string cost, string currency, string receipt, string signature)
	{
		base.DoSendTransaction(productId, cost, currency, receipt, signature);

		// TryParse leaves actualCost at 0 when cost does not parse (for example "abc"), so the
		// transaction is still sent, with zero cost.
		decimal actualCost = 0;
		decimal.TryParse( cost, out actualCost );
		Analytics.Transaction( productId, actualCost, currency, receipt, signature );
	}

	#endregion

}
