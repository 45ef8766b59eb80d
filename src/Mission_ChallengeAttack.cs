/*
 * Runs the mission's challenges one after another against a timer, driven by a state machine
 * updated each mission frame. After startDelay the first challenge becomes active. It ends by
 * completion, which scores scorePerChallenge plus a time bonus, or by running out of time, which
 * scores nothing. Each finished challenge is destroyed and the next one created, and the GUI hides
 * it before the next becomes active; when none is left, or the player is killed, the mission
 * finishes.
 */
using UnityEngine;

public class Mission_ChallengeAttack : Mission_Singleplayer
{
    private enum State
    {
        Starting,
        ChallengeActive,
        ChallengeFinished,
        ChallengeHiding
    }
    
    [Header("Challenge attack")]
	public float startDelay = 3.0f;
    public float challengeFinishDuration = 3;
    public float challengeHideDuration = 0.5f;

    public int scorePerChallenge = 100;
    public float minTimeForBonus = 5;
    public FloatRange timeBonusScoreRange = new FloatRange(100, 1000);

	public string challengeCompleteText = "CHALLENGE_COMPLETE";
    public string timeBonusText = "TIME_BONUS";
    
    public override bool ShowDistanceSigns
    {
        get { return true; }
    }
    
    public override bool ShowBestDistanceSign
    {
        get { return false; }
    }

    public override LeaderboardUnits Units
    {
        get { return LeaderboardUnits.Point; }
    }

    /// <summary>
    /// Index of the next entry in challenges to instantiate, not of the active one.
    /// </summary>
    private int m_challengeIndex;
    /// <summary>
    /// The active challenge; set to null once the list is exhausted, which ChallengeHiding uses as
    /// the signal to finish.
    /// </summary>
    private Challenge m_challenge;
    private SimpleStateMachine<State> m_stateMachine = new SimpleStateMachine<State>();
    private bool m_ranOutOfTime;

    protected override void OnStartMission()
    {
        base.OnStartMission();

        GUIPiece.Get<GUIPiece_GameChallengeAttack>().Show();
        GUIPiece.Get<GUIPiece_GameCoinCount>().BlockAutoShow = true;
        m_stateMachine.SetState(State.Starting, true);
        m_challengeIndex = 0;
        m_challenge = null;
    }

    protected override void OnStopMission(StopMissionResult result)
    {
        GUIPiece.Get<GUIPiece_GameChallengeAttack>().Hide();
        GUIPiece.Get<GUIPiece_GameCoinCount>().BlockAutoShow = false;
        base.OnStopMission(result);
    }

    protected override void OnPauseMission()
    {
        if (GUIScreen.Get<GUIScreen_Game>().IsOpen)
        {
            GUIScreenManager.PushScreen<GUIScreen_GamePause>();
            GUIPiece.Get<GUIPiece_GameChallengeAttack>().HideAttention();
        }
    }

    protected override void OnResumeMission()
    {
        if (GUIScreen.Get<GUIScreen_GamePause>().IsOpen)
        {
            GUIScreenManager.PopScreen();
        }
    }

    protected override void OnUpdateMission()
    {
        m_stateMachine.UpdateState();
    }

    protected override void OnPlayerKilled()
    {
        Finish();
    }

    private void InstantiateNextChallenge()
    {
        if (m_challengeIndex < challenges.Count)
        {
            m_challenge = InstantiateChallenge(challenges[m_challengeIndex++], false);
        }
        else
        {
            m_challenge = null;
        }
    }

    private void OnStateEntered(State state)
    {
        switch (state)
        {
        case State.ChallengeActive:
        {
            GUIPiece.Get<GUIPiece_GameChallengeAttack>().SetChallenge(m_challenge);
            break;
        }
        // The next challenge is created on entering ChallengeFinished, during the finish pause, so
        // by the end of ChallengeHiding it already exists or is null.
        case State.ChallengeFinished:
        {
            DestroyChallenge(m_challenge);
            InstantiateNextChallenge();
            break;
        }
        case State.ChallengeHiding:
        {
            GUIPiece.Get<GUIPiece_GameChallengeAttack>().HideChallenge();
            break;
        }
        }
    }

    private void OnStateUpdated(State state, float stateRealTime, float stateGameTime)
    {
        // Switches on the machine's current state rather than on the state argument.
        switch (m_stateMachine.State)
        {
        case State.Starting:
        {
            if (stateGameTime >= startDelay)
            {
                InstantiateNextChallenge();
                m_stateMachine.SetState(State.ChallengeActive, false);
            }
            break;
        }
        case State.ChallengeActive:
        {
            // The timeout is checked first, so a challenge completed in the same frame it expires
            // earns no points.
            if (stateGameTime >= m_challenge.multiplayerRequirements.activeDuration)
            {
                GUIPiece.Get<GUIPiece_GameChallengeAttack>().UpdateTimer(0f);
                m_stateMachine.SetState(State.ChallengeFinished, false);
            }
            else if (m_challenge.CompletionRatio >= 1.0f)
            {
                int challengePoints = scorePerChallenge;

                float duration = m_challenge.multiplayerRequirements.activeDuration;
                float timeLeft = duration - stateGameTime;
                // A bonus needs at least minTimeForBonus left, and the second test keeps the
                // divisor positive. The ratio runs from 1 when completed at time 0 down to 0 with
                // exactly minTimeForBonus left; for example, duration 20, min 5, completed at 5 s
                // gives (15 - 5) / 15 = 0.67.
                if (timeLeft >= minTimeForBonus && duration > minTimeForBonus)
                {
                    float ratio = (timeLeft - minTimeForBonus) / (duration - minTimeForBonus);
                    float bonus = timeBonusScoreRange.GetValue(ratio);
                    // Rounds the bonus up to a multiple of 10: 704.2 becomes CeilToInt(70.42) * 10
                    // = 710.
                    int bonusInt = Mathf.CeilToInt(bonus / 10) * 10;
                    challengePoints += bonusInt;
                }

                GUIPiece.Get<GUIPiece_GameChallengeAttack>().ShowChallengePoints(challengePoints);
                AddScore(challengePoints, true);
                m_stateMachine.SetState(State.ChallengeFinished, false);
            }
            else
            {
                // Remaining-time fraction for the GUI timer; 5 s into a 20 s challenge shows 0.75.
                float ratio = 1 - stateGameTime / m_challenge.multiplayerRequirements.activeDuration;
                GUIPiece.Get<GUIPiece_GameChallengeAttack>().UpdateTimer(ratio);
            }
            break;
        }
        case State.ChallengeFinished:
        {
            if (stateGameTime >= challengeFinishDuration)
            {
                m_stateMachine.SetState(State.ChallengeHiding, false);
            }
            break;
        }
        case State.ChallengeHiding:
        {
            if (stateGameTime >= challengeHideDuration)
            {
                // m_challenge was replaced on entering ChallengeFinished, so null here means the
                // last challenge is done.
                if (!m_challenge)
                {
                    Finish();
                }
                else
                {
                    m_stateMachine.SetState(State.ChallengeActive, false);
                }
            }
            break;
        }
        }
    }

    /// <summary>
    /// Handlers are attached once per instance, before OnStartMission sets any state.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        m_stateMachine.StateEntered += OnStateEntered;
        m_stateMachine.StateUpdated += OnStateUpdated;
    }
}
