/*
 * Plays the game's sound effects through XNA's SoundEffect API, with volume taken from the
 * SoundFXVolume setting. LoadContent must run first, because it loads every effect from the global
 * content manager and builds the one looped instance that the Play methods and Update read.
 * Gameplay code then calls a Play method for each event. Where an ObstacleType falls in the enum
 * picks the orb or obstacle sample, and intensity scales the failure volumes. Update stops the
 * looped instance once no held note is active.
 */
using Microsoft.Xna.Framework.Audio;
using MelodyEngine;
using MelodyReactor;

namespace MelodyEscape.Audio
{
	/// <summary>
	/// Managing sound effects in game.
	/// </summary>
	public class GameSFXManager
	{
		/// <summary>
		/// These values go to SoundEffect.Play, whose arguments are volume, pitch and pan in that
		/// order, so a constant passed in the second slot sets pitch rather than pan.
		/// </summary>
		private const float SOUND_PAN_DEFAULT = 0f;
		private const float SOUND_PAN_LIGHT_ORB = -0.5f;
		private const float SOUND_PAN_OBSTACLE = -0.2f;

		private SoundEffect HeartSoundEffect;
		private SoundEffect HeartPerfectSoundEffect;
		private SoundEffect OrbsSoundEffect;
		private SoundEffect ObstacleSoundEffect;
		private SoundEffect OrbFailedSoundEffect;
		private SoundEffect ObstacleFailedSoundEffect;
		private SoundEffect HeldNoteSoundEffect;

		/// <summary>
		/// Looped instance created in LoadContent. Unlike the one-shot Play calls it persists, so
		/// Update can stop it and PlayHeldSound can change its volume.
		/// </summary>
		private SoundEffectInstance HeldNoteSoundEffectInstance;

		public GameSFXManager()
		{

		}

		public void LoadContent()
		{
			HeartSoundEffect = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\Game\\heart");
			HeartPerfectSoundEffect = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\Game\\heart_gold");
			OrbsSoundEffect = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\Game\\orb");
			ObstacleSoundEffect = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\Game\\obstacle");
			OrbFailedSoundEffect = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\Game\\error_light");
			ObstacleFailedSoundEffect = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\Game\\error");
			HeldNoteSoundEffect = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\Game\\silence");
			HeldNoteSoundEffectInstance = HeldNoteSoundEffect.CreateInstance();
			HeldNoteSoundEffectInstance.IsLooped = true;
			HeldNoteSoundEffectInstance.Pan = SOUND_PAN_OBSTACLE;
		}

		public void Update(bool isHeldNote)
		{
			if (!isHeldNote)
			{
				// Checking State first skips the call when nothing is playing. Stop(true) halts
				// the loop at once instead of letting it finish.
				if (HeldNoteSoundEffectInstance.State == SoundState.Playing)
				{
					HeldNoteSoundEffectInstance.Stop(true);
				}
			}
		}

		private float GetSFXVolume()
		{
			// The setting is a 0–100 percentage, and dividing by 100 gives XNA's 0–1 volume, e.g.
			// 80 gives 0.8. The cast comes before the division, so the division is not integer.
			return (float)MGame.Instance.Settings.SoundFXVolume / 100;
		}

		public void PlayHeartSound(bool isGoldHeart)
		{
			if (isGoldHeart)
			{
				HeartPerfectSoundEffect.Play(GetSFXVolume(), SOUND_PAN_DEFAULT, SOUND_PAN_DEFAULT);
			}
			else
			{
				HeartSoundEffect.Play(GetSFXVolume(), SOUND_PAN_DEFAULT, SOUND_PAN_DEFAULT);
			}
		}

		public void PlaySuccessSound(ObstacleType obstacleType, IntensityLevel intensity, int note)
		{
			// All work is skipped when sound effects are muted.
			if (MGame.Instance.Settings.SoundFXVolume > 0)
			{
				float vol = GetSFXVolume();
				float pan = IceMath.Lerp(-0.35f, 0.35f, (float)note / 11);
				pan = 0f;

				// This relies on enum order: every ObstacleType from LightOrbDown upward is
				// treated as a light orb.
				if (obstacleType >= ObstacleType.LightOrbDown)
				{
					OrbsSoundEffect.Play(vol, pan, SOUND_PAN_OBSTACLE);
				}
				else
				{
					// For other obstacles the local pan value goes into Play's pitch slot.
					// Intensity values 0 and 1 give 0.25 and higher ones give 0.1, while the pan
					// is SOUND_PAN_OBSTACLE.
					if ((int)intensity <= 1)
					{
						pan = 0.25f;
					}
					else
					{
						pan = 0.1f;
					}
					ObstacleSoundEffect.Play(vol, pan, SOUND_PAN_OBSTACLE);
				}
			}
		}

		public void PlayInputFailSound(IntensityLevel intensity)
		{
			float vol = GetSFXVolume();
			// The factor is 0.7 plus 0.1 per intensity step, e.g. intensity 2 at 80% volume gives
			// 0.8 × 0.9 = 0.72.
			vol *= 0.7f + ((int)intensity * 0.1f);
			OrbFailedSoundEffect.Play(vol, SOUND_PAN_DEFAULT, SOUND_PAN_DEFAULT);
		}

		public void PlayInputFailReleasedound(IntensityLevel intensity)
		{
			float vol = GetSFXVolume();
			vol *= 0.7f + ((int)intensity * 0.1f);
			ObstacleFailedSoundEffect.Play(vol, SOUND_PAN_DEFAULT, SOUND_PAN_OBSTACLE);
		}

		public void PlayFailSound(ObstacleType obstacleType, IntensityLevel intensity, bool isGrace)
		{
			// Grace failures make no sound.
			if (!isGrace)
			{
				float vol = GetSFXVolume();
				vol *= 0.7f + ((int)intensity * 0.1f);
				// Both kinds use the same sample; only the pan differs, -0.5 for light orbs and
				// -0.2 otherwise.
				if (obstacleType >= ObstacleType.LightOrbDown)
				{
					ObstacleFailedSoundEffect.Play(vol, SOUND_PAN_DEFAULT, SOUND_PAN_LIGHT_ORB);
				}
				else
				{
					ObstacleFailedSoundEffect.Play(vol, SOUND_PAN_DEFAULT, SOUND_PAN_OBSTACLE);
				}
			}
		}

		public void PlayHeldSound(ObstacleType obstacleType, IntensityLevel intensity, int note)
		{
			float vol = GetSFXVolume();
			// This sets the looped instance's volume to the current setting.
			HeldNoteSoundEffectInstance.Volume = vol;
		}
	}
}
