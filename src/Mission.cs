using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// A location and the run played on it. MissionManager instantiates the current one, which loads
/// its location scene and becomes Instance. Begin loads the run; the player spawns on the
/// starting mount; Finish, Abort or End stop it, keep the score and coins, and hand over to the
/// screens that follow. Subclasses fill in the run through the virtual hooks.
/// </summary>
public class Mission : Item
{
	private enum State
	{
		Idle,
		Loading,
		Running,
		Paused,
		Stopped
	}

	private const string OverallRunCountKey = "overall_run_count";

	private static string s_loadedSceneName;

	public static Mission Instance;

	public static Action<Mission> MissionStarted;
	public static Action<Mission> Finished;
	public static Action PlayerKilled;

	//-------------------------------------------------------------------------
	// Inspector data
	//-------------------------------------------------------------------------
	[Header("Mission")]
	public string sceneName;
	public string transitionName;
	public string mapCameraNode;
	public Vector3 startPos;
	public Player playerPrefab;
	public MissionMedal[] medals;
	public List<MissionStartingMount> startingMounts;
	public List<MusicTrack> musicTracks;
	public List<Item_Booster> secondChanceBoosters;
	public float secondChanceThreatOffset = -100;

	//-------------------------------------------------------------------------
	// Runtime
	//-------------------------------------------------------------------------
	private State m_state = State.Idle;
	private int m_loadingFrames;
	private float m_score;
	private int m_coins;
	private int m_committedCoins;
	private float m_currentDistance;
	private float m_runTime;
	private bool m_hasUsedSecondChance;
	private Vector3 m_originOffset;
	private GameObject m_startingMountNPC;
	private bool m_isSubscribed;

	//-------------------------------------------------------------------------
	// Properties
	//-------------------------------------------------------------------------
	public static int OverallRunCount
	{
		get { return SaveGameManager.GetProperty(OverallRunCountKey); }
	}

	public string MissionId
	{
		get { return name; }
	}

	public bool IsTemporary { get; set; }

	/// <summary>
	/// Set by Restart: the next title load begins the run at once.
	/// </summary>
	public bool StartAutomatically { get; set; }

	public Vector3 StartPos
	{
		get { return startPos + m_originOffset; }
	}

	public bool IsRunningOrStopped
	{
		get { return m_state != State.Idle; }
	}

	public bool IsRunning
	{
		get { return m_state == State.Running || m_state == State.Paused; }
	}

	public bool IsStopped
	{
		get { return m_state == State.Stopped; }
	}

	public virtual int Score
	{
		get { return Mathf.FloorToInt(m_score); }
	}

	public int CoinCount
	{
		get { return m_coins; }
	}

	public float CurrentDistance
	{
		get { return m_currentDistance; }
	}

	/// <summary>
	/// Seconds of game time since the player could first move.
	/// </summary>
	public float RunTime
	{
		get { return m_runTime; }
	}

	public bool HasUsedSecondChance
	{
		get { return m_hasUsedSecondChance; }
	}

	public GameObject CurrentStartingMountNPC
	{
		get { return m_startingMountNPC; }
	}

	public virtual bool IsMultiplayer { get { return false; } }
	public virtual bool EnablePowerups { get { return true; } }
	public virtual bool ShowDistanceSigns { get { return false; } }
	public virtual bool ShowBestDistanceSign { get { return false; } }
	public virtual bool AllowRestart { get { return true; } }
	public virtual bool AllowPhotos { get { return true; } }
	public virtual bool HasLeaderboard { get { return true; } }
	public virtual bool AllowSecondChanceItem { get { return false; } }
	public virtual bool AllowItemChallenges { get { return false; } }
	public virtual bool AllowStuntPoints { get { return false; } }
	public virtual LeaderboardUnits Units { get { return LeaderboardUnits.Point; } }

	public LeaderboardSorting Sorting
	{
		get { return LeaderboardSorting.Descending; }
	}

	//-------------------------------------------------------------------------
	// Objectives
	//-------------------------------------------------------------------------
	public override List<IObjective> GetObjectives()
	{
		List<IObjective> objectives = base.GetObjectives();
		foreach (MissionMedal medal in medals)
		{
			objectives.Add(medal);
		}
		foreach (MissionStartingMount startingMount in startingMounts)
		{
			objectives.Add(startingMount);
		}
		return objectives;
	}

