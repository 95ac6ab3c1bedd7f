namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// Tempo changes applied by difficulty rules.
	/// </summary>
	public enum TempoAdjustments
	{
		HalveHighTempo,
		RegularTempo,
		DoubleLowTempo,
		ExtremeDensity
	}
}
