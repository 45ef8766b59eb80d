/*
 * Scores distance travelled while a set of challenges runs alongside, and finishes the mission as
 * soon as any of them completes or is destroyed. The challenge instances are created at start and
 * destroyed on stop.
 */
using UnityEngine;
using System.Collections.Generic;

public class Mission_DistanceChallenge : Mission_Singleplayer
{
    public Challenge[] failChallenges;
    
    public override bool ShowDistanceSigns
    {
        get { return true; }
    }
    
    public override bool ShowBestDistanceSign
    {
        get { return true; }
    }

    public override LeaderboardUnits Units
    {
        get { return LeaderboardUnits.Metre; }
    }
    
    
    private float m_lastDistance;
    private List<Challenge> m_challengeInstances = new List<Challenge>();
    
    protected override void OnStartMission()
    {
        base.OnStartMission();
        m_lastDistance = 0;

        foreach (Challenge cp in failChallenges)
        {
            Challenge challenge = InstantiateChallenge(cp, false);
            m_challengeInstances.Add(challenge);
        }
    }
    
    protected override void OnStopMission(StopMissionResult result)
    {
        foreach (Challenge challenge in m_challengeInstances)
        {
            DestroyChallenge(challenge);
        }
        m_challengeInstances.Clear();
        
        base.OnStopMission(result);
    }

    protected override void OnUpdateMission()
    {
        // Update score
        float score = CurrentDistance - m_lastDistance;
        m_lastDistance = CurrentDistance;
        AddScoreFloat(score);

        // Check fail challenges
        foreach (Challenge challenge in m_challengeInstances)
        {
            // A destroyed instance ends the mission just like a completed one, through Unity's
            // object null check.
            if (!challenge || (challenge.CompletionRatio >= 1.0f))
            {
                Finish();
                break;
            }
        }
    }
}
