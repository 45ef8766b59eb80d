using System.Collections;
using System.IO;
using System.Collections.Generic;
#if UNITY_WSA || UNITY_WP8
using System.Linq;
#endif // UNITY_WSA || UNITY_WP8
using System.Text;
using UnityEngine;
using Ionic.Zlib;

public class SaveGame
{
	public const int MaxRecentPlayerNames					= 5;
	
	const string MixHeadersData								= "aNM4klvW9cvlqJxkl2nFp5kBa7d2CmXoqlA0fn2Kdjeuhyasd3mBwFk6NxaUqalgo3fn7xHsqN4bz7Dkbu2Ns9QcJ5n2JwvaHwF6e1IsRnXh7q3osKcyrgB4";
	
	// Stored data
	private Hashtable m_data								= new Hashtable();
	private string m_id										= string.Empty;
	private string m_installDate							= string.Empty;
	private List<SaveGameTransaction> m_transactions		= new List<SaveGameTransaction>();
	private List<SaveGameDevice> m_devices					= new List<SaveGameDevice>();
	private Dictionary<string, int> m_properties			= new Dictionary<string, int>();
	private List<SaveGameString> m_strings					= new List<SaveGameString>();
	private Dictionary<string, SaveGameItem> m_items		= new Dictionary<string, SaveGameItem>();
	private Dictionary<string, SaveGameChallenge> m_challenges = new Dictionary<string, SaveGameChallenge>();
	private List<SaveGameMission> m_missions				= new List<SaveGameMission>();
	private List<SaveGameFriend> m_friends					= new List<SaveGameFriend>();
	private List<string> m_recentPlayerNames				= new List<string>();
	private List<string> m_viewedNewsItemIds				= new List<string>();
	private List<SaveGamePendingReward> m_pendingRewards	= new List<SaveGamePendingReward>();

	// Computed data	
	private int m_modifications								= 0;
	private byte[] m_compressedBytes						= null;
	private int m_coins										= 0;
	private int m_tokens									= 0;
	
	// Temporary data
	private List<SaveGameTransaction> m_discardedTransactions = new List<SaveGameTransaction>();
	
	// Serialise temporary data
	private static StringBuilder s_jsonStringBuffer			= new StringBuilder(1000);
	private static byte[] s_jsonBytes						= null;
	private static int s_jsonBytesSize						= 0;
	
	//-------------------------------------------------------------------------
	// Constructor
	//-------------------------------------------------------------------------
	public SaveGame()
	{
		ResetInstallDate();
	}
	
	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	public bool IsModified { get { return m_modifications > 0; } }
	public byte[] CompressedBytes { get { return m_compressedBytes; } }
	
	public int Coins			{ get { return m_coins; } }
	public int Tokens			{ get { return m_tokens; } }

	public string Id			{ get { return m_id; } }
	public string InstallDate	{ get { return m_installDate; } }
	
	public List<SaveGameMission> Missions					{ get { return m_missions; } }
	public List<SaveGameFriend> Friends						{ get { return m_friends; } }

	public List<string> RecentPlayerNames					{ get { return m_recentPlayerNames; } }
	
	public List<string> ViewedNewsItemIds					{ get { return m_viewedNewsItemIds; } }
	
	//-------------------------------------------------------------------------
	// Public methods
	//-------------------------------------------------------------------------
	public void AddExternalModification()
	{
		m_modifications ++;
	}

	public void SetId(string id)
	{
		if (m_id != id)
		{
			m_id = id;
			m_modifications ++;
		}
	}
	
	public void SetInstallDate(string installDate)
	{
		if (m_installDate != installDate)
		{
			m_installDate = installDate;
			m_modifications ++;
		}
	}

	public void AddCoinsToCurrentDevice(int coins)
	{
		SaveGameDevice device = GetOrCreateCurrentDevice();
		device.coins += coins;
		m_coins += coins;
		m_modifications ++;
	}
	
	public void AddTokensToCurrentDevice(int tokens)
	{
		SaveGameDevice device = GetOrCreateCurrentDevice();
		device.tokens += tokens;
		m_tokens += tokens;
		m_modifications ++;
	}
	
	public bool HasTransaction(string transactionId)
	{
		return m_transactions.Find(t => t.id == transactionId) != null;
	}
	
	public void BuyItem(int coinCost, string itemName, int itemCount, string transactionId)
	{
		if (coinCost < 0)
			return;		
		if (string.IsNullOrEmpty(itemName))
			return;
		if (itemCount == 0)
			return;
		
		if (!string.IsNullOrEmpty(transactionId))
		{
			if (HasTransaction(transactionId))
				return;
		}
		else
		{
			transactionId = GenerateUniqueTransactionId();
		}
		
		SaveGameTransaction transaction = new SaveGameTransaction();
		transaction.id = transactionId;
		transaction.coins = -coinCost;
		transaction.itemName = itemName;
		transaction.itemCount = itemCount;
		
		if (ProcessTransaction(transaction))
		{
			m_transactions.Add(transaction);
			m_modifications ++;
		}
	}

