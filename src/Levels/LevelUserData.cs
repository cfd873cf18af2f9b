namespace MissionLib.Levels
{
	/// <summary>
	/// The best local score of a level and the stars (1 to 3) the score server gave it; a class,
	/// since merges and submits change it in place.
	/// </summary>
	public class LevelUserData
	{
		public string LevelUuid;
		public int Score;
		public short Stars;
	}
}
