using System;

namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// An integer key (a sample) with a float value. Sorting orders by the value, lowest first.
	/// </summary>
	public struct PointIF : IComparable<PointIF>
	{
		public int X;
		public float Y;

		public PointIF(int x, float y)
		{
			X = x;
			Y = y;
		}

		public int CompareTo(PointIF other)
		{
			return Y.CompareTo(other.Y);
		}
	}
}
