// Stand-in for the audio library's music analysis (MelodyReactor): computes from the decoded samples, per analysis
// frame, the loudness level and the onset deltas (whole spectrum, voice band, bass and snare bands), then the tempo
// (BPM, confidence, stability), the beats snapped to onsets and the half-beat ticks, the bar's first beat, the
// intensity sections with their thresholds, and the voice pitch key and held notes. Deterministic: the same samples
// always give the same result.
using System;
using System.Collections.Generic;

namespace MelodyReactor
{
	internal static class MusicAnalyzer
	{
		private const float MIN_BPM = 60;
		private const float MAX_BPM = 200;
		/// <summary>Frame energy below -60 dBFS counts as silence: no onsets start there.</summary>
		private const float SILENCE_ENERGY = 1e-6f;

		public static void Analyze(MusicData data, float[] mono, Action<MusicLoadingStatus, int> status)
		{
			int n = data.MusicInfo.TotalSamples;
			double frameLength = data.FrameLength;
			int rate = data.MusicInfo.SampleRatePlayback;
			double fps = data.MusicInfo.SamplesPerSeconds;
			int fftSize = 256;

			while (fftSize < frameLength * 2)
			{
				fftSize *= 2;
			}

			// Hann window: no hard edge, so a steady tone's spectrum stays the same from frame to frame
			float[] window = new float[fftSize];

			for (int j = 0; j < fftSize; j++)
			{
				window[j] = (float)Math.Pow(Math.Sin(Math.PI * j / fftSize), 2);
			}

			float binHz = (float)rate / fftSize;
			float magScale = 1000f / (0.25f * fftSize);
			float[] re = new float[fftSize];
			float[] im = new float[fftSize];
			float[] logMag = new float[fftSize / 2];
			float[] prevLogMag = new float[fftSize / 2];

			float[] energy = new float[n];
			float[] fluxAll = new float[n];
			float[] fluxVoice = new float[n];
			float[] fluxBass = new float[n];
			float[] fluxSnare = new float[n];
			float[] pitchHz = new float[n];
			float[] tonality = new float[n];
			float[] voiceShare = new float[n];

			int percentage = -1;

			for (int i = 0; i < n; i++)
			{
				long frameStart = (long)Math.Round(i * frameLength);
				long frameEnd = Math.Min(mono.Length, (long)Math.Round((i + 1) * frameLength));
				double sum = 0;

				for (long p = frameStart; p < frameEnd; p++)
				{
					sum += mono[p] * mono[p];
				}

				energy[i] = frameEnd > frameStart ? (float)(sum / (frameEnd - frameStart)) : 0;

				long windowStart = frameEnd - fftSize;

				for (int j = 0; j < fftSize; j++)
				{
					long p = windowStart + j;
					re[j] = p >= 0 && p < mono.Length ? mono[p] * window[j] : 0;
					im[j] = 0;
				}

				FFT(re, im);

				double totalPower = 0, voicePower = 0;
				float bestMag = 0, bandMagSum = 0;
				int bestBin = 0, bandBins = 0;
				int cAll = 0, cVoice = 0, cBass = 0, cSnare = 0;

				for (int k = 1; k < fftSize / 2; k++)
				{
					float mag = (float)Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
					float hz = k * binHz;
					logMag[k] = (float)Math.Log(1 + mag * magScale);
					// Against the highest of the bin and its neighbours in the previous frame: the leakage of a steady
					// tone's neighbouring partials, beating against each other, does not count as a rise.
					float previous = Math.Max(prevLogMag[k - 1], Math.Max(prevLogMag[k], prevLogMag[Math.Min(k + 1, fftSize / 2 - 1)]));
					float rise = Math.Max(0, logMag[k] - previous);
					totalPower += mag * mag;

					if (hz >= 30 && hz <= 16000) { fluxAll[i] += rise; cAll++; }
					if (hz >= 300 && hz <= 3000) { fluxVoice[i] += rise; cVoice++; voicePower += mag * mag; }
					if (hz >= 40 && hz <= 150) { fluxBass[i] += rise; cBass++; }
					if ((hz >= 150 && hz <= 300) || (hz >= 3000 && hz <= 6000)) { fluxSnare[i] += rise; cSnare++; }

					if (hz >= 80 && hz <= 1000)
					{
						bandMagSum += mag;
						bandBins++;

						if (mag > bestMag)
						{
							bestMag = mag;
							bestBin = k;
						}
					}
				}

				float silence = energy[i] < SILENCE_ENERGY ? 0 : 1;
				fluxAll[i] *= silence / Math.Max(1, cAll);
				fluxVoice[i] *= silence / Math.Max(1, cVoice);
				fluxBass[i] *= silence / Math.Max(1, cBass);
				fluxSnare[i] *= silence / Math.Max(1, cSnare);
				voiceShare[i] = totalPower > 0 ? (float)(voicePower / totalPower) : 0;
				tonality[i] = bandMagSum > 0 ? bestMag / (bandMagSum / bandBins) : 0;

				if (bestBin > 0)
				{
					// Parabolic interpolation around the strongest bin
					float a = Magnitude(re, im, bestBin - 1), b = bestMag, c = Magnitude(re, im, bestBin + 1);
					float denominator = a - 2 * b + c;
					float offset = denominator != 0 ? 0.5f * (a - c) / denominator : 0;
					pitchHz[i] = (bestBin + offset) * binHz;
				}

				float[] swap = prevLogMag;
				prevLogMag = logMag;
				logMag = swap;

				Report(status, MusicLoadingStatus.PerformingFourierFFT, (int)((long)(i + 1) * 100 / n), ref percentage);
			}

			// Onsets
			percentage = -1;
			Report(status, MusicLoadingStatus.AnalyzingSamples, 0, ref percentage);

			float[] levelDelta = PeakDeltas(fluxAll, fps);
			float[] voiceDelta = PeakDeltas(fluxVoice, fps);
			float[] bassDelta = PeakDeltas(fluxBass, fps);
			float[] snareDelta = PeakDeltas(fluxSnare, fps);

			for (int i = 0; i < n; i++)
			{
				data.Samples[i].LevelDelta = levelDelta[i];
				data.Samples[i].VoiceLevelDelta = voiceDelta[i];
				data.Samples[i].BassAndSnareBestDelta = Math.Max(bassDelta[i], snareDelta[i]);
			}

			Report(status, MusicLoadingStatus.AnalyzingSamples, 30, ref percentage);
			AnalyzeTempo(data, fluxAll, levelDelta, bassDelta);
			Report(status, MusicLoadingStatus.AnalyzingSamples, 100, ref percentage);

			// Loudness, intensity sections, voice
			percentage = -1;
			Report(status, MusicLoadingStatus.ComputingMPower, 0, ref percentage);
			ComputeLevels(data, energy);
			Report(status, MusicLoadingStatus.ComputingMPower, 50, ref percentage);
			ComputeVoice(data, energy, pitchHz, tonality, voiceShare);
			Report(status, MusicLoadingStatus.ComputingMPower, 100, ref percentage);
		}

