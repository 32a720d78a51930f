using System;
using UnityEngine;

/// <summary>
/// Settings of one leaderboard: the rows to read and how often to refresh them
/// </summary>
[System.Serializable]
public struct LeaderboardConfig
{
	public LeaderboardId leaderboardId;
	/// <summary>
	/// In a default config, firstRow, lastRow and refreshInterval are 0, and leaderboardId is
	/// TrialsTimes.
	/// </summary>
	public int firstRow;
	public int lastRow;
	public float refreshInterval;
}