	/// <summary>
	/// The goals offered for the next run; the modes with goals override it.
	/// </summary>
	public virtual List<Challenge> GenerateChallengeList()
	{
		return new List<Challenge>();
	}

	/// <summary>
	/// The lowest medal not yet won, or null when all are.
	/// </summary>
	public MissionMedal GetNextTargetMedal()
	{
		MissionMedal target = null;
		foreach (MissionMedal medal in medals)
		{
			if (!medal.IsComplete && (target == null || LeaderboardUtils.IsScoreBetter(Sorting, target.score, medal.score)))
			{
				target = medal;
			}
		}
		return target;
	}

	//-------------------------------------------------------------------------
	// Starting mounts and music
	//-------------------------------------------------------------------------
	private string StartingMountKey
	{
		get { return "starting_mount_" + name; }
	}

	private string MusicTrackKey
	{
		get { return "music_track_" + name; }
	}

	public int GetSelectedStartingMountIndex()
	{
		int index = SaveGameManager.GetProperty(StartingMountKey);
		if (index < 0 || index >= startingMounts.Count || !startingMounts[index].IsFinalised)
		{
			return 0;
		}
		return index;
	}

	public MissionStartingMount GetCurrentStartingMountConfig()
	{
		return startingMounts.Count > 0 ? startingMounts[GetSelectedStartingMountIndex()] : null;
	}

	public void SelectStartingMount(MissionStartingMount startingMount)
	{
		int index = startingMounts.IndexOf(startingMount);
		if (index >= 0)
		{
			SelectStartingMount(index);
		}
	}

	public void SelectStartingMount(int index)
	{
		SaveGameManager.SetProperty(StartingMountKey, index);

		// The map selects on the mission's prefab; only the live instance shows its mount
		Mission instance = Instance;
		if (instance && instance.name == name && !instance.IsRunningOrStopped)
		{
			instance.CreateStartingMount();
		}
	}

	public MusicTrack GetSelectedMusicTrack()
	{
		if (musicTracks.Count == 0)
		{
			return null;
		}
		return musicTracks[Mathf.Clamp(SaveGameManager.GetProperty(MusicTrackKey), 0, musicTracks.Count - 1)];
	}

	public void SelectNextMusicTrack()
	{
		SelectMusicTrack(1);
	}

	public void SelectPreviousMusicTrack()
	{
		SelectMusicTrack(-1);
	}

	private void SelectMusicTrack(int step)
	{
		if (musicTracks.Count == 0)
		{
			return;
		}
		int index = Mathf.Clamp(SaveGameManager.GetProperty(MusicTrackKey), 0, musicTracks.Count - 1);
		SaveGameManager.SetProperty(MusicTrackKey, (index + step + musicTracks.Count) % musicTracks.Count);
	}

	private void CreateStartingMount()
	{
		if (StartingMount.Instance)
		{
			Destroy(StartingMount.Instance.gameObject);
			StartingMount.Instance = null;
		}

		MissionStartingMount config = GetCurrentStartingMountConfig();
		if (config == null || string.IsNullOrEmpty(config.startingMountName))
		{
			return;
		}

		StartingMount prefab = Resources.Load<StartingMount>(config.startingMountName);
		if (prefab)
		{
			StartingMount startingMount = Instantiate(prefab, StartPos, Quaternion.identity);
			startingMount.transform.parent = transform;
		}
	}

	//-------------------------------------------------------------------------
	// Loading
	//-------------------------------------------------------------------------
	/// <summary>
	/// Called by MissionManager on the location list when it loads.
	/// </summary>
	public void Init()
	{
		if (startingMounts.Count > 0 && GetSelectedStartingMountIndex() == 0)
		{
			SaveGameManager.SetProperty(StartingMountKey, 0);
		}
	}

	/// <summary>
	/// Called on the live copy MissionManager made: it becomes Instance and loads its location.
	/// </summary>
	public virtual void OnInstantiated()
	{
		Instance = this;
		m_state = State.Idle;

		// A mission on the location already loaded keeps it
		if (sceneName != s_loadedSceneName || !Location.Instance)
		{
			if (!string.IsNullOrEmpty(s_loadedSceneName))
			{
				SceneManager.UnloadSceneAsync(s_loadedSceneName);
			}
			if (!string.IsNullOrEmpty(sceneName))
			{
				SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
			}
			s_loadedSceneName = sceneName;
		}
		else
		{
			// The location the last mission played on starts again from its beginning
			Location.Instance.Reload();
		}

		Subscribe(true);
		CreateStartingMount();
	}

