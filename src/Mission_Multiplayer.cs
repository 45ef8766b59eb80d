/*
 * Drives a networked match on every client and, when this device hosts, on the server side too.
 * OnStartMission subscribes to client, podium and powerup events and marks the player in game;
 * OnStopMission removes those handlers, disconnects after a normal end, and picks the next screen
 * from the disconnect reason. Each update the host advances the shared screen state on the server
 * blackboard, while each client waits for both shared and local loading, spawns its player once,
 * and then retries SynchroniseScreen until its screens match the client blackboard. A disconnect
 * only records the reason; the abort waits until the screen manager is no longer blocked.
 */
using UnityEngine;
using System;

public class Mission_Multiplayer : Mission
{
    /// <summary>
    /// Limit on elapsed mission time in the Loading state; past it the host moves to Game even if
    /// some players have not finished loading.
    /// </summary>
    public const float MAX_LOADING_WAIT_TIME = 10;

    //------------------------------
    #region Multiplayer

    [Header("Multiplayer")]
    public string typeDisplayName = "Challenge attack";

    public int startingPoints = 3;
    public int maxPoints = 6;

    /// <summary>
    /// Copied into TimeUntilPodium on each start.
    /// </summary>
    public float showWinnerDuration = 3.5f;

    public SpeechBag speechOnPause;

    #endregion

    //------------------------------
    #region Runtime variables

    private bool m_synchroniseScreen = false;

    /// <summary>
    /// If set to anything other than 'UserInitiated', then this will force an exit of the match and alert the user with a popup.
    /// </summary>
    private NetDisconnectReason m_disconnectReason = NetDisconnectReason.UserInitiated;
    /// <summary>
    /// If set to true then a forced exit of the match and alert the user with a popup will occurr once the classic screens are no longer blocked.
    /// </summary>
    private bool m_isDisconnected = false;

    /// <summary>
    /// Set by OnGameLoaded; spawning and screen sync wait for it as well as for the shared loading
    /// state.
    /// </summary>
    private bool m_isLocalLoadComplete = false;
    /// <summary>
    /// Makes InvokeSpawnPlayer run once per start, although its conditions stay true on later
    /// frames.
    /// </summary>
    private bool m_hasInvokedSpawnPlayer = false;

    #endregion

    //------------------------------
    #region Properties

    override public bool HasLeaderboard
    {
        get { return false; }
    }

    public override bool IsMultiplayer
    {
        get { return true; }
    }

    /// <summary>
    /// If false, it's because the player is hosting a bare bones match and powerups are disabled.
    /// </summary>
    public override bool EnablePowerups
    {
        // Also false when the client has no blackboard.
        get { return Singleton<NetClient>.Instance.ClientBlackboard && Singleton<NetClient>.Instance.ClientBlackboard.EnablePowerups; }
    }

    public override bool ShowDistanceSigns
    {
        get { return true; }
    }

    public override bool ShowBestDistanceSign
    {
        get { return false; }
    }

    public override bool AllowRestart
    {
        get { return false; }
    }

    public override bool AllowPhotos
    {
        get { return false; }
    }

    protected bool IsLoadingComplete
    {
        // Any shared screen state other than Loading counts as loading complete.
        get { return Singleton<NetClient>.Instance.ClientBlackboard.ScreenState != BlackboardScreenState.Loading; }
    }

    protected bool IsLocalLoadComplete
    {
        get { return m_isLocalLoadComplete; }
    }

    protected float TimeUntilPodium { get; set; }

    #endregion

    //------------------------------
    #region Internal functions

