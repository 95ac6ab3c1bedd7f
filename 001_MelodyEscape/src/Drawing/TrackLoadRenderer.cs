/*
 * Runs the track-loading screen. The constructor loads its scene, finds the text entities and
 * builds per-status label and progress-range tables. Loading events from music analysis and track
 * generation then set the status text, the current step's percentage and an overall percentage
 * mapped into that step's band of 0–100. Update eases the displayed percentages toward those
 * targets each frame. Draw renders the frame, both bars and, once OnReadyToPlay has run without an
 * error, a strip of intensity sections and angel-jump markers. Activate clears per-load state and
 * picks up interface colours, but the error state survives it until ResetState.
 */
#region Using Statements
using System;
using System.Linq;

using MelodyReactor;
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems;
using MelodyEscape.Gameplay;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
#endregion

namespace MelodyEscape.Drawing
{
	public class TrackLoadRenderer
	{
		/// <summary>
		/// Placeholder colours that are used only until Activate copies the game's interface
		/// colours over them.
		/// </summary>
		Color lightColor = Color.White;
		Color backgroundColor = new Color(85, 98, 112);
		Color secondaryColor = new Color(236, 208, 120);
		Color transparentDarkColor = new Color(0, 0, 0, 64);

		/// <summary>
		/// The small bar shows the current step's percentage and the big bar the overall
		/// percentage; the big bar and the track strip share the same 1180-pixel width.
		/// </summary>
		Vector2 loadingBarSize = new Vector2(400, 12);
		Vector2 bigBarSize = new Vector2(1180, 24);

		TextItem songTitleTextItem;
		TextItem currentLoadingStatusTextItem;
		CompositeText tempoText;
		CompositeText syncText;
		CompositeText totalObstaclesText;
		CompositeText loadingText;
		CompositeText continueText;
		CompositeText trackProfileText;

		/// <summary>
		/// Each entry is a (start, end) pair on the overall 0–100 scale for one status, indexed by
		/// the status's integer value; X is the overall percentage when the step starts and Y when
		/// it ends.
		/// </summary>
		Point[] progressPointsMusicLoading;
		Point[] progressPointsTrackLoading;

		/// <summary>
		/// Status labels indexed by enum integer value; a status that is never given a label leaves
		/// its slot null.
		/// </summary>
		string[] musicLoadingtextStrings;
		string[] trackGeneratorLoadingtextStrings;

		/// <summary>
		/// Targets written by the loading events; the small bar stays hidden until the first event
		/// sets currentStatusHasLoadingBar.
		/// </summary>
		bool currentStatusHasLoadingBar;
		int currentStatusPercentage;
		int totalPercentage;

		/// <summary>
		/// Eased copies of the targets, advanced in Update; Draw reads these rather than the raw
		/// targets, so the bars move smoothly.
		/// </summary>
		int displayStatusPercentage;
		int displayTotalPercentage;

		/// <summary>
		/// Computed once in the constructor from the status text's position and size.
		/// </summary>
		Vector2 loadingBarPosition, bigLoadingBarPosition;
		public Color BackgroundColor;
		string readyToPlayString;

		/// <summary>
		/// Screen area of the intensity strip drawn by RenderLoudnessSections; the sections are
		/// offset from this position and scaled to this width.
		/// </summary>
		Vector2 trackRenderPos = new Vector2(50, 460);
		Vector2 trackRenderSize = new Vector2(1180, 24);
		/// <summary>
		/// Set only by OnReadyToPlay when no error occurred, and cleared by Activate.
		/// </summary>
		bool drawTrackProgress;

		/// <summary>
		/// Within this class only Activate touches these, resetting the counter and clearing the
		/// flag for every new load.
		/// </summary>
		public IceCounter EndTransitionCounter = new IceCounter(60);
		public bool EndTransitionStarted = false;

		/// <summary>
		/// Set after a loading fatal error.
		/// </summary>
		public bool LoadingError = false;

		/// <summary>
		/// Contains the message of the last loading error that occured
		/// </summary>
		public string LastErrorMessage = "";

