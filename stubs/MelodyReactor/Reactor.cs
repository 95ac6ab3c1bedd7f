// Stand-in for the audio library's entry point (MelodyReactor.Reactor): holds the settings the game sets, the
// audio engine and the real-time spectrum (levels 0..1 per 1/RealTimeFFTBandsPerOctave octave, 10 octaves from
// 20 Hz), and parses .m3u playlists.
using System;
using System.Collections.Generic;
using System.IO;

namespace MelodyReactor
{
	public class Reactor
	{
		internal const int REAL_TIME_FFT_OCTAVES = 10;

		public AudioEngine AudioEngine { get; private set; }
		public float[] RealTimeOctaveFFTData { get; private set; }

		public bool UseOwnThread;
		public string CacheFolderPath;
		public bool EnableRealTimeFrequencyData;
		public bool EnablePlaybackNormalization;
		public int RealTimeFFTBandsPerOctave = 3;
		public bool CacheMusicSamples;
		public bool UseSoftwareSampling;

		public Reactor()
		{
			RealTimeOctaveFFTData = new float[REAL_TIME_FFT_OCTAVES * RealTimeFFTBandsPerOctave];
		}

		public void Initialize(AudioEngine audioEngine)
		{
			RealTimeOctaveFFTData = new float[REAL_TIME_FFT_OCTAVES * Math.Max(1, RealTimeFFTBandsPerOctave)];
			AudioEngine = audioEngine;
			AudioEngine.Reactor = this;
		}

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		/// <summary>
		/// Entries of an .m3u playlist, in order: blank and '#' lines skipped, relative entries resolved against
		/// the playlist's folder. Null when the file cannot be read.
		/// </summary>
		public static List<string> ParsePlaylistFile(string playlistPath)
		{
			try
			{
				string folder = Path.GetDirectoryName(Path.GetFullPath(playlistPath));
				List<string> entries = new List<string>();

				foreach (string rawLine in File.ReadAllLines(playlistPath))
				{
					string line = rawLine.Trim();

					if (line.Length == 0 || line.StartsWith("#"))
					{
						continue;
					}

					// Playlists written on Windows use '\' between folders
					if (Path.DirectorySeparatorChar == '/')
					{
						line = line.Replace('\\', '/');
					}

					entries.Add(Path.IsPathRooted(line) ? line : Path.GetFullPath(Path.Combine(folder, line)));
				}

				return entries;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
