/*
 * Lists achievement identifiers for hearts, perfect runs and tracks played.
 */
using MelodyReactor;

namespace MelodyEscape.Gameplay
{
	public enum AchievementType
	{
		ACH_3HEARTS,
		ACH_5HEARTS,
		ACH_PERFECT,
		ACH_PERFECT_INTENSE,
		ACH_10_PERFECT_INTENSE,
		ACH_PLAY_1TRACK,
		ACH_PLAY_10TRACKS,
		ACH_PLAY_100TRACKS
	}
}