	protected virtual void Awake()
	{
	}

	protected virtual void OnDestroy()
	{
		Subscribe(false);
		if (Instance == this)
		{
			Instance = null;
		}
	}

	private void Subscribe(bool subscribe)
	{
		if (subscribe == m_isSubscribed)
		{
			return;
		}
		m_isSubscribed = subscribe;

		GUIScreen_Game game = GUIScreen.Get<GUIScreen_Game>();
		GUIScreen_GamePause pause = GUIScreen.Get<GUIScreen_GamePause>();
		GUIScreen_GamePhoto photo = GUIScreen.Get<GUIScreen_GamePhoto>();
		GUIScreen_GameDead dead = GUIScreen.Get<GUIScreen_GameDead>();
		GUIScreen_GameRestart restart = GUIScreen.Get<GUIScreen_GameRestart>();

		if (subscribe)
		{
			game.Opening += OnGameScreenOpening;
			game.Closing += OnGameScreenClosing;
			pause.Opening += OnPauseScreenOpening;
			pause.Closing += OnPauseScreenClosing;
			photo.Opening += OnTrickShotScreenOpening;
			photo.Closing += OnTrickShotScreenClosing;
			dead.Opening += OnGameDeadScreenOpening;
			dead.SecondChanceUsed += OnSecondChanceUsed;
			dead.Finished += OnGameDeadFinished;
			restart.ReadyToRestart += OnReadyToRestart;
			Location.OriginChanged += OnLocationOriginChanged;
		}
		else
		{
			if (game)
			{
				game.Opening -= OnGameScreenOpening;
				game.Closing -= OnGameScreenClosing;
			}
			if (pause)
			{
				pause.Opening -= OnPauseScreenOpening;
				pause.Closing -= OnPauseScreenClosing;
			}
			if (photo)
			{
				photo.Opening -= OnTrickShotScreenOpening;
				photo.Closing -= OnTrickShotScreenClosing;
			}
			if (dead)
			{
				dead.Opening -= OnGameDeadScreenOpening;
				dead.SecondChanceUsed -= OnSecondChanceUsed;
				dead.Finished -= OnGameDeadFinished;
			}
			if (restart)
			{
				restart.ReadyToRestart -= OnReadyToRestart;
			}
			Location.OriginChanged -= OnLocationOriginChanged;
		}
	}

	private void OnLocationOriginChanged(Vector3 offset)
	{
		m_originOffset += offset;
	}

	//-------------------------------------------------------------------------
	// Lifecycle
	//-------------------------------------------------------------------------
	/// <summary>
	/// Starts a run: the load screen shows until the location is there, then OnGameLoaded.
	/// </summary>
	public void Begin()
	{
		if (m_state != State.Idle && m_state != State.Stopped)
		{
			return;
		}

		StartAutomatically = false;
		m_state = State.Loading;
		m_loadingFrames = 0;
		m_score = 0;
		m_coins = 0;
		m_committedCoins = 0;
		m_currentDistance = 0;
		m_runTime = 0;
		m_hasUsedSecondChance = false;

		MarkUsed();
		foreach (ItemSet itemSet in ItemManager.Instance.itemSets)
		{
			if (itemSet.EquippedItem)
			{
				itemSet.EquippedItem.MarkUsed();
			}
		}

		Singleton<StuntManager>.Instance.ResetRun();

		if (MissionStarted != null)
		{
			MissionStarted(this);
		}

		OnStartMission();

		GUIScreenManager.SetScreen<GUIScreen_GameLoad>();
	}

	public void Pause()
	{
		if (m_state == State.Running)
		{
			m_state = State.Paused;
			OnPauseMission();
		}
	}

	public void Resume()
	{
		if (m_state == State.Running || m_state == State.Paused)
		{
			m_state = State.Running;
			OnResumeMission();
		}
	}

	/// <summary>
	/// Plays the run again: after the restart screen's fade the title load begins it at once.
	/// </summary>
	public void Restart()
	{
		StartAutomatically = true;

		// A run still going is ended first; ending goes to the restart screen too
		if (m_state == State.Loading || IsRunning)
		{
			Stop(StopMissionResult.End);
		}
		else
		{
			GUIScreenManager.SetScreen<GUIScreen_GameRestart>();
		}
	}

	/// <summary>
	/// The player quits the run.
	/// </summary>
	public void End()
	{
		Stop(StopMissionResult.End);
	}

