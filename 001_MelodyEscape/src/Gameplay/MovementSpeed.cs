/*
 * Lists three movement speed levels; Slow is the default zero.
 */
namespace MelodyEscape.Gameplay
{
	public enum MovementSpeed
	{
		Slow,
		Medium,
		Intense
	}
}
