using System;

namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// An onset picked by the track generator. Sorting orders onsets by sample.
	/// </summary>
	public struct OnsetInfo : IComparable<OnsetInfo>
	{
		public int SampleID;
		public bool IsLightOrb;
		public bool IsIgnored;
		public bool IsTempoBeat;

		public int CompareTo(OnsetInfo other)
		{
			return SampleID.CompareTo(other.SampleID);
		}
	}
}
