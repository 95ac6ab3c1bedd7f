/*
 * Lists outcomes of an input check, None being default zero.
 */
namespace MelodyEscape.Gameplay
{
	public enum InputResult
	{
		None,
		Success,
		Error,
		EarlyRelease
	}
}
