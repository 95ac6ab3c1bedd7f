/*
 * Holds the shared state for a background theme that blends in and out under two separate fades.
 * An outside caller drives FadeIn and FadeOut with a 0–1 progress, which sets GlobalOpacityFactor,
 * FadeProgress and TransitionStatus. Reaching full fade-in activates the theme, and the first
 * fade-out call deactivates it; each change starts a counter fade through OnActive or OnUnactive.
 * Update runs each frame, advances that counter fade and turns both fades into FadeOpacity and
 * TransitionOpacity for subclasses to apply.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MelodyEngine;
using MelodyReactor;
using MelodyEscape.Gameplay;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;

namespace MelodyEscape.Drawing
{
	public class BackgroundTheme
	{
		public BackgroundRenderer BackgroundRenderer;
		/// <summary>
		/// Color of the background underneath the cloud
		/// </summary>
		public Color Color;
		/// <summary>
		/// Previous frame's Color, copied at the start of each Update before Color is replaced.
		/// </summary>
		public Color LastColor;
		public bool IsFadingIn;
		public bool IsFadingOut;
		/// <summary>
		/// Last progress passed to FadeIn or FadeOut, which Update reads to shape
		/// TransitionOpacity.
		/// </summary>
		public float FadeProgress;
		public MenuFadeStatus TransitionStatus;
		public float TransitionOpacity;
		public Texture2D BorderTexture;
		public float GlobalOpacityFactor;
		public bool IsActive;
		public IntensityLevel Intensity;
		/// <summary>
		/// Counter-driven fade started by OnActive and OnUnactive, separate from TransitionStatus.
		/// </summary>
		public MenuFadeStatus FadeStatus;
		public IceCounter FadeInCounter;
		public IceCounter FadeOutCounter;
		public float FadeOpacity;

		public BackgroundTheme(IntensityLevel intensity)
		{
			Intensity = intensity;
			FadeStatus = MenuFadeStatus.Hidden;
			FadeInCounter = new IceCounter(10f);
			FadeOutCounter = new IceCounter(10f);
		}

		public virtual void Update(float elapsed, Track track, Camera camera, Color color)
		{
			LastColor = Color;
			Color = color;

			if (FadeStatus == MenuFadeStatus.FadingIn)
			{
				// When Decrement reports completion, the fade settles to Visible or Hidden.
				if (FadeInCounter.Decrement())
				{
					FadeStatus = MenuFadeStatus.Visible;
				}
			}
			else if (FadeStatus == MenuFadeStatus.FadingOut)
			{
				if (FadeOutCounter.Decrement())
				{
					FadeStatus = MenuFadeStatus.Hidden;
				}
			}
			// Settled states give 0 or 1, while fading states take the counter's lerp progress,
			// inverted when fading out.
			FadeOpacity = (FadeStatus == MenuFadeStatus.Visible ? 1f : 0f);
			if (FadeStatus == MenuFadeStatus.FadingIn)
			{
				FadeOpacity = FadeInCounter.GetLerpProgress();
			}
			else if (FadeStatus == MenuFadeStatus.FadingOut)
			{
				FadeOpacity = 1f - FadeOutCounter.GetLerpProgress();
			}

			TransitionOpacity = (TransitionStatus == MenuFadeStatus.Visible ? 1f : 0f);
			// TransitionOpacity only moves in the last quarter of a fade-in and the first quarter
			// of a fade-out, and outside those windows it stays 0. For example, progress 0.875
			// going in gives (0.875 − 0.75) × 4 = 0.5, and progress 0.1 going out gives 1 − 0.4 =
			// 0.6.
			if (TransitionStatus == MenuFadeStatus.FadingIn)
			{
				TransitionOpacity = 0f;
				if (FadeProgress >= 0.75f)
				{
					TransitionOpacity = (FadeProgress - 0.75f) * 4f;
				}
			}
			else if (TransitionStatus == MenuFadeStatus.FadingOut)
			{
				TransitionOpacity = 0f;
				if (FadeProgress <= 0.25f)
				{
					TransitionOpacity = 1f - FadeProgress * 4f;
				}
			}
		}

		public virtual void Reset()
		{
			GlobalOpacityFactor = 0f;
			IsActive = false;
			// Restores the theme's base colour by indexing Track.IntensityColors with the
			// intensity's integer value.
			Color = Track.IntensityColors[(int)Intensity];
		}

		public virtual void FadeIn(float progress)
		{
			// Activation needs progress of exactly 1f. IsActive keeps OnActive from running again
			// on repeated calls at 1.
			if (progress == 1f && !IsActive)
			{
				TransitionStatus = MenuFadeStatus.Visible;
				IsActive = true;
				OnActive();
			}
			if (progress < 1f)
			{
				TransitionStatus = MenuFadeStatus.FadingIn;
			}
			FadeProgress = progress;
			GlobalOpacityFactor = progress;
		}

		public virtual void FadeOut(float progress)
		{
			// Any fade-out call, even at progress 0, deactivates an active theme at once and
			// starts the counter fade-out.
			if (IsActive)
			{
				IsActive = false;
				OnUnactive();
			}
			if (progress == 1f)
			{
				TransitionStatus = MenuFadeStatus.Hidden;
			}
			else
			{
				TransitionStatus = MenuFadeStatus.FadingOut;
			}
			FadeProgress = progress;
			GlobalOpacityFactor = 1f - progress;
		}

		public virtual void OnActive()
		{
			FadeStatus = MenuFadeStatus.FadingIn;
			FadeInCounter.Reset();
		}

		public virtual void OnUnactive()
		{
			FadeStatus = MenuFadeStatus.FadingOut;
			FadeOutCounter.Reset();
		}
	}
}
