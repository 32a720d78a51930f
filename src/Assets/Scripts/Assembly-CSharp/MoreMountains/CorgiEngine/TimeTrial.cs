using System;

namespace MoreMountains.CorgiEngine
{
	/// <summary>
	/// A time trial of GameManager.timeTrials: its scene and leaderboard, the medal times and the King's allowances during the run
	/// </summary>
	[Serializable]
	public class TimeTrial
	{
		public string timeTrialName;
		public LeaderboardId leaderBoardId;

		public float platinumMedalTime;
		public float goldMedalTime;
		public float silverMedalTime;
		public float bronzeMedalTime;
		public float minTime;

		public float dashCooldown;
		public float shotCooldown;
		public int numberOfJumps;
		public int shotAmount;
		public bool wallClinging;
		public bool lightArrowPermitted;
		public bool crystalArrowPermitted;
	}
}