    protected override void OnStartMission()
    {
        AnalyticsManager.SendEvent("multiplayer_started", "id", MissionId, "is_host", Singleton<NetServer>.Instance.IsHosting, "player_count", Singleton<NetClient>.Instance.ClientBlackboard.Players.Count, "comm_type", Singleton<NetClient>.Instance.CommType);

        // Each handler added here is removed in OnStopMission; the pairs must stay matched or a
        // later mission would also receive this one's events.
        Singleton<NetClient>.Instance.Disconnected += OnClientDisconnected;
        Singleton<NetClient>.Instance.BlackboardUpdated += OnClientBlackboardUpdated;
        
        Singleton<NetClient>.Instance.ClientBlackboard.SetPlayerState(BlackboardPlayer.State.InGame);

        // Per-match flags are reset so nothing from a previous start carries over.
        m_isLocalLoadComplete = false;
        m_hasInvokedSpawnPlayer = false;
        m_isDisconnected = false;
        m_disconnectReason = NetDisconnectReason.UserInitiated;
        TimeUntilPodium = showWinnerDuration; // Make sure the winner name stays up during the whole podium duration
        GUIScreen.Get<GUIScreen_GameNetPodium>().FinishedShowingPodium += OnFinishedShowingPodium;
        Singleton<PowerupManager>.Instance.ClientPowerupUsed += OnClientPowerupUsed;

        GUIPiece.Get<GUIPiece_GamePowerup>().Reset();
        GUIPiece.Get<GUIPiece_GamePowerup>().Show();
        GUIPiece.Get<GUIPiece_GameNetPowerupLabels>().Reset();
        GUIPiece.Get<GUIPiece_GameNetPowerupLabels>().Show();
    }

