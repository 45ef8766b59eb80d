/*
 * Counts the unlocked, non-free items in one item set when loaded and reports that count against
 * total.
 */
using UnityEngine;

public class OnlineAchievement_UnlockedItemCount : OnlineAchievement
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

            foreach (var item in itemSet.items)
            {
                // Items with no positive cost and no required item are skipped. If the set holds
                // three such free items and two bought ones, one of which is unlocked, the count
                // is 1.
                if (item.cost > 0 || item.requirements.item != null)
                {
                    if (item.Unlocked)
                    {
                        count++;
                    }
                }
            }

            // Reported as progress only; turning a full count into an unlock is left to the
            // receiver.
            HandleChanged(count, total);
        }
    }
}
