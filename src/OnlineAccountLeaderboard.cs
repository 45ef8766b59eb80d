/*
 * Serializable pairing of a mission id with its leaderboard id.
 */
using UnityEngine;

[System.Serializable]
public class OnlineAccountLeaderboard
{
    public string missionId;
    public string leaderboardId;
}