	public void ConsumeItem(string itemName, int itemCount)
	{
		if (string.IsNullOrEmpty(itemName))
			return;
		if (itemCount <= 0)
			return;
		
		SaveGameTransaction transaction = new SaveGameTransaction();
		transaction.id = GenerateUniqueTransactionId();
		transaction.itemName = itemName;
		transaction.itemCount = -itemCount;
		
		m_transactions.Add(transaction);
		ProcessTransaction(transaction);
		m_modifications ++;
	}
	
	public void AddCoins(int coins, string transactionId)
	{
		if (coins < 0)
			return;
		
		if (!string.IsNullOrEmpty(transactionId))
		{
			if (m_transactions.Find(t => t.id == transactionId) != null)
				return;
		}
		else
		{
			transactionId = GenerateUniqueTransactionId();
		}
		
		SaveGameTransaction transaction = new SaveGameTransaction();
		transaction.id = transactionId;
		transaction.coins = coins;
		
		m_transactions.Add(transaction);
		ProcessTransaction(transaction);
		m_modifications ++;
	}
	
	public void RemoveCoins(int coins)
	{
		if (coins < 0)
			return;		
		if (m_coins - coins < 0)
			return;
		
		SaveGameTransaction transaction = new SaveGameTransaction();
		transaction.id = GenerateUniqueTransactionId();
		transaction.coins = -coins;
		
		m_transactions.Add(transaction);
		ProcessTransaction(transaction);
		m_modifications ++;
	}
	
	public void AddTokens(int tokens, string transactionId)
	{
		if (tokens < 0)
			return;
		
		if (!string.IsNullOrEmpty(transactionId))
		{
			if (m_transactions.Find(t => t.id == transactionId) != null)
				return;
		}
		else
		{
			transactionId = GenerateUniqueTransactionId();
		}
		
		SaveGameTransaction transaction = new SaveGameTransaction();
		transaction.id = transactionId;
		transaction.tokens = tokens;
		
		m_transactions.Add(transaction);
		ProcessTransaction(transaction);
		m_modifications ++;
	}
	
	public void RemoveTokens(int tokens)
	{
		if (tokens < 0)
			return;		
		if (m_tokens - tokens < 0)
			return;

		SaveGameTransaction transaction = new SaveGameTransaction();
		transaction.id = GenerateUniqueTransactionId();
		transaction.tokens = -tokens;
		
		m_transactions.Add(transaction);
		ProcessTransaction(transaction);
		m_modifications ++;
	}

	public void SetProperty(string key, int value)
	{
		int existing;
		
		if (m_properties.TryGetValue(key, out existing))
		{
			if (value == existing)
				return;
		}
		
		m_properties[key] = value;
		m_modifications ++;
	}
	
	public int GetProperty(string key)
	{
		return GetProperty(key, 0);
	}
	
	public int GetProperty(string key, int defaultValue)
	{
		int value;
		
		if (m_properties.TryGetValue(key, out value))
			return value;
		
		return defaultValue;
	}
	
	public bool HasProperty(string key)
	{
		return m_properties.ContainsKey(key);
	}
	
	public void DeleteProperty(string key)
	{
		if (m_properties.ContainsKey(key))
		{
			m_properties.Remove(key);
			m_modifications ++;
		}
	}

	public void SetString(string key, string value)
	{
		SaveGameString entry = m_strings.Find(s => s.key == key);
		if (entry != null)
		{
			if (entry.value == value)
				return;
		}
		else
		{
			entry = new SaveGameString();
			entry.key = key;
			m_strings.Add(entry);
			m_strings.Sort();
		}
		
		int timestamp = TimeUtils.GetCurrentUnixTimestamp();
		
		entry.value = value;
		entry.timestamp = timestamp;
		m_modifications ++;
	}
	
	public string GetString(string key)
	{
		return GetString(key, string.Empty);
	}
	
	public string GetString(string key, string defaultValue)
	{
		SaveGameString entry = m_strings.Find(s => s.key == key);
		if (entry != null)
			return entry.value;

		return defaultValue;
	}
	
	public bool HasString(string key)
	{
		SaveGameString entry = m_strings.Find(s => s.key == key);
		return entry != null;
	}
	
	public void DeleteString(string key)
	{
		SaveGameString entry = m_strings.Find(s => s.key == key);
		if (entry != null)
		{
			m_strings.Remove(entry);
			m_modifications ++;
		}
	}
	
	public SaveGameItem GetItem(string itemName)
	{
		SaveGameItem item;
		
		if (!m_items.TryGetValue(itemName, out item))
		{
			item = new SaveGameItem();
			m_items[itemName] = item;
		}
		
		return item;
	}
	
	SaveGameChallenge GetChallenge(string challengeName)
	{
		SaveGameChallenge item;
		
		if (!m_challenges.TryGetValue(challengeName, out item))
		{
			item = new SaveGameChallenge();
			m_challenges[challengeName] = item;
		}
		
		return item;
	}
	
