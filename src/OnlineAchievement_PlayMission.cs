/*
 * Unlocks when the chosen mission has already been used, or when it starts while the achievement
 * is loaded.
 */
using UnityEngine;

public class OnlineAchievement_PlayMission : OnlineAchievement
{
    public Mission mission;

    public override void DoLoad()
    {
        Mission.MissionStarted += OnMissionStarted;
        if (mission.HasBeenUsed)
        {
            HandleUnlocked();
        }
    }

    public override void DoUnload()
    {
        Mission.MissionStarted -= OnMissionStarted;
    }

    protected void OnMissionStarted(Mission mission)
    {
        // Matched by name, so any mission object with the same name counts.
        if (mission.name == this.mission.name)
        {
            HandleUnlocked();
        }
    }
}
