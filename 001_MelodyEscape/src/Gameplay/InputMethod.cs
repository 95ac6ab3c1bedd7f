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
		DirectionAndColorMix,
		/// <summary>
		/// Any colour or its direction counts; no difficulty uses it.
		/// </summary>
		Random,

		Color = OneColor
	}
}