	public void SetChallengeValue(string challengeName, int value)
	{
		SaveGameChallenge item = GetChallenge(challengeName);

		if (value != item.value)
		{
			item.value = value;
			m_modifications ++;
		}
	}

	public int GetChallengeValue(string challengeName)
	{
		SaveGameChallenge item = GetChallenge(challengeName);
		return item.value;
	}
	
	public void SetChallengeIsNew(string challengeName, bool isNew)
	{
		SaveGameChallenge item = GetChallenge(challengeName);

		if (isNew != item.isNew)
		{
			item.isNew = isNew;
			m_modifications ++;
		}
	}
	
	public bool GetChallengeIsNew(string challengeName)
	{
		SaveGameChallenge item = GetChallenge(challengeName);
		return item.isNew;
	}

	public void SetChallengeIsFinalised(string challengeName, bool isFinalised)
	{
		SaveGameChallenge item = GetChallenge(challengeName);

		if (isFinalised != item.isFinalised)
		{
			item.isFinalised = isFinalised;
			m_modifications ++;
		}
	}
	
	public bool GetChallengeIsFinalised(string challengeName)
	{
		SaveGameChallenge item = GetChallenge(challengeName);
		return item.isFinalised;
	}
	
	//-------------------------------------------------------------------------
	// Mission and leaderboard methods
	//-------------------------------------------------------------------------
	public SaveGameMission CreateMission(string missionId, LeaderboardUnits units, LeaderboardSorting sorting)
	{
		SaveGameMission mission = m_missions.Find(m => m.Id == missionId);
		if (mission == null)
		{
			mission = new SaveGameMission(missionId, units, sorting);
			m_missions.Add(mission);
			m_modifications ++;
		}
		
		if (mission.Leaderboard.Units != units || mission.Leaderboard.Sorting != sorting)
		{
			mission.Leaderboard.Units = units;
			mission.Leaderboard.Sorting = sorting;
			m_modifications ++;
		}

		return mission;
	}
	
	public SaveGameMission GetMission(string missionId)
	{
		SaveGameMission mission = m_missions.Find(m => m.Id == missionId);
		
		return mission;
	}
	
	public SaveGameLeaderboard GetLeaderboard(string missionId)
	{
		SaveGameMission mission = GetMission(missionId);
		return (mission != null) ? mission.Leaderboard : null;
	}
	
	public bool AddLeaderboardEntry(string missionId, SaveGameLeaderboardEntry entry)
	{
		SaveGameLeaderboard leaderboard = GetLeaderboard(missionId);
		if (leaderboard != null)
		{	
			leaderboard.AddEntry(entry);
			m_modifications ++;
			
			SubmitHighScore(missionId, entry);
			
			LeaderboardGroup group = LeaderboardManager.Instance.GetLeaderboardGroup(missionId);
			if (group != null)
			{
				group.RefreshPersonalBest();
			}
			
			return true;
		}
		
		return false;
	}
	
	public void SubmitHighScores()
	{
		foreach (SaveGameMission mission in m_missions)
		{
			if (mission.Leaderboard.EntryCount > 0)
			{
				SaveGameLeaderboardEntry entry = mission.Leaderboard.GetEntry(0) as SaveGameLeaderboardEntry;
				if (!entry.IsSubmitted)
				{
					SubmitHighScore(mission.Id, entry);
				}
			}
		}
	}
	
	void SubmitHighScore(string missionId, SaveGameLeaderboardEntry entry)
	{
		OnlineTask_SubmitHighScore onlineTask = OnlineManager.Instance.FindTask<OnlineTask_SubmitHighScore>(t => t.MissionId == missionId);
		
		if (onlineTask != null && onlineTask.Status == OnlineTaskStatus.Waiting)
		{
			// Update pending task
			onlineTask.Score = entry.Score;
		}
		else if (!OnlineManager.IsGameUpdateRequiredForScores)
		{
			// Create new task
			OnlineManager.Instance.AddTask(new OnlineTask_SubmitHighScore(missionId, entry.Score, entry.Difficulty, entry.ExtraData));
		}
	}
	
	public void SetHighScoreSubmitted(string missionId, int score)
	{
		SaveGameMission mission = GetMission(missionId);
		if (mission != null && mission.Leaderboard.EntryCount > 0)
		{
			SaveGameLeaderboardEntry entry = mission.Leaderboard.GetEntry(0) as SaveGameLeaderboardEntry;
			if (!entry.IsSubmitted && entry.Score == score)
			{
				entry.IsSubmitted = true;
				m_modifications ++;
			}
		}
	}
	
	//-------------------------------------------------------------------------
	// Medal methods
	//-------------------------------------------------------------------------
	public SaveGameMedal CreateMedal(string missionId, string medalId)
	{
		SaveGameMission mission = GetMission(missionId);
		if (mission != null)
		{
			SaveGameMedal medal = mission.Medals.Find(m => m.Id == medalId);
			if (medal == null)
			{
				medal = new SaveGameMedal(medalId);
				mission.Medals.Add(medal);
				m_modifications ++;
			}
			
			return medal;
		}
		
		return null;
	}
	
