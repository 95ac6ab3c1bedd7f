// Stand-in for the audio library's BASS-based engine (MelodyReactor.AudioEngines.BassAudioEngine). No sound device
// is used and nothing is heard: the play position follows the clock and the playback speed, so the MusicInfo play
// fields and the real-time spectrum (computed from the decoded samples at the play position) behave as during real
// playback.
using System;
using System.Diagnostics;
using System.Threading;

namespace MelodyReactor.AudioEngines
{
	public class BassAudioEngine : AudioEngine
	{
		public static bool USE_CONFIG_DEVICE_BUFFER;

		private const int SPECTRUM_SIZE = 2048;

		private readonly Stopwatch clock = new Stopwatch();
		private MusicData stream;
		private bool loop;
		private bool ended;
		private double startPosition;
		private double speed = 1;
		private volatile int decodeGeneration;
		private float[] spectrumRe = new float[SPECTRUM_SIZE];
		private float[] spectrumIm = new float[SPECTRUM_SIZE];

		public BassAudioEngine(IntPtr windowHandle)
		{
		}

		/// <summary>Seconds into the stream, as the device would be playing it now.</summary>
		private double Position
		{
			get { return startPosition + clock.Elapsed.TotalSeconds * speed; }
		}

		public override bool LoadMusicFile(bool loop, float volume = 1f)
		{
			UnloadLiveStream();

			MusicData data = MusicData;

			if (data == null || data.MusicInfo.FileFullPath != MusicFile)
			{
				SetError("BASS_ERROR_HANDLE", "The music file is not initialized");
				return false;
			}

			stream = data;
			this.loop = loop;
			startPosition = 0;
			ended = false;
			stream.MusicInfo.State = SongState.Stopped;

			DecodedAudio decoded = Decoded;

			if ((decoded == null || decoded.File != data.MusicInfo.FileFullPath) && Reactor != null && Reactor.EnableRealTimeFrequencyData)
			{
				StartDecoding(data);
			}

			Refresh(0);

			return true;
		}

		/// <summary>Decodes the stream on a background thread for the real-time spectrum.</summary>
		private void StartDecoding(MusicData data)
		{
			int generation = ++decodeGeneration;
			DecodedAudio decoded = new DecodedAudio();
			decoded.File = data.MusicInfo.FileFullPath;
			decoded.Samples = new float[data.MusicInfo.TotalPCMSamples];
			Decoded = decoded;

			Thread thread = new Thread(delegate ()
			{
				try
				{
					using (AudioDecoder decoder = AudioDecoder.Open(decoded.File))
					{
						decoder.DecodeMono(decoded.Samples, delegate (long count)
						{
							decoded.Count = (int)count;
							return generation == decodeGeneration;
						});
					}
				}
				catch (Exception)
				{
					// The spectrum stays silent
				}
			});

			thread.IsBackground = true;
			thread.Start();
		}

		public override void PlayMusicFile()
		{
			if (stream == null || stream.MusicInfo.State == SongState.Playing)
			{
				return;
			}

			if (ended)
			{
				startPosition = 0;
				ended = false;
			}

			clock.Restart();
			stream.MusicInfo.State = SongState.Playing;
			Refresh(0);
		}

		public override void PauseLiveStream()
		{
			if (stream == null || stream.MusicInfo.State != SongState.Playing)
			{
				return;
			}

			startPosition = Position;
			clock.Reset();
			stream.MusicInfo.State = SongState.Paused;
			Refresh(0);
		}

		public override void StopLiveStream()
		{
			if (stream == null)
			{
				return;
			}

			clock.Reset();
			startPosition = 0;
			ended = false;
			stream.MusicInfo.State = SongState.Stopped;
			Refresh(0);
		}

		public override void UnloadLiveStream()
		{
			StopLiveStream();
			stream = null;
			decodeGeneration++;

			DecodedAudio decoded = Decoded;

			if (decoded != null && decoded.Count < decoded.Samples.Length)
			{
				Decoded = null;
			}
		}

		public override void SetPlaybackSpeed(float speed)
		{
			if (clock.IsRunning)
			{
				startPosition = Position;
				clock.Restart();
			}

			this.speed = speed;
		}

