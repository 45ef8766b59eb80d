/*
 * Unlocks once RankManager reports a current rank at or above requiredRank.
 */
using UnityEngine;

public class OnlineAchievement_AttainRank : OnlineAchievement
{
    public int requiredRank = 0;

    public override void DoLoad()
    {
        RankManager.Loaded += CheckRank;
        // An immediate check covers ranks already loaded before subscribing; with requiredRank 0,
        // any rank of zero or more unlocks.
        CheckRank();
    }

    public override void DoUnload()
    {
        RankManager.Loaded -= CheckRank;
    }

    protected void CheckRank()
    {
        if (RankManager.Instance)
        {
            int rank = RankManager.Instance.CurrentRank;
            if (rank >= requiredRank)
            {
                HandleUnlocked();
            }
        }
    }
}
