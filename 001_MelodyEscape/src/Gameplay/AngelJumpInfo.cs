/*
 * Holds the start and end sample indices of one angel jump.
 */
namespace MelodyEscape.Gameplay
{
	public struct AngelJumpInfo
	{
		public int StartSampleID;
		public int EndSampleID;
	}
}
