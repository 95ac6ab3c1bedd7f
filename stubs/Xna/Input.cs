// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Input (Keys, Keyboard, KeyboardState, Mouse, MouseState, ButtonState,
// Buttons, GamePad, GamePadState) and Microsoft.Xna.Framework.PlayerIndex (see README). Keyboard and mouse states
// are fed by the game window's Windows Forms events; no game pad is ever connected.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework
{
	public enum PlayerIndex
	{
		One,
		Two,
		Three,
		Four
	}
}

namespace Microsoft.Xna.Framework.Input
{
	/// <summary>Key codes with the Windows virtual-key values, so a Windows Forms key code maps directly.</summary>
	public enum Keys
	{
		None = 0, Back = 8, Tab = 9, Enter = 13, Pause = 19, CapsLock = 20, Kana = 21, Kanji = 25, Escape = 27,
		ImeConvert = 28, ImeNoConvert = 29, Space = 32, PageUp = 33, PageDown = 34, End = 35, Home = 36,
		Left = 37, Up = 38, Right = 39, Down = 40, Select = 41, Print = 42, Execute = 43, PrintScreen = 44,
		Insert = 45, Delete = 46, Help = 47,
		D0 = 48, D1 = 49, D2 = 50, D3 = 51, D4 = 52, D5 = 53, D6 = 54, D7 = 55, D8 = 56, D9 = 57,
		A = 65, B = 66, C = 67, D = 68, E = 69, F = 70, G = 71, H = 72, I = 73, J = 74, K = 75, L = 76, M = 77,
		N = 78, O = 79, P = 80, Q = 81, R = 82, S = 83, T = 84, U = 85, V = 86, W = 87, X = 88, Y = 89, Z = 90,
		LeftWindows = 91, RightWindows = 92, Apps = 93, Sleep = 95,
		NumPad0 = 96, NumPad1 = 97, NumPad2 = 98, NumPad3 = 99, NumPad4 = 100, NumPad5 = 101, NumPad6 = 102,
		NumPad7 = 103, NumPad8 = 104, NumPad9 = 105, Multiply = 106, Add = 107, Separator = 108, Subtract = 109,
		Decimal = 110, Divide = 111,
		F1 = 112, F2 = 113, F3 = 114, F4 = 115, F5 = 116, F6 = 117, F7 = 118, F8 = 119, F9 = 120, F10 = 121,
		F11 = 122, F12 = 123, F13 = 124, F14 = 125, F15 = 126, F16 = 127, F17 = 128, F18 = 129, F19 = 130,
		F20 = 131, F21 = 132, F22 = 133, F23 = 134, F24 = 135,
		NumLock = 144, Scroll = 145,
		LeftShift = 160, RightShift = 161, LeftControl = 162, RightControl = 163, LeftAlt = 164, RightAlt = 165,
		BrowserBack = 166, BrowserForward = 167, BrowserRefresh = 168, BrowserStop = 169, BrowserSearch = 170,
		BrowserFavorites = 171, BrowserHome = 172, VolumeMute = 173, VolumeDown = 174, VolumeUp = 175,
		MediaNextTrack = 176, MediaPreviousTrack = 177, MediaStop = 178, MediaPlayPause = 179, LaunchMail = 180,
		SelectMedia = 181, LaunchApplication1 = 182, LaunchApplication2 = 183,
		OemSemicolon = 186, OemPlus = 187, OemComma = 188, OemMinus = 189, OemPeriod = 190, OemQuestion = 191,
		OemTilde = 192, OemOpenBrackets = 219, OemPipe = 220, OemCloseBrackets = 221, OemQuotes = 222, Oem8 = 223,
		OemBackslash = 226, ProcessKey = 229, Attn = 246, Crsel = 247, Exsel = 248, EraseEof = 249, Play = 250,
		Zoom = 251, Pa1 = 253, OemClear = 254
	}

	public struct KeyboardState
	{
		private readonly Keys[] pressed;

		public KeyboardState(params Keys[] keys)
		{
			pressed = keys == null ? new Keys[0] : (Keys[])keys.Clone();
		}

		public bool IsKeyDown(Keys key) { return pressed != null && Array.IndexOf(pressed, key) >= 0; }
		public bool IsKeyUp(Keys key) { return !IsKeyDown(key); }
		public Keys[] GetPressedKeys() { return pressed == null ? new Keys[0] : (Keys[])pressed.Clone(); }
	}

