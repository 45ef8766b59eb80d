/*
 * Both DoSendEvent overloads are empty, so this manager discards the events it receives.
 */
using UnityEngine;

public class AnalyticsManager_Apsalar : AnalyticsManager 
{
	#region AnalyticsManager implementation

	protected override void DoSendEvent(string eventName)
	{
	}

	protected override void DoSendEvent(string eventName, params object[] keyValueParams)
	{
	}
	#endregion
}
