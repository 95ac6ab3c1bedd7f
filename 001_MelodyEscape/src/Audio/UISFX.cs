/*
 * Names interface sound effects with explicit integer values 0 to 5.
 */
namespace MelodyEscape.Audio
{
	public enum UISFX
	{
		Back = 0,
		Select = 1,
		SelectDelicate = 2,
		Reset = 3,
		Heart = 4,
        HeartPerfect = 5
	}
}