		private static void Report(Action<MusicLoadingStatus, int> status, MusicLoadingStatus loadingStatus, int newPercentage, ref int percentage)
		{
			if (newPercentage != percentage)
			{
				percentage = newPercentage;

				if (status != null)
				{
					status(loadingStatus, newPercentage);
				}
			}
		}

		private static float Magnitude(float[] re, float[] im, int k)
		{
			return (float)Math.Sqrt(re[k] * re[k] + im[k] * im[k]);
		}

		/// <summary>
		/// Onset strengths 0..1: the flux at its local peaks that rise above the surrounding average and above 0.01 (the
		/// whole-spectrum wobble of a steady tone stays below), scaled so the song's typical strong onset (95th percentile)
		/// is 0.8; 0 elsewhere.
		/// </summary>
		private static float[] PeakDeltas(float[] flux, double fps)
		{
			int n = flux.Length;
			float[] peaks = new float[n];
			float[] average = MovingAverage(flux, (int)Math.Round(fps / 2));
			List<float> values = new List<float>();

			for (int i = 0; i < n; i++)
			{
				if (flux[i] <= 0.01f || flux[i] <= average[i] * 1.3f)
				{
					continue;
				}

				bool isPeak = true;

				for (int j = Math.Max(0, i - 2); j <= Math.Min(n - 1, i + 2) && isPeak; j++)
				{
					isPeak = j < i ? flux[j] < flux[i] : flux[j] <= flux[i];
				}

				if (isPeak)
				{
					peaks[i] = flux[i];
					values.Add(flux[i]);
				}
			}

			if (values.Count > 0)
			{
				values.Sort();
				float norm = values[(int)((values.Count - 1) * 0.95)];

				for (int i = 0; i < n; i++)
				{
					peaks[i] = Math.Min(1f, 0.8f * peaks[i] / norm);
				}
			}

			return peaks;
		}

