namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// Input schemes for clearing obstacles.
	/// </summary>
	public enum InputMethod
	{
		OneColor,
		Colors,
		DirectionOrColor,
		DirectionAndColorTandem,
		DirectionAndColorMix
	}
}
