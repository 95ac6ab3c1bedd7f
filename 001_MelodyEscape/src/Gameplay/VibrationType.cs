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
		HighFreq
	}
}
