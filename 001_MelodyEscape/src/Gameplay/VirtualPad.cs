/*
 * Turns keyboard or XInput gamepad state into eight virtual buttons, judges them against the
 * current obstacle and drives gamepad rumble. Each frame UpdateInput switches to the other device
 * when it is used and refreshes every VirtualButtonState from the active device. It then fades any
 * running vibration and returns an InputResult. That result is None during autoplay, Error for a
 * press before any obstacle, and EarlyRelease for letting go while an obstacle is Activated.
 * Otherwise it is Success or Error under the rules of the track's input method and the obstacle
 * kind. Vibrate only restarts the vibration counters; UpdateInput sets the motor output.
 */
using System;
using MelodyEngine;
using MelodyEngine.Input;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;


namespace MelodyEscape.Gameplay
{
	public class VirtualPad
	{
		/// <summary>
		/// Read for IsAutoplay in Vibrate and UpdateInput; UpdateInput takes difficulty rules from
		/// its own track argument instead.
		/// </summary>
		private Track Track;

		// Input
		public int GamePadPlayerIndex;
		public InputDevice SelectedInputDevice { get; set; }
		/// <summary>
		/// Slots 0–3 are colour buttons at their ColorButton value, and slots 4–7 are direction
		/// buttons at DirectionButton value + 4. KeyboardKeys uses the same layout.
		/// </summary>
		public VirtualButtonState[] ButtonsStates = new VirtualButtonState[8];
		public Keys[] KeyboardKeys = new Keys[8];
		/// <summary>
		/// HandleXinputGamepadInput sends entry i to slot i for colour or slot i + 4 for direction,
		/// so the order here sets which pad button fills which slot.
		/// </summary>
		public Buttons[] GamePadColorButtons = new Buttons[4];
		public Buttons[] GamePadDirectionButtons = new Buttons[4];

		// Vibration
		public IceCounter VibrationTimerLow = new IceCounter(24f);
		public IceCounter VibrationTimerHigh = new IceCounter(24f);

		/// <summary>
		/// Slots recorded on the last Success, or −1 for none. While the obstacle is Activated,
		/// releasing a recorded slot gives EarlyRelease.
		/// </summary>
		private int CurrentColorButton = -1;
		private int CurrentDirectionButton = -1;

		public VirtualPad(Track track, InputDevice inputDevice)
		{
			Track = track;

			for (int i = 0; i < ButtonsStates.Length; i++)
			{
				ButtonsStates[i] = new VirtualButtonState();
			}
			SelectedInputDevice = inputDevice;

			GamePadColorButtons[0] = Buttons.A; GamePadColorButtons[1] = Buttons.B;
			GamePadColorButtons[2] = Buttons.Y; GamePadColorButtons[3] = Buttons.X;
			GamePadDirectionButtons[0] = Buttons.DPadDown; GamePadDirectionButtons[1] = Buttons.DPadRight;
			GamePadDirectionButtons[2] = Buttons.DPadUp; GamePadDirectionButtons[3] = Buttons.DPadLeft;
			Reset();
		}

		public void Reset()
		{
			// Reset re-reads the default gamepad index and the key bindings from settings, so
			// binding changes take effect on the next Reset.
			GamePadPlayerIndex = InputCore.CurrentDefaultGamePadIndex;
			for (int i = 0; i < ButtonsStates.Length; i++)
			{
				// Because IsPressed is cleared, a key still held after Reset counts as a fresh
				// press on the next update.
				ButtonsStates[i].IsPressed = false;
				ButtonsStates[i].WasPressedThisFrame = false;
				ButtonsStates[i].WasReleasedThisFrame = false;
			}
			CurrentColorButton = -1;
			CurrentDirectionButton = -1;

			MelodySettings setting = MGame.Instance.Settings;
			KeyboardKeys[(int)ColorButton.Grey] = setting.KeyColorDown;
			KeyboardKeys[(int)ColorButton.Red] = setting.KeyColorRight;
			KeyboardKeys[(int)ColorButton.Yellow] = setting.KeyColorUp;
			KeyboardKeys[(int)ColorButton.Blue] = setting.KeyColorLeft;
			KeyboardKeys[(int)DirectionButton.Down + 4] = setting.KeyDown;
			KeyboardKeys[(int)DirectionButton.Right + 4] = setting.KeyRight;
			KeyboardKeys[(int)DirectionButton.Up + 4] = setting.KeyUp;
			KeyboardKeys[(int)DirectionButton.Left + 4] = setting.KeyLeft;
			CancelVibrations();
		}

