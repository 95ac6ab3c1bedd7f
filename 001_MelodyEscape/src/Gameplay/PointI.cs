namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// A pair of integers, mostly a min/max pair of sample counts.
	/// </summary>
	public struct PointI
	{
		public static readonly PointI Zero = new PointI(0, 0);

		public int X;
		public int Y;

		public PointI(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
