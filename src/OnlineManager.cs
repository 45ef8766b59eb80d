/*
 * Turns server data held in Hashtables into config, event, leaderboard and news objects, and runs
 * the queue of online tasks that fetches them. OnlineManager runs one task at a time. AddTask
 * keeps the queue sorted by Priority, and each Update starts or aborts the current task, depending
 * on a request-block timer that HandleRequestError sets. Awake queues the server-status and login
 * tasks, but nothing is processed until Init is called. A successful login stores the player and
 * config, pushes the config to the ad and item managers, then looks up friends. A NotLoggedIn
 * error aborts all queued work and queues login again. Leaderboards and news queue their own tasks
 * and read the results in their finish callbacks.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using P31;

#region Config classes
// Classes that wrap the config data sent by the server
// - Update other classes to check this config when making decisions, e.g. to display IAP offers
// - In general avoid refering to the config data on the server as it could drift out of sync with the game
//   data on the device (and generally causes branching in the code)
// - Good examples of config data:
//   - Major feature flag, e.g. offer sales or events (coming soon, which missions are active?)
//   - Major mode flag, e.g. testing a new ad display mode or new UI presentation
//   - Offers, e.g. features that cost money or pay out premium currency

// Can override global cycle and caps, e.g. if an event should have higher session caps
public class OnlineAdManagerConfig
{
    /// <summary>
    /// Read from "cycle_cap" with a fallback of 1 when the server data omits it.
    /// </summary>
    public int cycleCap;
    // Set to -1 for no cap
    public int sessionCap;
}

/// <summary>
/// Parsed ad settings that are passed to AdManager.SetConfig. The parameterless constructor gives
/// an empty queue with Cycle true, no overrides and no ignored zones.
/// </summary>
public class OnlineAdsConfig
{
    public OnlineAdsConfig()
    {
        Queue = new List<string>();
        Cycle = true;
        ManagerConfigDict = new Dictionary<string, OnlineAdManagerConfig>();
        IgnoredZones = new List<string>();
    }

    /// <summary>
    /// Each list is created before parsing, so the properties are never null even when a section is
    /// missing. The foreach loops cast every element to string, so a non-string entry throws
    /// InvalidCastException.
    /// </summary>
    public OnlineAdsConfig(Hashtable data)
    {
        Queue = new List<string>();
        ManagerConfigDict = new Dictionary<string, OnlineAdManagerConfig>();
        IgnoredZones = new List<string>();
        // Queue of ad managers to try - first manager in list is preferred but will try next available
        var queue = HashtableUtils.GetArrayList(data, "queue");
        foreach (string it in queue)
        {
            Queue.Add(it);
        }
        // Whether the whole queue is repeated once it's been exhausted
        Cycle = HashtableUtils.GetBool(data, "cycle", true);
        // Optional overrides when cycling or showing
        var managerConfigData = HashtableUtils.GetHashtable(data, "manager_config");
        foreach (string managerName in managerConfigData.Keys)
        {
            var datum = HashtableUtils.GetHashtable(managerConfigData, managerName);
            var config = new OnlineAdManagerConfig();
            // For example, {"cycle_cap": 3} with no "session_cap" gives cycleCap 3 and sessionCap
            // -1, which means uncapped.
            config.cycleCap = HashtableUtils.GetInt(datum, "cycle_cap", 1);
            // Set to -1 for no cap
            config.sessionCap = HashtableUtils.GetInt(datum, "session_cap", -1);
            ManagerConfigDict[managerName] = config;
        }
        // List of zones to be ignored (this is shared between ad managers for simplicity)
        var ignoredZones = HashtableUtils.GetArrayList(data, "ignored_zones");
        foreach (string it in ignoredZones)
        {
            IgnoredZones.Add(it);
        }
    }

    // Queue of ad manager names in order to try
    // - first manager in list is preferred but will fall through to next available if it's faster
    // - use null/empty string for house ads
    public List<string> Queue { get; private set; }
    // Whether the whole queue is repeated once it's been exhausted
    public bool Cycle { get; private set; }
    // Optional settings when cycling or showing
    public Dictionary<string, OnlineAdManagerConfig> ManagerConfigDict { get; private set; }
    // List of zones to be ignored
    public List<string> IgnoredZones { get; private set; }
}

/// <summary>
/// One item's server-side discount settings. OnlineConfig builds these, and they are handed as a
/// list to ItemManager.SetConfig.
/// </summary>
public class OnlineItemConfig
{
    // Name of the item
    public string itemName;
    // If set then it will be discounted
    public bool discounted;
    // In premium currency
    public int discountCost;

    // Implement ToString so it's useful in logging
    public override string ToString()
    {
        // An item "sword" discounted to 50 logs as "sword,True,50", because bool.ToString gives
        // "True" or "False".
        return itemName + "," + discounted + "," + discountCost;
    }
}

/// <summary>
/// Whole server config, built from the login result and applied through OnlineManager.SetConfig.
/// </summary>
public class OnlineConfig
{
    public OnlineConfig(Hashtable data)
    {
        // The "ads" section is always parsed, so Ads is never null after construction.
        Ads = new OnlineAdsConfig(HashtableUtils.GetHashtable(data, "ads"));

        ItemConfigList = new List<OnlineItemConfig>();
        var itemConfigData = HashtableUtils.GetHashtable(data, "items");
        // The item name comes from the dictionary key, not from a field in the item's data.
        foreach (string itemName in itemConfigData.Keys)
        {
            var datum = HashtableUtils.GetHashtable(itemConfigData, itemName);
            var config = new OnlineItemConfig();
            config.itemName = itemName;
            config.discounted = HashtableUtils.GetBool(datum, "discounted", false);
            config.discountCost = HashtableUtils.GetInt(datum, "discount_cost", 0);
            ItemConfigList.Add(config);
        }

        Flags = new List<string>();
        var flags = HashtableUtils.GetArrayList(data, "flags");
        foreach (string it in flags)
        {
            // Duplicate flags are dropped, so ["sale","event","sale"] is stored as
            // ["sale","event"]. Only membership matters to GetConfigFlag.
            if (!Flags.Contains(it))
            {
                Flags.Add(it);
            }
        }
    }

    public OnlineAdsConfig Ads { get; private set; }

    public List<OnlineItemConfig> ItemConfigList { get; private set; }

    public List<string> Flags { get; private set; }
}

#endregion

/// <summary>
/// Server event state, filled by FromHashtable after default construction. All properties keep
/// their defaults until then.
/// </summary>
public class OnlineEvent
{
    private string m_id;
    private bool m_isOpen;
    private int m_hoursUntilOpen;
    private int m_hoursUntilClose;
    private Mission m_mission;

    public OnlineEvent()
	{
    }

    public string Id
    {
        get { return m_id; }
    }

    public bool IsOpen
    {
        get { return m_isOpen; }
    }

    public int HoursUntilOpen
    {
        get { return m_hoursUntilOpen; }
    }

    public int HoursUntilClose
    {
        get { return m_hoursUntilClose; }
    }

    public Mission Mission
    {
        get { return m_mission; }
    }

    public void FromHashtable(Hashtable data)
    {
        m_id = HashtableUtils.GetString(data, "id", string.Empty);
        m_isOpen = HashtableUtils.GetBool(data, "is_open", false);
        m_hoursUntilOpen = HashtableUtils.GetInt(data, "hours_until_open", 0);
        m_hoursUntilClose = HashtableUtils.GetInt(data, "hours_until_close", 0);
        // The mission is matched by name against the event id. List.Find returns null when no
        // event mission has that name, so Mission may be null.
        m_mission = Singleton<MissionManager>.Instance.eventMissions.Find(m => m.name == m_id);
    }
}

/// <summary>
/// Online scores for one leaderboard id and scope. Load queues a server task, and the finish
/// callback swaps in the new entries and then notifies the onLoaded callback given to the
/// constructor.
/// </summary>
public class OnlineLeaderboard : ILeaderboard
{
    private string m_id;
    private LeaderboardScope m_scope;
    private System.Action<OnlineLeaderboard, OnlineClient.Result> m_onLoaded;

    private LeaderboardUnits m_units;
    private LeaderboardSorting m_sorting;
    /// <summary>
    /// Starts empty, so EntryCount is 0 and ForEach does nothing before the first successful load.
    /// </summary>
    private List<OnlineLeaderboardEntry> m_entries = new List<OnlineLeaderboardEntry>();

    public OnlineLeaderboard(string id, LeaderboardUnits units, LeaderboardScope scope, System.Action<OnlineLeaderboard, OnlineClient.Result> onLoaded)
	{
        m_id = id;
        m_units = units;
        m_scope = scope;
        m_onLoaded = onLoaded;

        IsLoaded = false;
    }

    public string Id
    {
        get { return m_id; }
    }

    public LeaderboardScope Scope
    {
        get { return m_scope; }
    }

    public LeaderboardUnits Units
    {
        get { return m_units; }
    }

    public LeaderboardSorting Sorting
    {
        get { return m_sorting; }
    }

    public int EntryCount
    {
        get { return m_entries.Count; }
    }

    public string ListUrl
    {
        // Id "weekly" with Friends scope gives "/scores/list/friends?lb_id=weekly". Every other
        // scope maps to "global".
        get { return "/scores/list/" + (m_scope == LeaderboardScope.Friends ? "friends" : "global") + "?lb_id=" + m_id; }
    }

    public bool IsLoaded { get; private set; }

    public ILeaderboardEntry GetEntry(int index)
    {
        // Indexes the list directly, so an index outside 0..EntryCount-1 throws
        // ArgumentOutOfRangeException.
        return m_entries[index];
    }

    public ILeaderboardEntry FindEntry(System.Predicate<OnlineLeaderboardEntry> func)
    {
        return m_entries.Find(func);
    }

    public void ForEach(System.Action<ILeaderboardEntry> action)
    {
        foreach (var entry in m_entries)
        {
            action(entry);
        }
    }

    /// <summary>
    /// If a load for the same id and scope is already queued or running, nothing new is added. Only
    /// the instance that queued that task receives its finish callback.
    /// </summary>
    public void Load()
    {
        // Load task in progress?
        var task = OnlineManager.Instance.FindTask<OnlineTask_LoadLeaderboard>(t => t.LeaderboardId == this.Id && t.Scope == m_scope);
        if (task == null)
        {
            // Load from server - scores might have update since last time it was loaded
            OnlineManager.Instance.AddTask(new OnlineTask_LoadLeaderboard(this.Id, m_scope, ListUrl), OnLoadLeaderboardTaskFinished);
        }
    }

    /// <summary>
    /// On failure the previous entries, sorting and IsLoaded stay as they were, but onLoaded is
    /// still called with the failing result.
    /// </summary>
    private void OnLoadLeaderboardTaskFinished(OnlineTask task)
    {
        if (task.LastResult == OnlineClient.Result.OK)
        {
            var t = (OnlineTask_LoadLeaderboard)task;
            m_entries = t.Entries;
            m_sorting = t.Sorting;
            IsLoaded = true;
        }
        if (m_onLoaded != null)
        {
            m_onLoaded(this, task.LastResult);
        }
    }

    public static LeaderboardSorting ParseLeaderboardSorting(string val)
    {
        // Only the exact string "ASC" gives ascending. "asc", null, empty or anything else gives
        // descending.
        if (!string.IsNullOrEmpty(val) && val == "ASC")
        {
            return LeaderboardSorting.Ascending;
        }
        return LeaderboardSorting.Descending;
    }

    /// <summary>
    /// IsLoaded goes false but m_entries is left as it was, so the old entries stay readable until
    /// the next successful Load replaces them.
    /// </summary>
    public void ClearCachedData()
    {
        OnlineClient.Instance.ClearCacheUrl(this.ListUrl, true);
        IsLoaded = false;
    }
}

public class OnlineLeaderboardEntry : ILeaderboardEntry
{
    private string m_iconName;
    private string m_playerId;
    private string m_playerName;
    private int m_score;
    private Difficulty m_difficulty;

    /// <summary>
    /// Builds one displayable score row from a server record, filling in defaults for missing
    /// avatar and name.
    /// </summary>
    public OnlineLeaderboardEntry(Hashtable data)
	{
        // Bad or missing (e.g. retired) avatar falls back to default
        var item = ItemManager.Instance.GetItem("avatar", HashtableUtils.GetString(data, "player_avatar", string.Empty));
        if (item == null || string.IsNullOrEmpty(item.iconName))
        {
            item = ItemManager.Instance.GetItemSet("avatar").DefaultItem;
        }

        // Guards the case where the default item is also null, leaving an empty icon name.
        m_iconName = item != null ? item.iconName : string.Empty;
        m_playerId = HashtableUtils.GetString(data, "player_id", string.Empty);
        m_playerName = HashtableUtils.GetString(data, "player_name", string.Empty);
        if (string.IsNullOrEmpty(m_playerName))
        {
            m_playerName = SaveGameManager.DefaultPlayerName;
        }
        m_score = HashtableUtils.GetInt(data, "score", 0);
        // A missing difficulty is read as 0 before conversion.
        m_difficulty = DifficultyUtils.DifficultyFromInt(HashtableUtils.GetInt(data, "difficulty", 0));
    }

    public LeaderboardEntryCategory Category
    {
        get { return LeaderboardEntryCategory.Online; }
    }

    public string IconName
    {
        get { return m_iconName; }
    }

    public string PlayerId
    {
        get { return m_playerId; }
    }

    public string PlayerName
    {
        get { return m_playerName; }
    }

    public int Score
    {
        get { return m_score; }
    }

    public Difficulty Difficulty
    {
        get { return m_difficulty; }
    }

    public MissionMedal Medal
    {
        // Online entries never carry a medal.
        get { return null; }
    }
}

/// <summary>
/// Scene singleton that owns the online task queue, login state, the player, the server config,
/// friend lists and news.
/// </summary>
public class OnlineManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null until the component has awoken. Other classes reach the
    /// manager through it.
    /// </summary>
    public static OnlineManager Instance = null;

    public System.Action LoggedIn;
    public System.Action LoggedOut;
    public System.Action<OnlineClient.Result> LoginFailed;
    public System.Action ConfigChanged;
    public System.Action AccountsChanged;
    public System.Action FriendPlayersChanged;
    public System.Action<OnlineClient.Result> NewsItemsLoaded;

    /// <summary>
    /// InProgress stands for "no result yet" until the first login or friend-lookup task finishes.
    /// </summary>
    private OnlineClient.Result m_lastLoginError = OnlineClient.Result.InProgress;
    private OnlineClient.Result m_lastFriendLookupError = OnlineClient.Result.InProgress;

    private OnlinePlayer m_player = new OnlinePlayer();
    private OnlineConfig m_config;

    /// <summary>
    /// Friends come from two sources, friend ids in the save game and friends of linked accounts.
    /// CombineFriendPlayers merges them into this list.
    /// </summary>
    private List<OnlinePlayer> m_allFriendPlayers = new List<OnlinePlayer>();
    private List<OnlinePlayer> m_saveGameFriendPlayers = new List<OnlinePlayer>();
    private List<OnlinePlayer> m_accountFriendPlayers = new List<OnlinePlayer>();

    private List<OnlineNewsItem> m_newsItems = new List<OnlineNewsItem>();

    // Default intervals

    public const float RetryIntervalImmediate = 2.0f;
    /// <summary>
    /// Retry delays in seconds, applied as a global request block by HandleRequestError.
    /// </summary>
    public const float RetryIntervalUserNetwork = 60.0f;
    public const float RetryIntervalMaintenance = 60.0f;
    public const float RetryIntervalServerError = 60.0f;
    public const float RetryIntervalGameCodeException = 60.0f;
    // This should be some extensive default time - ensure the failure code is set by all uses.
    public const float RetryIntervalOtherError = 60.0f;
    // Time before automatically logging in
    public const float DelayAfterAwake = 3.0f;

    // Ongoing and queued requests
    private OnlineTask m_currentTask = null;
    /// <summary>
    /// Both tasks are single reused instances. IsLoggingIn and HandleRequestError compare against
    /// them by reference, and Restart resets them before they are queued again.
    /// </summary>
    private OnlineTask_ServerStatus m_serverStatusTask = new OnlineTask_ServerStatus();
    private OnlineTask_Login m_loginTask = new OnlineTask_Login();
    /// <summary>
    /// Kept sorted by ascending Priority by AddTask. ProcessTasks always takes element 0.
    /// </summary>
    private List<OnlineTask> m_queuedTasks = new List<OnlineTask>();
    /// <summary>
    /// False after Awake. Update neither counts down the block timer nor processes tasks until Init
    /// sets it.
    /// </summary>
    private bool m_canProcessTasks;

    /// <summary>
    /// The last player id is stored in PlayerPrefs, while name and avatar live in the save game and
    /// override server values in SetPlayer.
    /// </summary>
    private static string LastPlayerIdKey = "last_online_player_id";
    private static string SaveGamePlayerNameKey = "online_player_name";
    private static string SaveGamePlayerAvatarKey = "online_player_avatar";

    /// <summary>
    /// Static flags set by HandleRequestError when the server rejects this game build. They stay
    /// set until the next Awake.
    /// </summary>
    public static bool IsGameUpdateRequiredForLogin { get; set; }

    public static bool IsGameUpdateRequiredForScores { get; set; }

    #region Properties

    /// <summary>
    /// Exposes the live list, so callers see and can change the real queue.
    /// </summary>
    public List<OnlineTask> QueuedTasks { get { return m_queuedTasks; } }

    public bool IsLoggedIn { get; protected set; }

    public OnlineClient.Result LastLoginError
    {
        get { return m_lastLoginError; }
    }

    public OnlineClient.Result LastFriendLookupError
    {
        get { return m_lastFriendLookupError; }
    }

    public OnlineTask CurrentTask { get { return m_currentTask; } }

    // This is set before the task has started, eg before a NotLoggedIn error, so no race condition when hitting a request too early.
    public bool IsLoggingIn
    {
        get { return (m_currentTask == m_serverStatusTask || m_currentTask == m_loginTask); }
    }

    public string LastPlayerId
    {
        // Unity's PlayerPrefs.GetString returns an empty string when nothing has been saved yet.
        get { return PlayerPrefs.GetString(LastPlayerIdKey); }
    }

    public string PlayerName
    {
        get { return SaveGameManager.GetString(SaveGamePlayerNameKey); }
        // Writes to the save game and mirrors the value onto the current player object, so both
        // stay in step.
        set
        {
            SaveGameManager.SetString(SaveGamePlayerNameKey, value);
            if (m_player != null)
            {
                m_player.name = value;
            }
        }
    }

    public string PlayerAvatar
    {
        get { return SaveGameManager.GetString(SaveGamePlayerAvatarKey); }
        set
        {
            SaveGameManager.SetString(SaveGamePlayerAvatarKey, value);
            if (m_player != null)
            {
                m_player.avatar = value;
            }
        }
    }

    public OnlinePlayer Player { get { return m_player; } }

    public List<OnlinePlayer> FriendPlayers { get { return m_allFriendPlayers; } }

    public List<OnlineNewsItem> NewsItems { get { return m_newsItems; } }

    public float BlockRequestsTimeRemaining { get; set; }

    public OnlineClient.Result BlockRequestsReason { get; protected set; }

    #endregion

    #region Player methods

    /// <summary>
    /// Must be called after Awake to start processing the server-status and login tasks queued
    /// there.
    /// </summary>
    public void Init()
    {
        m_canProcessTasks = true;
    }

    /// <summary>
    /// The login time is set even when the task is already queued or running, so calling again only
    /// moves its start time. At realtime 100 with a delay of 3, TimeToLogin becomes 103.
    /// </summary>
    public void TestLogin(float loginDelay = 0f)
    {
        // Logging in should either process immediately or after the delay
        m_loginTask.TimeToLogin = Time.realtimeSinceStartup + loginDelay;
        if (!HasTask(m_loginTask))
        {
            m_loginTask.Restart();
            AddTask(m_loginTask);
        }
    }

    /// <summary>
    /// Clears IsLoggedIn without aborting tasks or raising LoggedOut, then queues login again,
    /// after 3 seconds by default.
    /// </summary>
    public void TestLogout(float loginDelay = 3.0f)
    {
        this.IsLoggedIn = false;
        this.TestLogin(loginDelay);
    }

    public void UpdatePlayerAfterLinkingAccount(OnlineAccount account, OnlinePlayer player)
    {
        // New player? Unlink any account already linked to avoid unintended merges
        if (m_player.id != player.id)
        {
            // Every other authenticated account is unlinked, so only the newly linked account
            // stays attached to the new player.
            foreach (var it in OnlineAccount.Instances)
            {
                if (account != it && it.IsAuthenticated)
                {
                    it.Unlink();
                }
            }

            // Account changed - need to update save game (we've already updated accounts on server)
            SaveGameManager.Synchronise(force: true);
        }
        // Runs for both the same and a different player, so the save-game name and avatar are
        // always re-applied.
        SetPlayer(player);
    }

    #endregion

    #region Task methods

    /// <summary>
    /// Removes queued tasks of type T only. The current task is never touched.
    /// </summary>
    public void RemoveAllTasks<T>() where T : OnlineTask
    {
        List<OnlineTask> removed = null;
        for (int i = 0; i < m_queuedTasks.Count; )
        {
            // The index only advances when nothing was removed, because RemoveAt shifts the next
            // task into slot i.
            if (m_queuedTasks[i] is T)
            {
                if (removed == null)
                {
                    removed = new List<OnlineTask>();
                }
                removed.Add(m_queuedTasks[i]);
                m_queuedTasks.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        if (removed != null)
        {
            // Aborts run after the queue has been updated, so abort handlers see a queue without
            // these tasks and can safely add new ones.
            removed.ForEach(t => t.Abort(OnlineClient.Result.Aborted));
        }
    }

    public void RemoveAllTasks<T>(System.Predicate<T> predicate) where T : OnlineTask
    {
        List<OnlineTask> removed = null;
        for (int i = 0; i < m_queuedTasks.Count; )
        {
            // The predicate is only called on tasks that are of type T.
            if ((m_queuedTasks[i] is T) && predicate((T)m_queuedTasks[i]))
            {
                if (removed == null)
                {
                    removed = new List<OnlineTask>();
                }
                removed.Add(m_queuedTasks[i]);
                m_queuedTasks.RemoveAt(i);
            }
            else
            {
                ++i;
            }
        }

        if (removed != null)
        {
            removed.ForEach(t => t.Abort(OnlineClient.Result.Aborted));
        }
    }

    public bool HasTask(OnlineTask task)
    {
        // Covers both the running task and queued ones. List.Contains compares with Equals.
        return m_currentTask == task || m_queuedTasks.Contains(task);
    }

    /// <summary>
    /// The current task is checked first, then the queue in priority order. Returns null when
    /// neither holds a T.
    /// </summary>
    public T FindTask<T>() where T : OnlineTask
    {
        if (m_currentTask is T)
        {
            return (T)m_currentTask;
        }
        return (T)m_queuedTasks.Find(t => t is T);
    }

    public T FindTask<T>(System.Predicate<T> predicate) where T : OnlineTask
    {
        if (m_currentTask is T && predicate((T)m_currentTask))
        {
            return (T)m_currentTask;
        }
        return (T)m_queuedTasks.Find(t => (t is T) && predicate((T)t));
    }

    /// <summary>
    /// A finish callback is added on every call, so adding the same task object twice with a
    /// callback subscribes it twice.
    /// </summary>
    public void AddTask(OnlineTask task, System.Action<OnlineTask> finishedCallback = null)
    {
        if (finishedCallback != null)
        {
            task.Finished += finishedCallback;
        }
        m_queuedTasks.Add(task);
        // Sorted ascending by Priority after each add, so a lower value runs sooner. List.Sort is
        // not stable, so tasks with equal Priority may not run in the order they were added.
        m_queuedTasks.Sort((OnlineTask a, OnlineTask b) => a.Priority.CompareTo(b.Priority));
    }

    /// <summary>
    /// When a news load is already pending the call does nothing, including skipping the cache
    /// clear.
    /// </summary>
    public void LoadNews(bool clearCache = false)
    {
        // Request already in progress?
        if (OnlineManager.Instance.FindTask<OnlineTask_LoadNews>() == null)
        {
            if (clearCache)
            {
                OnlineClient.Instance.ClearCacheUrl("/news/combined");
            }
            OnlineManager.Instance.AddTask(new OnlineTask_LoadNews(), this.OnLoadNewsFinished);
        }
    }

    /// <summary>
    /// On failure the previous news list is kept. NewsItemsLoaded fires with the result either way.
    /// </summary>
    private void OnLoadNewsFinished(OnlineTask task)
    {
        if (task.LastResult == OnlineClient.Result.OK)
        {
            m_newsItems = ((OnlineTask_LoadNews)task).NewsItems;
        }
        if (NewsItemsLoaded != null)
        {
            NewsItemsLoaded(task.LastResult);
        }
    }

    /// <summary>
    /// Linking or unlinking an account can change the account friends, so both lists are looked up
    /// again.
    /// </summary>
    private void OnAccountLinked(OnlineAccount account)
    {
        this.LookupFriends();
    }

    private void OnAccountUnlinked(OnlineAccount account)
    {
        this.LookupFriends();
    }

    /// <summary>
    /// Re-sends device data after a language change. The shown code passes no callback, so nothing
    /// handles the result here.
    /// </summary>
    private void OnLanguageChanged()
    {
        this.UpdateDevice();
    }

    #endregion

    #region Server methods

    public void UpdateDevice()
    {
        // Request already in progress?
        if (OnlineManager.Instance.FindTask<OnlineTask_UpdateDevice>() == null)
        {
            OnlineManager.Instance.AddTask(new OnlineTask_UpdateDevice());
        }
    }

    /// <summary>
    /// Does nothing while logged out. Otherwise the two lookups run independently, so
    /// FriendPlayersChanged can fire once per source.
    /// </summary>
    public void LookupFriends()
    {
        if (!IsLoggedIn)
        {
            return;
        }

        this.LookupSaveGameFriends();
        this.LookupAccountFriends();
    }

    private void LookupSaveGameFriends()
    {
        // With no save-game friends the list is cleared and merged at once, without any server
        // request.
        if (SaveGameManager.Friends.Count > 0)
        {
            // Request already in progress?
            if (OnlineManager.Instance.FindTask<OnlineTask_LookupFriendsById>() == null)
            {
                var playerIds = new List<string>(SaveGameManager.Friends.Count);
                SaveGameManager.Friends.ForEach(f => playerIds.Add(f.id));
                OnlineManager.Instance.AddTask(new OnlineTask_LookupFriendsById(playerIds), this.OnLookupFriendsByIdTaskFinished);
            }
        }
        else
        {
            m_saveGameFriendPlayers.Clear();
            this.CombineFriendPlayers();
        }
    }

    /// <summary>
    /// A failed lookup leaves the old list in place and raises no change event.
    /// </summary>
    private void OnLookupFriendsByIdTaskFinished(OnlineTask task)
    {
        if (task.LastResult == OnlineClient.Result.OK)
        {
            var t = (OnlineTask_LookupFriendsById)task;
            m_saveGameFriendPlayers = t.FriendPlayers;
            this.CombineFriendPlayers();
        }
    }

    private void LookupAccountFriends()
    {
        if (OnlineTask_LookupAccountFriends.DoesAnyAccountHaveFriends())
        {
            // Request already in progress?
            if (OnlineManager.Instance.FindTask<OnlineTask_LookupAccountFriends>() == null)
            {
                OnlineManager.Instance.AddTask(new OnlineTask_LookupAccountFriends(), this.OnLookupFriendsTaskFinished);
            }
        }
        else
        {
            m_accountFriendPlayers.Clear();
            this.CombineFriendPlayers();
        }
    }

    private void OnLookupFriendsTaskFinished(OnlineTask task)
    {
        // Recorded for every result, unlike the save-game lookup, so LastFriendLookupError
        // reflects only account friends.
        m_lastFriendLookupError = task.LastResult;

        if (task.LastResult == OnlineClient.Result.OK)
        {
            var t = (OnlineTask_LookupAccountFriends)task;
            m_accountFriendPlayers = t.FriendPlayers;
            this.CombineFriendPlayers();
        }
    }

    /// <summary>
    /// Account friends [A,B] and save-game friends [B,C] combine to [A,B,C], with B taken from the
    /// account list. C is only added if its id is still in SaveGameManager.Friends.
    /// </summary>
    private void CombineFriendPlayers()
    {
        m_allFriendPlayers.Clear();
        m_allFriendPlayers.AddRange(m_accountFriendPlayers);
        foreach (var saveGameFriend in m_saveGameFriendPlayers)
        {
            // If a player is in both lists, the account friend takes priority
            // - it may have more player data particularly given full account linking will be required to show it in UI
            if (m_allFriendPlayers.Find(f => f.id == saveGameFriend.id) == null && SaveGameManager.Friends.Exists(f => f.id == saveGameFriend.id))
            {
                m_allFriendPlayers.Add(saveGameFriend);
            }
        }
        if (FriendPlayersChanged != null)
        {
            FriendPlayersChanged();
        }
    }

    /// <summary>
    /// On failure only the error is recorded here. Login failures are handled through the Restarted
    /// event instead.
    /// </summary>
    private void OnLoginTaskFinished(OnlineTask task)
    {
        m_lastLoginError = task.LastResult;

        if (task.LastResult == OnlineClient.Result.OK)
        {
            // IsLoggedIn, player and config are set before LoggedIn fires, so handlers see the
            // full logged-in state. The friend lookup comes last because LookupFriends returns
            // early while logged out.
            this.IsLoggedIn = true;

            this.SetPlayer(m_loginTask.Player);
            this.SetConfig(m_loginTask.Config);
            if (LoggedIn != null)
            {
                LoggedIn();
            }

            this.LookupFriends();
        }
    }

    /// <summary>
    /// Queued tasks are aborted but the current task is not.
    /// </summary>
    private void OnLoginTaskRestarted(OnlineTask task)
    {
        m_lastLoginError = task.LastResult;

        // Abort all queued tasks
        var queuedTasks = new List<OnlineTask>(m_queuedTasks);
        m_queuedTasks.Clear();

        queuedTasks.ForEach(t => t.Abort(OnlineClient.Result.Aborted));

        if (LoginFailed != null)
        {
            LoginFailed(task.LastResult);
        }
    }

    /// <summary>
    /// Called once per Update, and does at most one state change per frame. A finished task is
    /// cleared on one frame, and the next task is taken on a later one.
    /// </summary>
    private void ProcessTasks()
    {
        // While the block timer is running, tasks are aborted with ServerBlocked rather than held,
        // so the queue drains at one task per frame during a block.
        bool serverBlocked = BlockRequestsTimeRemaining > 0;

        if (m_currentTask != null)
        {
            // A current task in any status other than Waiting or Finished is left alone until a
            // later frame.
            switch (m_currentTask.Status)
            {
                case OnlineTaskStatus.Waiting:
                    if (serverBlocked)
                    {
                        m_currentTask.Abort(OnlineClient.Result.ServerBlocked);
                    }
                    else
                    {
                        m_currentTask.Start();
                    }
                    break;

                case OnlineTaskStatus.Finished:
                    m_currentTask = null;
                    break;
            }
        }
        else
        {
            if (m_queuedTasks.Count > 0)
            {
                // Element 0 has the lowest Priority value because AddTask keeps the queue sorted.
                m_currentTask = m_queuedTasks[0];
                m_queuedTasks.RemoveAt(0);

                if (serverBlocked)
                {
                    m_currentTask.Abort(OnlineClient.Result.ServerBlocked);
                }
                else
                {
                    m_currentTask.Start();
                }
            }
        }
    }

    /// <summary>
    /// Maps a failed result to a global retry block, a re-login, or a game-update flag. Results
    /// listed as no action leave the block timer unchanged.
    /// </summary>
    public void HandleRequestError(OnlineTask task)
    {
        float retryAfterDelay = 0f;

        switch (task.LastResult)
        {
            case OnlineClient.Result.AlreadyExists:
            case OnlineClient.Result.ValidationFailed:
            case OnlineClient.Result.PlayerNotFound:
            case OnlineClient.Result.AccountNotFound:
            case OnlineClient.Result.EventNotFound:
            case OnlineClient.Result.LeaderboardNotFound:
            case OnlineClient.Result.LeaderboardClosed:
            case OnlineClient.Result.DataUnavailable:
            case OnlineClient.Result.DataConflict:
            case OnlineClient.Result.NoEffect:
            case OnlineClient.Result.ResolveLinkConflict:
            case OnlineClient.Result.AccountLogInAgain:
            case OnlineClient.Result.AccountBlocked:
            case OnlineClient.Result.AccountUpdateSSO:
            case OnlineClient.Result.AccountNoPermission:
            case OnlineClient.Result.AccountAuthoriseApp:
            case OnlineClient.Result.DNSError:
            case OnlineClient.Result.CouldNotConnect:
            case OnlineClient.Result.RequestCanceled:
            case OnlineClient.Result.Aborted:
            case OnlineClient.Result.OK:
            case OnlineClient.Result.InProgress:
                // No action
                break;
            case OnlineClient.Result.NotLoggedIn:
                // This should include expired tokens so need to stop sending authenticated requests
                if (this.IsLoggedIn)
                {
                    // Must run before the login task is queued, because logging out clears the
                    // queue and would otherwise abort the new login.
                    this.HandleLoggedOut();
                }
                // Re-login (if not explicitly logging in)
                if (task != m_loginTask)
                {
                    // Current task may be cleared before the login task is started when calling AddTask
                    m_loginTask.Restart();
                    this.AddTask(m_loginTask);
                }
                break;
            case OnlineClient.Result.SendError:
            case OnlineClient.Result.ReceiveError:
            case OnlineClient.Result.WebClientPending:
            case OnlineClient.Result.OtherWebException:
                retryAfterDelay = RetryIntervalUserNetwork;
                break;
            case OnlineClient.Result.Maintenance:
                retryAfterDelay = RetryIntervalMaintenance;
                break;
            case OnlineClient.Result.ServerError:
            case OnlineClient.Result.UnexpectedResponse:
                retryAfterDelay = RetryIntervalServerError;
                break;
            case OnlineClient.Result.GameCodeException:
                retryAfterDelay = RetryIntervalGameCodeException;
                break;
            case OnlineClient.Result.GameUpdateRequiredForLogin:
                // The game-update results set a static flag and add no retry block.
                OnlineManager.IsGameUpdateRequiredForLogin = true;
                break;
            case OnlineClient.Result.GameUpdateRequiredForScores:
                OnlineManager.IsGameUpdateRequiredForScores = true;
                break;
            // Any result not listed, including ones added later, falls back to a 60-second block.
            default:
                retryAfterDelay = RetryIntervalOtherError;
                break;
        }

        // Blocked requests as specified by the task result. Only extend the interval if the requested interval is longer than the current block.
        if (task.LastResult != OnlineClient.Result.OK && retryAfterDelay > 0.0f && BlockRequestsTimeRemaining < retryAfterDelay)
        {
            this.BlockRequestsTimeRemaining = Mathf.Max(retryAfterDelay, BlockRequestsTimeRemaining);
            this.BlockRequestsReason = task.LastResult;
        }
    }

    /// <summary>
    /// Clears login state and aborts the current task and the whole queue before notifying
    /// LoggedOut listeners.
    /// </summary>
    private void HandleLoggedOut()
    {
        this.IsLoggedIn = false;

        m_currentTask.Abort(OnlineClient.Result.Aborted);
        m_currentTask = null;

        // Abort all queued tasks
        var queuedTasks = new List<OnlineTask>(m_queuedTasks);
        m_queuedTasks.Clear();

        queuedTasks.ForEach(t => t.Abort(OnlineClient.Result.Aborted));

        if (LoggedOut != null)
        {
            LoggedOut();
        }
    }

    /// <summary>
    /// Accepts null. In that case only the reference is cleared and nothing is saved.
    /// </summary>
    public void SetPlayer(OnlinePlayer player)
    {
        m_player = player;

        if (player != null)
        {
            PlayerPrefs.SetString(LastPlayerIdKey, player.id);

            // Save game takes priority
            player.name = this.PlayerName;
            player.avatar = this.PlayerAvatar;
        }
    }

    /// <summary>
    /// A null config is stored without notifying anyone, after which GetConfigFlag returns false.
    /// Ads and items are updated before collectables refresh and before ConfigChanged fires.
    /// </summary>
    public void SetConfig(OnlineConfig config)
    {
        m_config = config;
        if (config != null)
        {
            AdManager.SetConfig(config.Ads);

            ItemManager.Instance.SetConfig(config.ItemConfigList);
            // Item records can be refreshed at any time, which may update the spawn state when hinting the collectable menu
            Singleton<CollectableManager>.Instance.RefreshCanSpawnStates();

            if (ConfigChanged != null)
            {
                ConfigChanged();
            }
        }
    }

    public bool GetConfigFlag(string flag)
    {
        return m_config != null ? m_config.Flags.Contains(flag) : false;
    }

    #endregion

    #region Unity messages

    /// <summary>
    /// Resets the static state of any earlier manager and queues the server-status and login tasks.
    /// Their run order follows Priority, not the order they are added here.
    /// </summary>
    private void Awake()
	{
        OnlineManager.Instance = this;
        this.IsLoggedIn = false;

        this.BlockRequestsTimeRemaining = 0.0f;
        this.BlockRequestsReason = OnlineClient.Result.OK;
        OnlineManager.IsGameUpdateRequiredForLogin = false;
        OnlineManager.IsGameUpdateRequiredForScores = false;

        m_lastLoginError = OnlineClient.Result.InProgress;
        m_lastFriendLookupError = OnlineClient.Result.InProgress;

        // Subscribed once, which works because the same login task instance is restarted and
        // queued again rather than replaced.
        m_loginTask.Finished += this.OnLoginTaskFinished;
        m_loginTask.Restarted += this.OnLoginTaskRestarted;

        // Listen to account merges to update friend lists
        OnlineAccount.Linked += this.OnAccountLinked;
        OnlineAccount.Unlinked += this.OnAccountUnlinked;

        // Listen to language changes so player device is kept up-to-date
        LocManager.LanguageChanged += this.OnLanguageChanged;

        this.AddTask(m_serverStatusTask);
        this.AddTask(m_loginTask);

        // Processing stays off until Init, even though both tasks are already queued.
        m_canProcessTasks = false;
	}

    private void Update()
    {
        if (m_canProcessTasks)
        {
            // Unscaled time lets the block count down even when the game's timescale is 0. Like
            // task processing, it only runs after Init.
            this.BlockRequestsTimeRemaining = Mathf.Max(0.0f, BlockRequestsTimeRemaining - Time.unscaledDeltaTime);
            this.ProcessTasks();
        }
    }

    #endregion
}

/// <summary>
/// One news post read from the server. The constructor drops posts meant for other versions or
/// stores, leaving IsValid false.
/// </summary>
public class OnlineNewsItem
{
    private const string ResourceImageProtocol = "res://";

    private string m_id;
    private string m_postedDate;
    private bool m_isPersonal;
    private string m_iconName;
    private string m_title;
    private string m_message;
    private string m_imageURL;
    private string m_imageResourceName;
    private List<DeepLink> m_links = new List<DeepLink>();
    private bool m_isValid;

    public OnlineNewsItem(Hashtable data)
    {
        m_id = HashtableUtils.GetString(data, "news_id", string.Empty);
        // Early returns leave IsValid false and every later field at its default.
        m_isValid = false;

        // Concerns news filtered by application version, only if version is provided - version with any revision number matches so filters by feature version only
        string newsVersion = HashtableUtils.GetString(data, "ver", string.Empty);
        // Version filtering is a prefix match, so news version "1.2" matches app versions "1.2.0"
        // and "1.2.7".
        if (!string.IsNullOrEmpty(newsVersion) && !AppInfo.Version.StartsWith(newsVersion))
        {
            return;
        }

        // Concerns news filtered by app store, only if app store is provided
        string newsAppStore = HashtableUtils.GetString(data, "platform", string.Empty);
        if (!string.IsNullOrEmpty(newsAppStore) && newsAppStore != AppInfo.StoreName)
        {
            return;
        }

        m_isPersonal = HashtableUtils.GetBool(data, "is_personal", false);
        // The posted date is kept only as a formatted year-month-day string.
        m_postedDate = HashtableUtils.GetDate(data, "posted_date").ToString("yyyy-MM-dd");
        m_iconName = HashtableUtils.GetString(data, "icon", string.Empty);
        m_title = HashtableUtils.GetString(data, "title", string.Empty);
        m_message = HashtableUtils.GetString(data, "message", string.Empty);
        m_imageURL = HashtableUtils.GetString(data, "image_url", string.Empty);
        if (m_imageURL.StartsWith(OnlineNewsItem.ResourceImageProtocol))
        {
            m_imageResourceName = m_imageURL.Substring(OnlineNewsItem.ResourceImageProtocol.Length);
            m_imageURL = null;
        }

        // Up to two links are read, and links that are missing or fail IsValid are skipped. Each
        // is created with this item while its IsValid is still false.
        DeepLink deepLink;
        deepLink = DeepLink.CreateFromNewsLink(this, HashtableUtils.GetString(data, "link_url", string.Empty));
        if (deepLink != null && deepLink.IsValid)
        {
            m_links.Add(deepLink);
        }

        deepLink = DeepLink.CreateFromNewsLink(this, HashtableUtils.GetString(data, "link_url_2", string.Empty));
        if (deepLink != null && deepLink.IsValid)
        {
            m_links.Add(deepLink);
        }

        m_isValid = true;
    }

    public string Id { get { return m_id; } }

    public bool IsValid { get { return m_isValid; } }

    public bool IsPersonal { get { return m_isPersonal; } }

    public string PostedDate { get { return m_postedDate; } }

    public string IconName { get { return m_iconName; } }

    public string Title { get { return m_title; } }

    public string Message { get { return m_message; } }

    public string ImageURL { get { return m_imageURL; } }

    public string ImageResourceName { get { return m_imageResourceName; } }

    public List<DeepLink> Links { get { return m_links; } }

    /// <summary>
    /// Checked against the save game on every read, so MarkViewed takes effect at once.
    /// </summary>
    public bool Viewed { get { return SaveGameManager.ViewedNewsItemIds.Contains(m_id); } }

    public void MarkViewed()
    {
        SaveGameManager.MarkNewsItemViewed(m_id);
    }
}