		/// <summary>Mean over [i - radius, i + radius] (clipped at the ends).</summary>
		private static float[] MovingAverage(float[] values, int radius)
		{
			int n = values.Length;
			double[] prefix = new double[n + 1];
			float[] result = new float[n];

			for (int i = 0; i < n; i++)
			{
				prefix[i + 1] = prefix[i] + values[i];
			}

			for (int i = 0; i < n; i++)
			{
				int a = Math.Max(0, i - radius), b = Math.Min(n, i + radius + 1);
				result[i] = (float)((prefix[b] - prefix[a]) / (b - a));
			}

			return result;
		}

		#region Tempo

		private static void AnalyzeTempo(MusicData data, float[] flux, float[] levelDelta, float[] bassDelta)
		{
			int n = flux.Length;
			double fps = data.MusicInfo.SamplesPerSeconds;
			data.Beats.Clear();
			data.Ticks.Clear();
			data.BPMBarStartBeatID = 0;
			data.BPMStability = BPMStability.NotFound;
			data.MusicInfo.BPM = 0;
			data.MusicInfo.BPMConfidence = 0;

			// Onset envelope: flux above its local mean, smoothed so beats a fraction of a frame apart still correlate
			float[] mean = MovingAverage(flux, (int)Math.Round(fps / 4));
			float[] onset = new float[n];

			for (int i = 0; i < n; i++)
			{
				onset[i] = Math.Max(0, flux[i] - mean[i]);
			}

			for (int pass = 0; pass < 2; pass++)
			{
				float[] smoothed = new float[n];

				for (int i = 0; i < n; i++)
				{
					smoothed[i] = (onset[Math.Max(0, i - 1)] + 2 * onset[i] + onset[Math.Min(n - 1, i + 1)]) / 4;
				}

				onset = smoothed;
			}

			// Autocorrelation; a tempo scores its beat, its half and its whole-bar period, weighted towards 120 BPM
			int maxLag = (int)Math.Ceiling(4 * 60 * fps / MIN_BPM) + 2;
			double[] autocorrelation = new double[maxLag + 1];

			for (int lag = 0; lag <= maxLag && lag < n; lag++)
			{
				double sum = 0;

				for (int i = 0; i + lag < n; i++)
				{
					sum += onset[i] * onset[i + lag];
				}

				autocorrelation[lag] = sum / (n - lag);
			}

			if (n < 2 * 60 * fps / MIN_BPM || autocorrelation[0] <= 0)
			{
				return;
			}

			double bestScore = 0;
			double bestBPM = 0;

			for (int step = 0; MIN_BPM + step * 0.05 <= MAX_BPM; step++)
			{
				double bpm = MIN_BPM + step * 0.05;
				double period = 60 * fps / bpm;
				double prior = Math.Exp(-0.5 * Math.Pow(Math.Log(bpm / 120, 2), 2));
				double score = (Interpolate(autocorrelation, period) + 0.5 * Interpolate(autocorrelation, 2 * period) + 0.25 * Interpolate(autocorrelation, 4 * period)) * prior;

				if (score > bestScore)
				{
					bestScore = score;
					bestBPM = bpm;
				}
			}

			if (bestBPM == 0)
			{
				return;
			}

			double beatPeriod = 60 * fps / bestBPM;
			List<int> beats = TrackBeats(onset, beatPeriod);

			// Snap each beat to the strongest onset within 2 frames
			for (int b = 0; b < beats.Count; b++)
			{
				int best = beats[b];
				float bestDelta = 0;

				for (int d = 0; d <= 2; d++)
				{
					foreach (int i in new int[] { beats[b] - d, beats[b] + d })
					{
						if (i >= 0 && i < n && levelDelta[i] > bestDelta)
						{
							bestDelta = levelDelta[i];
							best = i;
						}
					}
				}

				if (data.Beats.Count == 0 || best > data.Beats[data.Beats.Count - 1])
				{
					data.Beats.Add(best);
				}
			}

			// BPM from the mean of the regular beat intervals, confidence from how regular and how on-onset they are
			int regular = 0, onOnset = 0;
			double regularSum = 0;

			for (int b = 0; b < data.Beats.Count; b++)
			{
				if (levelDelta[data.Beats[b]] >= 0.05f)
				{
					onOnset++;
				}

				if (b > 0)
				{
					int interval = data.Beats[b] - data.Beats[b - 1];

					if (Math.Abs(interval - beatPeriod) <= 0.15 * beatPeriod)
					{
						regular++;
						regularSum += interval;
					}
				}
			}

			data.MusicInfo.BPM = (float)(regular >= 4 ? 60 * fps / (regularSum / regular) : bestBPM);

			if (data.Beats.Count >= 2)
			{
				data.MusicInfo.BPMConfidence = (float)(100.0 * onOnset / data.Beats.Count * regular / (data.Beats.Count - 1));
			}

			float confidence = data.MusicInfo.BPMConfidence;

			if (data.Beats.Count < 8 || confidence < 25)
			{
				data.BPMStability = BPMStability.NotFound;
			}
			else if (confidence < 45)
			{
				data.BPMStability = BPMStability.Detection;
			}
			else if (confidence < 65)
			{
				data.BPMStability = BPMStability.Medium;
			}
			else if (confidence < 85)
			{
				data.BPMStability = BPMStability.Good;
			}
			else
			{
				data.BPMStability = BPMStability.Perfect;
			}

			// Half-beat ticks, beats included
			for (int b = 0; b < data.Beats.Count; b++)
			{
				BeatTick tick = new BeatTick();
				tick.SampleID = data.Beats[b];
				data.Ticks.Add(tick);

				if (b + 1 < data.Beats.Count)
				{
					int middle = (data.Beats[b] + data.Beats[b + 1]) / 2;

					if (middle > data.Beats[b])
					{
						tick.SampleID = middle;
						data.Ticks.Add(tick);
					}
				}
			}

			// The bar starts on the beat (of the first four) whose every fourth beat has the strongest bass and onsets
			float bestBarScore = -1;

			for (int k = 0; k < 4 && k < data.Beats.Count; k++)
			{
				float score = 0;

				for (int b = k; b < data.Beats.Count; b += 4)
				{
					score += bassDelta[data.Beats[b]] + 0.5f * levelDelta[data.Beats[b]];
				}

				if (score > bestBarScore)
				{
					bestBarScore = score;
					data.BPMBarStartBeatID = k;
				}
			}
		}