	public SaveGameMedal GetMedal(string missionId, string medalId)
	{
		SaveGameMission mission = GetMission(missionId);
		SaveGameMedal medal = null;
		
		if (mission != null)
		{
			medal = mission.Medals.Find(m => m.Id == medalId);
		}
		
		return medal;
	}

	public void SetMedalIsFinalised(string missionId, string medalId, bool isFinalised)
	{
		SaveGameMedal medal = GetMedal(missionId, medalId);
		
		if (medal != null)
		{
			if (medal.IsFinalised != isFinalised)
			{
				medal.IsFinalised = isFinalised;
				m_modifications ++;
			}
		}
	}

	public bool GetMedalIsFinalised(string missionId, string medalId)
	{
		SaveGameMedal medal = GetMedal(missionId, medalId);
		return (medal != null) ? medal.IsFinalised : false;
	}

	public SaveGameStartingMount GetStartingMount(string missionId, string startingMountId)
	{
		SaveGameMission mission = GetMission(missionId);
		SaveGameStartingMount startingMount = (mission != null) ? mission.StartingMounts.Find(m => m.Id == startingMountId) : null;
		if (startingMount == null)
		{
			startingMount = new SaveGameStartingMount(startingMountId);
			if (mission != null)
			{
				mission.StartingMounts.Add(startingMount);
				m_modifications ++;
			}
		}
		return startingMount;
	}
	
	public void SetStartingMountIsFinalised(string missionId, string startingMountId, bool isFinalised)
	{
		SaveGameStartingMount startingMount = GetStartingMount(missionId, startingMountId);
		if (startingMount.IsFinalised != isFinalised)
		{
			startingMount.IsFinalised = isFinalised;
			m_modifications ++;		
		}
	}
	
	public bool GetStartingMountIsFinalised(string missionId, string startingMountId)
	{
		SaveGameStartingMount startingMount = GetStartingMount(missionId, startingMountId);
		return startingMount.IsFinalised;
	}
	
	public int GetMissionRating(string missionId)
	{
		SaveGameMission mission = GetMission(missionId);
		if (mission != null)
		{
			return mission.Rating;
		}
		return 0;
	}
	
	public void SetMissionRating(string missionId, int rating)
	{
		SaveGameMission mission = GetMission(missionId);
		if (mission != null)
		{
			mission.Rating = rating;
			
			if (mission.RatingRequiresSubmit)
			{
				m_modifications ++;
				SubmitMissionRating(mission);
			}
		}
	}
	
	public void SubmitMissionRatings()
	{
		foreach (SaveGameMission mission in m_missions)
		{
			if (mission.RatingRequiresSubmit)
			{
				SubmitMissionRating(mission);
			}			
		}
	}

	void SubmitMissionRating(SaveGameMission mission)
	{
		OnlineTask_SubmitMissionRating onlineTask = OnlineManager.Instance.FindTask<OnlineTask_SubmitMissionRating>(t => t.MissionId == mission.Id);
		
		if (onlineTask != null)
		{
			if (onlineTask.Status == OnlineTaskStatus.Waiting)
			{
				// Update pending task
				onlineTask.Rating = mission.Rating;
			}
		}
		else
		{
			// Create new task
			OnlineManager.Instance.AddTask(new OnlineTask_SubmitMissionRating(mission.Id, mission.Rating));
		}		
	}
	
	public void SetMissionRatingSubmitted(string missionId, int rating)
	{
		SaveGameMission mission = GetMission(missionId);
		
		if (mission != null)
		{
			if (mission.RatingRequiresSubmit && mission.Rating == rating)
			{
				mission.RatingRequiresSubmit = false;
				m_modifications ++;
			}
		}
	}
	
	public void UpdateBestDistance(string missionId, int distance)
	{
		SaveGameMission mission = GetMission(missionId);
		
		if (mission != null && distance > mission.BestDistance)
		{
			mission.BestDistance = distance;
			m_modifications ++;
		}
	}
	
	public int GetBestDistance(string missionId)
	{
		SaveGameMission mission = GetMission(missionId);
		return mission != null ? mission.BestDistance : 0;
	}
	
	//-------------------------------------------------------------------------
	// Social methods
	//-------------------------------------------------------------------------
	public void AddFriend(string playerId, string playerName)
	{
		if (string.IsNullOrEmpty(playerId) || playerId == OnlineManager.Instance.LastPlayerId)
			return;
				
		if (m_friends.Find(f => f.id == playerId) == null)
		{
			SaveGameFriend friend = new SaveGameFriend();
			friend.id = playerId;
			m_friends.Add(friend);
			m_modifications ++;
		}
	}	
	
	public void RemoveFriend(string playerId)
	{
		SaveGameFriend friend = m_friends.Find(f => f.id == playerId);
		if (friend != null)
		{
			m_friends.Remove(friend);
			m_modifications ++;
		}
	}
	