		public void CancelVibrations()
		{
			VibrationTimerLow.Empty();
			VibrationTimerHigh.Empty();
			// Zeroes all four pads, since vibration may have gone to every controller.
			SetGamePadVibration(0f, 0f);
		}

		public void Vibrate(VibrationType vibrationType)
		{
			// Remap vibration type from FreqDiversity
			if (MGame.Instance.Settings.VibrationsMotorsFreqDiversity <= (int)VibrationType.HighFreq)
			{
				vibrationType = (VibrationType)MGame.Instance.Settings.VibrationsMotorsFreqDiversity;
			}
			int localVibrationsMode = Track.IsAutoplay ? MGame.Instance.Settings.VibrationsAutoMode : MGame.Instance.Settings.VibrationsGamePlay;
			// There is no rumble when intensity is 0 or the mode disables it, nor when a player on
			// keyboard has the keyboard-off mode set.
			if (MGame.Instance.Settings.VibrationsIntensity == 0
				|| localVibrationsMode == (int)VibrationActivationMode.DisabledInGameplay)
			{
				return;
			}
			else if (!Track.IsAutoplay && SelectedInputDevice == InputDevice.Keyboard 
				&& localVibrationsMode == (int)VibrationActivationMode.DisabledWhenKeyboard)
			{
				return;
			}
			switch (vibrationType)
			{
				case VibrationType.All:
					{
						VibrationTimerLow.Reset();
						VibrationTimerHigh.Reset();
						break;
					}
				case VibrationType.HighFreq: VibrationTimerHigh.Reset(); break;
				case VibrationType.LowFreq: VibrationTimerLow.Reset(); break;
			}
		}

		private void SetGamePadVibration(float lowMotor, float highMotor, bool useAllGamePads = true)
		{
			if (useAllGamePads)
			{
				// PlayerIndex values 0–3 cover the four XInput pads.
				for (int i = 0; i < 4; i++)
				{
					GamePad.SetVibration((PlayerIndex)i, lowMotor, highMotor);
				}
			}
			else
			{
				GamePad.SetVibration((PlayerIndex)GamePadPlayerIndex, lowMotor, highMotor);
			}
		}

