namespace MelodyEscape.Gameplay
{
	/// <summary>
	/// When the pad vibrates, stored as an int in MelodySettings.VibrationsGamePlay and
	/// VibrationsAutoMode (1, the default, vibrates the selected pad).
	/// </summary>
	public enum VibrationActivationMode
	{
		DisabledInGameplay = 0,
		Enabled = 1,
		DisabledWhenKeyboard = 2,
		OnAllControllers = 3
	}
}