		public TrackLoadRenderer()
		{
			// Every item name looked up below must exist in the LoadingTrack scene file, because
			// GetSceneItem and CompositeText find entities by name.
			IceScene scene = MGame.Instance.SceneDirector.LoadScene(GameScene.TrackLoading, "Content/Scenes/LoadingTrack.icescene", false);
			this.currentLoadingStatusTextItem = scene.GetSceneItem<TextItem>("CurrentLoadingStatusText");
			this.songTitleTextItem = scene.GetSceneItem<TextItem>("MusicNameText");
			this.tempoText = new CompositeText(scene, "TempoTextEntity");
			this.syncText = new CompositeText(scene, "SyncTextEntity");
			this.totalObstaclesText = new CompositeText(scene, "TotalObstaclesTextEntity");
			this.loadingText = new CompositeText(scene, "LoadingTextEntity");
			this.continueText = new CompositeText(scene, "ContinueTextEntity");
			this.trackProfileText = new CompositeText(scene, "TrackProfileTextEntity");

			// The small bar sits 2 pixels below the status text; the big bar starts 12 + 10 = 22
			// pixels lower, leaving a 10-pixel gap under the small bar.
			this.loadingBarPosition = this.currentLoadingStatusTextItem.Position + new Vector2(0, this.currentLoadingStatusTextItem.BoundingRectSize.Y + 2);
			this.bigLoadingBarPosition = this.loadingBarPosition + new Vector2(0, loadingBarSize.Y + 10);

			// One slot per enum value, so each status can be looked up directly by its integer
			// value.
			this.musicLoadingtextStrings = new string[IceMath.GetEnumValuesCount(typeof(MusicLoadingStatus))];
			this.trackGeneratorLoadingtextStrings = new string[IceMath.GetEnumValuesCount(typeof(TrackGeneratorLoadingStatus))];

			this.SetMusicLoadingTextString(MusicLoadingStatus.AnalyzingSamples, "Detecting rhythm");
			this.SetMusicLoadingTextString(MusicLoadingStatus.ComputingMPower, "Finalizing audio detection");
			this.SetMusicLoadingTextString(MusicLoadingStatus.LoadingData, "Loading audio data from cache");
			this.SetMusicLoadingTextString(MusicLoadingStatus.PerformingFourierFFT, "Performing audio detection magic");
			this.SetMusicLoadingTextString(MusicLoadingStatus.ReadingFile, "Reading audio data");

			this.SetTrackGeneratorLoadingTextString(TrackGeneratorLoadingStatus.GeneratingTerrain, "Generating terrain");
			this.SetTrackGeneratorLoadingTextString(TrackGeneratorLoadingStatus.LoadingHeldNotes, "Detecting held notes");
			this.SetTrackGeneratorLoadingTextString(TrackGeneratorLoadingStatus.LoadingObstacles, "Loading obstacles");
			this.SetTrackGeneratorLoadingTextString(TrackGeneratorLoadingStatus.LoadingTransitions, "Loading intensity sections");

			this.readyToPlayString = "Ready to play";

			// The cache path (LoadingData) covers 0–85 on its own, while a full analysis chains
			// ReadingFile 0–25, PerformingFourierFFT 25–60 and AnalyzingSamples 60–85.
			this.progressPointsMusicLoading = new Point[IceMath.GetEnumValuesCount(typeof(MusicLoadingStatus))];
			this.progressPointsMusicLoading[(int)MusicLoadingStatus.LoadingData] = new Point(0, 85);
			this.progressPointsMusicLoading[(int)MusicLoadingStatus.ReadingFile] = new Point(0, 25);
			this.progressPointsMusicLoading[(int)MusicLoadingStatus.PerformingFourierFFT] = new Point(25, 60);
			this.progressPointsMusicLoading[(int)MusicLoadingStatus.AnalyzingSamples] = new Point(60, 85);
			// Both ends are 85, so progress reported during this step leaves the overall bar where
			// it is.
			this.progressPointsMusicLoading[(int)MusicLoadingStatus.ComputingMPower] = new Point(85, 85);

			// Track generation takes the remaining 85–100 band; GeneratingTerrain at 100% brings
			// the overall bar to exactly 100.
			this.progressPointsTrackLoading = new Point[IceMath.GetEnumValuesCount(typeof(TrackGeneratorLoadingStatus))];
			this.progressPointsTrackLoading[(int)TrackGeneratorLoadingStatus.LoadingHeldNotes] = new Point(85, 88);
			this.progressPointsTrackLoading[(int)TrackGeneratorLoadingStatus.LoadingTransitions] = new Point(88, 90);
			this.progressPointsTrackLoading[(int)TrackGeneratorLoadingStatus.LoadingObstacles] = new Point(90, 95);
			this.progressPointsTrackLoading[(int)TrackGeneratorLoadingStatus.GeneratingTerrain] = new Point(95, 100);
		}