		private static double Interpolate(double[] values, double position)
		{
			int i = (int)position;

			if (i + 1 >= values.Length)
			{
				return 0;
			}

			double t = position - i;

			return values[i] * (1 - t) + values[i + 1] * t;
		}

		/// <summary>
		/// Dynamic-programming beat tracking: the chain of frames that best combines strong onsets with intervals
		/// close to the beat period. Beats before the first and after the last clear onset are dropped.
		/// </summary>
		private static List<int> TrackBeats(float[] onset, double period)
		{
			int n = onset.Length;
			double mean = 0, variance = 0;

			for (int i = 0; i < n; i++)
			{
				mean += onset[i];
			}

			mean /= n;

			for (int i = 0; i < n; i++)
			{
				variance += (onset[i] - mean) * (onset[i] - mean);
			}

			double deviation = Math.Sqrt(variance / n);
			List<int> beats = new List<int>();

			if (deviation <= 0)
			{
				return beats;
			}

			double[] score = new double[n];
			int[] previous = new int[n];
			int minStep = (int)Math.Round(period / 2), maxStep = (int)Math.Round(period * 2);

			for (int t = 0; t < n; t++)
			{
				double local = onset[t] / deviation;
				double best = double.MinValue;
				previous[t] = -1;

				for (int p = t - maxStep; p <= t - minStep; p++)
				{
					if (p < 0)
					{
						continue;
					}

					double cost = Math.Log((t - p) / period);
					double candidate = score[p] - 100 * cost * cost;

					if (candidate > best)
					{
						best = candidate;
						previous[t] = p;
					}
				}

				score[t] = local + (previous[t] >= 0 ? best : 0);
			}

			int last = n - 1;

			for (int t = Math.Max(0, n - (int)Math.Ceiling(period)); t < n; t++)
			{
				if (score[t] > score[last])
				{
					last = t;
				}
			}

			for (int t = last; t >= 0; t = previous[t])
			{
				beats.Insert(0, t);
			}

			// Trim beats in the silence before and after the music
			double beatOnsetMean = 0;

			foreach (int b in beats)
			{
				beatOnsetMean += onset[b];
			}

			beatOnsetMean /= Math.Max(1, beats.Count);

			while (beats.Count > 0 && onset[beats[0]] < 0.2 * beatOnsetMean)
			{
				beats.RemoveAt(0);
			}

			while (beats.Count > 0 && onset[beats[beats.Count - 1]] < 0.2 * beatOnsetMean)
			{
				beats.RemoveAt(beats.Count - 1);
			}

			return beats;
		}

