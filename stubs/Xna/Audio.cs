// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Audio (SoundEffect, SoundEffectInstance, SoundState) and the
// Microsoft.Xna.Framework.Media namespace (see README). Nothing is output: an instance keeps its volume, pan
// and loop flag, and is Playing from Play until Stop, or until its duration has passed when not looped.
using System;
using System.Diagnostics;

namespace Microsoft.Xna.Framework.Audio
{
	public enum SoundState
	{
		Playing,
		Stopped
	}

	public sealed class SoundEffect
	{
		internal SoundEffect(TimeSpan duration)
		{
			Duration = duration;
		}

		internal TimeSpan Duration { get; private set; }

		public SoundEffectInstance CreateInstance() { return new SoundEffectInstance(this); }

		public bool Play(float volume, float pitch, float pan)
		{
			SoundEffectInstance instance = CreateInstance();
			instance.Volume = volume;
			instance.Pan = pan;
			instance.Play();
			return true;
		}
	}

	public sealed class SoundEffectInstance
	{
		private readonly SoundEffect effect;
		private readonly Stopwatch clock = new Stopwatch();
		private SoundState state = SoundState.Stopped;

		internal SoundEffectInstance(SoundEffect effect)
		{
			this.effect = effect;
			Volume = 1f;
		}

		public float Volume { get; set; }
		public float Pan { get; set; }
		public bool IsLooped { get; set; }

		public SoundState State
		{
			get
			{
				if (state == SoundState.Playing && !IsLooped && clock.Elapsed >= effect.Duration)
					state = SoundState.Stopped;
				return state;
			}
		}

		public void Play()
		{
			if (State == SoundState.Playing)
				return;
			clock.Restart();
			state = SoundState.Playing;
		}

		public void Stop(bool immediate)
		{
			clock.Reset();
			state = SoundState.Stopped;
		}
	}
}

namespace Microsoft.Xna.Framework.Media
{
	/// <summary>The namespace is only named by a using line; nothing plays songs.</summary>
	public sealed class Song
	{
		private Song() { }
	}
}
