using System;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEngine.SceneItems.ParticlesClasses;
using Microsoft.Xna.Framework;

namespace MelodyEscape
{
	/// <summary>
	/// Colour, particle and Steam page helpers shared by the game's screens.
	/// </summary>
	public static class Utils
	{
		/// <summary>
		/// Tints every sprite and text item of the entity; other scene items keep their colours.
		/// </summary>
		public static void SetComposityEntityColor(CompositeEntity entity, Color color)
		{
			foreach (SceneItem item in entity.SceneItemBank.Values)
			{
				if (item is Sprite)
					((Sprite)item).Tint = color;
				else if (item is TextItem)
					((TextItem)item).Tint = color;
			}
		}

		public static void SetParticleEffectColor(ParticleEffect particleEffect, Color color)
		{
			foreach (ParticleType particleType in particleEffect.Emitter.ParticleTypes)
			{
				SetParticleTypeColor(particleType, color, true);
			}
		}

		/// <summary>
		/// Sets the emitter's first emission angle pair, as the themes set it.
		/// </summary>
		public static void SetParticleEffectEmissionAngle(ParticleEffect particleEffect, Vector2 angle)
		{
			particleEffect.Emitter.EmissionAngle.Values[0] = angle;
		}

		/// <summary>
		/// With keepAlpha the particle type keeps its own alpha and takes only the colour.
		/// </summary>
		public static void SetParticleTypeColor(ParticleType particleType, Color color, bool keepAlpha)
		{
			if (keepAlpha)
			{
				color.A = particleType.Tint.A;
			}

			particleType.Tint = color;
		}

		/// <summary>
		/// Sets the particle type's first velocity pair.
		/// </summary>
		public static void SetParticleTypeVelocity(ParticleType particleType, Vector2 velocity)
		{
			particleType.Velocity.Values[0] = velocity;
		}

		/// <summary>
		/// Whether the ranges [a.X, a.Y] and [b.X, b.Y] overlap; touching ends count.
		/// </summary>
		public static bool IsSegmentIntersection(Vector2 a, Vector2 b)
		{
			return a.X <= b.Y && b.X <= a.Y;
		}

		/// <summary>
		/// Opens a page through Steam's URL protocol; without a handler for that protocol the page
		/// is not shown and the caller carries on.
		/// </summary>
		public static void OpenSteamPage(string url)
		{
			try
			{
				System.Diagnostics.Process.Start(url);
			}
			catch (System.ComponentModel.Win32Exception)
			{
				Console.WriteLine("Could not open {0}", url);
			}
		}
	}
}