		public InputResult UpdateInput(Track track, Obstacle obstacle)
		{
			#region Device detection
			// On gamepad, any bound key switches to keyboard; on keyboard, a thumbstick direction
			// or any mapped pad button switches to gamepad. Reset clears the button states, so the
			// input that caused the switch registers as a new press in the same frame.
			if ((int)SelectedInputDevice == (int)InputDevice.XInputGamepad)
			{
				for (int i = 0; i < 8; i++)
				{
					if (InputCore.IsKeyDown(KeyboardKeys[i]))
					{
						SelectedInputDevice = InputDevice.Keyboard;
						Reset();
					}
				}
			}
			else if ((int)SelectedInputDevice == (int)InputDevice.Keyboard)
			{
				bool foundDevice = false;
				// A non-negative thumb direction means the stick points at one of the four slots.
				if (InputCore.ThumbDirections[(int)ButtonType.Direction] >= 0
					|| InputCore.ThumbDirections[(int)ButtonType.Color] >= 0)
				{
					SelectedInputDevice = InputDevice.XInputGamepad;
					Reset();
					foundDevice = true;
				}
				if (!foundDevice)
				{
					for (int i = 0; i < 4; i++)
					{
						if (InputCore.IsButtonDown(GamePadColorButtons[i], GamePadPlayerIndex)
							|| InputCore.IsButtonDown(GamePadDirectionButtons[i], GamePadPlayerIndex))
						{
							SelectedInputDevice = InputDevice.XInputGamepad;
							Reset();
						}
					}
				}
			}
			#endregion
			#region Button state and vibration updates
			switch (SelectedInputDevice)
			{
				case InputDevice.XInputGamepad: HandleXinputGamepadInput(); break;
				case InputDevice.Keyboard: HandleKeyboardInput(); break;
			}
			// Counters advance only while one is still running. Once both reach 0 the motors are
			// zeroed once, and this block is skipped afterwards.
			if (VibrationTimerLow.CurrentValue > 0 || VibrationTimerHigh.CurrentValue > 0)
			{
				VibrationTimerLow.Decrement();
				VibrationTimerHigh.Decrement();

				int localVibrationsMode = Track.IsAutoplay ? MGame.Instance.Settings.VibrationsAutoMode : MGame.Instance.Settings.VibrationsGamePlay;
				bool vibrateAllControllers = localVibrationsMode == (int)VibrationActivationMode.OnAllControllers;

				if (VibrationTimerLow.CurrentValue == 0 && VibrationTimerHigh.CurrentValue == 0)
				{
					SetGamePadVibration(0f, 0f, vibrateAllControllers);
				}
				else
				{
					// Each motor's strength is one minus its counter's lerp progress, scaled by
					// the 0–100 intensity setting, so a setting of 50 peaks at 0.5.
					float scalar = MGame.Instance.Settings.VibrationsIntensity / 100f;
					float lowMotorProgress = 1f - VibrationTimerLow.GetLerpProgress();
					float highMotorProgress = 1f - VibrationTimerHigh.GetLerpProgress();
					SetGamePadVibration(lowMotorProgress * scalar, highMotorProgress * scalar, vibrateAllControllers);
				}
			}
			#endregion

			// In autoplay, input is still read and rumble still runs, but nothing is judged.
			if (Track.IsAutoplay)
			{
				return InputResult.None;
			}
			else if (obstacle == null)
			{
				// Fail if any button is pressed (before obstacle spawn)
				for (int i = 0; i < ButtonsStates.Length; i++)
				{
					if (ButtonsStates[i].WasPressedThisFrame)
					{
						return InputResult.Error;
					}
				}
			}
			else
			{
				ColorButton newObstacleColor = obstacle.InputColorButton;
				DirectionButton newObstacleDirection = obstacle.InputDirectionButton;
				bool exactInputsMandatory = false;
				// Random and Colors tracks accept a single correct slot; other methods fall to the
				// light-orb, direction-only or classic rules.
				if (track.DifficultyRules.InputMethod == InputMethod.Random || track.DifficultyRules.InputMethod == InputMethod.Colors)
				{
					exactInputsMandatory = true;
				}

				// Once the obstacle is Activated, presses no longer count; only releasing the
				// button recorded at Success matters.
				if (obstacle.State == ObstacleState.Activated)
				{
					// Released touch when note is entering physical object
					if (CurrentColorButton > -1 && ButtonsStates[CurrentColorButton].WasReleasedThisFrame)
					{
						return InputResult.EarlyRelease;
					}
					else if (CurrentDirectionButton > -1 && ButtonsStates[CurrentDirectionButton].WasReleasedThisFrame)
					{
						return InputResult.EarlyRelease;
					}
				}
				else if (!obstacle.InputError)
				{
					// This branch is reached only while InputError is false, so one wrong press
					// ends judging for this obstacle. Direction slots sit 4 above their
					// DirectionButton value.
					int virtualColorButtonIndex = (int)newObstacleColor;
					int virtualDirectionButtonIndex = (int)newObstacleDirection + 4;
					#region Random or Colors
					if (exactInputsMandatory)
					{
						// Either the colour slot or the slot 4 above it counts as correct here.
						// The loop finishes before Success is returned, so a wrong press in the
						// same frame wins as Error.
						bool buttonPressedValidated = false;
						// Check for touches on buttons (any) the current virtual pad - Should be at most 1+1 if random
						for (int i = 0; i < 8; i++)
						{
							if (ButtonsStates[i].WasPressedThisFrame)
							{
								if (i == virtualColorButtonIndex)
								{
									// Correct color input
									CurrentColorButton = virtualColorButtonIndex;
									CurrentDirectionButton = -1;
									buttonPressedValidated = true;
								}
								else if (i == virtualColorButtonIndex + 4)
								{
									// Correct direction input
									CurrentColorButton = -1;
									CurrentDirectionButton = virtualColorButtonIndex + 4;
									buttonPressedValidated = true;
								}
								else
								{
									// At this point, a wrong button has been pressed, and registering step should be over
									obstacle.InputError = true;
									return InputResult.Error;
								}
							}
						}
						if (buttonPressedValidated)
						{
							// Critical on this precision to be printed after the Error case
							return InputResult.Success;
						}
					}
					#endregion
					#region Light Orbs
					else if (obstacle.IsLightOrb)
					{
						// Light orbs take the colour slot only; any other press, including a
						// direction, is an Error.
						for (int i = 0; i < 8; i++)
						{
							if (i != virtualColorButtonIndex && ButtonsStates[i].WasPressedThisFrame)
							{
								obstacle.InputError = true;
								return InputResult.Error;
							}
						}
						if (ButtonsStates[virtualColorButtonIndex].WasPressedThisFrame)
						{
							CurrentColorButton = virtualColorButtonIndex;
							CurrentDirectionButton = -1;
							return InputResult.Success;
						}
					}
					#endregion
					#region Direction only
					else if (newObstacleColor == ColorButton.None)
					{
						// With no colour set, only the direction slot is valid.
						for (int i = 0; i < 8; i++)
						{
							if (i != virtualDirectionButtonIndex && ButtonsStates[i].WasPressedThisFrame)
							{
								obstacle.InputError = true;
								return InputResult.Error;
							}
						}
						if (ButtonsStates[virtualDirectionButtonIndex].WasPressedThisFrame)
						{
							CurrentColorButton = -1;
							CurrentDirectionButton = virtualDirectionButtonIndex;
							return InputResult.Success;
						}
					}
					#endregion
					#region Classic
					else
					{
						// VirtualButtonState is a struct, so these locals are copies of this
						// frame's state and are only read here.
						VirtualButtonState colorVirtualButton = ButtonsStates[virtualColorButtonIndex];
						VirtualButtonState directionVirtualButton = ButtonsStates[virtualDirectionButtonIndex];
						// Check for touches on buttons (any) the current virtual pad - Should be at most 1+1
						for (int i = 0; i < 8; i++)
						{
							if (i != virtualColorButtonIndex && i != virtualDirectionButtonIndex && ButtonsStates[i].WasPressedThisFrame)
							{
								obstacle.InputError = true;
								return InputResult.Error;
							}
						}

						// We still need to log down true input here
						if (directionVirtualButton.WasPressedThisFrame)
						{
							obstacle.InputDirectionValidated = true;
						}
						if (colorVirtualButton.WasPressedThisFrame)
						{
							obstacle.InputColorValidated = true;
						}
						// The validation flags live on the obstacle and persist across frames, so
						// colour and direction may be pressed on different frames. If direction is
						// pressed on one frame and colour two frames later while direction is
						// still held, Success comes on the later frame.
						if (obstacle.InputColorValidated
							&& obstacle.InputDirectionValidated
							&& directionVirtualButton.IsPressed
							&& colorVirtualButton.IsPressed)
						{
							CurrentColorButton = virtualColorButtonIndex;
							CurrentDirectionButton = virtualDirectionButtonIndex;
							return InputResult.Success;
						}
					}
					#endregion
				}
			}
			// None means nothing decisive happened this frame.
			return InputResult.None;
		}

