namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// A pair of floats, mostly a pair of durations in seconds. The one-value form sets both.
	/// </summary>
	public struct PointF
	{
		public static readonly PointF Zero = new PointF(0f, 0f);

		public float X;
		public float Y;

		public PointF(float value)
			: this(value, value)
		{
		}

		public PointF(float x, float y)
		{
			X = x;
			Y = y;
		}
	}
}