		#endregion

		#region Loudness and intensity

		private static void ComputeLevels(MusicData data, float[] energy)
		{
			int n = energy.Length;
			double fps = data.MusicInfo.SamplesPerSeconds;

			// Level: RMS over about a second relative to the song's loudest second (0..1); a song that stays near
			// silence keeps low levels
			float[] smoothedEnergy = MovingAverage(energy, (int)Math.Round(fps / 2));
			float[] level = new float[n];
			float loudest = SILENCE_ENERGY;

			for (int i = 0; i < n; i++)
			{
				loudest = Math.Max(loudest, smoothedEnergy[i]);
			}

			for (int i = 0; i < n; i++)
			{
				level[i] = (float)Math.Sqrt(smoothedEnergy[i] / loudest);
				data.Samples[i].Level = level[i];
			}

			// Thresholds spread over the song's own loudness range; a loud song with little range sits at High, a silent one at Low
			float[] sectionLevel = MovingAverage(level, (int)Math.Round(fps * 1.5));
			float[] sorted = (float[])sectionLevel.Clone();
			Array.Sort(sorted);
			float low = sorted[(int)((n - 1) * 0.05)];
			float high = sorted[(int)((n - 1) * 0.95)];
			float range = high - low;

			if (range < 0.25f)
			{
				low = Math.Max(0, high - 0.2f);
				range = 0.25f;
			}

			float[] thresholds = new float[] { low + range * 0.3f, low + range * 0.55f, low + range * 0.85f };
			data.AdjustedLoudnessThresholds = thresholds;

			// Per-frame level with a small hysteresis, then runs
			const float margin = 0.02f;
			int current = Classify(sectionLevel[0], thresholds);
			List<IntensitySection> sections = new List<IntensitySection>();
			IntensitySection section = new IntensitySection();
			section.IntensityLevel = (IntensityLevel)current;

			for (int i = 1; i < n; i++)
			{
				int up = Classify(sectionLevel[i] - margin, thresholds);
				int down = Classify(sectionLevel[i] + margin, thresholds);
				int next = up > current ? up : (down < current ? down : current);

				if (next != current)
				{
					section.End = i;
					sections.Add(section);
					section = new IntensitySection();
					section.Start = i;
					section.IntensityLevel = (IntensityLevel)next;
					current = next;
				}
			}

			section.End = n - 1;
			sections.Add(section);

			// Sections shorter than 4 seconds join the neighbour closest in level
			int minLength = data.SecondsToSamples(4);

			while (sections.Count > 1)
			{
				int shortest = -1;

				for (int i = 0; i < sections.Count; i++)
				{
					if (sections[i].Length < minLength && (shortest == -1 || sections[i].Length < sections[shortest].Length))
					{
						shortest = i;
					}
				}

				if (shortest == -1)
				{
					break;
				}

				int into;

				if (shortest == 0)
				{
					into = 1;
				}
				else if (shortest == sections.Count - 1)
				{
					into = shortest - 1;
				}
				else
				{
					int before = Math.Abs(sections[shortest - 1].IntensityLevel - sections[shortest].IntensityLevel);
					int after = Math.Abs(sections[shortest + 1].IntensityLevel - sections[shortest].IntensityLevel);
					into = after < before ? shortest + 1 : shortest - 1;
				}

				IntensitySection merged = sections[into];
				merged.Start = Math.Min(merged.Start, sections[shortest].Start);
				merged.End = Math.Max(merged.End, sections[shortest].End);
				sections[into] = merged;
				sections.RemoveAt(shortest);

				// Neighbours left at the same level become one section
				for (int i = sections.Count - 1; i > 0; i--)
				{
					if (sections[i].IntensityLevel == sections[i - 1].IntensityLevel)
					{
						IntensitySection joined = sections[i - 1];
						joined.End = sections[i].End;
						sections[i - 1] = joined;
						sections.RemoveAt(i);
					}
				}
			}

			data.FilteredIntensitySections = sections;
		}

