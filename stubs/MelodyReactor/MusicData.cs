// Stand-in for the audio library's analysis data (MelodyReactor): MusicData, MusicInfo, the per-sample data, the
// intensity sections and the enums and event args the game uses. A "sample" here is one analysis frame
// (MusicData.SAMPLES_PER_SECOND frames a second, about 23 ms each), not one PCM sample.
using System;
using System.Collections.Generic;
using System.IO;

namespace MelodyReactor
{
	/// <summary>
	/// Four ordered loudness levels, used as array indexes. The game's files name them their own way, so the
	/// other spellings are aliases of the same four values.
	/// </summary>
	public enum IntensityLevel
	{
		Low = 0,
		Medium = 1,
		High = 2,
		VeryHigh = 3,

		Idle = Low,
		Mellow = Low,
		Chill = Low,
		Walking = Low,
		Normal = Medium,
		Moderate = Medium,
		Jogging = Medium,
		Med = High,
		Running = High,
		Extreme = VeryHigh,
		Dashing = VeryHigh,
	}

	public enum BPMStability
	{
		NotFound,
		Detection,
		Medium,
		Good,
		Perfect,
	}

	public enum MusicLoadingStatus
	{
		ReadingFile,
		PerformingFourierFFT,
		AnalyzingSamples,
		ComputingMPower,
		LoadingData,
	}

	public enum SongState
	{
		Stopped,
		Playing,
		Paused,
	}

	public class MusicLoadingStatusEventArgs : EventArgs
	{
		public MusicLoadingStatus LoadingStatus;
		public int LoadingPercentage;
	}

	/// <summary>
	/// Analysis of one frame. Deltas are onset strengths (0 where no onset starts), Level the loudness relative
	/// to the song's loudest part, Key the MIDI note of the strongest voice-range pitch.
	/// </summary>
	public struct MusicSample
	{
		public float Level;
		public float LevelDelta;
		public float VoiceLevelDelta;
		public float BassAndSnareBestDelta;
		public bool IsVoiceHeld;
		public int Key;
		public int SelectedVoiceOctave;
	}

	/// <summary>A point of the half-beat grid (the beats and the middles between them).</summary>
	public struct BeatTick
	{
		public int SampleID;
	}

	/// <summary>A stretch of the song at one loudness level; sections follow each other (End == next Start).</summary>
	public struct IntensitySection
	{
		public int Start;
		public int End;
		public IntensityLevel IntensityLevel;

		public int Length
		{
			get { return End - Start; }
		}
	}

	public class MusicInfo
	{
		public string FileFullPath;
		public string FilenameWithoutExt;
		public string TagTitle;
		public string TagArtist;
		public int SampleRatePlayback;
		internal int Channels;
		internal long TotalPCMSamples;
		public int TotalSamples;
		public double SamplesPerSeconds;
		public double Duration;
		public float BPM;
		public float BPMConfidence;

		// Playback, refreshed by AudioEngine.Update
		public SongState State;
		public double PlayheadPosition;
		public int CurrentSampleID;
	}

	public class MusicData
	{
		/// <summary>Analysis frames per second: 1024 PCM samples at 44.1 kHz, the same frame rate for every file.</summary>
		public const double SAMPLES_PER_SECOND = 44100.0 / 1024.0;

		public MusicInfo MusicInfo;
		public MusicSample[] Samples;
		public List<int> Beats = new List<int>();
		public List<BeatTick> Ticks = new List<BeatTick>();
		public int BPMBarStartBeatID;
		public List<IntensitySection> FilteredIntensitySections = new List<IntensitySection>();
		public float[] AdjustedLoudnessThresholds = new float[] { 0.25f, 0.5f, 0.75f };
		public BPMStability BPMStability = BPMStability.NotFound;
		public bool IsFullyAnalyzed;

		internal MusicData(string fileFullPath, int sampleRate, int channels, long pcmLength, string title, string artist)
		{
			MusicInfo = new MusicInfo();
			MusicInfo.FileFullPath = fileFullPath;
			MusicInfo.FilenameWithoutExt = Path.GetFileNameWithoutExtension(fileFullPath);
			MusicInfo.TagTitle = title;
			MusicInfo.TagArtist = artist;
			MusicInfo.SampleRatePlayback = sampleRate;
			MusicInfo.Channels = channels;
			MusicInfo.TotalPCMSamples = pcmLength;
			MusicInfo.SamplesPerSeconds = SAMPLES_PER_SECOND;
			MusicInfo.Duration = (double)pcmLength / sampleRate;
			MusicInfo.TotalSamples = Math.Max(1, (int)Math.Ceiling(MusicInfo.Duration * SAMPLES_PER_SECOND));
			MusicInfo.State = SongState.Stopped;
			Samples = new MusicSample[MusicInfo.TotalSamples];
		}

		/// <summary>PCM samples per analysis frame at this file's sample rate.</summary>
		internal double FrameLength
		{
			get { return MusicInfo.SampleRatePlayback / SAMPLES_PER_SECOND; }
		}

		public int SecondsToSamples(float seconds)
		{
			return (int)Math.Round(seconds * MusicInfo.SamplesPerSeconds);
		}

		public int GetSafeSampleID(int sampleID)
		{
			return Reactor.Clamp(sampleID, 0, MusicInfo.TotalSamples - 1);
		}
	}
}
