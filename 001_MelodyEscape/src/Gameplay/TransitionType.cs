/*
 * Lists transition kinds: normal, peak, silence; Normal is default zero.
 */
namespace MelodyEscape.Gameplay
{
	public enum TransitionType
	{
		Normal,
		Peak,
		Silence
	}
}
