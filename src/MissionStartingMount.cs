/*
 * A reward that is also an objective: it completes once its mission's current plus pending stars
 * reach requiredStars, and giving it to the player selects it as the mission's starting mount.
 * Score, reward stars and description are fixed values, and the finalised flag is kept in save
 * data per mission name and mount name.
 */
using UnityEngine;
using System.Collections.Generic;

public class MissionStartingMount : Reward, IObjective
{
    public string itemSetName;
    public Mission mission;
    public string displayName;
    public string selectTitle;
    public int requiredStars;
    public string startingMountName;
    public GUIModel model;
    public Bundle[] bundles;
    public Model signModel;
    public int signMapOffset;
    public Bundle[] signBundles;

    public override GUIModel Model
    {
        get { return model; }
    }
    
    public override IList<Bundle> Bundles
    {
        get
        {
            return bundles;
        }
    }
        
    public override string AnalyticsDescription
    {
        get { return string.Format("{0}-{1}", mission.name, startingMountName); }
    }
    
    public string IconName
    {
        get { return mission.iconName; }
    }

    public string Description
    {
        get { return string.Empty; }
    }

    public int Score
    {
        get { return 0; }
    }

    public LeaderboardUnits ScoreUnits
    {
        get { return LeaderboardUnits.Point; }
    }
    
    public int RewardStars
    {
        get { return 0; }
    }

    public Reward Reward
    {
        get { return this; }
    }
    
    public bool IsComplete
    {
        // Pending stars count too: with requiredStars 10, 7 current plus 3 pending make it
        // complete.
        get { return (mission.CurrentStars + mission.PendingStars >= requiredStars);  }
    }
    
    public bool IsFinalised
    {
        // A mount needing no stars is always finalised, and its saved flag is not read.
        get { return requiredStars == 0 ? true : SaveGameManager.GetStartingMountIsFinalised(mission.name, name); }
        set { SaveGameManager.SetStartingMountIsFinalised(mission.name, name, value); }
    }
    
    public string UniqueId
    {
        get { return mission.name + "-" + name; }
    }
    
    public string SelectionIconName
    {
        // Uses the item set's equipped item icon, or its default item icon when nothing is
        // equipped, and falls back to iconName when the set name is empty or the set is not found.
        get 
        {
            if (!string.IsNullOrEmpty(itemSetName))
            {
                ItemSet itemSet = ItemManager.Instance.GetItemSet(itemSetName);
                if (itemSet != null)
                {
                    return itemSet.EquippedItem ? itemSet.EquippedItem.iconName : itemSet.DefaultItem.iconName;
                }
            }

            return iconName;
        }
    }
    
    /// <summary>
    /// The transaction id is not used.
    /// </summary>
    public override void GiveToPlayer(string transactionId)
    {
        mission.SelectStartingMount(this);
    }

    public void SendVOEvent2D(VOEvent voEvent)
    {
        if (model)
        {
            model.SendVOEvent2D(voEvent, true);
        }
    }
}