	public static class Keyboard
	{
		private static readonly List<Keys> down = new List<Keys>();

		public static KeyboardState GetState()
		{
			lock (down)
				return new KeyboardState(down.ToArray());
		}

		/// <summary>Fed by the game window's key events. Windows Forms reports Shift, Control and Alt without
		/// a side: they count as the left keys.</summary>
		internal static void SetKey(System.Windows.Forms.Keys keyCode, bool isDown)
		{
			Keys key;
			switch (keyCode)
			{
				case System.Windows.Forms.Keys.ShiftKey: key = Keys.LeftShift; break;
				case System.Windows.Forms.Keys.ControlKey: key = Keys.LeftControl; break;
				case System.Windows.Forms.Keys.Menu: key = Keys.LeftAlt; break;
				default: key = (Keys)(int)keyCode; break;
			}
			lock (down)
			{
				down.Remove(key);
				if (isDown)
					down.Add(key);
			}
		}

		internal static void ReleaseAll()
		{
			lock (down)
				down.Clear();
		}
	}

	public enum ButtonState
	{
		Released,
		Pressed
	}

	public struct MouseState
	{
		internal MouseState(int x, int y, int scrollWheel, ButtonState leftButton, ButtonState rightButton) : this()
		{
			X = x;
			Y = y;
			ScrollWheelValue = scrollWheel;
			LeftButton = leftButton;
			RightButton = rightButton;
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public int ScrollWheelValue { get; private set; }
		public ButtonState LeftButton { get; private set; }
		public ButtonState RightButton { get; private set; }
	}

	public static class Mouse
	{
		private static readonly object sync = new object();
		private static int x, y, wheel;
		private static System.Windows.Forms.MouseButtons buttons;

		/// <summary>Position in the game window's client area; buttons and the summed wheel delta.</summary>
		public static MouseState GetState()
		{
			lock (sync)
			{
				return new MouseState(x, y, wheel, Button(System.Windows.Forms.MouseButtons.Left), Button(System.Windows.Forms.MouseButtons.Right));
			}
		}

		private static ButtonState Button(System.Windows.Forms.MouseButtons button)
		{
			return (buttons & button) != 0 ? ButtonState.Pressed : ButtonState.Released;
		}

		internal static void OnMove(int newX, int newY)
		{
			lock (sync)
			{
				x = newX;
				y = newY;
			}
		}

		internal static void OnButton(System.Windows.Forms.MouseButtons button, bool isDown)
		{
			lock (sync)
				buttons = isDown ? buttons | button : buttons & ~button;
		}

		internal static void OnWheel(int delta)
		{
			lock (sync)
				wheel += delta;
		}

		internal static void ReleaseAll()
		{
			lock (sync)
				buttons = System.Windows.Forms.MouseButtons.None;
		}
	}

	[Flags]
	public enum Buttons
	{
		DPadUp = 1, DPadDown = 2, DPadLeft = 4, DPadRight = 8, Start = 16, Back = 32, LeftStick = 64, RightStick = 128,
		LeftShoulder = 256, RightShoulder = 512, BigButton = 2048, A = 4096, B = 8192, X = 16384, Y = 32768,
		LeftThumbstickLeft = 2097152, RightTrigger = 4194304, LeftTrigger = 8388608, RightThumbstickUp = 16777216,
		RightThumbstickDown = 33554432, RightThumbstickRight = 67108864, RightThumbstickLeft = 134217728,
		LeftThumbstickUp = 268435456, LeftThumbstickDown = 536870912, LeftThumbstickRight = 1073741824
	}

	public struct GamePadThumbSticks
	{
		public Vector2 Left { get { return Vector2.Zero; } }
		public Vector2 Right { get { return Vector2.Zero; } }
	}

	/// <summary>The state of a pad that is not connected: nothing pressed, sticks centred.</summary>
	public struct GamePadState
	{
		public GamePadThumbSticks ThumbSticks { get { return new GamePadThumbSticks(); } }
		public bool IsButtonDown(Buttons button) { return false; }
		public bool IsButtonUp(Buttons button) { return true; }
	}

	public static class GamePad
	{
		public static GamePadState GetState(PlayerIndex playerIndex) { return new GamePadState(); }

		/// <summary>No pad to vibrate: returns false.</summary>
		public static bool SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor) { return false; }
	}
}