	void TrimRecentPlayerNames()
	{
		// Remove duplicates
		
		for (int i = 0; i < m_recentPlayerNames.Count; i ++)
		{
			int j = i + 1;
			while (j < m_recentPlayerNames.Count)
			{
				if (m_recentPlayerNames[j] == m_recentPlayerNames[i])
				{
					m_recentPlayerNames.RemoveAt(j);
				}
				else
				{
					j ++;
				}
			}
		}
		
		// Limit number of names
		
		if (m_recentPlayerNames.Count > MaxRecentPlayerNames)
		{
			m_recentPlayerNames.RemoveRange(MaxRecentPlayerNames, m_recentPlayerNames.Count - MaxRecentPlayerNames);
			m_modifications ++;
		}
	}
		
	public void AddRecentPlayerName(string playerName)
	{
		string strippedPlayerName = StringUtils.StripUnicodeSurrogates(playerName);
		
		m_recentPlayerNames.Remove(strippedPlayerName);
		m_recentPlayerNames.Insert(0, strippedPlayerName);
		m_modifications ++;
		
		TrimRecentPlayerNames();
	}
	
	//-------------------------------------------------------------------------
	// News methods
	//-------------------------------------------------------------------------
	public void MarkNewsItemViewed(string newsItemId)
	{
		if (!m_viewedNewsItemIds.Contains(newsItemId))
		{
			m_viewedNewsItemIds.Add(newsItemId);
			m_modifications ++;
		}
	}
	
	//-------------------------------------------------------------------------
	// Pending rewards
	//-------------------------------------------------------------------------
	public bool HasPendingRewards()
	{
		return m_pendingRewards.Count > 0;
	}
	
	public List<SaveGamePendingReward> GetPendingRewards()
	{
		return m_pendingRewards;
	}
	
	public bool HasPendingReward(string transactionId)
	{
		return m_pendingRewards.Find(r => r.transactionId == transactionId) != null;
	}
	
	public void AddPendingReward(string transactionId, string itemName, int itemCount, string reason)
	{
		if (string.IsNullOrEmpty(transactionId))
			return;
		
		SaveGamePendingReward pendingReward = m_pendingRewards.Find(r => r.transactionId == transactionId);
		if (pendingReward != null)
			return;
		
		pendingReward = new SaveGamePendingReward();
		pendingReward.transactionId = transactionId;
		pendingReward.itemName = itemName;
		pendingReward.itemCount = itemCount;
		pendingReward.reason = reason;
		
		m_pendingRewards.Add(pendingReward);
		m_modifications ++;
	}
	
	public void RemovePendingReward(string transactionId)
	{
		SaveGamePendingReward pendingReward = m_pendingRewards.Find(r => r.transactionId == transactionId);
		if (pendingReward != null)
		{
			m_pendingRewards.Remove(pendingReward);
			m_modifications ++;
		}
	}
	
	//-------------------------------------------------------------------------
	// Public methods
	//-------------------------------------------------------------------------
	public void ClearAll()
	{
		
		m_id								= string.Empty;
		ResetInstallDate();
		
		ClearTransactions();
		m_devices.Clear();
		m_properties.Clear();
		m_strings.Clear();
		m_items.Clear();
		m_challenges.Clear();
		m_missions.Clear();
		m_friends.Clear();		
		m_recentPlayerNames.Clear();
		m_viewedNewsItemIds.Clear();
		m_pendingRewards.Clear();
		
		ClearIsModified();
		
		m_data.Clear();
	}
	
	void ResetInstallDate()
	{
		m_installDate = System.DateTime.UtcNow.ToString("s");
	}
	
	public void ClearTransactions()
	{
		m_coins								= 0;
		m_tokens							= 0;
		m_transactions.Clear();
		m_devices.Clear();
		m_items.Clear();
	}
	
	public void ClearIsModified()
	{
		m_modifications						= 0;
	}
	
	//-------------------------------------------------------------------------
	// Private methods
	//-------------------------------------------------------------------------
	private Hashtable ToHashtable()
	{
		if (m_data == null)
		{
			m_data = new Hashtable();
		}
	
		m_data["save_game_id"]				= m_id;
		m_data["install_date"]				= m_installDate;
		m_data["coins"]						= m_coins;
		m_data["tokens"]					= m_tokens;
		m_data["transactions"]				= SaveGameUtils.ListToArrayList(m_transactions);
		m_data["devices"]					= SaveGameUtils.ListToArrayList(m_devices);
		m_data["properties"]				= new Hashtable(m_properties);
		m_data["strings"]					= SaveGameUtils.ListToArrayList(m_strings);
		m_data["items"]						= SaveGameUtils.DictionaryToHashtable(m_items);
		m_data["challenges"]				= SaveGameUtils.DictionaryToHashtable(m_challenges);
		m_data["missions"]					= SaveGameUtils.ListToArrayList(m_missions);
		m_data["friends"]					= SaveGameUtils.ListToArrayList(m_friends);
		m_data["recent_player_names"]		= new ArrayList(m_recentPlayerNames);
		m_data["news"]						= new ArrayList(m_viewedNewsItemIds);
		m_data["pending_rewards"]			= SaveGameUtils.ListToArrayList(m_pendingRewards);
		
		return m_data;
	}
	
