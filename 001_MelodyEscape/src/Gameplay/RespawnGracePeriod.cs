/*
 * Lists respawn grace lengths: long, short, or none at all.
 */
namespace MelodyEscape.Gameplay
{
	public enum RespawnGracePeriod
	{
		Long,
		Short,
		None
	}
}
