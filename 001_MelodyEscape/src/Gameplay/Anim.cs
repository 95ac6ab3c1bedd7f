/*
 * Enumerates the character's animations: movement loops, slide, knee-slide, dive, kick and jump
 * sets (many split into Start, looping and End members), transitions between movement modes,
 * failure animations tagged with button letters, boosts and a dashing set, with further start,
 * jump and fail members after Idle.
 */
namespace MelodyEscape.Gameplay
{
	public enum Anim
	{
		/// <summary>
		/// Startup is 0, the default of an unset Anim; every later member is one more than the
		/// previous, so inserting a member shifts the value of all members after it.
		/// </summary>
		Startup,
		Walking,
		Jogging,
		Running,
		RunningSlidingStart,
		RunningSliding,
		RunningSlidingEnd,
		JoggingSlidingStart,
		JoggingSliding,
		JoggingSlidingEnd,
		JoggingKneeSlide,
		JoggingKneeSliding,
		JoggingKneeSlideStart,
		JoggingKneeSlideEnd,
		RunningKneeSlide,
		RunningKneeSliding,
		RunningKneeSlideStart,
		RunningKneeSlideEnd,
		JoggingDive,
		RunningDive,
		JumpSliding,
		JumpSlideStart,
		JumpSlideEnd,
		JoggingKick,
		RunningKick,
		Jump,
		SmallJump,
		LongJumping,
		LongJumpStart,
		LongJumpEnd,
		TransWalkingJogging,
		TransJoggingWalking,
		TransJoggingRunning,
		TransRunningJogging,
		TransWalkingRunning,
		TransWalkingDashing,
		TransRunningWalking,
		TransRunningDashing,
		TransDashingWalking,
		TransDashingJogging,
		TransDashingRunning,
		JoggingFailA,
		JoggingFailB,
		JoggingFailLongB,
		JoggingFailX,
		JoggingFailY,
		JoggingFailLongY,
		RunningFailA,
		RunningFailB,
		RunningFailLongB,
		RunningFailX,
		RunningFailY,
		RunningFailLongY,
		RunningBoostStart,
		RunningBoosting,
		RunningBoostEnd,
		Dashing,
		DashingBackSlideStart,
		DashingBackSliding,
		DashingBackSlideEnd,
		DashingFrontSlideStart,
		DashingFrontSliding,
		DashingFrontSlideEnd,
		DashingJumpSlideStart,
		DashingJumpSliding,
		DashingJumpSlideEnd,
		DashingFailA,
		DashingFailY,
		Idle,
		/// <summary>
		/// Start, landing and jump animations named by the character's animation setup.
		/// </summary>
		WalkingStart,
		JoggingStart,
		RunningStart,
		JoggingXStart,
		JoggingXAWalk,
		WalkingJump,
		RunningJump,
		RunningXLand,
		JoggingFailLongA,
		JoggingFailLongX
	}
}
