namespace MelodyEscape
{
	/// <summary>
	/// Camera zoom choices stored as an int in MelodySettings.ZoomMode.
	/// </summary>
	public enum ZoomModes
	{
		Default,
		SlightZoomOut,
		ZoomOut,
		ExtremeZoomIn
	}
}
