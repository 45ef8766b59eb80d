/*
 * Logs analytics events and their parameters to the Unity console while printLogs is set.
 */
using UnityEngine;

public class AnalyticsManager_Test : AnalyticsManager 
{
	public bool printLogs = true;

	#region implemented abstract members of AnalyticsManager

	protected override void DoSendEvent(string eventName)
	{
	}

	protected override void DoSendEvent(string eventName, params object[] keyValueParams)
	{
		if( printLogs )
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder("Analytics event: " + eventName);
			// Parameters are read as key, value pairs, and an odd trailing element is skipped; for
			// example, ("level", 3, "extra") logs only "level = 3".
			for( int index = 0; index < keyValueParams.Length - 1; index += 2 )
			{
				builder.AppendFormat( ", {0} = {1}", keyValueParams[index], keyValueParams[index + 1] );
			}
			Debug.Log( builder.ToString() );
		}
	}

	#endregion
}
