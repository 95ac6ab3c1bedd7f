namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// A run of samples where the voice is held, in audio samples (both ends included).
	/// </summary>
	public struct VoiceHeldSegment
	{
		public int StartSampleID;
		public int EndSampleID;
		public int BandsTotal;
	}
}
