using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelodyEngine;

namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// Which controller vibration motors to drive.
	/// </summary>
	public enum VibrationType
	{
		All,
		LowFreq,
		HighFreq,

		// Light hits (orbs, angel jumps) use the light motor, obstacles the heavy one.
		Melody = HighFreq,
		Track = LowFreq
	}
}
