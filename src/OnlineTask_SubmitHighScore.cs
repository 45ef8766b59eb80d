using System.Collections;

/// <summary>
/// Sends a mission's best score with the player's name and avatar. Score may be raised while the
/// task waits in the queue; on success the save game marks that score submitted and the cached
/// score lists are dropped.
/// </summary>
public class OnlineTask_SubmitHighScore : OnlineTask
{
	private Difficulty m_difficulty;
	private Hashtable m_extraData;

	public OnlineTask_SubmitHighScore(string missionId, int score, Difficulty difficulty, Hashtable extraData)
	{
		MissionId = missionId;
		Score = score;
		m_difficulty = difficulty;
		m_extraData = extraData;
	}

	public string MissionId { get; private set; }

	public int Score { get; set; }

	protected override void DoStart()
	{
		Hashtable body = new Hashtable();
		body["lb_id"] = MissionId;
		body["score"] = Score;
		body["difficulty"] = (int)m_difficulty;
		body["player_name"] = OnlineManager.Instance.PlayerName;
		body["player_avatar"] = OnlineManager.Instance.PlayerAvatar;
		if (m_extraData != null)
		{
			body["extra"] = m_extraData;
		}
		SendRequest("/scores/submit", body);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		SaveGameManager.SetHighScoreSubmitted(MissionId, Score);
		OnlineClient.Instance.ClearCacheUrl("/scores/list/", true);
		return OnlineClient.Result.OK;
	}
}