    protected override void OnStopMission(StopMissionResult result)
    {
        Singleton<NetClient>.Instance.Disconnected -= OnClientDisconnected;
        Singleton<NetClient>.Instance.BlackboardUpdated -= OnClientBlackboardUpdated;

        // A normal end tears down the client connection and any hosted server; after
        // ConnectionLost they are left alone and the reconnect screen is shown below.
        if (result == StopMissionResult.End && m_disconnectReason != NetDisconnectReason.ConnectionLost)
        {
            Singleton<NetClient>.Instance.Disconnect();
            Singleton<NetServer>.Instance.Shutdown();
        }

        GUIScreen.Get<GUIScreen_GameNetPodium>().FinishedShowingPodium -= OnFinishedShowingPodium;
        Singleton<PowerupManager>.Instance.ClientPowerupUsed -= OnClientPowerupUsed;

        // A lost connection with a reason other than UserInitiated leads to the reconnect screen
        // for ConnectionLost, or else to a popup whose text comes from the reason and which leads
        // on to the restart screen; every other case goes straight to the restart screen.
        if (!Singleton<NetClient>.Instance.IsConnected && m_disconnectReason != NetDisconnectReason.UserInitiated)
        {
            if (m_disconnectReason == NetDisconnectReason.ConnectionLost)
            {
                GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GameNetReconnect>(), GUIScreen.Get<GUIScreen_Game>());
            }
            else
            {
                GUIScreen_GameNetDisconnected popup = GUIScreen.Get<GUIScreen_GameNetDisconnected>();
                string title, subtitle;
                NetManager.GetNetPopupStrings(m_disconnectReason, out title, out subtitle);
                popup.Setup(title, subtitle, string.Empty, GUIScreen.Get<GUIScreen_GameRestart>());
                GUIScreenManager.SetScreens(popup, GUIScreen.Get<GUIScreen_Game>());
            }
        }
        else
        {
            GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GameRestart>(), GUIScreen.Get<GUIScreen_Game>());
        }

        GUIPiece.Get<GUIPiece_GamePowerup>().Hide();
        GUIPiece.Get<GUIPiece_GamePowerup>().Reset();
        GUIPiece.Get<GUIPiece_GameNetPowerupLabels>().Hide();
        GUIPiece.Get<GUIPiece_GameNetPowerupLabels>().Reset();
    }

    protected override void OnGameLoaded()
    {
        // Requests a screen sync, which OnUpdateMission performs once shared loading is also
        // complete.
        m_synchroniseScreen = true;
        m_isLocalLoadComplete = true;

        // Reports this player as loaded so the host's Loading state can end.
        Singleton<NetClient>.Instance.ClientBlackboard.SetPlayerState(BlackboardPlayer.State.Loaded);

        GUIPiece.Get<GUIPiece_GameNetPoints>().Show();
    }

    protected override void OnReadyToRestart()
    {
        // While connected and the match is still in game, the location and mission are reloaded in
        // place; otherwise the player returns to the versus hub, first marked NotReady if still
        // connected.
        if (Singleton<NetClient>.Instance.IsConnected)
        {
            ClientBlackboard blackboard = Singleton<NetClient>.Instance.ClientBlackboard;
            if (blackboard.IsInGame)
            {
                // Reload the location, mission, and game
                PrepareToRestartMission();
                Location.Instance.Reload();
                Singleton<MissionManager>.Instance.StartMultiplayerMission(Singleton<NetClient>.Instance.ClientBlackboard.MissionName);
                return;
            }

            // Put the player in not ready
            Singleton<NetClient>.Instance.ClientBlackboard.SetPlayerState(BlackboardPlayer.State.NotReady);
        }

        Singleton<MissionManager>.Instance.Load();
        GUIScreen.Get<GUIScreen_HubScreenTransition>().TransitionTo(GUIScreen.Get<GUIScreen_HubVersus>(), "versus", true, false);
        Singleton<ScreenTransitionManager>.Instance.FadeIn();
    }

    /// <summary>
    /// Host-only step over the server blackboard's screen state: Loading ends when loading is
    /// complete or MAX_LOADING_WAIT_TIME has passed, and Game and Pause follow the blackboard's
    /// IsPaused flag. Other states are left to overriding classes.
    /// </summary>
    protected virtual void OnUpdateServer()
    {
        ServerBlackboard blackboard = Singleton<NetServer>.Instance.ServerBlackboard;
        switch (blackboard.ScreenState)
        {
            case BlackboardScreenState.Loading:
                if (blackboard.IsLoadingComplete() || blackboard.GetElapsedMissionTime() >= MAX_LOADING_WAIT_TIME)
                {
                    blackboard.SetScreenState(BlackboardScreenState.Game);
                }
                break;
            case BlackboardScreenState.Game:
                if (blackboard.IsPaused)
                {
                    blackboard.SetScreenState(BlackboardScreenState.Pause);
                }
                break;
            case BlackboardScreenState.Pause:
                if (!blackboard.IsPaused)
                {
                    blackboard.SetScreenState(BlackboardScreenState.Game);
                }
                break;
        }
    }

    protected override void OnUpdateMission()
    {
        // Only the host runs the server step; every instance, the host included, then acts as a
        // client below.
        if (Singleton<NetServer>.Instance.IsHosting)
        {
            OnUpdateServer();
        }

        // All three must hold: shared state past Loading, no blocking screen, and local loading
        // done.
        if (IsLoadingComplete && !GUIScreenManager.IsBlocked && IsLocalLoadComplete)
        {
            if(!m_hasInvokedSpawnPlayer)
            {
                InvokeSpawnPlayer();
                m_hasInvokedSpawnPlayer = true;
            }

            if (m_synchroniseScreen)
            {
                bool synced = SynchroniseScreen(Singleton<NetClient>.Instance.ClientBlackboard);
                // Stays set when the sync could not finish, so it is tried again next frame.
                m_synchroniseScreen = !synced;
            }
        }

        // Deferred from OnClientDisconnected so Abort runs only once the screen manager is free.
        if (m_isDisconnected && !GUIScreenManager.IsBlocked)
        {
            Abort();
        }
    }

    protected override void OnPauseMission()
    {
        speechOnPause.Speak(0);
        // Pausing is written to the blackboard so the host can move the shared state to Pause for
        // every player.
        Singleton<NetClient>.Instance.ClientBlackboard.SetIsPaused(true, NetPauseReason.UserInput);
        ShowPauseScreen();
    }

    protected override void OnResumeMission()
    {
        // Resume only clears the flag; the host's Pause state returns to Game when it sees it, and
        // clients follow through SynchroniseScreen.
        Singleton<NetClient>.Instance.ClientBlackboard.SetIsPaused(false, NetPauseReason.UserInput);
    }

    protected override void OnPlayerSpawned()
    {
    }

    protected override void OnPlayerKilled()
    {
        // Reports the death to the shared blackboard for the host to act on.
        Singleton<NetClient>.Instance.ClientBlackboard.SetPlayerDead();

        // Hide the "GET READY" but leave the meter as it's part of the final score
        GUIPiece.Get<GUIPiece_GamePowerup>().Hide();
    }

    protected override void OnGameScreenOpening(GUIScreen screen)
    {
        base.OnGameScreenOpening(screen);

        GUIPiece.Get<GUIPiece_GamePowerup>().Show();
    }

    protected override void OnPauseScreenOpening(GUIScreen screen)
    {
        base.OnPauseScreenOpening(screen);

        GUIPiece.Get<GUIPiece_GamePowerup>().Hide();
    }

    protected override void OnPauseScreenClosing(GUIScreen screen)
    {
        GUIPiece.Get<GUIPiece_GamePowerup>().Show();
    }

    protected override void OnTrickShotScreenOpening(GUIScreen screen)
    {
        GUIPiece.Get<GUIPiece_GamePauseToggle>().Hide();
    }

    protected override void OnTrickShotScreenClosing(GUIScreen screen)
    {
        GUIPiece.Get<GUIPiece_GamePauseToggle>().Show();
    }

    // Client callback
    protected virtual void OnClientBlackboardUpdated(ClientBlackboard clientBlackboard)
    {
        // Only sets a flag; the sync happens in OnUpdateMission once loading and screens allow.
        m_synchroniseScreen = true;
    }

    private void OnClientDisconnected(NetDisconnectReason reason)
    {
        AnalyticsManager.SendEvent("multiplayer_disconnect", "reason", reason, "is_host", Singleton<NetServer>.Instance.IsHosting, "comm_type", Singleton<NetClient>.Instance.CommType);

        // Don't call abort until we're in the same screen stack as the one we were in when we disconnected
        m_disconnectReason = reason;
        m_isDisconnected = true;
    }

    private void ShowPauseScreen()
    {
        // The pause screen is stacked over the game screen only when the game screen is open;
        // otherwise nothing changes.
        if (GUIScreen.Get<GUIScreen_Game>().IsOpen)
        {
            GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GamePause>(), GUIScreen.Get<GUIScreen_Game>());
        }
    }

    /// <summary>
    /// Brings local screens in line with the shared screen state and returns false when it must be
    /// retried next frame: in Pause while the load screen is still open, and in Podium while the
    /// versus hub is open. Loading needs no change.
    /// </summary>
    protected virtual bool SynchroniseScreen(ClientBlackboard clientBlackboard)
    {
        switch (clientBlackboard.ScreenState)
        {
            case BlackboardScreenState.Loading:
                break;
            case BlackboardScreenState.Game:
                if (!GUIScreen.Get<GUIScreen_Game>().IsOpen)
                {
                    GUIScreenManager.SetScreen<GUIScreen_Game>();
                }
                break;
            case BlackboardScreenState.Pause:
                if (!GUIScreen.Get<GUIScreen_GamePause>().IsOpen)
                {
                    if (GUIScreen.Get<GUIScreen_GameLoad>().IsOpen)
                    {
                        GUIScreenManager.SetScreen<GUIScreen_Game>();
                        // The game screen is opened first and false returned, so the next frame,
                        // with the game screen open, can show the pause screen.
                        return false;
                    }
                    else
                    {
                        ShowPauseScreen();
                    }
                }
                break;
            case BlackboardScreenState.Podium:
                // Waits until HubVersus closes to pop up the podium. This way all methods that rely on the game's state
                // can be guaranteed to run identically on the host and client assuming both know who won. Otherwise the
                // server's Finish can be invoked before the client which is bad because some cleanup in Mission.Finish gets
                // screwed up fast.
                if (GUIScreen.Get<GUIScreen_HubVersus>().IsOpen)
                {
                    return false;
                }

                if(!GUIScreen.Get<GUIScreen_GameNetPodium>().IsOpen)
                {
                    // Opened once; the net points, challenge and powerup pieces are hidden with
                    // it.
                    GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GameNetPodium>(), GUIScreen.Get<GUIScreen_Game>());
                    GUIPiece.Get<GUIPiece_GameNetPoints>().HideNames();
                    GUIPiece.Get<GUIPiece_GameNetPoints>().Hide();
                    GUIPiece.Get<GUIPiece_GameNetChallenge>().Hide();
                    GUIPiece.Get<GUIPiece_GamePowerup>().Hide();
                }
                break;
        }

        return true;
    }

    private void OnFinishedShowingPodium()
    {
        // The podium screen's finish event ends the mission.
        Finish();
    }

    protected virtual void OnClientPowerupUsed(int targetPlayerUID, Powerup powerup)
    {
        GUIPiece_GameNetPoints netPoints = GUIPiece.Get<GUIPiece_GameNetPoints>();
        GUIPiece_GamePowerup gamePowerup = GUIPiece.Get<GUIPiece_GamePowerup>();
        // A target with no entry in the points piece gets no powerup display.
        GUIElement_GameNetPlayerPoints player = netPoints.FindPlayer(targetPlayerUID);
        if (player)
        {
            player.ReceivePowerup(powerup, gamePowerup.powerupIcon);
        }
    }

    #endregion
}
