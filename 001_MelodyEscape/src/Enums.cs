/*
 * Gathers game-wide enums for animation states, skeleton bones, difficulty, scenes and game
 * states, loading steps, fades, movement, scoring multipliers, obstacles and their timing,
 * spawning, sync and track state. Every member takes implicit values counting from zero, except
 * MultiplierType and the aliases.
 */
#region Using Statements
#endregion

namespace MelodyEscape
{
	public enum AnimState
	{
		Idle,
		Movement,
		ObstacleActivated,
		ObstacleFailed,
		ObstacleFillFailed,
		ObstacleEnd,
		ObstacleFailedGrace,
		TransitionStart,
		Transition,
		TransitionEnd
	}

	public enum BoneDataType
	{
		Pelvis,
		Torso,

		Thigh_Left,
		Thigh_Right,
		Leg_Left,
		Leg_Right,
		Shoulder_Left,
		Shoulder_Right,
		Arm_Left,
		Arm_Right
	}

	public enum Difficulty
	{
		Relaxing,
		Medium,
		Intense,
		Overload,
		Custom,
		Autoplay
	}

	public enum GameScene
	{
		GameLoading,
		Track,
		TrackLoading,
		TrackPause,
		TrackResume,
		TrackEndStats,
		MainMenu,
		AuthorSplashScreen,
		Credits,
		Options,
		MusicSelection,
		TrackResults,
		SkinSelection,
		CustomDifficulty,
		ModLoading,
		ModUpload,
		LowFPS,
		DualGPUWarning,
		LatencyCalibration
	}

	public enum GameState
	{
		None,
		FirstUpdate,
		LoadingGame,
		AuthorSplashScreen,
		LoadingTrack,
		TrackLoadedWaitingForInput,
		TrackLoadError,
		TrackEndStats,
		Gameplay,
		MainMenu,
		MainMenuOptions,
		InGameOptions,
		Credits,
		MusicSelection,
		TrackResults,
		TrackPause,
		TrackResume,
		SkinSelection,
		CustomDifficultySelection,
		ModLoading,
		ModUpload,
		LowFPS,
		DualGPUWarning,
		LatencyCalibration
	}

	public enum LoadingState
	{
		OpeningFile,
		ReadingPCMData,
		PerformingFFT,
		DetectingTempo,
		ReactorFinalTouch,
		GeneratingTrack
	}

	public enum MenuFadeStatus
	{
		Hidden,
		Visible,
		FadingIn,
		FadingOut
	}

	public enum MovementMode
	{
		Walking,
		Jogging,
		Running,
		Dashing
	}

	public enum MultiplierType
	{
		/// <summary>
		/// Each value equals its multiplier, so casting gives 1, 2 or 3; default(MultiplierType) is
		/// 0, which names no member.
		/// </summary>
		One = 1,
		Two = 2,
		Three = 3
	}

	public enum ObstacleBorder
	{
		None,
		Left,
		Right
	}

	public enum ObstacleOrientation
	{
		Up,
		Down,
		Left,
		Right
	}

	/// <summary>
	/// Inactive is a second name for Idle; both are 0, so either name matches the same state.
	/// </summary>
	public enum ObstacleState
	{
		Idle,
		Activated,
		ActivatedFillInterrupted,
		ActivatedFillStop,
		Failed,
		FailedGrace,
		Disabled,

		// Not activated yet.
		Inactive = Idle
	}

	/// <summary>
	/// Ordered from earliest to latest, with Perfect in the middle at value 2.
	/// </summary>
	public enum ObstacleTiming
	{
		OkEarly,
		GoodEarly,
		Perfect,
		GoodLate,
		OkLate
	}

	public enum ObstacleTimingResult
	{
		Missed,
		Perfect,
		Good,
		OK
	}

	public enum ObstacleType
	{
		Backslide,
		Jump,
		FrontDive,
		Wall,
		LightOrbDown,
		LightOrbUp,
		LightOrbRight,
		LightOrbLeft
	}

	public enum SceneFadeStatus
	{
		None,
		FadingIn,
		FadingOut,

		/// <summary>
		/// NotFading is another name for None, value 0.
		/// </summary>
		NotFading = None
	}

	public enum SpawnStatus
	{
		Playing,
		FailedAnim,
		RespawnWait
	}

	public enum SyncMethod
	{
		Tempo,
		EnergyPeaks
	}

	/// <summary>
	/// TrackLoadRenderer sizes its label and progress tables from this enum's value count and
	/// indexes them by integer value, so members must stay contiguous from zero; any new member
	/// also needs a label and a range there.
	/// </summary>
	public enum TrackGeneratorLoadingStatus
	{
		LoadingTransitions,
		LoadingHeldNotes,
		LoadingObstacles,
		GeneratingTerrain
	}

	public enum TrackState
	{
		Empty,
		Loading,
		FirstUpdate,
		StartupWalk,
		Playing
	}

}
