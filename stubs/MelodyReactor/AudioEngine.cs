// Stand-in for the audio library's engine base class (MelodyReactor.AudioEngine): the music file, its MusicData,
// the last error, initialisation (probe of length, rate and tags) and the full analysis with its status events.
// Playback is left to the engine (AudioEngines.BassAudioEngine).
using System;

namespace MelodyReactor
{
	/// <summary>Mono samples of a decoded file; Count grows while a background decode is running.</summary>
	internal class DecodedAudio
	{
		public string File;
		public float[] Samples;
		public volatile int Count;
	}

	public abstract class AudioEngine
	{
		public event EventHandler MusicAnalyzed;
		public event EventHandler StatusChanged;

		public string MusicFile { get; private set; }
		public MusicData MusicData { get; private set; }
		public string LastError { get; private set; }
		public string LastErrorCode { get; private set; }
		public double LatencyCompensationInSeconds { get; set; }

		internal Reactor Reactor;
		internal DecodedAudio Decoded;
		private bool isPreparedForAnalysis;

		protected AudioEngine()
		{
			LastError = "";
			LastErrorCode = "";
		}

		/// <summary>Only stores the path: the current MusicData stays until InitMusicFile.</summary>
		public void SetMusicFile(string musicFile)
		{
			MusicFile = musicFile;
		}

		/// <summary>
		/// Opens the music file, reads its length, rate and tags and builds a new MusicData (samples allocated,
		/// not analysed). On failure returns false with LastError/LastErrorCode and keeps the previous MusicData.
		/// </summary>
		public bool InitMusicFile(bool prepareAnalysis)
		{
			LastError = "";
			LastErrorCode = "";

			try
			{
				using (AudioDecoder decoder = AudioDecoder.Open(MusicFile))
				{
					MusicData = new MusicData(MusicFile, decoder.SampleRate, decoder.Channels, decoder.Length, decoder.Title, decoder.Artist);
				}

				isPreparedForAnalysis = prepareAnalysis;

				return true;
			}
			catch (Exception e)
			{
				SetError(e);

				return false;
			}
		}

		public bool IsReadyToAnalyze()
		{
			MusicData data = MusicData;

			return isPreparedForAnalysis && data != null && data.MusicInfo.FileFullPath == MusicFile;
		}

		/// <summary>
		/// Decodes the whole file and analyses it into MusicData, raising StatusChanged along the way and
		/// MusicAnalyzed at the end. On failure returns false with LastError; MusicData stays usable.
		/// </summary>
		public bool AnalyzeMusicFile()
		{
			if (!IsReadyToAnalyze() && !InitMusicFile(true))
			{
				return false;
			}

			MusicData data = MusicData;
			LastError = "";
			LastErrorCode = "";

			try
			{
				float[] mono = new float[data.MusicInfo.TotalPCMSamples];
				int percentage = -1;

				using (AudioDecoder decoder = AudioDecoder.Open(data.MusicInfo.FileFullPath))
				{
					decoder.DecodeMono(mono, delegate (long decoded)
					{
						int newPercentage = (int)(decoded * 100 / mono.Length);

						if (newPercentage != percentage)
						{
							percentage = newPercentage;
							OnStatusChanged(MusicLoadingStatus.ReadingFile, newPercentage);
						}

						return true;
					});
				}

				MusicAnalyzer.Analyze(data, mono, OnStatusChanged);
				data.IsFullyAnalyzed = true;

				DecodedAudio decodedAudio = new DecodedAudio();
				decodedAudio.File = data.MusicInfo.FileFullPath;
				decodedAudio.Samples = mono;
				decodedAudio.Count = mono.Length;
				Decoded = decodedAudio;
			}
			catch (Exception e)
			{
				SetError(e);

				return false;
			}

			if (MusicAnalyzed != null)
			{
				MusicAnalyzed(this, EventArgs.Empty);
			}

			return true;
		}

		/// <summary>Stops and unloads the stream and drops the MusicData, so the next init reads the file again.</summary>
		public void FreeMusicFile()
		{
			UnloadLiveStream();
			MusicData = null;
			Decoded = null;
			isPreparedForAnalysis = false;
		}

		private void OnStatusChanged(MusicLoadingStatus status, int percentage)
		{
			if (StatusChanged != null)
			{
				MusicLoadingStatusEventArgs args = new MusicLoadingStatusEventArgs();
				args.LoadingStatus = status;
				args.LoadingPercentage = percentage;
				StatusChanged(this, args);
			}
		}

		protected void SetError(Exception e)
		{
			AudioFileException fileException = e as AudioFileException;
			LastErrorCode = fileException != null ? fileException.Code : "BASS_ERROR_UNKNOWN";
			LastError = e.Message;
		}

		protected void SetError(string code, string message)
		{
			LastErrorCode = code;
			LastError = message;
		}

		/// <summary>Prepares the initialised music file for playback (position 0, not playing).</summary>
		public abstract bool LoadMusicFile(bool loop, float volume = 1f);
		/// <summary>Starts or resumes playback.</summary>
		public abstract void PlayMusicFile();
		public abstract void PauseLiveStream();
		/// <summary>Stops playback and goes back to the start.</summary>
		public abstract void StopLiveStream();
		/// <summary>Stops playback and releases the stream.</summary>
		public abstract void UnloadLiveStream();
		public abstract void SetPlaybackSpeed(float speed);
		public abstract void SetVolume(float volume);
		/// <summary>Refreshes the play position (MusicInfo) and the real-time spectrum; call once a frame.</summary>
		public abstract void Update(double elapsedSeconds);
	}
}
