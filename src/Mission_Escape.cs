/*
 * Runs a single-player endless run in which score grows with distance travelled and with coins
 * collected, both multiplied by the current stunt combo, while up to three challenges are shown
 * and tracked. At mission start the score rate per distance is chosen from the difficulty, and a
 * challenge list is built by priority and instantiated into m_activeChallenges; those instances
 * are destroyed again when the mission stops. The threat is spawned at a fixed offset from the
 * start position whenever the player is spawned. Screen callbacks show, hide or refresh the
 * challenge list, notification and booster pieces. A single reused particle effect flashes at the
 * player on each challenge increment.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mission_Escape : Mission_Singleplayer
{
    /// <summary>
    /// Upper bound on the challenges GenerateChallengeList returns; every pass in it returns as
    /// soon as the list reaches this count.
    /// </summary>
    const int MaxActiveChallenges = 3;

    //------------------------------
    #region Escape

    [Header("Escape")]
    public float threatStartDistance = -200;

    /// <summary>
    /// Score per unit of distance on Easy; scorePerDistanceHard is used for every other difficulty.
    /// A rate of zero or below turns distance scoring off in UpdateDistanceScore.
    /// </summary>
    public int scorePerDistance = 1;
    public int scorePerDistanceHard = 4;
    /// <summary>
    /// Score per coin before the combo multiplier; zero or below turns coin scoring off.
    /// </summary>
    public int scorePerCollectable = 10;

    public ParticleEmitter challengeIncrementEffectPrefab;
    /// <summary>
    /// Seconds the increment effect keeps emitting after the most recent challenge increment.
    /// </summary>
    public float challengeIncrementEffectDuration = .75f;

    #endregion

    //------------------------------
    #region Runtime variables

    float m_currentScorePerDistance = 0;
    /// <summary>
    /// Distance already scored, so each update adds only the distance gained since the previous
    /// update.
    /// </summary>
    float m_lastDistance = 0;
    /// <summary>
    /// Makes the challenge list piece receive the challenges only on the first opening of the game
    /// screen in a mission; later openings only show it again.
    /// </summary>
    bool m_hasShownInitialChallenges = false;
    /// <summary>
    /// One instance created in OnInstantiated and moved to the player on each increment, instead of
    /// a new effect per increment.
    /// </summary>
    ParticleEmitter m_incrementEffect;

    /// <summary>
    /// Instantiated challenges owned by this mission; ClearActiveChallenges destroys them and
    /// empties the list.
    /// </summary>
    List<Challenge> m_activeChallenges = new List<Challenge>();

    #endregion

    //------------------------------
    #region Mission Callbacks

    public override bool AllowSecondChanceItem
    {
        get { return true; }
    }

    public override bool AllowItemChallenges
    {
        get { return true; }
    }

    public override bool ShowDistanceSigns
    {
        get { return true; }
    }

    public override bool ShowBestDistanceSign
    {
        get { return true; }
    }

    public override bool AllowStuntPoints
    {
        get { return true; }
    }

    #endregion

    //------------------------------
    #region Callbacks

    protected override void OnStartMission()
    {
        base.OnStartMission();

        // Difficulty is read once per start, so a change during the run only takes effect at the
        // next start.
        m_currentScorePerDistance = Singleton<RankManager>.Instance.CurrentDifficulty == Difficulty.Easy ? scorePerDistance : scorePerDistanceHard;
        // Reset so distance scoring measures from zero again for the new run.
        m_lastDistance = 0;
        m_hasShownInitialChallenges = false;
        // Builds this run's challenges; OnStopMission destroys them, so each start works with
        // fresh instances.
        PopulateActiveChallenges();
    }

    protected override void OnStopMission(StopMissionResult result)
    {
        // The instantiated challenges are destroyed before the base class stops the mission.
        ClearActiveChallenges();
        GUIPiece.Get<GUIPiece_GameChallengeList>().Hide();

        base.OnStopMission(result);
    }

    protected override void OnUpdateMission()
    {
        UpdateDistanceScore();
    }

    protected override void InvokeSpawnPlayer()
    {
        base.InvokeSpawnPlayer();

        // Threat x is StartPos.x plus threatStartDistance, e.g. StartPos.x 50 with the default
        // gives -150.
        Location.Instance.SpawnThreat(StartPos.x + threatStartDistance);
    }

    protected override void OnGameScreenOpening(GUIScreen screen)
    {
        base.OnGameScreenOpening(screen);

        GUIPiece_GameChallengeList challengeList = GUIPiece.Get<GUIPiece_GameChallengeList>();
        // The challenges are handed over once per mission; the second argument is true when
        // OverallRunCount is above zero.
        if (!m_hasShownInitialChallenges)
        {
            m_hasShownInitialChallenges = true;
            challengeList.SetChallenges(m_activeChallenges, Mission.OverallRunCount > 0);
        }
        challengeList.ShowForGame();
    }

    protected override void OnGameScreenClosing(GUIScreen screen)
    {
    }

    protected override void OnPauseScreenOpening(GUIScreen screen)
    {
        base.OnPauseScreenOpening(screen);

        // The challenge list appears on pause only when at least one challenge exists, while the
        // notification piece is shown either way.
        if (m_activeChallenges.Count > 0)
        {
            GUIPiece.Get<GUIPiece_GameChallengeList>().ShowForPause();
        }

        GUIPiece.Get<GUIPiece_GameNotification>().ShowForPause();
    }

    protected override void OnPauseScreenClosing(GUIScreen screen)
    {
    }

    protected override void OnTrickShotScreenOpening(GUIScreen screen)
    {
        base.OnTrickShotScreenOpening(screen);

        // The HUD pieces are hidden only when the photo is not automatic; an automatic photo
        // leaves them as they are.
        if (!GUIScreen.Get<GUIScreen_GamePhoto>().IsAutomaticPhoto)
        {
            GUIPiece.Get<GUIPiece_GameChallengeList>().Hide();
            GUIPiece.Get<GUIPiece_GameNotification>().Hide();
            GUIPiece.Get<GUIPiece_GameBooster>().Hide();
        }
    }

    protected override void OnTrickShotScreenClosing(GUIScreen screen)
    {
        base.OnTrickShotScreenClosing(screen);

        // Only the booster is brought back here, through ShowIfNeeded; the challenge list and
        // notification hidden on opening are not restored in this method.
        GUIPiece.Get<GUIPiece_GameBooster>().ShowIfNeeded();
    }

    protected override void OnGameDeadScreenOpening(GUIScreen screen)
    {
        base.OnGameDeadScreenOpening(screen);

        GUIPiece.Get<GUIPiece_GameChallengeList>().Hide();
        GUIPiece.Get<GUIPiece_GameNotification>().Hide();
        GUIPiece.Get<GUIPiece_GameBooster>().Hide();
    }

    protected override void OnChallengeComplete(Challenge challenge)
    {
        base.OnChallengeComplete (challenge);

    }

    protected override void OnChallengeIncrement(Challenge challenge)
    {
        base.OnChallengeIncrement(challenge);

        // The effect is placed at the player, so nothing happens when no player instance exists.
        if (Player.Instance)
        {
            m_incrementEffect.ClearParticles();
            m_incrementEffect.transform.position = Player.Instance.transform.position;
            m_incrementEffect.emit = true;
            // Cancelling the pending call restarts the timer, so rapid increments keep the effect
            // emitting until challengeIncrementEffectDuration after the last one.
            CancelInvoke("DisableChallengeIncrementEffect");
            Invoke("DisableChallengeIncrementEffect", challengeIncrementEffectDuration);
        }
    }

    protected override void OnIncrementCoinCount(int count)
    {
        base.OnIncrementCoinCount(count);

        if (scorePerCollectable > 0)
        {
            // Combo is clamped to at least 1 so coins still score without a combo; e.g. 2 coins at
            // 10 with combo 3 adds 60, and with combo 0 adds 20.
            AddScore(count * scorePerCollectable * Mathf.Max(1, Singleton<StuntManager>.Instance.Combo));
        }
    }

    private void DisableChallengeIncrementEffect()
    {
        m_incrementEffect.emit = false;
    }

    #endregion

    //------------------------------
    #region Internal Functions

    private bool IsChallengeActive(Challenge challenge)
    {
        // Matches by name rather than by reference, so a challenge counts as active when any entry
        // in m_activeChallenges has the same name.
        foreach (Challenge activeChallenge in m_activeChallenges)
        {
            if (activeChallenge.name == challenge.name)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Builds the list by priority and returns once MaxActiveChallenges is reached: at most one
    /// incomplete challenge with basic requirements per equipped item, then the first such escape
    /// challenge, then further such item and escape challenges, and last incomplete challenges
    /// whose HasBasicRequirements is false, escape ones before item ones. Contains checks keep
    /// later passes from adding an entry twice. E.g. two equipped items each with a qualifying
    /// challenge give two entries, and the first qualifying escape challenge makes three and ends
    /// the method.
    /// </summary>
    public override List<Challenge> GenerateChallengeList()
    {
        List<Challenge> challengeList = new List<Challenge>();

        //------------------
        // First pick out equipped item challenges

        foreach (ItemSet itemSet in ItemManager.Instance.itemSets)
        {
            if (itemSet.EquippedItem)
            {
                foreach (Challenge itemChallenge in itemSet.EquippedItem.challenges)
                {
                    if (!itemChallenge.IsComplete && itemChallenge.HasBasicRequirements)
                    {
                        challengeList.Add(itemChallenge);

                        if (challengeList.Count >= MaxActiveChallenges)
                        {
                            return challengeList;
                        }

                        // Only one challenge per item is taken in this pass; the rest wait for the
                        // later item pass.
                        break;
                    }
                }
            }
        }

        //------------------
        // Then pick out uncomplete escape challenges...
        foreach (Challenge challenge in challenges)
        {
            if (!challenge.IsComplete && challenge.HasBasicRequirements)
            {
                challengeList.Add(challenge);

                if (challengeList.Count >= MaxActiveChallenges)
                {
                    return challengeList;
                }

                // Only the first qualifying escape challenge is taken in this pass.
                break;
            }
        }

        //------------------
        // ...and second chance challenges for equipped items

        foreach (ItemSet itemSet in ItemManager.Instance.itemSets)
        {
            if (itemSet.EquippedItem)
            {
                foreach (Challenge challenge in itemSet.EquippedItem.challenges)
                {
                    if (!challengeList.Contains(challenge) && !challenge.IsComplete && challenge.HasBasicRequirements)
                    {
                        challengeList.Add(challenge);
                        if (challengeList.Count >= MaxActiveChallenges)
                        {
                            return challengeList;
                        }
                    }
                }
            }
        }

        //------------------
        // ...and second chance challenges

        foreach (Challenge challenge in challenges)
        {
            if (!challengeList.Contains(challenge) && !challenge.IsComplete && challenge.HasBasicRequirements)
            {
                challengeList.Add(challenge);
                if (challengeList.Count >= MaxActiveChallenges)
                {
                    return challengeList;
                }
            }
        }

        //------------------
        // ...then basic challenges

        foreach (Challenge challenge in challenges)
        {
            if (!challengeList.Contains(challenge) && !challenge.IsComplete && !challenge.HasBasicRequirements)
            {
                challengeList.Add(challenge);
                if (challengeList.Count >= MaxActiveChallenges)
                {
                    return challengeList;
                }
            }
        }

        foreach (ItemSet itemSet in ItemManager.Instance.itemSets)
        {
            if (itemSet.EquippedItem)
            {
                foreach (Challenge itemChallenge in itemSet.EquippedItem.challenges)
                {
                    if (!challengeList.Contains(itemChallenge) && !itemChallenge.IsComplete && !itemChallenge.HasBasicRequirements)
                    {
                        challengeList.Add(itemChallenge);
                        if (challengeList.Count >= MaxActiveChallenges)
                        {
                            return challengeList;
                        }
                    }
                }
            }
        }

        // Can hold fewer than MaxActiveChallenges, or none, when too few incomplete challenges
        // exist.
        return challengeList;
    }

    private void CreateActiveChallenges(List<Challenge> challengeList)
    {
        foreach (Challenge activeChallenge in challengeList)
        {
            // The instance, not the source challenge, is what gets tracked and later destroyed.
            Challenge instancedChallenge = InstantiateChallenge(activeChallenge, true);
            m_activeChallenges.Add(instancedChallenge);
        }
    }

    private void ClearActiveChallenges()
    {
        foreach (Challenge activeChallenge in m_activeChallenges)
        {
            DestroyChallenge(activeChallenge);
        }

        // Emptied after destroying so no destroyed instance stays listed for the next run.
        m_activeChallenges.Clear();
    }

    private void PopulateActiveChallenges()
    {
        List<Challenge> challengeList = GenerateChallengeList();
        CreateActiveChallenges(challengeList);
    }

    private List<string> CalculateChallengeFlags()
    {
        List<string> challengeFlags = new List<string>();

        // Without a GameManager an empty list is returned and equipped items are not read.
        if (!GameManager.Instance)
            return challengeFlags;

        //------------------
        // Calculate challenge flags from equipped items

        foreach (ItemSet itemSet in ItemManager.Instance.itemSets)
        {
            if (itemSet.EquippedItem)
            {
                // AddRangeUnique keeps each flag once even when several equipped items share it.
                ListUtils.AddRangeUnique(challengeFlags, itemSet.EquippedItem.challengeFlags);
            }
        }

        return challengeFlags;
    }

    private List<string> CalculateChallengeFlags(TerrainChunkSet curveSet, ref List<TerrainChunkSet> checkedCurveSets)
    {
        List<string> challengeFlags = new List<string>();

        // Gathers the flags of every chunk in this set, then recurses through nextChunkSets;
        // checkedCurveSets records visited sets so a cycle in the set graph ends instead of
        // recursing forever.
        foreach (TerrainChunk chunk in curveSet.chunks)
        {
            ListUtils.AddRangeUnique(challengeFlags, chunk.spawnSettings.challengeFlags);
        }

        // Recorded before visiting the next sets, so a set that links back to this one is not
        // visited again.
        checkedCurveSets.Add(curveSet);
        foreach (TerrainChunkSet checkCurveSet in curveSet.nextChunkSets)
        {
            if (!checkedCurveSets.Contains(checkCurveSet))
            {
                ListUtils.AddRangeUnique(challengeFlags, CalculateChallengeFlags(checkCurveSet, ref checkedCurveSets));
            }
        }

        return challengeFlags;
    }

    private void UpdateDistanceScore()
    {
        // Skipped when the rate is zero or negative, which also leaves m_lastDistance unchanged.
        if (m_currentScorePerDistance <= 0)
            return;

        float distance = CurrentDistance;
        float deltaDistance = distance - m_lastDistance;

        m_lastDistance = distance;

        // Gained distance times rate times the combo clamped to at least 1; e.g. moving from 100
        // to 120 at rate 4 with combo 3 adds 240.
        AddScoreFloat(deltaDistance * m_currentScorePerDistance * Mathf.Max(1, Singleton<StuntManager>.Instance.Combo));
    }

    #endregion

    //------------------------------
    #region MonoBehaviour

    public override void OnInstantiated()
    {
        base.OnInstantiated();

        // Created once and parented to the mission; OnChallengeIncrement and
        // DisableChallengeIncrementEffect use this instance, so this must have run before any
        // increment.
        m_incrementEffect = Instantiate(challengeIncrementEffectPrefab);
        m_incrementEffect.transform.parent = transform;
        m_incrementEffect.emit = false;
    }

    #endregion
}