	private void FromHashtable(Hashtable data)
	{
		ClearAll();
		
		if (data.Count == 0)
			return;
		
		m_id								= HashtableUtils.GetString		(data, "save_game_id", string.Empty);
		m_installDate						= HashtableUtils.GetString		(data, "install_date", string.Empty);
		SaveGameUtils.ListFromArrayList		(m_transactions, HashtableUtils.GetArrayList(data, "transactions"));
		SaveGameUtils.ListFromArrayList		(m_devices, HashtableUtils.GetArrayList(data, "devices"));
		
		foreach (DictionaryEntry entry		in HashtableUtils.GetHashtable(data, "properties"))
		{
			m_properties[(string)entry.Key]	= (int)(double)entry.Value;		
		}
		
		SaveGameUtils.ListFromArrayList		(m_strings, HashtableUtils.GetArrayList(data, "strings"));
		SaveGameUtils.DictionaryFromHashtable<SaveGameItem>		(m_items, HashtableUtils.GetHashtable(data, "items"));
		SaveGameUtils.DictionaryFromHashtable<SaveGameChallenge>(m_challenges, HashtableUtils.GetHashtable(data, "challenges"));
		SaveGameUtils.ListFromArrayList		(m_missions, HashtableUtils.GetArrayList(data, "missions"));
		SaveGameUtils.ListFromArrayList		(m_friends, HashtableUtils.GetArrayList(data, "friends"));
		
		foreach (string recentPlayerName	in HashtableUtils.GetArrayList(data, "recent_player_names"))
		{
			if (!string.IsNullOrEmpty(recentPlayerName))
			{
				m_recentPlayerNames.Add(recentPlayerName);
			}
		}
		
		foreach (string viewedNewsItemId	in HashtableUtils.GetArrayList(data, "news"))
		{
			if (!string.IsNullOrEmpty(viewedNewsItemId))
			{
				m_viewedNewsItemIds.Add(viewedNewsItemId);
			}
		}
		
		SaveGameUtils.ListFromArrayList		(m_pendingRewards, HashtableUtils.GetArrayList(data, "pending_rewards"));
		
		m_data = data;
		
		PostLoad();
	}
	
	void SwapValues(ref byte a, ref byte b)
	{
		byte c = a;
		a = b;
		b = c;
	}
	
	void MixUpData(ref byte[] data)
	{
		SwapMixBytes(ref data);
		ApplyMixBytes(ref data);
	}
	
	void UnmixUpData(ref byte[] data)
	{
		ApplyMixBytes(ref data);
		SwapMixBytes(ref data);
	}
	
	void SwapMixBytes(ref byte[] data)
	{
		if (data.Length >= 8)
		{
			SwapValues(ref data[0], ref data[5]);
			SwapValues(ref data[1], ref data[7]);
			SwapValues(ref data[2], ref data[4]);
			SwapValues(ref data[3], ref data[6]);
		}

		if (data.Length >= 16)
		{
			SwapValues(ref data[8], ref data[15]);
			SwapValues(ref data[9], ref data[12]);
			SwapValues(ref data[10], ref data[14]);
			SwapValues(ref data[11], ref data[13]);
		}	
	}

	void ApplyMixBytes(ref byte[] data)
	{
		for (int i = 0; i < Mathf.Min(data.Length, MixHeadersData.Length); i ++)
		{
			data[i] = (byte)(data[i] ^ (byte)MixHeadersData[i]);
		}	
	}

