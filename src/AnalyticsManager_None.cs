/*
 * Both DoSendEvent overloads are empty, so this manager discards every event.
 */
using UnityEngine;

public class AnalyticsManager_None : AnalyticsManager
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
