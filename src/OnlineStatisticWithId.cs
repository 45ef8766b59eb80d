using UnityEngine;

/// <summary>
/// Pairs a statistic component with its id in serialized settings.
/// </summary>
[System.Serializable]
public class OnlineStatisticWithId
{
	public string id;
	public OnlineStatistic statistic;
}