	protected void Finish()
	{
		Stop(StopMissionResult.Finish);
	}

	protected void Abort()
	{
		Stop(StopMissionResult.Abort);
	}

	private void Stop(StopMissionResult result)
	{
		if (m_state == State.Idle || m_state == State.Stopped)
		{
			return;
		}

		m_state = State.Stopped;
		CancelInvoke("SpawnPlayer");

		CommitCoinsAndTokens();
		if (result == StopMissionResult.Finish && HasLeaderboard)
		{
			SaveGameManager.AddLeaderboardEntry(MissionId, new SaveGameLeaderboardEntry(Score, Singleton<RankManager>.Instance.CurrentDifficulty));
			SaveGameManager.UpdateBestDistance(MissionId, Mathf.FloorToInt(m_currentDistance));
		}
		SaveGameManager.SetProperty(OverallRunCountKey, OverallRunCount + 1);
		SaveGameManager.Save();

		if (Finished != null)
		{
			Finished(this);
		}

		OnStopMission(result);
	}

	/// <summary>
	/// Puts the mission back to before Begin, for a run started again on the same instance.
	/// </summary>
	protected void PrepareToRestartMission()
	{
		CancelInvoke("SpawnPlayer");
		if (m_startingMountNPC)
		{
			Destroy(m_startingMountNPC);
			m_startingMountNPC = null;
		}
		m_originOffset = Vector3.zero;
		m_state = State.Idle;
		CreateStartingMount();
	}

	/// <summary>
	/// Gives the run's coins to the save game; later calls give only what came since.
	/// </summary>
	public void CommitCoinsAndTokens()
	{
		if (m_coins > m_committedCoins)
		{
			SaveGameManager.AddCoins(m_coins - m_committedCoins, string.Empty);
			m_committedCoins = m_coins;
		}
	}

	private void Update()
	{
		if (m_state == State.Loading)
		{
			// One frame at least, so a location that is being replaced is not taken for this one
			m_loadingFrames++;
			if (m_loadingFrames > 1 && Location.Instance)
			{
				m_state = State.Running;
				OnGameLoaded();
			}
		}
		else if (m_state == State.Running || m_state == State.Paused)
		{
			if (Player.Instance)
			{
				m_runTime += Time.deltaTime;
				m_currentDistance = Mathf.Max(0, Player.Instance.transform.position.x - StartPos.x);
			}
			OnUpdateMission();
		}
	}

	//-------------------------------------------------------------------------
	// Player
	//-------------------------------------------------------------------------
	/// <summary>
	/// Brings in the starting mount's rider, then the player after the mount's delay.
	/// </summary>
	protected virtual void InvokeSpawnPlayer()
	{
		float delay = 0;
		StartingMount startingMount = StartingMount.Instance;
		if (startingMount)
		{
			if (startingMount.npc && !m_startingMountNPC)
			{
				m_startingMountNPC = Instantiate(startingMount.npc, StartPos + (Vector3)startingMount.npcOffset, Quaternion.identity);
			}
			delay = startingMount.playerSpawnDelay;
		}
		Invoke("SpawnPlayer", delay);
	}

	private void SpawnPlayer()
	{
		StartingMount startingMount = StartingMount.Instance;
		Player prefab = startingMount && startingMount.playerPrefab ? startingMount.playerPrefab : playerPrefab;
		PlayerManager.SpawnPlayer(PlayerManager.PlayerType.Human_Local, prefab, StartPos);

		if (m_startingMountNPC)
		{
			Destroy(m_startingMountNPC);
			m_startingMountNPC = null;
		}

		OnPlayerSpawned();
	}

	/// <summary>
	/// Called when the threat has caught the player.
	/// </summary>
	public void HandlePlayerKilled()
	{
		if (!IsRunning)
		{
			return;
		}

		if (PlayerKilled != null)
		{
			PlayerKilled();
		}
		OnPlayerKilled();
	}

	/// <summary>
	/// Called when the player picks up coins.
	/// </summary>
	public void IncrementCoinCount(int count)
	{
		if (!IsRunning)
		{
			return;
		}

		m_coins += count;
		OnIncrementCoinCount(count);
	}

	private void OnSecondChanceUsed(Item_Booster booster)
	{
		m_hasUsedSecondChance = true;
		PlayerManager.RevivePlayer(PlayerManager.PlayerType.Human_Local);

		// The threat goes back behind the revived player
		if (Player.Instance && Location.Instance)
		{
			Location.Instance.SpawnThreat(Player.Instance.transform.position.x + secondChanceThreatOffset);
		}
	}