	public void ApplyLocalChanges(SaveGame localSaveGame)
	{
		if (localSaveGame.InstallDate.CompareTo(InstallDate) < 0)
		{
			SetInstallDate(localSaveGame.InstallDate);
		}

		SaveGameDevice currentDevice = UpdateCurrentDevice();
		
		foreach (SaveGameDevice localSaveGameDevice in localSaveGame.m_devices)
		{
			if (localSaveGameDevice.Equals(currentDevice))
			{
				if (localSaveGameDevice.coins < currentDevice.coins)
		        {
					continue;
		        }
		
				if (localSaveGameDevice.tokens < currentDevice.tokens)
				{
					continue;
				}
				
				int coinDelta = localSaveGameDevice.coins - currentDevice.coins;
				int tokenDelta = localSaveGameDevice.tokens - currentDevice.tokens;

			    if (coinDelta > 0 || tokenDelta > 0)
			    {
			        // A device has been replaced, we made need to refund this customer
					m_devices.Remove(currentDevice);
					
					m_devices.Add(localSaveGameDevice);
					m_coins += coinDelta;
					m_tokens += tokenDelta;
					
					m_modifications ++;
				}
			}
		    else
		    {
				SaveGameDevice matchingDevice = m_devices.Find(device => device.Equals(localSaveGameDevice));
				if (matchingDevice == null)
				{
					m_devices.Add(localSaveGameDevice);
					m_coins += localSaveGameDevice.coins;
					m_tokens += localSaveGameDevice.tokens;
					m_modifications ++;
				}
				else
				{
					int coinDelta = localSaveGameDevice.coins - matchingDevice.coins;
					if (coinDelta > 0)
					{
						m_coins += coinDelta;
						matchingDevice.coins = localSaveGameDevice.coins;
						m_modifications ++;
					}
					
					int tokenDelta = localSaveGameDevice.tokens - matchingDevice.tokens;
					if (tokenDelta > 0)
					{
						m_tokens += tokenDelta;
						matchingDevice.tokens = localSaveGameDevice.tokens;
						m_modifications ++;
					}
				}
			}
		}
		
		m_discardedTransactions.Clear();

		// Pass #1: Process all usable transactions
		foreach (SaveGameTransaction localSaveGameTransaction in localSaveGame.m_transactions)
		{
			if (!m_transactions.Contains(localSaveGameTransaction))
			{
				if (ProcessTransaction(localSaveGameTransaction))
				{
					m_transactions.Add(localSaveGameTransaction);
					m_modifications ++;
				}
				else
				{
					m_discardedTransactions.Add(localSaveGameTransaction);
				}				
			}
		}
		
		// Pass #2: Try to process discarded transactions again
		for (int i = 0; i < m_discardedTransactions.Count; i ++)
		{
			SaveGameTransaction discardedSaveGameTransaction = m_discardedTransactions[i];
			
			if (ProcessTransaction(discardedSaveGameTransaction))
			{
				m_transactions.Add(discardedSaveGameTransaction);
				m_modifications ++;
			}
		}

		
		foreach (KeyValuePair<string, int> localSaveGameProperty in localSaveGame.m_properties)
		{
			int value;
			if (!m_properties.TryGetValue(localSaveGameProperty.Key, out value) || localSaveGameProperty.Value > value)
			{
				m_properties[localSaveGameProperty.Key] = localSaveGameProperty.Value;
				m_modifications ++;
			}
		}

		int stringChanges = SaveGameUtils.MergeList(m_strings, localSaveGame.m_strings);
		if (stringChanges > 0)
		{
			m_modifications += stringChanges;
		}

		int itemChanges = SaveGameUtils.MergeDictionary(m_items, localSaveGame.m_items);
		if (itemChanges > 0)
		{
			m_modifications += itemChanges;
		}

		int challengeChanges = SaveGameUtils.MergeDictionary(m_challenges, localSaveGame.m_challenges);
		if (challengeChanges > 0)
		{
			m_modifications += challengeChanges;
		}

		int missionChanges = SaveGameUtils.MergeList(m_missions, localSaveGame.m_missions);
		if (missionChanges > 0)
		{
			m_modifications += missionChanges;
		}

		int friendChanges = SaveGameUtils.MergeList(m_friends, localSaveGame.m_friends);
		if (friendChanges > 0)
		{
			m_modifications += friendChanges;
		}
		
		int index = 0;
		foreach (string localRecentPlayerName		in localSaveGame.m_recentPlayerNames)
		{
			if (!m_recentPlayerNames.Contains(localRecentPlayerName))
			{
				m_recentPlayerNames.Insert(index++, localRecentPlayerName);
				m_modifications ++;
			}
		}
		
		TrimRecentPlayerNames();
		
		foreach (string viewedNewsItemId			in localSaveGame.m_viewedNewsItemIds)
		{
			if (!m_viewedNewsItemIds.Contains(viewedNewsItemId))
			{
				m_viewedNewsItemIds.Add(viewedNewsItemId);
				m_modifications ++;
			}
		}
		
		int pendingRewardChanges = SaveGameUtils.MergeList(m_pendingRewards, localSaveGame.m_pendingRewards);
		if (pendingRewardChanges > 0)
		{
			m_modifications += pendingRewardChanges;
		}
		
		if (m_data == null)
		{
			m_data = new Hashtable(localSaveGame.m_data);
			m_modifications ++;
		}
		else if (localSaveGame.m_data != null)
		{
			foreach (DictionaryEntry entry in localSaveGame.m_data)
			{
				if (!m_data.ContainsKey(entry.Key))
				{
					m_data.Add(entry.Key, entry.Value);
					m_modifications ++;
				}
			}
		}
	}
	
	public bool Save(string path)
	{
		try
		{
			if (m_modifications == 0)
				return false;

			UpdateCurrentDevice();
			
			s_jsonStringBuffer.Remove(0, s_jsonStringBuffer.Length);
			if (!MiniJSON.jsonEncode(ToHashtable(), s_jsonStringBuffer))
			{
				return false;
			}

			string jsonString = s_jsonStringBuffer.ToString();
			
			s_jsonBytesSize = CompressionUtils.GetBytesBuffered(jsonString, ref s_jsonBytes);

			m_compressedBytes = CompressionUtils.CompressBinaryGzip(s_jsonBytes, s_jsonBytesSize);
			MixUpData(ref m_compressedBytes);
			
			File.WriteAllBytes(path, m_compressedBytes);
			
			ClearIsModified();
			
			return true;
		}
		catch (System.Exception)
		{
			return false;
		}
	}
	
