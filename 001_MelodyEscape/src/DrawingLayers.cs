namespace MelodyEscape
{
	/// <summary>
	/// Drawing layer of the debug overlays drawn over the track, in world space: the front-most
	/// layer that follows the camera (layers 1 to 3 are fixed to the screen).
	/// </summary>
	public static class DrawingLayers
	{
		public const int UI = 4;
	}
}
