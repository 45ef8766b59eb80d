/*
 * Adds timed challenges to a networked match: the host picks challenges from a shuffled queue,
 * shows each one, waits for it to resolve, scores it and repeats, switching to a final challenge
 * once gameDuration has passed, and moves to the podium after a winner appears or everyone dies.
 * Each client mirrors the blackboard's current challenge name by instantiating a local copy,
 * reports completion back through the blackboard, and opens the intro or result screen for the
 * Challenge and Points states before the base class handles the rest. Selection is held back until
 * the player has spawned and initialChallengeDelay has run out.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mission_MultiplayerChallengeAttack : Mission_Multiplayer
{
    //------------------------------
    #region Challenge Attack

    [Header("Challenge Attack")]
    public Challenge finalChallenge;
    /// <summary>
    /// Offset from the current distance where the threat spawns when the final challenge starts.
    /// </summary>
    public float finalChallengeThreatOffset = -100;

    /// <summary>
    /// Elapsed mission time from which every new selection is the final challenge.
    /// </summary>
    public float gameDuration = 180;

    /// <summary>
    /// Delay after the player spawns before the first challenge can be selected.
    /// </summary>
    public float initialChallengeDelay = 5f;
    #endregion

    //------------------------------
    #region Runtime Variables

    private List<Challenge> m_challengeQueue = new List<Challenge>();
    /// <summary>
    /// Local instance of the challenge named on the client blackboard, or null when none is active.
    /// </summary>
    private Challenge m_activeChallenge;
    /// <summary>
    /// Set by loading and by blackboard updates; cleared once SynchroniseChallenge succeeds.
    /// </summary>
    private bool m_synchroniseChallenge = false;
    /// <summary>
    /// Counts down only in the Game state while there is no winner and not everyone is dead;
    /// selection waits for it to reach zero.
    /// </summary>
    private float m_newChallengeTimer;

    #endregion

    //------------------------------
    #region Properties

    public float ShowChallengeDuration
    {
        // How long the Challenge state lasts, compared against the state's real time on the host.
        get { return GUIScreen.Get<GUIScreen_GameNetChallengeIntro>().TotalShowDuration; }
    }

    public float ShowPointsDuration
    {
        get { return GUIScreen.Get<GUIScreen_GameNetChallengeResult>().TotalShowDuration; }
    }

    #endregion

    //------------------------------
    #region Internal functions

    protected override void OnStartMission()
    {
        base.OnStartMission();

        // Large value so no challenge is selected before InvokeSpawnPlayer sets the real delay.
        m_newChallengeTimer = 1000f;

        GUIPiece.Get<GUIPiece_GameCoinCount>().BlockAutoShow = true;
    }

    protected override void InvokeSpawnPlayer()
    {
        base.InvokeSpawnPlayer();

        // Starts the first-challenge countdown; with the default 5, selection can happen after 5
        // seconds of Game state.
        m_newChallengeTimer = initialChallengeDelay;
    }

    protected override void OnStopMission(StopMissionResult result)
    {
        // The local challenge and queue are cleared before the base tears down the connection and
        // screens.
        DestroyChallenge(m_activeChallenge);
        m_activeChallenge = null;
        m_challengeQueue.Clear();
        GUIPiece.Get<GUIPiece_GameNetPoints>().HideNames();
        GUIPiece.Get<GUIPiece_GameNetPoints>().Hide();
        GUIPiece.Get<GUIPiece_GameNetChallenge>().Hide();
        GUIPiece.Get<GUIPiece_GameCoinCount>().BlockAutoShow = false;

        base.OnStopMission(result);
    }

    protected override void OnGameLoaded()
    {
        base.OnGameLoaded();

        // Loading also triggers a challenge sync, so a challenge already set on the blackboard is
        // picked up.
        m_synchroniseChallenge = true;
    }

    protected override void OnUpdateServer()
    {
        // The base runs first and may already switch between Loading, Game and Pause.
        base.OnUpdateServer();

        ServerBlackboard blackboard = Singleton<NetServer>.Instance.ServerBlackboard;

        switch (blackboard.ScreenState)
        {
            case BlackboardScreenState.Game:
                if (blackboard.IsAnyPlayerWinner() || blackboard.AreAllPlayersDead())
                {
                    // Give some extra time to see the winner
                    TimeUntilPodium = Mathf.Max(TimeUntilPodium - Time.deltaTime, 0);
                    // With the default showWinnerDuration of 3.5, the podium follows about 3.5
                    // seconds after the first winner or the last death.
                    if (TimeUntilPodium <= 0)
                    {
                        // Game over
                        blackboard.CalculateGamePlacements();
                        // Players are marked NotReady as the match moves to Podium.
                        blackboard.SetAllPlayerStates(BlackboardPlayer.State.NotReady);
                        blackboard.SetScreenState(BlackboardScreenState.Podium);
                    }
                }
                else
                {
                    // Clamped at zero so it stays expired until a challenge can be picked.
                    m_newChallengeTimer = Mathf.Max(0, m_newChallengeTimer - Time.deltaTime);

                    // Game in progress
                    if ((blackboard.HasChallenge && blackboard.IsChallengeResolved()) || blackboard.AreAllPlayersDead())
                    {
                        // Resolve the points for the challenge
                        blackboard.CalculateChallengeResults();
                        // Reached when the current challenge resolves or all players are dead.
                        blackboard.SetScreenState(BlackboardScreenState.Points);
                    }
                    else if (!blackboard.HasChallenge && m_newChallengeTimer <= 0 && SelectNextChallenge())
                    {
                        blackboard.SetScreenState(BlackboardScreenState.Challenge);
                    }
                }
                break;
            case BlackboardScreenState.Challenge:
                // The host returns to Pause or Game only after the intro screen's full show
                // duration.
                if (blackboard.ScreenStateRealTime > ShowChallengeDuration)
                {
                    // Challenge display is over
                    if (blackboard.IsPaused)
                    {
                        blackboard.SetScreenState(BlackboardScreenState.Pause);
                    }
                    else
                    {
                        blackboard.SetScreenState(BlackboardScreenState.Game);
                    }
                }
                break;
            case BlackboardScreenState.Points:
                if (blackboard.ScreenStateRealTime > ShowPointsDuration)
                {
                    // Points display is over
                    blackboard.AddChallengePointsAndReset();

                    if (blackboard.IsPaused)
                    {
                        blackboard.SetScreenState(BlackboardScreenState.Pause);
                    }
                    else if (SelectNextChallenge())
                    {
                        // After points a new challenge goes straight to Challenge; when none can
                        // be chosen play resumes, and the timer set by SelectNextChallenge delays
                        // the next try.
                        blackboard.SetScreenState(BlackboardScreenState.Challenge);
                    }
                    else
                    {
                        blackboard.SetScreenState(BlackboardScreenState.Game);
                    }
                }
                break;
        }
    }

    protected override void OnUpdateMission()
    {
        // Update the challenge
        if (IsLoadingComplete && !GUIScreenManager.IsBlocked && IsLocalLoadComplete && m_synchroniseChallenge)
        {
            // Same gating as the base screen sync; a false result keeps the flag set for the next
            // frame.
            bool synced = SynchroniseChallenge(Singleton<NetClient>.Instance.ClientBlackboard);
            m_synchroniseChallenge = !synced;
        }

        // The challenge sync runs before the base update, which does the server step, spawning and
        // screen sync.
        base.OnUpdateMission();
    }

    protected override void OnGameScreenOpening(GUIScreen screen)
    {
        base.OnGameScreenOpening(screen);

        // If switching back to the game from something else, show the current challenge again
        if (m_activeChallenge)
        {
            GUIPiece.Get<GUIPiece_GameNetChallenge>().ShowChallenge(m_activeChallenge);
        }

        GUIPiece.Get<GUIPiece_GameNetPoints>().Show();
    }

    protected override void OnPauseScreenOpening(GUIScreen screen)
    {
        base.OnPauseScreenOpening(screen);

        GUIPiece.Get<GUIPiece_GameNetChallenge>().ShowPauseTransition();
        GUIPiece.Get<GUIPiece_GameNetPoints>().ShowNames();
    }

    protected override void OnPauseScreenClosing(GUIScreen screen)
    {
        base.OnPauseScreenClosing(screen);

        GUIPiece.Get<GUIPiece_GameNetChallenge>().HidePauseTransition();
        GUIPiece.Get<GUIPiece_GameNetPoints>().HideNames();
    }

    protected override void OnChallengeComplete(Challenge challenge)
    {
        base.OnChallengeComplete(challenge);

        // Only completing the currently active challenge is reported, by name.
        if (challenge == m_activeChallenge)
        {
            Singleton<NetClient>.Instance.ClientBlackboard.SetChallengeComplete(challenge.name);
        }
    }

    // Client callback
    protected override void OnClientBlackboardUpdated(ClientBlackboard clientBlackboard)
    {
        base.OnClientBlackboardUpdated(clientBlackboard);

        m_synchroniseChallenge = true;
    }

    #endregion

    #region Synchronisation

    private bool SynchroniseChallenge(ClientBlackboard clientBlackboard)
    {
        // An empty name means there is no challenge. The local copy is destroyed, and the GUI
        // piece is hidden unless someone has won (the podium hides it then).
        if (string.IsNullOrEmpty(clientBlackboard.ChallengeName))
        {
            if (m_activeChallenge)
            {
                DestroyChallenge(m_activeChallenge);
                m_activeChallenge = null;

                // Don't hide the challenge on the last one just yet
                if (!clientBlackboard.IsAnyPlayerWinner())
                {
                    GUIPiece.Get<GUIPiece_GameNetChallenge>().Hide();
                }
            }
            return true;
        }

        // Looked up by name in this mission's challenges; a name not found returns false, so the
        // lookup repeats on later frames.
        Challenge newChallenge = challenges.Find(p => p.name == clientBlackboard.ChallengeName);
        if (newChallenge == null)
        {
            return false;
        }

        // A new instance is made only when the name changes, so repeated blackboard updates keep
        // the same one.
        if (m_activeChallenge == null || m_activeChallenge.name != newChallenge.name)
        {
            DestroyChallenge(m_activeChallenge);
            m_activeChallenge = InstantiateChallenge(newChallenge, false);
            if (newChallenge == finalChallenge)
            {
                // Threat x is StartPos.x plus CurrentDistance plus the offset; e.g. start 0,
                // distance 500 and the default -100 give 400.
                Location.Instance.SpawnThreat(StartPos.x + CurrentDistance + finalChallengeThreatOffset);
            }

            GUIPiece.Get<GUIPiece_GameNetChallenge>().ShowChallenge(m_activeChallenge);
        }

        return true;
    }

    protected override bool SynchroniseScreen(ClientBlackboard clientBlackboard)
    {
        // Handles the two states only this mode has, then defers to the base and returns its
        // result.
        switch (clientBlackboard.ScreenState)
        {
            case BlackboardScreenState.Challenge:
                if (!GUIScreen.Get<GUIScreen_GameNetChallengeIntro>().IsOpen)
                {
                    GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GameNetChallengeIntro>(), GUIScreen.Get<GUIScreen_Game>());
                }
                break;
            case BlackboardScreenState.Points:
                if (!GUIScreen.Get<GUIScreen_GameNetChallengeResult>().IsOpen)
                {
                    GUIScreenManager.SetScreens(GUIScreen.Get<GUIScreen_GameNetChallengeResult>(), GUIScreen.Get<GUIScreen_Game>());
                }
                break;
        }

        return base.SynchroniseScreen(clientBlackboard);
    }

    #endregion

    //------------------------------
    #region Challenge Attack Functions

    bool SelectNextChallenge()
    {
        ServerBlackboard blackboard = Singleton<NetServer>.Instance.ServerBlackboard;
        // No server blackboard, or an existing winner, means no selection.
        if (!blackboard)
            return false;

        if (blackboard.IsAnyPlayerWinner())
            return false;

        float elapsedMissionTime = blackboard.GetElapsedMissionTime();

        // Use the final challenge near the end of the game
        if (elapsedMissionTime >= gameDuration)
        {
            // The last argument is true only for the final challenge.
            blackboard.SetChallenge(finalChallenge.name, finalChallenge.multiplayerRequirements.activeDuration, finalChallenge.multiplayerRequirements.failOnComplete, true);
            return true;
        }

        // Take the next available challenge from the shuffled queue
        for (int i = challenges.Count; i > 0; i--)
        {
            // At most challenges.Count draws; the queue refills and reshuffles when empty. Each
            // drawn challenge is removed even when rejected because its startTime is not reached
            // or it is finalChallenge. E.g. four challenges all starting at 30 with 20 elapsed:
            // four draws fail and the loop ends.
            if (m_challengeQueue.Count == 0)
            {
                m_challengeQueue.AddRange(challenges);
                ListUtils.Shuffle(m_challengeQueue);
            }

            Challenge challenge = m_challengeQueue[0];
            m_challengeQueue.RemoveAt(0);

            if (elapsedMissionTime >= challenge.multiplayerRequirements.startTime && challenge != finalChallenge)
            {
                blackboard.SetChallenge(challenge.name, challenge.multiplayerRequirements.activeDuration, challenge.multiplayerRequirements.failOnComplete, false);
                return true;
            }
        }

        // No challenges available at the start. Delay making a new challenge
        m_newChallengeTimer = 10;

        // Failure sets the timer to 10, so the next try in Game waits 10 seconds; an empty
        // challenges list also ends here.
        return false;
    }
    #endregion
}