		/// <summary>
		/// Switches the screen to its error display; Activate calls this again with
		/// LastErrorMessage to show the error after a reactivation.
		/// </summary>
		public void SetErrorMessageText(string error)
		{
			this.SetSongTitle("Audio Error");
			// The raw message is stored before the help text is appended, so replaying it from
			// Activate appends the help text only once.
			this.LastErrorMessage = error;
			this.LoadingError = true;
			error += "\n\nIf you need additional help with this error, please e-mail support@studio.example with all the details about the issue.";
			this.SetCurrentLoadingStatusText(error);
			// LoadingError is already true here, so OnReadyToPlay only swaps the loading and
			// continue texts and does not read the track's obstacles or turn on the strip.
			this.OnReadyToPlay();
			// In playlist mode a failed track is skipped by moving straight to the next entry.
			if (MGame.Instance.IsInPlaylistMode())
			{
				MGame.Instance.PlayNextInPlaylist();
			}
		}

		public void SetMusicLoadingTextString(MusicLoadingStatus status, string text)
		{
			this.musicLoadingtextStrings[(int)status] = text;
		}

		public void SetTrackGeneratorLoadingTextString(TrackGeneratorLoadingStatus status, string text)
		{
			this.trackGeneratorLoadingtextStrings[(int)status] = text;
		}

		#region Events

		#region Music Analysis Loading Events
		/// <summary>
		/// Expects MusicLoadingStatusEventArgs; any other EventArgs type makes the cast throw.
		/// </summary>
		public void OnMusicLoadingStatusChanged(object sender, EventArgs e)
		{
			MusicLoadingStatusEventArgs mle = (MusicLoadingStatusEventArgs)e;

			this.SetCurrentLoadingStatusText(this.musicLoadingtextStrings[(int)mle.LoadingStatus]);
			this.currentStatusPercentage = mle.LoadingPercentage;
			this.currentStatusHasLoadingBar = true;
			this.totalPercentage = this.GetTotalProgressFromMusicLoading(mle.LoadingStatus, mle.LoadingPercentage);
		}
		#endregion
		
		#region Track Generator Loading Events
		public void OnTrackLoadingStatusChanged(object sender, EventArgs e)
		{
			TrackGeneratorLoadingStatusEventArgs tgle = (TrackGeneratorLoadingStatusEventArgs)e;

			// When a step reports 100%, the label switches to "Ready to play", but the status is
			// still used to pick the progress range.
			this.SetCurrentLoadingStatusText(((tgle.LoadingPercentage < 100) ? this.trackGeneratorLoadingtextStrings[(int)tgle.LoadingStatus] : this.readyToPlayString));
			this.currentStatusPercentage = tgle.LoadingPercentage;
			this.currentStatusHasLoadingBar = true;
			this.totalPercentage = this.GetTotalProgressFromTrackLoading(tgle.LoadingStatus, tgle.LoadingPercentage);
		}
		#endregion
		
		#endregion

		/// <summary>
		/// LerpInt maps the step percentage into the status's range; for example,
		/// PerformingFourierFFT at 40% gives 25 + (60 − 25) × 0.4 = 39.
		/// </summary>
		private int GetTotalProgressFromMusicLoading(MusicLoadingStatus status, int percentage)
		{
			Point points = this.progressPointsMusicLoading[(int)status];
			float t = ((float)percentage) / 100;
			return IceMath.LerpInt(points.X, points.Y, t);
		}