		private void HandleKeyboardInput()
		{
			for (int i = 0; i < 8; i++)
			{
				// When a direction key is bound to the same key as its colour slot, only the
				// colour slot reacts, so one key does not trigger both.
				if (i >= 4 && KeyboardKeys[i - 4] == KeyboardKeys[i])
				{
					ButtonsStates[i].Update(false);
				}
				else
				{
					ButtonsStates[i].Update(InputCore.IsKeyDown(KeyboardKeys[i]));
				}
			}
		}

		private void HandleXinputGamepadInput()
		{
			for (int i = 0; i < 4; i++)
			{
				bool isPressed = InputCore.IsButtonDown(GamePadDirectionButtons[i], GamePadPlayerIndex);
				isPressed = isPressed || InputCore.ThumbDirections[(int)ButtonType.Direction] == i;
				ButtonsStates[i + 4].Update(isPressed);

				isPressed = InputCore.IsButtonDown(GamePadColorButtons[i], GamePadPlayerIndex);
				isPressed = isPressed || InputCore.ThumbDirections[(int)ButtonType.Color] == i;
				ButtonsStates[i].Update(isPressed);
			}
		}
	}

	/// <summary>
	/// Edge detection for one button. Update must run exactly once per frame, because each call
	/// clears the previous frame's press and release flags. When called on an array element, Update
	/// changes the stored struct in place.
	/// </summary>
	public struct VirtualButtonState
	{
		public bool IsPressed;
		public bool WasPressedThisFrame;
		public bool WasReleasedThisFrame;

		public void Update(bool isPressed)
		{
			WasPressedThisFrame = false;
			WasReleasedThisFrame = false;
			// The press and release flags are true only on the frame the state flips, e.g. going
			// from false to true sets WasPressedThisFrame for that one frame.
			if (!IsPressed && isPressed)
			{
				WasPressedThisFrame = true;
			}
			else if (IsPressed && !isPressed)
			{
				WasReleasedThisFrame = true;
			}
			IsPressed = isPressed;
		}
	}
}
