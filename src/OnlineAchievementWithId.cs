/*
 * Serializable pairing of an id with its achievement component.
 */
using UnityEngine;

[System.Serializable]
public class OnlineAchievementWithId
{
    public string id;
    public OnlineAchievement achievement;
}