		private int GetTotalProgressFromTrackLoading(TrackGeneratorLoadingStatus status, int percentage)
		{
			Point points = this.progressPointsTrackLoading[(int)status];
			float t = ((float)percentage) / 100;
			return IceMath.LerpInt(points.X, points.Y, t);
		}

		/// <summary>
		/// This is the only place that clears the error; Activate keeps it and redisplays the
		/// message.
		/// </summary>
		public void ResetState()
		{
			this.LoadingError = false;
			this.LastErrorMessage = "";
		}

		/// <summary>
		/// Prepares the screen for a new load: it clears texts and bars, rewinds the composite
		/// texts to animation 0 and takes the current interface colours.
		/// </summary>
		public void Activate()
		{
			this.drawTrackProgress = false;
			this.currentLoadingStatusTextItem.Text = string.Empty;
			this.currentLoadingStatusTextItem.Scale = Vector2.One;
			this.songTitleTextItem.Text = string.Empty;
			this.songTitleTextItem.Scale = Vector2.One;
			this.currentStatusHasLoadingBar = false;
			this.currentStatusPercentage = 0;
			// Both targets and displayed values are zeroed, so the bars restart from empty instead
			// of easing down from the previous track's values.
			this.totalPercentage = 0;
			this.displayStatusPercentage = 0;
			this.displayTotalPercentage = 0;
			// Animation 0 is the starting state; ShowTempoText and OnReadyToPlay play animation 1
			// on these entities when their text is revealed.
			this.tempoText.CompositeEntity.PlayAnimationID(0, 0);
			this.syncText.CompositeEntity.PlayAnimationID(0, 0);
			this.totalObstaclesText.CompositeEntity.PlayAnimationID(0, 0);
			this.loadingText.CompositeEntity.PlayAnimationID(0, 0);
			this.syncText.TextItem.Tint = this.secondaryColor;
			this.loadingText.TextItem.Text = "LOADING";

			this.EndTransitionCounter.Reset();
			this.EndTransitionStarted = false;
			this.loadingText.CompositeEntity.Visible = true;
			this.continueText.CompositeEntity.Visible = false;
			this.trackProfileText.CompositeEntity.Visible = false;

			this.BackgroundColor = MGame.Instance.InterfaceBackgroundColor;
			this.lightColor = MGame.Instance.InterfaceTextColor;
			this.secondaryColor = MGame.Instance.InterfaceSpecialTextColor;
			this.transparentDarkColor = MGame.Instance.InterfaceMenuBackgroundColor;
			// The alpha is forced to 64 so the bar backgrounds stay translucent whatever the menu
			// background colour is.
			this.transparentDarkColor.A = 64;

			Utils.SetComposityEntityColor(this.totalObstaclesText.CompositeEntity, this.lightColor);
			Utils.SetComposityEntityColor(this.continueText.CompositeEntity, this.lightColor);
			Utils.SetComposityEntityColor(this.loadingText.CompositeEntity, this.lightColor);

			// The shared background is retinted, and its particles recoloured and shown, only when
			// the tint differs from the interface colour.
			if(MGame.Instance.SceneDirector.InterfaceBackgroundSprite != null)
			{
				if(MGame.Instance.SceneDirector.InterfaceBackgroundSprite.Tint != this.BackgroundColor)
				{
					MGame.Instance.SceneDirector.InterfaceBackgroundSprite.Tint = this.BackgroundColor;
					Utils.SetParticleEffectColor(MGame.Instance.SceneDirector.InterfaceBackgroundParticles, this.lightColor);
					MGame.Instance.SceneDirector.InterfaceBackgroundParticles.Visible = true;
				}
			}

			// Redisplays an error that a ResetState call has not yet cleared.
			if(this.LoadingError)
			{
				this.SetErrorMessageText(this.LastErrorMessage);
			}
		}

		public void SetSongTitle(string title)
		{
			this.songTitleTextItem.Text = title;
			this.songTitleTextItem.Tint = this.lightColor;
			this.songTitleTextItem.Update(1f / 60);
		}

		public void SetCurrentLoadingStatusText(string status)
		{
			this.currentLoadingStatusTextItem.Text = status;
			this.currentLoadingStatusTextItem.Tint = this.lightColor;
			this.currentLoadingStatusTextItem.Update(1f / 60);
		}

