using System.Collections;

/// <summary>
/// Uploads the save game's bytes (as written to its file) as the player's save game on the server,
/// with the rank, stars and coins other devices are shown for this player (e.g. in a link conflict).
/// </summary>
public class OnlineTask_UploadSaveGame : OnlineTask
{
	private byte[] m_saveGameBytes;

	public OnlineTask_UploadSaveGame(byte[] saveGameBytes)
	{
		m_saveGameBytes = saveGameBytes;
	}

	protected override void DoStart()
	{
		Hashtable body = new Hashtable();
		body["save"] = System.Convert.ToBase64String(m_saveGameBytes);
		body["rank"] = RankManager.Instance ? RankManager.Instance.CurrentRank : 0;
		body["stars"] = ChallengeManager.Instance ? ChallengeManager.Instance.FinalisedStars : 0;
		body["coins"] = SaveGameManager.Coins;
		SendRequest("/savegame", body);
	}
}
