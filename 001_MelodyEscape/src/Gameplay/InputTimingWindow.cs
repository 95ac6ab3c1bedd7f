/*
 * Lists timing-window sizes; VeryWide is another name for Forgiving.
 */
namespace MelodyEscape.Gameplay
{
	public enum InputTimingWindow
	{
		Forgiving,
		Wide,
		Regular,
		Short,

		VeryWide = Forgiving
	}
}
