/*
 * Declares face-button and direction enums; None is -1, outside the 0–3 button values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelodyEngine;

namespace MelodyEscape.Gameplay
{
	#region Input Enums
	public enum ColorButton
	{
		A,
		B,
		Y,
		X,
		None = -1,

		// The pad's face buttons by colour.
		Grey = A,
		/// <summary>
		/// The colour names share values with the letter names, so Red and B compare equal.
		/// </summary>
		Red = B,
		Yellow = Y,
		Blue = X
	}

	public enum DirectionButton
	{
		Down,
		Right,
		Up,
		Left,
		None = -1
	}
	#endregion
}
