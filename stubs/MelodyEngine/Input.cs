// Stand-in for the engine's input layer (namespace MelodyEngine.Input): keyboard, mouse and
// game pad states of this frame and the last, read from the XNA input classes once per update,
// with the new-press edges the game asks for.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MelodyEngine.Input
{
	/// <summary>The two thumbsticks' roles: index into InputCore.ThumbDirections.</summary>
	public enum ButtonType
	{
		Direction,
		Color
	}

	public static class InputCore
	{
		private const int MaxGamePads = 4;
		/// <summary>How far a thumbstick must lean to count as a direction.</summary>
		private const float ThumbstickDeadZone = 0.5f;

		private static KeyboardState CurrentKeyboardState;
		private static KeyboardState LastKeyboardState;
		public static MouseState CurrentMouseState;
		private static MouseState LastMouseState;
		private static GamePadState[] CurrentGamePadStates = new GamePadState[MaxGamePads];
		private static GamePadState[] LastGamePadStates = new GamePadState[MaxGamePads];

		/// <summary>The pad read when no pad index is given.</summary>
		public static int CurrentDefaultGamePadIndex;
		/// <summary>Mouse wheel movement since the last update.</summary>
		public static int MouseWheelDelta;
		/// <summary>
		/// Per thumbstick (left = ButtonType.Direction, right = ButtonType.Color) of the default
		/// pad: 0 down, 1 right, 2 up, 3 left, -1 centred.
		/// </summary>
		public static int[] ThumbDirections = new int[] { -1, -1 };

		public static void Update()
		{
			LastKeyboardState = CurrentKeyboardState;
			LastMouseState = CurrentMouseState;

			CurrentKeyboardState = Keyboard.GetState();
			CurrentMouseState = Mouse.GetState();
			MouseWheelDelta = CurrentMouseState.ScrollWheelValue - LastMouseState.ScrollWheelValue;

			for (int i = 0; i < MaxGamePads; i++)
			{
				LastGamePadStates[i] = CurrentGamePadStates[i];
				CurrentGamePadStates[i] = GamePad.GetState((PlayerIndex)i);
			}

			GamePadState pad = GetGamePadState(CurrentDefaultGamePadIndex);
			ThumbDirections[(int)ButtonType.Direction] = GetThumbDirection(pad.ThumbSticks.Left);
			ThumbDirections[(int)ButtonType.Color] = GetThumbDirection(pad.ThumbSticks.Right);
		}

		private static int GetThumbDirection(Vector2 stick)
		{
			if (stick.Length() < ThumbstickDeadZone)
				return -1;
			if (Math.Abs(stick.X) > Math.Abs(stick.Y))
				return stick.X > 0 ? 1 : 3;
			// Thumbstick Y grows upwards.
			return stick.Y > 0 ? 2 : 0;
		}

		private static GamePadState GetGamePadState(int index)
		{
			if (index < 0 || index >= MaxGamePads)
				index = 0;
			return CurrentGamePadStates[index];
		}

		#region Keyboard

		public static bool IsKeyDown(Keys key)
		{
			return CurrentKeyboardState.IsKeyDown(key);
		}

		/// <summary>True on the update the key went down.</summary>
		public static bool IsNewKeyPress(Keys key)
		{
			return CurrentKeyboardState.IsKeyDown(key) && LastKeyboardState.IsKeyUp(key);
		}

		/// <summary>The keyboard is shared by every player: the index is not used.</summary>
		public static bool IsNewKeyPress(Keys key, PlayerIndex playerIndex)
		{
			return IsNewKeyPress(key);
		}

		public static bool IsNewKeyPress(Keys key, int playerIndex)
		{
			return IsNewKeyPress(key);
		}

		public static Keys[] GetPressedKeys()
		{
			return CurrentKeyboardState.GetPressedKeys();
		}

		#endregion

		#region Game pads

		public static bool IsButtonDown(Buttons button)
		{
			return IsButtonDown(button, CurrentDefaultGamePadIndex);
		}

		/// <summary>Whether the button is held on that pad (-1: on any pad).</summary>
		public static bool IsButtonDown(Buttons button, int padIndex)
		{
			if (padIndex < 0)
			{
				for (int i = 0; i < MaxGamePads; i++)
				{
					if (CurrentGamePadStates[i].IsButtonDown(button))
						return true;
				}
				return false;
			}
			return GetGamePadState(padIndex).IsButtonDown(button);
		}

		public static bool IsNewButtonPress(Buttons button)
		{
			return IsNewButtonPress(button, CurrentDefaultGamePadIndex);
		}

		/// <summary>True on the update the button went down on that pad (-1: on any pad).</summary>
		public static bool IsNewButtonPress(Buttons button, int padIndex)
		{
			if (padIndex < 0)
			{
				for (int i = 0; i < MaxGamePads; i++)
				{
					if (IsNewButtonPressOnPad(button, i))
						return true;
				}
				return false;
			}
			if (padIndex >= MaxGamePads)
				padIndex = 0;
			return IsNewButtonPressOnPad(button, padIndex);
		}

		private static bool IsNewButtonPressOnPad(Buttons button, int i)
		{
			return CurrentGamePadStates[i].IsButtonDown(button) && LastGamePadStates[i].IsButtonUp(button);
		}

		/// <summary>True when any button was newly pressed on any pad.</summary>
		public static bool AnyButtonPressed()
		{
			foreach (Buttons button in Enum.GetValues(typeof(Buttons)))
			{
				if (IsNewButtonPress(button, -1))
					return true;
			}
			return false;
		}

		#endregion

		#region Mouse

		/// <summary>True on the update the left button went down.</summary>
		public static bool IsLeftMouseClicked()
		{
			return CurrentMouseState.LeftButton == ButtonState.Pressed && LastMouseState.LeftButton == ButtonState.Released;
		}

		public static bool IsRightMouseClicked()
		{
			return CurrentMouseState.RightButton == ButtonState.Pressed && LastMouseState.RightButton == ButtonState.Released;
		}

		#endregion
	}
}
