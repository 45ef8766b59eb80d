using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's save game: kept in a file under the persistent data folder, loaded on first use
/// (and again when a scene's manager wakes), and synchronised with the copy on the game server.
/// The statics are the game's way in to it.
/// </summary>
public class SaveGameManager : Singleton<SaveGameManager>
{
	public const string FileName = "savegame.dat";
	public const string AvatarItemSetName = "avatar";

	private const string PlayerNameKey = "online_player_name";
	private const string PlayerAvatarKey = "online_player_avatar";

	private static SaveGame s_saveGame;
	private static FileManager_Local s_fileManager = new FileManager_Local();
	private static bool s_forceUpload;

	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	public static SaveGame Current
	{
		get
		{
			if (s_saveGame == null)
			{
				Load();
			}
			return s_saveGame;
		}
	}

	public static string FilePath
	{
		get { return s_fileManager.GetFilePath(FileName); }
	}

	public static bool IsInstantiated
	{
		get { return Instance != null; }
	}

	public static int Coins									{ get { return Current.Coins; } }
	public static List<SaveGameFriend> Friends				{ get { return Current.Friends; } }
	public static List<string> RecentPlayerNames			{ get { return Current.RecentPlayerNames; } }
	public static List<string> ViewedNewsItemIds			{ get { return Current.ViewedNewsItemIds; } }

	public static string DefaultPlayerName
	{
		get { return "Player"; }
	}

	/// <summary>
	/// The name the player chose, or the default name. Set through the online manager when there
	/// is one, so the online player gets it too.
	/// </summary>
	public static string LocalPlayerName
	{
		get
		{
			string playerName = Current.GetString(PlayerNameKey);
			return string.IsNullOrEmpty(playerName) ? DefaultPlayerName : playerName;
		}
		set
		{
			if (OnlineManager.Instance)
			{
				OnlineManager.Instance.PlayerName = value;
			}
			else
			{
				Current.SetString(PlayerNameKey, value);
			}
		}
	}

	/// <summary>
	/// The avatar item the player chose, or the avatar set's default. Setting it also equips it.
	/// </summary>
	public static Item LocalPlayerAvatar
	{
		get
		{
			Item avatar = ItemManager.Instance.GetItem(AvatarItemSetName, Current.GetString(PlayerAvatarKey));
			return (avatar != null) ? avatar : ItemManager.Instance.GetItemSet(AvatarItemSetName).DefaultItem;
		}
		set
		{
			ItemManager.Instance.GetItemSet(AvatarItemSetName).EquipItem(value.name);
			if (OnlineManager.Instance)
			{
				OnlineManager.Instance.PlayerAvatar = value.name;
			}
			else
			{
				Current.SetString(PlayerAvatarKey, value.name);
			}
		}
	}

	//-------------------------------------------------------------------------
	// Load, save and synchronise
	//-------------------------------------------------------------------------
	/// <summary>
	/// Reads the save file; with none (or one that can't be read) the save game starts empty.
	/// </summary>
	public static void Load()
	{
		s_saveGame = new SaveGame();
		s_saveGame.Load(FilePath);
	}

	/// <summary>
	/// Writes the save file when anything has changed since it was last written.
	/// </summary>
	public static void Save()
	{
		Current.Save(FilePath);
	}

	/// <summary>
	/// Saves, and when logged in fetches the server's copy: it is merged with this one (or, once
	/// an id conflict is resolved, replaces it), saved, and sent back when it differs from what
	/// the server had, or when forced.
	/// </summary>
	public static void Synchronise(bool force)
	{
		s_forceUpload |= force;

		OnlineManager onlineManager = OnlineManager.Instance;
		if (!onlineManager || !onlineManager.IsLoggedIn)
		{
			Save();
			return;
		}

		if (onlineManager.FindTask<OnlineTask_DownloadSaveGame>() == null)
		{
			onlineManager.AddTask(new OnlineTask_DownloadSaveGame(Current.Id), OnDownloadSaveGameTaskFinished);
		}
	}

	private static void OnDownloadSaveGameTaskFinished(OnlineTask task)
	{
		if (task.LastResult != OnlineClient.Result.OK)
		{
			Save();
			return;
		}

		OnlineTask_DownloadSaveGame downloadTask = (OnlineTask_DownloadSaveGame)task;
		SaveGame saveGame = downloadTask.SaveGame;
		bool upload = s_forceUpload;
		s_forceUpload = false;

		if (saveGame == null)
		{
			// Nothing on the server yet
			saveGame = Current;
			upload = true;
		}
		else if (!downloadTask.IsIdConflictResolved)
		{
			saveGame.ApplyLocalChanges(Current);
		}

		// A reward given on either copy (its transaction is in the merged save) is no longer pending
		foreach (SaveGamePendingReward pendingReward in saveGame.GetPendingRewards().ToArray())
		{
			if (saveGame.HasTransaction(pendingReward.transactionId))
			{
				saveGame.RemovePendingReward(pendingReward.transactionId);
			}
		}

		if (OnlineManager.Instance.Player != null)
		{
			saveGame.SetId(OnlineManager.Instance.Player.id);
		}

		upload |= saveGame.IsModified;
		s_saveGame = saveGame;
		// The rank is rebuilt from the save game now current (another player's after an id conflict)
		if (RankManager.Instance)
		{
			RankManager.Instance.Load();
		}

		// Always written, so the file holds what came from the server
		saveGame.AddExternalModification();
		if (saveGame.Save(FilePath) && upload)
		{
			OnlineManager.Instance.AddTask(new OnlineTask_UploadSaveGame(saveGame.CompressedBytes));
		}
	}

	private void OnLoggedIn()
	{
		Synchronise(false);
	}