		/// <summary>
		/// Fills the tempo confidence and sync labels from the track's display tempo and
		/// confidence, tagging the tempo with the difficulty's adjustment.
		/// </summary>
		public void ShowTempoText(Track track)
		{
			float tempo = track.DisplayTempo;
			BPMStability stability = (BPMStability)track.DisplayTempoConfidenceID;
			// The tempo is rounded to a whole number and formatted with the invariant culture, so
			// the label does not depend on the user's locale.
			string tempoString = Math.Round(tempo, 0).ToString(System.Globalization.CultureInfo.InvariantCulture);
			string stabilityString = stability.ToString();
			string adjustmentText = "";

			// HalveHighTempo tags tempos of 154 or more with " x1/2"; DoubleLowTempo tags tempos
			// of 88 or less with " x2"; ExtremeDensity always gets " x2". For example, 160 BPM
			// under HalveHighTempo shows "Tempo (160 BPM x1/2)".
			if (MGame.Instance.CurrentDifficultyRules.TempoAdjustments == TempoAdjustments.HalveHighTempo && tempo >= 154)
			{
				adjustmentText = " x1/2";
			}
			else if ((MGame.Instance.CurrentDifficultyRules.TempoAdjustments == TempoAdjustments.DoubleLowTempo && tempo <= 88) || MGame.Instance.CurrentDifficultyRules.TempoAdjustments == TempoAdjustments.ExtremeDensity)
			{
				adjustmentText = " x2";
			}

			// These checks compare BPMStability values by their order; confidence below Detection
			// labels the sync method as energy peaks instead of tempo.
			string syncString = (stability < BPMStability.Detection) ? "Energy Peaks" : ("Tempo (" + tempoString + " BPM" + adjustmentText + ")");

			this.tempoText.TextItem.Text = "Tempo analysis confidence: " + stabilityString.ToLowerInvariant();
			// At NotFound or lower, the confidence text is replaced outright.
			if (stability <= BPMStability.NotFound)
			{
				this.tempoText.TextItem.Text = "No stable 4/4 tempo detected";
			}
			this.tempoText.TextItem.Tint = this.lightColor;
			this.tempoText.CompositeEntity.PlayAnimationID(1, 0);

			this.syncText.TextItem.Text = syncString;
			Utils.SetComposityEntityColor(this.syncText.CompositeEntity, this.lightColor);
			this.syncText.TextItem.Tint = this.secondaryColor;
			this.syncText.CompositeEntity.PlayAnimationID(1, 0);

			// A track from the bundled cache overrides the sync label whatever the stability,
			// reusing the rounded tempo and the adjustment tag.
			if (track.LoadedFromBundledCache)
			{
				this.syncText.TextItem.Text = "Built-in manual sync (" + tempoString + " BPM" + adjustmentText + ")";
			}
		}

		public void OnMusicAnalyzed()
		{
		}

		/// <summary>
		/// Swaps the loading text for the continue text; only a successful load also shows the
		/// obstacle count, the profile text and the intensity strip.
		/// </summary>
		public void OnReadyToPlay()
		{
			this.loadingText.CompositeEntity.Visible = false;
			this.continueText.CompositeEntity.Visible = true;

			if(!this.LoadingError)
			{
				Track track = MGame.Instance.Track;
				this.totalObstaclesText.TextItem.Text = "Total obstacles: " + track.Obstacles.Count;
				// Tracks with fewer than 100 obstacles get the achievements note, shown in the
				// highlight colour.
				if (track.Obstacles.Count < 100)
				{
					this.totalObstaclesText.TextItem.Text += " (achievements are disabled for this track: not enough obstacles)";
					this.totalObstaclesText.TextItem.Tint = this.secondaryColor;
				}
				
				this.totalObstaclesText.CompositeEntity.PlayAnimationID(1, 0);
				this.drawTrackProgress = true;
				this.trackProfileText.CompositeEntity.Visible = true;
                this.trackProfileText.CompositeEntity.PlayAnimationID(1, 0);
			}
		}

