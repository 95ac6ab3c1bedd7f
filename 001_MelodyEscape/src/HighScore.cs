namespace MelodyEscape
{
	/// <summary>
	/// Best result on one music file: the score and the hearts (0 to 6, 6 is perfect).
	/// </summary>
	public class HighScore
	{
		public string Name;
		public int Score;
		public int Hearts;

		public HighScore(string name, int score, int hearts)
		{
			Name = name;
			Score = score;
			Hearts = hearts;
		}
	}
}