	public bool Load(string path)
	{
		try
		{
			if (!File.Exists(path))
			{
				return false;
			}
			
			return Load(File.ReadAllBytes(path));
		}
		catch (System.Exception)
		{
			return false;
		}
	}
	
	public bool Load(byte[] compressedBytes)
	{
		try
		{
			UnmixUpData(ref compressedBytes);

			string jsonString = null;
			try
			{
				jsonString = CompressionUtils.DecompressTextGzip(compressedBytes);
			}
			catch (ZlibException)
			{
				MixUpData(ref compressedBytes);
			}
			
			if (string.IsNullOrEmpty(jsonString))
			{
				jsonString = CompressionUtils.DecompressTextGzip(compressedBytes);
			}
			
			Hashtable data = MiniJsonExtensions.hashtableFromJson(jsonString);
			FromHashtable(data);

			return true;
		}
		catch (ZlibException be)
		{
			AnalyticsManager.SendEvent("save_game_load_fail_zip", new object[] { "error", be.ToString() });
			return false;
		}
		catch (System.Exception e)
		{
			AnalyticsManager.SendEvent("save_game_load_fail", new object[] { "error", e.ToString() });
			return false;
		}
	}
	
	private void PostLoad()
	{
		TrimRecentPlayerNames();
		
		int removed = m_missions.RemoveAll(m => string.IsNullOrEmpty(m.Id));
		if (removed > 0)
		{
			m_modifications += removed;
		}
		
		m_coins = 0;
		m_tokens = 0;
		foreach (KeyValuePair<string, SaveGameItem> itemEntry in m_items)
		{
			itemEntry.Value.Count = 0;
		}
		
		m_devices.ForEach(device => { m_coins += device.coins; m_tokens += device.tokens; } );	
		m_transactions.ForEach(t => ProcessTransaction(t));
		
		int removedRewards = m_pendingRewards.RemoveAll(d => string.IsNullOrEmpty(d.transactionId));			
		if (removedRewards > 0)
		{
			m_modifications += removedRewards;
		}
	}
	
	public string GenerateUniqueTransactionId(string prefix = "")
	{
		for (int i = 0; i < 100; i ++)
		{
			string id = prefix + UnityEngine.Random.Range(int.MinValue, int.MaxValue).ToString("X8");
			if (m_transactions.Find(transaction => transaction.id == id) == null)
			{
				return id;
			}
		}

		return prefix + UUIDUtils.GenerateUUID();
	}
	
	private bool ProcessTransaction(SaveGameTransaction transaction)
	{
		if (transaction.coins < 0 && m_coins + transaction.coins < 0)
			return false;
		
		if (transaction.tokens < 0 && m_tokens + transaction.tokens < 0)
			return false;
		
		if (transaction.itemCount < 0 && GetItem(transaction.itemName).Count + transaction.itemCount < 0)
			return false;

		m_coins += transaction.coins;
		m_tokens += transaction.tokens;
		
		if (transaction.itemCount != 0)
			GetItem(transaction.itemName).Count += transaction.itemCount;

		return true;
	}
	
	private SaveGameDevice UpdateCurrentDevice()
	{
		SaveGameDevice device = GetOrCreateCurrentDevice();
		
		device.playerName 		= SaveGameManager.LocalPlayerName;
		
		device.deviceModel 		= SystemInfo.deviceModel;
		device.deviceName 		= SystemInfo.deviceName;
		device.deviceOS 		= SystemInfo.operatingSystem;
		device.deviceStore 		= AppInfo.StoreName;
		
		return device;
	}
	
	private SaveGameDevice GetOrCreateCurrentDevice()
	{
		int deviceInstanceId = PlayerPrefs.GetInt("device_instance_id");
		if (deviceInstanceId == 0)
		{
			deviceInstanceId = UnityEngine.Random.Range(1, int.MaxValue);
			PlayerPrefs.SetInt("device_instance_id", deviceInstanceId);
		}
		
		return GetOrCreateDevice(UUIDUtils.GetUniqueDeviceId(), deviceInstanceId);
	}
	
	private SaveGameDevice GetOrCreateDevice(string deviceId, int deviceInstanceId)
	{
		SaveGameDevice device = m_devices.Find(d => d.id == deviceId && d.instanceId == deviceInstanceId);
		if (device == null)
		{
			device = new SaveGameDevice();
			device.id = deviceId;
			device.instanceId = deviceInstanceId;
			m_devices.Add(device);
		}
		
		return device;
	}
	
	//-------------------------------------------------------------------------
	// Log methods
	//-------------------------------------------------------------------------
	[System.Diagnostics.Conditional("LOCAL_DEBUG")]
	static private void LocalLog(string format, params object[] args)
	{
	}
}
