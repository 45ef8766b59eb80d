/*
 * Plain data holder for one leaderboard entry: rank and name as text, score as a long.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

public class LeaderboardScore
{
	public string rank;
	public string name;
	public long score;
}
