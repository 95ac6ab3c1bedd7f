/*
 * Lists input sources: keyboard, XInput gamepad, or automatic play.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelodyEngine;

namespace MelodyEscape.Gameplay
{
	public enum InputDevice
	{
		Keyboard,
		XInputGamepad,
		AutoPlay
	}
}
