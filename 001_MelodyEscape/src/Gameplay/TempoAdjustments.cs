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
		ExtremeDensity,

		// The generator's name for halving high tempos.
		Disabled = HalveHighTempo
	}
}
