using System.Threading.Tasks;
using Microsoft.Xna.Framework.Audio;
using MelodyEngine;

namespace MelodyEscape.Audio
{
	/// <summary>
	/// Managing sound effects of the interface (menus and the results screen).
	/// </summary>
	public class UISFXManager
	{
		private const float SOUND_PAN_DEFAULT = 0f;

		/// <summary>
		/// Indexed by UISFX.
		/// </summary>
		private SoundEffect[] SoundEffects = new SoundEffect[6];

		public UISFXManager()
		{

		}

		public void LoadContent()
		{
			SoundEffects[(int)UISFX.Back] = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\UI\\back");
			SoundEffects[(int)UISFX.Select] = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\UI\\select");
			SoundEffects[(int)UISFX.SelectDelicate] = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\UI\\select_delicate");
			SoundEffects[(int)UISFX.Reset] = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\UI\\reset");
			SoundEffects[(int)UISFX.Heart] = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\UI\\heart");
			SoundEffects[(int)UISFX.HeartPerfect] = SceneManager.GlobalDataHolder.ContentManager.Load<SoundEffect>("Sounds\\UI\\heart_gold");
		}

		private float GetUIVolume()
		{
			// Settings hold volume as 0 to 100; SoundEffect.Play expects 0 to 1.
			return (float)MGame.Instance.Settings.InterfaceVolume / 100;
		}

		public void PlaySound(UISFX sound)
		{
			SoundEffects[(int)sound].Play(GetUIVolume(), SOUND_PAN_DEFAULT, SOUND_PAN_DEFAULT);
		}

		/// <summary>
		/// Plays the sound after a delay in seconds, without holding up the caller.
		/// </summary>
		public void PlaySound(UISFX sound, float delay)
		{
			if (delay <= 0f)
			{
				PlaySound(sound);
			}
			else
			{
				Task.Delay((int)(delay * 1000)).ContinueWith(t => PlaySound(sound));
			}
		}
	}
}