		/// <summary>
		/// Eases toward the target by a tenth of the gap per 60 Hz frame, scaled by elapsed time
		/// when the step is variable. Example: gap 37 gives ceil(3.7) = 4. Rounding away from zero
		/// keeps a gap of 1 or more (or -1 or less) moving, and the clamp stops overshoot on long
		/// frames.
		/// </summary>
		private int GetSmoothPercentageChange(float elapsed, int currentValue, int targetValue)
		{
			float multiplier = 1;
			if (!IceCore.IsUsingFixedTimeStep)
			{
				// Scales the step to the frame length; at 30 fps, elapsed ≈ 1/30 gives a
				// multiplier of 2, and an elapsed of 0 yields no movement that frame.
				multiplier = elapsed * 60;
			}

			int rest = targetValue - currentValue;
			int smoothValue = Math.Sign(rest) * (int)Math.Ceiling(((((double)Math.Abs(rest)) / 10)) * multiplier);
			if (Math.Abs(smoothValue) > Math.Abs(rest))
			{
				smoothValue = rest;
			}
			return smoothValue;
		}

		/// <summary>
		/// Each displayed value moves toward its target only while the two differ, using
		/// GetSmoothPercentageChange.
		/// </summary>
		public void Update(float elapsed)
		{
			if (this.displayTotalPercentage != this.totalPercentage)
			{
				this.displayTotalPercentage += this.GetSmoothPercentageChange(elapsed, this.displayTotalPercentage, this.totalPercentage);
			}
			if (this.displayStatusPercentage != this.currentStatusPercentage)
			{
				this.displayStatusPercentage += this.GetSmoothPercentageChange(elapsed, this.displayStatusPercentage, this.currentStatusPercentage);
			}
		}

		public void Draw()
		{
			// The outer frame is drawn even after an error; the bars and strip are drawn only when
			// loading succeeded.
			DrawingManager.DrawRectangleOutline(DrawLayers.HUD, new Vector2(20, 20), new Vector2(1240, 680), 4, this.lightColor, false);
			
			if (!this.LoadingError)
			{
				// Stays hidden until the first loading event, so the small bar does not appear
				// empty before work starts.
				if (this.currentStatusHasLoadingBar)
				{
					DrawingManager.DrawFilledRectangle(DrawLayers.HUD, this.loadingBarPosition, this.loadingBarSize, this.transparentDarkColor);
					DrawingManager.DrawFilledRectangle(DrawLayers.HUD, this.loadingBarPosition, new Vector2(loadingBarSize.X * ((float)this.displayStatusPercentage / 100), loadingBarSize.Y), this.secondaryColor);
					DrawingManager.DrawRectangleOutline(DrawLayers.HUD, this.loadingBarPosition, this.loadingBarSize, 2, this.lightColor, false);
				}

				// The filled width is the displayed fraction of the full bar; for example, 39%
				// fills 1180 × 0.39 = 460.2 pixels.
				Vector2 totalBarWidth = new Vector2(bigBarSize.X * ((float)this.displayTotalPercentage / 100), bigBarSize.Y);
				DrawingManager.DrawFilledRectangle(DrawLayers.HUD, this.bigLoadingBarPosition, this.bigBarSize, this.transparentDarkColor);
				DrawingManager.DrawFilledRectangle(DrawLayers.HUD, this.bigLoadingBarPosition, totalBarWidth, this.secondaryColor);
				DrawingManager.DrawRectangleOutline(DrawLayers.HUD, this.bigLoadingBarPosition, this.bigBarSize, 2, this.lightColor, false);

				if (this.drawTrackProgress)
				{
					this.DrawTrackProgress();
				}
			}

		}

		public void DrawTrackProgress()
		{
			Color trackBorderColor = this.lightColor;
			// The border's alpha follows the profile text's opacity, so the strip fades in with
			// that text's animation.
			trackBorderColor.A = this.trackProfileText.TextItem.Opacity;
			this.RenderLoudnessSections(MGame.Instance.Track);
			DrawingManager.DrawRectangleOutline(DrawLayers.HUD, this.trackRenderPos, this.trackRenderSize, 2, trackBorderColor, false);
		}

