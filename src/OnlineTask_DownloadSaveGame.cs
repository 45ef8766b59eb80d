using System.Collections;

/// <summary>
/// Downloads the player's save game from the server. When it belongs to another id than the
/// local save game, the task waits as the current task (HasIdConflict) until ResolveIdConflict
/// accepts the downloaded save in place of the local one.
/// </summary>
public class OnlineTask_DownloadSaveGame : OnlineTask
{
	private string m_localSaveGameId;

	public OnlineTask_DownloadSaveGame(string localSaveGameId)
	{
		m_localSaveGameId = localSaveGameId;
	}

	public override int Priority { get { return 2; } }

	// Null when the server has no save game for the player
	public SaveGame SaveGame { get; private set; }

	public bool HasIdConflict { get; private set; }

	// Set once the conflict is resolved: SaveGame replaces the local save game instead of being
	// merged with it
	public bool IsIdConflictResolved { get; private set; }

	/// <summary>
	/// Called every frame by the conflict screen; only the first call counts.
	/// </summary>
	public void ResolveIdConflict()
	{
		if (HasIdConflict)
		{
			HasIdConflict = false;
			IsIdConflictResolved = true;
			Complete(OnlineClient.Result.OK);
		}
	}

	protected override void DoStart()
	{
		SaveGame = null;
		HasIdConflict = false;
		IsIdConflictResolved = false;
		SendRequest("/savegame", null);
	}

	protected override OnlineClient.Result HandleResponse(Hashtable data)
	{
		string save = HashtableUtils.GetString(data, "save", string.Empty);
		if (string.IsNullOrEmpty(save))
		{
			return OnlineClient.Result.OK;
		}

		SaveGame saveGame = new SaveGame();
		if (!saveGame.Load(System.Convert.FromBase64String(save)))
		{
			return OnlineClient.Result.DataUnavailable;
		}
		SaveGame = saveGame;

		if (!string.IsNullOrEmpty(m_localSaveGameId) && !string.IsNullOrEmpty(saveGame.Id) && saveGame.Id != m_localSaveGameId)
		{
			HasIdConflict = true;
			return OnlineClient.Result.InProgress;
		}
		return OnlineClient.Result.OK;
	}
}
