namespace MoreMountains.CorgiEngine
{
	/// <summary>
	/// The game's difficulty, kept in GameManager._difficulty and saved as "difficulty".
	/// Easy is 0 (ProgressController and the new game menu count from it); the order is kept,
	/// achievements compare with >= Normal and Novice stands below Easy.
	/// </summary>
	public enum Difficulty
	{
		Novice = -1,
		Easy,
		Normal,
		Hard
	}
}