	private void OnGameDeadFinished()
	{
		// The dead screen reports every frame once it is done, so only the first one counts
		if (IsRunning)
		{
			Finish();
		}
	}

	//-------------------------------------------------------------------------
	// Score and challenges
	//-------------------------------------------------------------------------
	protected void AddScore(int points, bool isBonus = false)
	{
		m_score += points;
	}

	protected void AddScoreFloat(float points)
	{
		m_score += points;
	}

	/// <summary>
	/// A stunt's points, times the combo it was made in; its pop-up hands them on.
	/// </summary>
	public void AddStuntPoints(int points, int combo)
	{
		if (!IsRunning)
		{
			return;
		}

		AddScore(points * Mathf.Max(1, combo), true);
	}

	/// <summary>
	/// A live copy of the challenge, named as the prefab; with isPersistent its progress and
	/// completion are kept in the save game.
	/// </summary>
	protected Challenge InstantiateChallenge(Challenge prefab, bool isPersistent)
	{
		Challenge challenge = Instantiate(prefab);
		challenge.name = prefab.name;
		challenge.transform.parent = transform;
		challenge.Incremented += OnChallengeIncrement;
		challenge.Completed += OnChallengeComplete;
		challenge.Begin(isPersistent);
		return challenge;
	}

	protected void DestroyChallenge(Challenge challenge)
	{
		if (challenge)
		{
			challenge.Incremented -= OnChallengeIncrement;
			challenge.Completed -= OnChallengeComplete;
			Destroy(challenge.gameObject);
		}
	}

	//-------------------------------------------------------------------------
	// Hooks
	//-------------------------------------------------------------------------
	protected virtual void OnStartMission()
	{
	}

	/// <summary>
	/// The screens after the run: a finished run goes to the rank screen when objectives wait,
	/// else to the game over screen; any other stop goes back through the restart screen.
	/// </summary>
	protected virtual void OnStopMission(StopMissionResult result)
	{
		if (result == StopMissionResult.Finish)
		{
			if (!GUIScreen_Rank.CanSkipScreen())
			{
				GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_Rank>(), GUIScreen.Get<GUIScreen_Game>());
			}
			else
			{
				GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GameOver>(), GUIScreen.Get<GUIScreen_Game>());
			}
		}
		else
		{
			GUIScreenManager.SetScreen<GUIScreen_GameRestart>();
		}
	}

	protected virtual void OnUpdateMission()
	{
	}

	protected virtual void OnPauseMission()
	{
	}

	protected virtual void OnResumeMission()
	{
	}

	protected virtual void OnGameLoaded()
	{
	}

	protected virtual void OnPlayerSpawned()
	{
	}

	protected virtual void OnPlayerKilled()
	{
	}

	/// <summary>
	/// The restart screen has faded out: the location is reset and the title load routes on, or
	/// begins the run again after Restart. A temporary mission gives way to the current location.
	/// </summary>
	protected virtual void OnReadyToRestart()
	{
		if (IsTemporary)
		{
			Singleton<MissionManager>.Instance.Load();
		}
		else
		{
			PrepareToRestartMission();
			Location.Instance.Reload();
		}

		if (GUIScreen.Get<GUIScreen_TitleLoad>().ShouldOpenOnRestart())
		{
			GUIScreenManager.SetScreen<GUIScreen_TitleLoad>();
		}
	}

	protected virtual void OnGameScreenOpening(GUIScreen screen)
	{
	}

	protected virtual void OnGameScreenClosing(GUIScreen screen)
	{
	}

	protected virtual void OnPauseScreenOpening(GUIScreen screen)
	{
	}

	protected virtual void OnPauseScreenClosing(GUIScreen screen)
	{
	}

	protected virtual void OnTrickShotScreenOpening(GUIScreen screen)
	{
	}

	protected virtual void OnTrickShotScreenClosing(GUIScreen screen)
	{
	}

	protected virtual void OnGameDeadScreenOpening(GUIScreen screen)
	{
	}

	protected virtual void OnChallengeComplete(Challenge challenge)
	{
	}

	protected virtual void OnChallengeIncrement(Challenge challenge)
	{
	}

	protected virtual void OnIncrementCoinCount(int count)
	{
	}
}
