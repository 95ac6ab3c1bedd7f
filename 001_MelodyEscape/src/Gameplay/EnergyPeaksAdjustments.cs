namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// Obstacle density options for the energy peaks sync.
	/// </summary>
	public enum EnergyPeaksAdjustments
	{
		LowDensity,
		RegularDensity,
		HighDensity,

		// The generator's name for the lowest density.
		Disabled = LowDensity
	}
}
