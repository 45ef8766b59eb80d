/*
 * A medal for one mission: a score threshold with icon, text and reward. Its completion is read
 * from the mission's saved leaderboard, and its finalised flag lives in save data keyed by mission
 * name and medal name.
 */
using UnityEngine;

public class MissionMedal : MonoBehaviour, IObjective
{
    public Mission mission;
    public int score;
    public string iconName;
    public string description;
    public Reward reward;                   
    public int rewardStars = 1;

    public string IconName
    {
        get { return iconName; }
    }
    
    public string Description
    {
        get { return description; }
    }

    public int Score
    {
        get { return score; }
    }
    
    public LeaderboardUnits ScoreUnits
    {
        get { return mission.Units; }
    }

    public int RewardStars
    {
        get { return rewardStars; }
    }

    public Reward Reward
    {
        get { return reward; }
    }

    public bool IsComplete
    {
        get 
        {
            SaveGameLeaderboard lb = SaveGameManager.GetLeaderboard(mission.name);
            // Compares only the best entry, index 0, with the threshold using the board's sort
            // order; false when there is no board or it is empty.
            return lb != null && lb.EntryCount > 0 ? LeaderboardUtils.IsScoreBetter(lb.Sorting, lb.GetEntry(0).Score, score) : false; 
        }
    }
    
    public bool IsFinalised
    {
        get { return SaveGameManager.GetMedalIsFinalised(mission.name, name); }
        set { SaveGameManager.SetMedalIsFinalised(mission.name, name, value); }
    }
    
    public string UniqueId
    {
        get { return mission.name + "-" + name; }
    }
}