	//-------------------------------------------------------------------------
	// Properties and strings
	//-------------------------------------------------------------------------
	public static int GetProperty(string key)								{ return Current.GetProperty(key); }
	public static void SetProperty(string key, int value)					{ Current.SetProperty(key, value); }

	public static string GetString(string key)								{ return Current.GetString(key); }
	public static void SetString(string key, string value)					{ Current.SetString(key, value); }

	// Profile strings are the save game's strings
	public static string GetProfileString(string key)						{ return Current.GetString(key); }
	public static void SetProfileString(string key, string value)			{ Current.SetString(key, value); }

	//-------------------------------------------------------------------------
	// Coins, items and challenges
	//-------------------------------------------------------------------------
	public static void AddCoins(int coins, string transactionId = "")		{ Current.AddCoins(coins, transactionId); }
	public static bool HasTransaction(string transactionId)					{ return Current.HasTransaction(transactionId); }
	public static string GenerateUniqueTransactionId(string prefix = "")	{ return Current.GenerateUniqueTransactionId(prefix); }

	public static void BuyItem(int coinCost, string itemName, int itemCount, string transactionId = "")
	{
		Current.BuyItem(coinCost, itemName, itemCount, transactionId);
	}

	public static void ConsumeItem(string itemName, int itemCount)			{ Current.ConsumeItem(itemName, itemCount); }
	public static SaveGameItem GetItem(string itemName)						{ return Current.GetItem(itemName); }

	public static int GetChallengeValue(string challengeName)				{ return Current.GetChallengeValue(challengeName); }
	public static void SetChallengeValue(string challengeName, int value)	{ Current.SetChallengeValue(challengeName, value); }
	public static bool GetChallengeIsFinalised(string challengeName)		{ return Current.GetChallengeIsFinalised(challengeName); }
	public static void SetChallengeIsFinalised(string challengeName, bool isFinalised) { Current.SetChallengeIsFinalised(challengeName, isFinalised); }

	//-------------------------------------------------------------------------
	// Missions, leaderboards, medals and starting mounts
	//-------------------------------------------------------------------------
	public static SaveGameMission CreateMission(string missionId, LeaderboardUnits units, LeaderboardSorting sorting)
	{
		return Current.CreateMission(missionId, units, sorting);
	}

	public static SaveGameLeaderboard GetLeaderboard(string missionId)		{ return Current.GetLeaderboard(missionId); }
	public static bool AddLeaderboardEntry(string missionId, SaveGameLeaderboardEntry entry) { return Current.AddLeaderboardEntry(missionId, entry); }
	public static void SetHighScoreSubmitted(string missionId, int score)	{ Current.SetHighScoreSubmitted(missionId, score); }

	public static void SetMissionRatingSubmitted(string missionId, int rating) { Current.SetMissionRatingSubmitted(missionId, rating); }

	public static void UpdateBestDistance(string missionId, int distance)	{ Current.UpdateBestDistance(missionId, distance); }

	public static SaveGameMedal CreateMedal(string missionId, string medalId) { return Current.CreateMedal(missionId, medalId); }
	public static bool GetMedalIsFinalised(string missionId, string medalId) { return Current.GetMedalIsFinalised(missionId, medalId); }
	public static void SetMedalIsFinalised(string missionId, string medalId, bool isFinalised) { Current.SetMedalIsFinalised(missionId, medalId, isFinalised); }

	public static bool GetStartingMountIsFinalised(string missionId, string startingMountId) { return Current.GetStartingMountIsFinalised(missionId, startingMountId); }
	public static void SetStartingMountIsFinalised(string missionId, string startingMountId, bool isFinalised) { Current.SetStartingMountIsFinalised(missionId, startingMountId, isFinalised); }

	//-------------------------------------------------------------------------
	// Friends, names, news and pending rewards
	//-------------------------------------------------------------------------
	public static void AddFriend(string playerId, string playerName)		{ Current.AddFriend(playerId, playerName); }
	public static void RemoveFriend(string playerId)						{ Current.RemoveFriend(playerId); }
	/// <summary>
	/// An empty name is not listed: it stands for the default name.
	/// </summary>
	public static void AddRecentPlayerName(string playerName)
	{
		if (!string.IsNullOrEmpty(playerName))
		{
			Current.AddRecentPlayerName(playerName);
		}
	}
	public static void MarkNewsItemViewed(string newsItemId)				{ Current.MarkNewsItemViewed(newsItemId); }

	public static bool HasPendingRewards()									{ return Current.HasPendingRewards(); }
	public static List<SaveGamePendingReward> GetPendingRewards()			{ return Current.GetPendingRewards(); }
	public static bool HasPendingReward(string transactionId)				{ return Current.HasPendingReward(transactionId); }
	public static void RemovePendingReward(string transactionId)			{ Current.RemovePendingReward(transactionId); }

	public static void AddPendingReward(string transactionId, string itemName, int itemCount, string reason)
	{
		Current.AddPendingReward(transactionId, itemName, itemCount, reason);
	}

	//-------------------------------------------------------------------------
	// MonoBehaviour
	//-------------------------------------------------------------------------
	protected override void Awake()
	{
		base.Awake();

		// A new scene starts from the file
		Load();
	}

	private void Start()
	{
		if (OnlineManager.Instance)
		{
			OnlineManager.Instance.LoggedIn += OnLoggedIn;
		}
	}

	// An app in the background may be ended without notice
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			Save();
		}
	}

	private void OnApplicationQuit()
	{
		Save();
	}

	protected override void OnDestroy()
	{
		if (OnlineManager.Instance)
		{
			OnlineManager.Instance.LoggedIn -= OnLoggedIn;
		}

		base.OnDestroy();
	}
}