		/// <summary>
		/// Draws Transitions.Count + 1 coloured sections across the strip, each switching intensity
		/// halfway through a transition, then overlays a three-dash marker at each angel jump's
		/// start.
		/// </summary>
		private void RenderLoudnessSections(Track track)
		{
			MusicData data = MGame.Instance.MelodyReactor.AudioEngine.MusicData;
			int nextX = 0;
			// Pixels per sample; for example, with 11,800,000 samples each sample is 0.0001
			// pixels, so sample 5,900,000 lands at pixel 590.
			double scaleWidth = (double)this.trackRenderSize.X / data.MusicInfo.TotalSamples;
			IntensityLevel currentIntensity = IntensityLevel.Idle;

			// The extra final pass draws the last section, from the last transition's midpoint to
			// the final sample; with no transitions, a single Idle section covers the whole strip.
			for(int i=0;i<=track.Transitions.Count;i++)
			{
				int transitionEndSample = data.MusicInfo.TotalSamples - 1;
				if (i < track.Transitions.Count)
				{
					// A section ends at the midpoint of transition i, computed with integer
					// division.
					transitionEndSample = track.Transitions[i].Start + ((track.Transitions[i].End - track.Transitions[i].Start) / 2);
				}

				Color sectionColor = Track.IntensityColors[(int)currentIntensity];
				Color sectionBorderColor = sectionColor * 1.5f;
				sectionBorderColor.A = this.trackProfileText.TextItem.Opacity;
				// Rounding the left edge down and the right edge up keeps neighbouring sections
				// touching when a pixel spans many samples.
				float leftSectionPos = (float)Math.Floor(nextX * scaleWidth);
				float rightSectionPos = (float)Math.Ceiling(transitionEndSample * scaleWidth);
				Vector2 sectionStartPos = new Vector2(leftSectionPos, 0);
				Vector2 sectionEndPos = new Vector2(rightSectionPos, this.trackRenderSize.Y);

				DrawingManager.DrawFilledRectangle(DrawLayers.HUD, sectionStartPos + this.trackRenderPos, sectionEndPos - sectionStartPos, sectionBorderColor);
				DrawingManager.DrawFilledRectangle(DrawLayers.HUD, sectionStartPos + this.trackRenderPos, new Vector2(1, this.trackRenderSize.Y), this.lightColor);

				if (i < track.Transitions.Count)
				{
					// The next section takes the intensity this transition ends at and begins one
					// sample after the midpoint.
					currentIntensity = track.Transitions[i].EndIntensityLevel;
					nextX = transitionEndSample + 1;
				}

			}

			// Angel-jump markers are placed by their start sample only, using the Idle colour
			// brightened by 1.5.
			foreach (AngelJumpInfo jumpInfo in track.AngelJumps)
			{
				Vector2 sectionStartPos = new Vector2((float)Math.Floor(jumpInfo.StartSampleID * scaleWidth), 0);

				Color sectionColor = Track.IntensityColors[(int)IntensityLevel.Idle];
				Color sectionBorderColor = sectionColor * 1.5f;
				int margin = 3;
				// With a 24-pixel strip, the dash height is 24 / 3 − 3 = 5, so the dashes sit at
				// offsets 1 (height 5), 9 (height 4) and 16 (height 5), separated by 3-pixel gaps.
				int sectionHeight = (int)(this.trackRenderSize.Y / 3) - margin;

				DrawingManager.DrawFilledRectangle(DrawLayers.HUD, sectionStartPos + this.trackRenderPos + new Vector2(0,1), new Vector2(3, sectionHeight), sectionBorderColor);
				DrawingManager.DrawFilledRectangle(DrawLayers.HUD, sectionStartPos + this.trackRenderPos + new Vector2(0,sectionHeight + margin + 1), new Vector2(3, sectionHeight - 1), sectionBorderColor);
				DrawingManager.DrawFilledRectangle(DrawLayers.HUD, sectionStartPos + this.trackRenderPos + new Vector2(0,(sectionHeight * 2) + (margin * 2)), new Vector2(3, sectionHeight), sectionBorderColor);
			}
		}


	}
}
