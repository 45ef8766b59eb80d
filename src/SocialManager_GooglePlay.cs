/*
 * Google Play social manager settings: a client id and leaderboard id mappings; the behaviour
 * comes from SocialManager_None.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class LeaderboardMapping
{
	public string leaderboardId;
	public string googlePlayId;
}

public class SocialManager_GooglePlay : SocialManager_None
{

	public string clientId;
    public List<LeaderboardMapping> leaderboardMappings;

    public SocialManager_GooglePlay()
    {
	}
}
