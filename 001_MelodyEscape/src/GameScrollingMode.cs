namespace MelodyEscape
{
	/// <summary>
	/// Background scrolling modes, stored as an int in MelodySettings.ScrollingMode (0 is the
	/// default: the layers follow the camera).
	/// </summary>
	public enum GameScrollingMode
	{
		Normal = 0,
		Cyclic = 1,
		StaticCentered = 2
	}
}
