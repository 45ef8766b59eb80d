/*
 * Counts how many items in one item set have been used and reports that number against total.
 */
using UnityEngine;

public class OnlineAchievement_UsedItemCount : OnlineAchievement
{
    public string itemSetName;
    public int total = 1;

    public override void DoLoad()
    {
        CheckCount();
    }

    public override void DoUnload()
    {
        
    }

    protected void CheckCount()
    {
        if (ItemManager.Instance)
        {
            ItemSet itemSet = ItemManager.Instance.GetItemSet(itemSetName);
            int count = 0;

            // Unlike the unlocked-item count, free items are included here; any item flagged as
            // used adds one.
            foreach (var item in itemSet.items)
            {
                if (item.HasBeenUsed)
                {
                    count++;
                }
            }

            // With total at its default of 1, any single used item already reaches the target.
            HandleChanged(count, total);
        }
    }

    private void OnPlayerSpawn(Player player)
    {
        CheckCount();
    }
}
