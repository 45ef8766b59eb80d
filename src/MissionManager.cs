/*
 * Keeps the mission prefab lists and tracks which main mission is selected, saving that choice in
 * the profile under one key. Load picks the saved or first main mission and creates it as a child
 * of this object. Later selections, temporary starts and multiplayer starts go through
 * LoadMission, which fades the screen and swaps the single live Mission.Instance inside the fade
 * callback. Save, medal and leaderboard entries are registered for all four prefab sources at
 * Start and again in Load. Online events are fetched by a task and cached to a JSON file, which is
 * read back when the fetch cannot connect; EventsLoaded then announces the result.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

public class MissionManager : Singleton<MissionManager>
{

    private const string CurrentMainMissionKey = "current_mission";

    /// <summary>
    /// Maximum age in hours at which the cached events file is still used offline; the test is
    /// less-or-equal, so a copy exactly this old still loads.
    /// </summary>
    public int offlineEventExpiryHours = 24;

    public List<Mission> mainMissions;
    public List<Mission> eventMissions;
    public List<Mission_Multiplayer> multiplayerMissions;
    public Mission creditsMission;
    
    /// <summary>
    /// Raised after every events task finishes, with the current Events list and the task result,
    /// even when the list did not change or an exception was caught.
    /// </summary>
    public Action<List<OnlineEvent>, OnlineClient.Result> EventsLoaded;
    
    /// <summary>
    /// UTC time of the events now held: set on a successful fetch and written to the cache, or
    /// taken from the cache's stored date when loading offline.
    /// </summary>
    private DateTime m_eventsDate;

    /// <summary>
    /// Name of the mission whose fade is in progress; null or empty means no load is pending.
    /// </summary>
    private string m_loadingMissionName;

    private Mission m_currentMainMission;

    public Mission CurrentMainMission
    {
        get { return m_currentMainMission; }
    }

    public Mission NextDiscountedOrNewMission
    {
        get
        {
            // Prefers the first locked mission that is discounted, then the first mission flagged
            // new; yields null when neither exists.
            Mission mission = mainMissions.Find(m => !m.Unlocked && m.IsDiscounted);
            if (!mission)
            {
                mission = mainMissions.Find(m => m.IsNew);
            }
            
            return mission;
        }
    }
    
    private string EventsFilePath
    {
        get { return Path.Combine(Application.persistentDataPath, "events.dat"); }
    }

    public List<OnlineEvent> Events
    {
        get;
        private set;
    }
    
    public bool IsLoadingMission
    {
        get { return !string.IsNullOrEmpty(m_loadingMissionName); }
    }

    /// <summary>
    /// Creates the mission directly, without the fade that LoadMission uses. Init runs on every
    /// main mission before the saved name is looked up and its Unlocked flag is checked.
    /// </summary>
    public void Load()
    {
        // Initialize mission data
        InitMissionData();

        // Initialize main missions
        mainMissions.ForEach(m => m.Init());

        // Determine current mission
        m_currentMainMission = mainMissions.Find(m => m.name == SaveGameManager.GetProfileString(CurrentMainMissionKey));

        // If this is the first time, select first mission
        if (!m_currentMainMission || !m_currentMainMission.Unlocked)
        {
            // Falls back to the first entry, so mainMissions must not be empty; rewriting the key
            // lets the next launch find this mission.
            m_currentMainMission = mainMissions[0];
            SaveGameManager.SetProfileString(CurrentMainMissionKey, m_currentMainMission.name);
        }

        // Load current mission
        CreateMissionInstance(m_currentMainMission);

        // Clear new flag on current mission
        m_currentMainMission.IsNew = false;
    }

    /// <summary>
    /// The choice is saved before the load starts, so it persists even when LoadMission drops the
    /// request because another load is pending.
    /// </summary>
    public void SelectMainMission(Mission mission, bool startAutomatically = false)
    {
        if (!mainMissions.Contains(mission))
        {
            return;
        }

        // Analytics
        AnalyticsManager.SendEvent("select_location", "name", mission.MissionId);

        // Set and save current mission
        m_currentMainMission = mission;
        SaveGameManager.SetProfileString(CurrentMainMissionKey, m_currentMainMission.name);

        // Load mission now
        LoadMission(m_currentMainMission, startAutomatically);
    }

    /// <summary>
    /// Looks up by prefab name; when nothing matches it returns false and changes nothing.
    /// </summary>
    public bool StartMultiplayerMission(string missionName)
    {
        Mission_Multiplayer mission = multiplayerMissions.Find(m => m.name == missionName);
        if (mission)
        {
            Title.Hide();
            StartTemporaryMission(mission);
            return true;
        }

        return false;
    }

    public void StartTemporaryMission(Mission mission)
    {
        LoadMission(mission, true, true);
    }

    /// <summary>
    /// Only one load runs at a time: a request made during a pending fade is dropped, whichever
    /// mission it names. The name is cleared inside the callback after the swap, so
    /// IsLoadingMission stays true through the whole fade.
    /// </summary>
    private void LoadMission(Mission mission, bool startAutomatically, bool isTemporary = false)
    {
        // Currently loading a mission?
        if (IsLoadingMission)
        {
            // Already loading the same mission? Ignore
            if (mission.name == m_loadingMissionName)
            {
                return;
            }

            // Loading a different mission. Bad.
            return;
        }

        m_loadingMissionName = mission.name;

        Singleton<ScreenTransitionManager>.Instance.FadeOut(
            delegate { 
                // Instantiate mission
                CreateMissionInstance(mission);
                m_loadingMissionName = string.Empty;

                // Without automatic start the hub background is hidden and the title-load screen
                // shown instead of beginning play.
                if (startAutomatically)
                {
                    Mission.Instance.IsTemporary = isTemporary;
                    Mission.Instance.Begin();
                }
                else
                {
                    GUIPiece.Get<GUIPiece_HubScreenBackground>().Hide();
                    GUIScreenManager.SetScreen<GUIScreen_TitleLoad>();
                }
            },
            mission.transitionName);
    }

    /// <summary>
    /// Keeps at most one live instance: a matching Mission.Instance is reused, and a different one
    /// is destroyed before the prefab is cloned.
    /// </summary>
    private void CreateMissionInstance(Mission mission)
    {
        // Already instantiated?
        if (Mission.Instance)
        {
            if (Mission.Instance.name == mission.name)
            {
                return;
            }

            // Different mission, destroy
            Destroy(Mission.Instance.gameObject);
        }

        Mission missionInstance = Instantiate(mission);
        // Unity appends a clone suffix to instantiated names; restoring the prefab name is what
        // lets the name check above recognise this instance later.
        missionInstance.name = mission.name;
        missionInstance.transform.parent = transform;
        missionInstance.OnInstantiated();
    }

    /// <summary>
    /// Counts finalised medals of this name across online events, keyed by event Id, and main
    /// missions, keyed by prefab name; eventMissions itself is not scanned.
    /// </summary>
    public int GetMedalCount(string medalName)
    {
        int count = 0;
        foreach (OnlineEvent ev in Events)
        {
            if (SaveGameManager.GetMedalIsFinalised(ev.Id, medalName))
            {
                count++;
            }
        }
        foreach (Mission mission in mainMissions)
        {
            if (SaveGameManager.GetMedalIsFinalised(mission.name, medalName))
            {
                count++;
            }
        }
        return count;
    }

    public void InitMissionData()
    {
        // Initialize mission data
        mainMissions.ForEach(m => InitMissionData(m));
        eventMissions.ForEach(m => InitMissionData(m));
        multiplayerMissions.ForEach(m => InitMissionData(m));
        InitMissionData(creditsMission);
    }

    public void LoadEvents()
    {
        // When FindTask already returns an events task, no second one is added.
        if (OnlineManager.Instance.FindTask<OnlineTask_LoadEvents>() == null)
        {
            OnlineManager.Instance.AddTask(new OnlineTask_LoadEvents(), OnLoadEventsTaskFinished);
        }
    }
    
    private void OnLoadEventsTaskFinished(OnlineTask task)
    {
        try
        {
            switch (task.LastResult)
            {
            case OnlineClient.Result.OK:
                ArrayList eventDataList = (ArrayList)task.ResultObj;
                // Stamped before saving so the cache records the fetch time used by the offline
                // expiry check.
                m_eventsDate = DateTime.UtcNow;
                SaveEventsFromArray(eventDataList);
                LoadEventsFromArray(eventDataList);
                break;
                 
            // Only these two failures fall back to the cache; any other result leaves Events as it
            // was.
            case OnlineClient.Result.DNSError:
            case OnlineClient.Result.CouldNotConnect:
                // Check local file for stored events
                string filepath = EventsFilePath;
                // With no cache file, Events keeps its previous contents.
                if (File.Exists(filepath))
                {
                    string eventsData = File.ReadAllText(filepath, System.Text.Encoding.UTF8);
                    Hashtable ht = eventsData.hashtableFromJson();
                    DateTime date = ht.GetDate("date");
                    // The stored date is a UtcNow value. With 24 hours, a copy aged 23 hours
                    // loads and one aged 25 clears Events.
                    TimeSpan dt = DateTime.UtcNow - date;
                    // Is the event data recent enough?
                    if (dt.TotalHours <= offlineEventExpiryHours)
                    {
                        LoadEventsFromArray(ht.GetArrayList("events"));
                        m_eventsDate = date;
                    }
                    else
                    {
                        Events.Clear();
                    }
                }
                break;
            }
        }
        catch (Exception)
        {
        }
        
        // Runs even when the try block threw; Events may then be partly filled, since
        // LoadEventsFromArray clears before adding.
        if (EventsLoaded != null)
        {
            EventsLoaded(Events, task.LastResult);
        }
    }

    /// <summary>
    /// Writes the fetch date and the raw event array as one JSON object; a failed write is
    /// swallowed and only means no offline copy.
    /// </summary>
    private void SaveEventsFromArray(ArrayList eventDataList)
    {
        try
        {
            Hashtable ht = new Hashtable();
            ht.SetDate("date", m_eventsDate);
            ht["events"] = eventDataList;

            File.WriteAllText(EventsFilePath, ht.toJson(), System.Text.Encoding.UTF8); 
        }
        catch (Exception)
        {

        }
    }

    /// <summary>
    /// Replaces Events entirely; entries whose Mission does not resolve are skipped, so Events can
    /// be shorter than the array.
    /// </summary>
    private void LoadEventsFromArray(ArrayList eventDataList)
    {
        Events.Clear();
        foreach (Hashtable eventData in eventDataList)
        {
            OnlineEvent ev = new OnlineEvent();
            ev.FromHashtable(eventData);

            // Ignore events with missing/invalid data
            if (!ev.Mission)
            {
                continue;
            }

            // Add to list
            Events.Add(ev);
        }
    }

    /// <summary>
    /// Save and medal entries are keyed by MissionId; a leaderboard group is added only when
    /// HasLeaderboard is set.
    /// </summary>
    private void InitMissionData(Mission missionPrefab)
    {
        // Create leaderboard & medals for this mission
        string missionName = missionPrefab.MissionId;
        SaveGameManager.CreateMission(missionName, missionPrefab.Units, missionPrefab.Sorting);

        // Initialise medals
        foreach (MissionMedal medal in missionPrefab.medals)
        {
            SaveGameManager.CreateMedal(missionName, medal.name);    
        }

        // Add game-wide leaderboard group for this mission
        if (missionPrefab.HasLeaderboard)
        {
            LeaderboardManager.Instance.AddLeaderboardGroup(missionName, missionPrefab);
        }
    }

    protected override void Awake()
    {
        base.Awake();

        // Created in Awake so GetMedalCount and the event loaders have a list before any fetch
        // completes.
        Events = new List<OnlineEvent>();
    }

    void Start()
    {
        InitMissionData();
    }
}
