namespace MelodyEscape
{
	/// <summary>
	/// Drawing layer of the track loading screen's frame and bars, in screen space (fixed-camera
	/// layer, behind the menus of layer 2).
	/// </summary>
	public static class DrawLayers
	{
		public const int HUD = 3;
	}
}