		private static int Classify(float level, float[] thresholds)
		{
			int result = 0;

			while (result < thresholds.Length && level >= thresholds[result])
			{
				result++;
			}

			return result;
		}

		#endregion

		#region Voice

		/// <summary>
		/// Key: MIDI note of the strongest pitch between 80 Hz and 1 kHz (the last one through silences). A voice is
		/// held where a clear tone stays on the same note (within a semitone) for 0.4 s or more.
		/// </summary>
		private static void ComputeVoice(MusicData data, float[] energy, float[] pitchHz, float[] tonality, float[] voiceShare)
		{
			int n = energy.Length;
			float[] smoothedEnergy = MovingAverage(energy, (int)Math.Round(data.MusicInfo.SamplesPerSeconds / 2));
			bool[] tonal = new bool[n];
			int key = 60;

			for (int i = 0; i < n; i++)
			{
				bool audible = energy[i] >= SILENCE_ENERGY && energy[i] >= 0.25f * smoothedEnergy[i];

				if (audible && pitchHz[i] > 0)
				{
					key = Reactor.Clamp((int)Math.Round(69 + 12 * Math.Log(pitchHz[i] / 440, 2)), 0, 127);
				}

				data.Samples[i].Key = key;
				data.Samples[i].SelectedVoiceOctave = key / 12 - 1;
				data.Samples[i].IsVoiceHeld = false;
				tonal[i] = audible && tonality[i] >= 8 && voiceShare[i] >= 0.25f;
			}

			int minHeld = data.SecondsToSamples(0.4f);
			int start = 0;

			for (int i = 1; i <= n; i++)
			{
				bool sameNote = i < n && tonal[i] && tonal[start] && Math.Abs(data.Samples[i].Key - data.Samples[start].Key) <= 1;

				if (!sameNote)
				{
					if (tonal[start] && i - start >= minHeld)
					{
						for (int j = start; j < i; j++)
						{
							data.Samples[j].IsVoiceHeld = true;
						}
					}

					start = i;
				}
			}
		}

		#endregion

		private class Twiddles
		{
			public int Size;
			public float[] Cos;
			public float[] Sin;
		}

		private static Twiddles twiddles;

		/// <summary>In-place radix-2 FFT (length a power of two).</summary>
		internal static void FFT(float[] re, float[] im)
		{
			int n = re.Length;
			Twiddles table = twiddles;

			if (table == null || table.Size != n)
			{
				table = new Twiddles();
				table.Size = n;
				table.Cos = new float[n / 2];
				table.Sin = new float[n / 2];

				for (int k = 0; k < n / 2; k++)
				{
					table.Cos[k] = (float)Math.Cos(-2 * Math.PI * k / n);
					table.Sin[k] = (float)Math.Sin(-2 * Math.PI * k / n);
				}

				twiddles = table;
			}

			for (int i = 1, j = 0; i < n; i++)
			{
				int bit = n >> 1;

				for (; (j & bit) != 0; bit >>= 1)
				{
					j ^= bit;
				}

				j ^= bit;

				if (i < j)
				{
					float t = re[i]; re[i] = re[j]; re[j] = t;
					t = im[i]; im[i] = im[j]; im[j] = t;
				}
			}

			for (int length = 2; length <= n; length <<= 1)
			{
				int step = n / length;

				for (int k = 0; k < length / 2; k++)
				{
					float wr = table.Cos[k * step], wi = table.Sin[k * step];

					for (int i = k; i < n; i += length)
					{
						int j = i + length / 2;
						float tr = re[j] * wr - im[j] * wi;
						float ti = re[j] * wi + im[j] * wr;
						re[j] = re[i] - tr;
						im[j] = im[i] - ti;
						re[i] += tr;
						im[i] += ti;
					}
				}
			}
		}
	}
}