		public override void SetVolume(float volume)
		{
		}

		public override void Update(double elapsedSeconds)
		{
			Refresh(elapsedSeconds);
		}

		private void Refresh(double elapsedSeconds)
		{
			MusicData data = stream;

			if (data == null)
			{
				UpdateSpectrum(null, 0, elapsedSeconds);
				return;
			}

			MusicInfo info = data.MusicInfo;
			double position = clock.IsRunning ? Position : startPosition;

			if (info.State == SongState.Playing && position >= info.Duration)
			{
				if (loop && info.Duration > 0)
				{
					position %= info.Duration;
					startPosition = position;
					clock.Restart();
				}
				else
				{
					position = info.Duration;
					startPosition = position;
					clock.Reset();
					ended = true;
					info.State = SongState.Stopped;
				}
			}

			info.PlayheadPosition = position - LatencyCompensationInSeconds;
			info.CurrentSampleID = Reactor.Clamp((int)Math.Floor(info.PlayheadPosition * info.SamplesPerSeconds), 0, info.TotalSamples - 1);

			UpdateSpectrum(info.State == SongState.Playing ? data : null, info.PlayheadPosition, elapsedSeconds);
		}

		/// <summary>
		/// Levels 0..1 (-60 dBFS to 0 dBFS) of the bands, 1/RealTimeFFTBandsPerOctave octave wide from 20 Hz, over the
		/// samples just heard; they fall back smoothly when the music gets quieter or stops.
		/// </summary>
		private void UpdateSpectrum(MusicData data, double playheadPosition, double elapsedSeconds)
		{
			Reactor reactor = Reactor;

			if (reactor == null)
			{
				return;
			}

			float[] bands = reactor.RealTimeOctaveFFTData;
			int bandsPerOctave = Math.Max(1, bands.Length / Reactor.REAL_TIME_FFT_OCTAVES);
			float fall = (float)(elapsedSeconds * 2);
			DecodedAudio decoded = Decoded;
			bool hasSamples = data != null && reactor.EnableRealTimeFrequencyData && decoded != null && decoded.File == data.MusicInfo.FileFullPath;

			if (hasSamples)
			{
				int rate = data.MusicInfo.SampleRatePlayback;
				long end = (long)Math.Round(playheadPosition * rate);
				int count = decoded.Count;

				for (int j = 0; j < SPECTRUM_SIZE; j++)
				{
					long p = end - SPECTRUM_SIZE + j;
					float hann = (float)(0.5 - 0.5 * Math.Cos(2 * Math.PI * j / SPECTRUM_SIZE));
					spectrumRe[j] = p >= 0 && p < count ? decoded.Samples[p] * hann : 0;
					spectrumIm[j] = 0;
				}

				MusicAnalyzer.FFT(spectrumRe, spectrumIm);

				float binHz = (float)rate / SPECTRUM_SIZE;

				for (int b = 0; b < bands.Length; b++)
				{
					double low = 20 * Math.Pow(2, (double)b / bandsPerOctave);
					double high = 20 * Math.Pow(2, (double)(b + 1) / bandsPerOctave);
					int first = Math.Max(1, (int)Math.Ceiling(low / binHz));
					int last = Math.Min(SPECTRUM_SIZE / 2 - 1, Math.Max(first, (int)Math.Floor(high / binHz)));
					float amplitude = 0;

					for (int k = first; k <= last; k++)
					{
						float magnitude = (float)Math.Sqrt(spectrumRe[k] * spectrumRe[k] + spectrumIm[k] * spectrumIm[k]);
						amplitude = Math.Max(amplitude, magnitude * 4 / SPECTRUM_SIZE);
					}

					float level = amplitude > 0 ? (float)Math.Max(0, Math.Min(1, (20 * Math.Log10(amplitude) + 60) / 60)) : 0;
					bands[b] = Math.Max(level, bands[b] - fall);
				}
			}
			else
			{
				for (int b = 0; b < bands.Length; b++)
				{
					bands[b] = Math.Max(0, bands[b] - fall);
				}
			}
		}
	}
}
