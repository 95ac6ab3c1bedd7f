/*
 * Runs a three-stage latency calibration: an audio test where the player presses along with a
 * tone, a video test where the player presses along with a sweeping bar, and a results stage with
 * a menu for adjusting and accepting the values. Activate turns VSync off, reads the stored
 * latencies and starts the audio stage. Every Update then feeds the menu its input and dispatches
 * on CurrentState to a handler that both draws the stage and reads presses. Each test averages the
 * signed offset of 40 presses from a half-second beat and stores the rounded mean as the pending
 * latency. ACCEPT saves the values to settings, and both ACCEPT and Back leave through
 * ExitCalibrationTest.
 */
#region Using Statements

using System;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.Input;
using MelodyEscape.Audio;
using MelodyEscape.Drawing;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;
using MelodyReactor;
using Microsoft.Xna.Framework;
using Steamworks;
using MelodyEngine.SceneItems;

#endregion

namespace MelodyEscape.SceneComponents
{
    public class CalibrationMenuComponent : MBaseSceneComponent
    {
        #region Variables

        /// <summary>
        /// Stages run in declared order: Audio, Video, Results. Skipping from either test jumps
        /// straight to Results.
        /// </summary>
        private enum CState
        {
            Audio,
            Video,
            Results
        }

        /// <summary>
        /// Items[0] and Items[1] of this menu are the audio and video arrow lists.
        /// PopulateMenuValues and the ACCEPT handler depend on that order.
        /// </summary>
        private GUIMenu ManualMenu;
        private TextItem TitleText;
        private TextItem InputInfoText;
        private TextItem SkipInfoText;
        private CState CurrentState;

        private GUIArrowList PlayBackSpeedArrowList;

        /// <summary>
        /// Reset on each accepted audio press and decremented once per drawn frame while positive,
        /// so the cue square stays filled for a few frames after a press.
        /// </summary>
        private MelodyEngine.IceCounter audioCueCounter = new IceCounter(6);
        /// <summary>
        /// Number of presses each test needs before its average is taken.
        /// </summary>
        private int MinNumberOfTests = 40;

        //Timing stuff
        private double totalAudioDeltaValue = 0;
        /// <summary>
        /// Running sum and count of rounded millisecond offsets for the audio test; the average is
        /// sum divided by count.
        /// </summary>
        private int totalAudioDeltaTests = 0;
        private double lastAudioPos = 0;

        /// <summary>
        /// Drives the video test; the bar's phase comes from this clock's elapsed time rather than
        /// from an audio playhead.
        /// </summary>
        private Stopwatch videoTestTimer = new Stopwatch();
        private double totalVideoDeltaValue = 0;
        private int totalVideoDeltaTests = 0;
        private double lastVideoPos = 0;

        /// <summary>
        /// Stored latencies read at activation. Skipping a test copies these into the pending
        /// values, so the results stage starts from them.
        /// </summary>
        private int SettingsAudioLatency;
        private int SettingsVideoLatency;

        /// <summary>
        /// Pending latencies, set by the tests or the menu. They are applied live through
        /// ApplyNewLatency but written to settings only on ACCEPT.
        /// </summary>
        private int NewAudioLatency = 0;
        private int NewVideoLatency = 0;

        private double[] testMarkers = new double[4];
        private int lastTestMarkerID = -1;

        #endregion

        #region Update

        /// <summary>
        /// The menu is forced active every frame. It stays hidden until the results stage fades it
        /// in, and the test stages are drawn inside HandleInput.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);

            ManualMenu.IsActive = true;
            ManualMenu.HandleInput();
            HandleInput();
        }

        #endregion

        #region Events

        #region OnRegister

        /// <summary>
        /// Looks up the three text items by name in the owning scene and builds the menu once.
        /// Activate only hides and refreshes it later.
        /// </summary>
        public override void OnRegister()
        {
            this.Enabled = true;


            this.TitleText = this.Owner.GetSceneItem<TextItem>("Title");
            this.InputInfoText = this.Owner.GetSceneItem<TextItem>("InputInfo");
            this.SkipInfoText = this.Owner.GetSceneItem<TextItem>("SkipInfo");

            TitleText.Text = "";

            ManualMenu = new GUIMenu(new Vector2(640, 280), GUIBackButtonTooltipType.BackToMainMenu);
            ManualMenu.Pivot = new Vector2(0.5f);
            ManualMenu.Name = "Manual Selection of Latency Values";
            Owner.RegisterSceneItemNow(ManualMenu);
            ManualMenu.ItemConfirmed += OnItemConfirmed;
            ManualMenu.BackRequest += OnBackRequest;

            int width = 400;
            int height = 112;

            int maxLatency = 500;

            // Entries are the strings 0 through 500 inclusive, so an entry's index equals its
            // latency in ms.
            string[] values = new string[maxLatency+1];
            for (int i = 0; i < values.Length; i++)
                values[i] = i.ToString(CultureInfo.InvariantCulture);

            GUIArrowList al1 = new GUIArrowList("Audio Latency (ms)", values, width, height);
            GUIArrowList al2 = new GUIArrowList("Video Latency (ms)", values, width, height);
            // OnPlaybackSpeedChanged maps index 0, 1 and 2 to speeds 1, 0.5 and 0.25.
            PlayBackSpeedArrowList = new GUIArrowList("Sample Playback Speed", new string[] { "1x", "0.5x", "0.25x" }, width, height);

            al1.OnSelectedItemChanged += OnAudioLatencyChanged;
            al2.OnSelectedItemChanged += OnVideoLatencyChanged;
            PlayBackSpeedArrowList.OnSelectedItemChanged += OnPlaybackSpeedChanged;

            ManualMenu.AddGUIItem(al1, 0);
            ManualMenu.AddGUIItem(al2, 0);
            ManualMenu.AddGUIItem(new GUIBlankSpace(new Vector2(1)), 0);
            ManualMenu.AddGUIItem(PlayBackSpeedArrowList, 0);

            ManualMenu.AddGUIItem(new GUIBlankSpace(new Vector2(14)), 0);

            // The numbers passed here, 2 for ACCEPT and 1 for RESET, are the values
            // OnItemConfirmed's switch handles.
            ManualMenu.AddGUIItem(new GUISelectableText("ACCEPT CHANGES", width, "Hold   to Select"), 2);
            ManualMenu.Items.Last().FadeOutMenuOnConfirm = false;
            ManualMenu.AddGUIItem(new GUIBlankSpace(new Vector2(1)), 0);
            ManualMenu.AddGUIItem(new GUISelectableText("RESET TO DEFAULT", width, "Hold   to Select"), 1);
            ManualMenu.UpdateBoundingSize();
            ManualMenu.AutoArrangeLayout();
        }

        #endregion

        #region OnActivate

        /// <summary>
        /// Pending values are reset to 0 and the menu is hidden before the audio test begins. VSync
        /// switched off here is restored in ExitCalibrationTest only when the settings ask for it.
        /// </summary>
        public override void Activate()
        {
            base.Activate();
            if (MGame.Instance.GetVSyncValue()) //VSync must be off!
            {
                MGame.Instance.ToggleVSync();
            }

            SettingsAudioLatency = MGame.Instance.Settings.AudioLatencyInMs;
            SettingsVideoLatency = MGame.Instance.Settings.VideoLatencyInMs;

            NewAudioLatency = 0;
            NewVideoLatency = 0;

            this.ManualMenu.SetFadeStatus(MenuFadeStatus.Hidden);
            MGame.Instance.SceneDirector.InterfaceBackgroundParticles.Visible = false;

            this.TitleText.Tint = TextColor;
            this.InputInfoText.Tint = TextColor;
            this.SkipInfoText.Tint = TextColor;

            ActivateAudioLatencyTest();
        }

        /// <summary>
        /// Shared exit for ACCEPT and Back. It undoes the calibration-only state (playback speed,
        /// live stream, VSync) before the main menu is shown.
        /// </summary>
        private void ExitCalibrationTest()
        {
            MGame.Instance.MelodyReactor.AudioEngine.SetPlaybackSpeed(1);
            MGame.Instance.MelodyReactor.AudioEngine.StopLiveStream();
            MGame.Instance.ApplyAudioSettings();
            if (!MGame.Instance.GetVSyncValue() && MGame.Instance.Settings.VSync) //VSync is off now, but the settings want it on
            {
                MGame.Instance.ToggleVSync();
            }
            MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu);
        }

        /// <summary>
        /// Runs when a test is skipped or the tone cannot be initialised. The stored latencies
        /// replace the pending ones, including any value an earlier test already measured, and the
        /// results stage opens.
        /// </summary>
        private void SkipCalibrationTest()
        {
            NewAudioLatency = SettingsAudioLatency;
            NewVideoLatency = SettingsVideoLatency;
            ActivateResults();
        }

        #endregion

        /// <summary>
        /// Values come from the two arrow lists rather than from NewAudioLatency/NewVideoLatency,
        /// so what gets saved is what the menu shows.
        /// </summary>
        public void OnItemConfirmed(object sender, EventArgs eventArgs)
        {
            GUIItem item = sender as GUIItem;
            int tag = (int)item.Tag;
            switch (tag)
            {
                case 2: //CONFIRM
                    GUIArrowList first = ManualMenu.Items[0] as GUIArrowList;
                    GUIArrowList second = ManualMenu.Items[1] as GUIArrowList;

                    // Entries are digit strings written with the invariant culture in OnRegister,
                    // so parsing yields the latency in ms.
                    int audio = int.Parse(first.Items[first.SelectedItemID]);
                    int video = int.Parse(second.Items[second.SelectedItemID]);

                    Console.WriteLine("Confirmed latency values: audio {0}ms video {1}ms", audio, video);

                    // Settings are assigned before ExitCalibrationTest runs, so anything it
                    // reapplies from settings already carries the new values.
                    MGame.Instance.Settings.AudioLatencyInMs = audio;
                    MGame.Instance.Settings.VideoLatencyInMs = video;
                    MGame.Instance.Settings.Save();
                    this.ExitCalibrationTest();
                    MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);

                    break;

                case 1: //RESET
                    // RESET sets both values to 0, not to the stored settings, so
                    // PopulateMenuValues selects entry 0 in both lists.
                    NewAudioLatency = 0;
                    NewVideoLatency = 0;
                    PopulateMenuValues();
                    MGame.Instance.UISFXManager.PlaySound(UISFX.Reset);
                    break;
            }
        }

        public void OnBackRequest(object sender, EventArgs eventArgs)
        {
            this.ExitCalibrationTest();
            MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
        }

        /// <summary>
        /// In each list, selects the entry whose text equals the pending latency; for example,
        /// NewAudioLatency 37 selects "37". A value with no matching entry, such as a negative
        /// average or one above 500, falls back to index 0.
        /// </summary>
        private void PopulateMenuValues()
        {
            int newAudioID = 0;
            int newVideoID = 0;
            string newAudio = NewAudioLatency.ToString(CultureInfo.InvariantCulture);
            string newVideo = NewVideoLatency.ToString(CultureInfo.InvariantCulture);

            GUIArrowList first = ManualMenu.Items[0] as GUIArrowList;
            GUIArrowList second = ManualMenu.Items[1] as GUIArrowList;

            bool foundAudio = false;
            bool foundVideo = false;

            for (int i = 0; i < first.Items.Length; i++)
            {
                if (first.Items[i] == newAudio)
                {
                    foundAudio = true;
                    first.SelectItem(i);
                    break;
                }
            }

            for (int i = 0; i < second.Items.Length; i++)
            {
                if (second.Items[i] == newVideo)
                {
                    foundVideo = true;
                    second.SelectItem(i);
                    break;
                }
            }

            if (!foundAudio)
                first.SelectItem(newAudioID);
            if (!foundVideo)
                second.SelectItem(newVideoID);
        }

        /// <summary>
        /// Pushes the pending pair to the game without saving. Called on each arrow-list change and
        /// when the results stage begins.
        /// </summary>
        public void ApplyNewLatency()
        {
            MGame.Instance.ApplyAudioVideoLatencyCalibration(NewAudioLatency, NewVideoLatency);
        }

        #region OnAudioLatencyChanged

        /// <summary>
        /// Parses the newly selected entry and applies it at once, so the change takes effect while
        /// the results track plays.
        /// </summary>
        public void OnAudioLatencyChanged(object sender, EventArgs eventArgs)
        {
            GUIArrowList list = (GUIArrowList)sender;
            int val = int.Parse(list.Items[list.SelectedItemID]);

            NewAudioLatency = val;
            this.ApplyNewLatency();
        }

        #endregion

        #region OnVideoLatencyChanged

        public void OnVideoLatencyChanged(object sender, EventArgs eventArgs)
        {
            GUIArrowList list = (GUIArrowList)sender;
            int val = int.Parse(list.Items[list.SelectedItemID]);

            NewVideoLatency = val;
            this.ApplyNewLatency();
        }

        #endregion

        #region OnPlaybackSpeedChanged

        /// <summary>
        /// Acts only in the results stage. Any index other than 1 or 2 keeps speed 1.
        /// </summary>
        public void OnPlaybackSpeedChanged(object sender, EventArgs eventArgs)
        {
            if (CurrentState == CState.Results && MGame.Instance.MelodyReactor.AudioEngine != null)
            {
                GUIArrowList list = (GUIArrowList)sender;
                int val = list.SelectedItemID;

                float playBackSpeed = 1.0f;
                switch (val)
                {
                    case 1:
                        playBackSpeed = 0.5f;
                        break;
                    case 2:
                        playBackSpeed = 0.25f;
                        break;
                }
                MGame.Instance.MelodyReactor.AudioEngine.SetPlaybackSpeed(playBackSpeed);
            }
        }

        #endregion

        #endregion

        #region ActivateTests

        /// <summary>
        /// Clears the audio totals and the cue counter, then loads and plays the tone. If
        /// initialisation fails, the test is skipped straight to results.
        /// </summary>
        private void ActivateAudioLatencyTest()
        {
            CurrentState = CState.Audio;
            totalAudioDeltaValue = 0;
            totalAudioDeltaTests = 0;
            audioCueCounter.Empty();

            TitleText.Text = "Audio Latency Calibration";
            InputInfoText.Text = "Press the [ S ] key or the [ A ] button when you hear the sound";
            InputInfoText.Visible = true;

            SkipInfoText.Text = "This test will take approximately 1 minute. Press the [ Esc ] key or the [ Back ] button to skip the test.";
            SkipInfoText.Visible = true;

            MGame.Instance.MelodyReactor.AudioEngine.SetMusicFile("./Calibration/120BPMTone.ogg");
            bool inited = MGame.Instance.MelodyReactor.AudioEngine.InitMusicFile(false);
            if (inited)
            {
                bool loaded = MGame.Instance.MelodyReactor.AudioEngine.LoadMusicFile(true);
                if (loaded)
                {
                    MGame.Instance.MelodyReactor.AudioEngine.PlayMusicFile();
                }
            }
            else
                this.SkipCalibrationTest();
        }

        /// <summary>
        /// Restarting the stopwatch makes the bar's phase begin at zero when this stage starts.
        /// </summary>
        private void ActivateVideoLatencyTest()
        {
            CurrentState = CState.Video;
            totalVideoDeltaValue = 0;
            totalVideoDeltaTests = 0;

            TitleText.Text = "Video Latency Calibration";
            InputInfoText.Text = "Press the [ W ] key or the [ Y ] button when the rectangle flashes";
            InputInfoText.Visible = true;

            SkipInfoText.Text = "This test will take approximately 1 minute. Press the [ Esc ] key or the [ Back ] button to skip the test.";
            SkipInfoText.Visible = true;

            this.videoTestTimer.Restart();
        }

        /// <summary>
        /// Applies the pending values, then swaps in the test track. The speed list is reset to 1x
        /// only if the track loaded. Finally the menu is filled from the pending values and faded
        /// in.
        /// </summary>
        private void ActivateResults()
        {
            ApplyNewLatency();
            lastTestMarkerID = -1;
            for (int i = 0; i < testMarkers.Length; i++)
                testMarkers[i] = -1;

            MGame.Instance.MelodyReactor.AudioEngine.StopLiveStream();
            MGame.Instance.MelodyReactor.AudioEngine.SetMusicFile("./Calibration/TestTrack.ogg");
            bool inited = MGame.Instance.MelodyReactor.AudioEngine.InitMusicFile(false);
            if (inited)
            {
                bool loaded = MGame.Instance.MelodyReactor.AudioEngine.LoadMusicFile(true);
                if (loaded)
                {
                    MGame.Instance.MelodyReactor.AudioEngine.PlayMusicFile();
                    this.PlayBackSpeedArrowList.SelectItem(0);
                }
            }

            CurrentState = CState.Results;

            TitleText.Text = "Confirm Latency Values";
            InputInfoText.Visible = false;

            SkipInfoText.Text = "Please note that once in-game, you will need a stable 60FPS (or more) to experience correct input timing!";
            SkipInfoText.Visible = true;
            PopulateMenuValues();
            this.ManualMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
        }

        #endregion

        #region Render/Logic

        /// <summary>
        /// Draws a progress bar for the test track's playhead and four fixed markers. A marker
        /// fills while the playhead is inside its time span.
        /// </summary>
        private void RenderTestGraph()
        {
            MusicData mData = MGame.Instance.MelodyReactor.AudioEngine.MusicData;
            double totalSeconds = mData.MusicInfo.PlayheadPosition;
            double duration = mData.MusicInfo.Duration;

            while (totalSeconds < 0) totalSeconds += duration;
            while (totalSeconds > duration) totalSeconds -= duration;

            // The playhead was wrapped into 0..duration above, so posPercentage stays within 0 to
            // 1.
            float posPercentage = (float)(totalSeconds / duration);
            float width = 600;
            Vector2 startPos = new Vector2((1280 - width) / 2f, 590);

            // Playhead in pixels across the 600-wide bar; for example, 25% of the way in gives
            // 150.
            float playheadPos = (float)Math.Round(posPercentage * width, 0);
            DrawingManager.DrawFilledRectangle(1, startPos - new Vector2(0, 20), new Vector2(playheadPos, 20), MGame.Instance.InterfaceSpecialTextColor);
            DrawingManager.DrawFilledRectangle(1, startPos + new Vector2(playheadPos - 1, -40), new Vector2(2, 60), MGame.Instance.InterfaceSpecialTextColor);

            DrawingManager.DrawRectangleOutline(1, startPos - new Vector2(0, 20), new Vector2(width, 20), 3, TextColor, true);

            // Marker starts are testStart + i * eachTest: 0.146, 0.446, 0.746 and 1.046 seconds.
            double testStart = 0.146;
            double eachTest = 0.30;

            for (int i = 0; i < 4; i++)
            {
                // Lengths are in milliseconds, so they are divided by 1000 before comparing with
                // seconds. For example, the first marker is active from 0.146 s to 0.236 s.
                double testDuration = i == 0 ? 90 : 65;
                double testMarkerStart = testStart + i * eachTest;
                float markerX = (float)Math.Round(testMarkerStart / duration * width);
                // Converts a length in ms to pixels: ms / 1000 / duration * width.
                float markerWidth = (float)Math.Round(testDuration * (width / 1000.0 / duration));
                float markerHeight = i == 0 ? 120 : 80;

                bool isActive = totalSeconds >= testMarkerStart && totalSeconds < testMarkerStart + testDuration / 1000.0;

                Color color = TextColor;
                if (isActive)
                {
                    color = MGame.Instance.InterfaceSpecialTextColor;

                    DrawingManager.DrawFilledRectangle(2, startPos + new Vector2(markerX, -markerHeight), new Vector2(markerWidth, markerHeight - 20), color);
                }
                DrawingManager.DrawRectangleOutline(2, startPos + new Vector2(markerX, -markerHeight), new Vector2(markerWidth, (markerHeight - 20)), 3, TextColor);
                DrawingManager.DrawFilledRectangle(2, startPos + new Vector2(markerX, 0), new Vector2(3, 20), color);
            }
        }

        /// <summary>
        /// Called every Update. The test handlers draw their stage and read presses, while the
        /// results stage only draws the graph.
        /// </summary>
        public void HandleInput()
        {
            switch (CurrentState)
            {
                case CState.Audio:
                    this.HandleAudioTestInput();
                    break;
                case CState.Video:
                    this.HandleVideoTestInput();
                    break;
                default:
                    this.RenderTestGraph();
                    break;
            }
        }

        /// <summary>
        /// Offsets are measured against a 0.5 s beat, taken as the tone's playhead modulo 0.5.
        /// </summary>
        public void HandleAudioTestInput()
        {
            MusicData mData = MGame.Instance.MelodyReactor.AudioEngine.MusicData;
            double totalSeconds = mData.MusicInfo.PlayheadPosition;
            double gameBeatLength = 0.5;
            totalSeconds %= gameBeatLength;

            Vector2 rectSize = new Vector2(64);
            Vector2 rectPos = new Vector2(640 - rectSize.X / 2, 200);

            DrawingManager.DrawRectangleOutline(1, rectPos, rectSize, 8, TextColor, true);
            if (audioCueCounter.CurrentValue > 0) //In click mode
            {
                audioCueCounter.Decrement();
                DrawingManager.DrawFilledRectangle(1, rectPos, rectSize, TextColor);
            }

            if (InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Escape) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Back))
            {
                this.SkipCalibrationTest();
            }
            else if (InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.S) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.A))
            {
                lastAudioPos = totalSeconds;
                double half = gameBeatLength / 2;
                double posDelta = 0;
                // A press in the first half of a beat counts as late (positive) and one in the
                // second half as early (negative). For example, phase 0.42 gives -(0.5 - 0.42) =
                // -80 ms, and phase 0.03 gives +30 ms.
                if (totalSeconds > half)
                {
                    posDelta = -(gameBeatLength - totalSeconds); //Played too early!
                }
                else
                    posDelta = totalSeconds;

                // Offsets are rounded to whole milliseconds before summing, so the average is
                // taken over integer offsets.
                posDelta = Math.Round(posDelta * 1000);
                totalAudioDeltaValue += posDelta;
                totalAudioDeltaTests++;

                audioCueCounter.Reset();

                // After 40 presses, the rounded mean becomes the pending audio latency (for
                // example, a sum of 2400 gives 60 ms), the tone is stopped and the video test
                // starts.
                if (totalAudioDeltaTests >= MinNumberOfTests)
                {
                    double avg = totalAudioDeltaValue / totalAudioDeltaTests;
                    Console.WriteLine("Audio Press Total: {0} Delta: {1}", totalAudioDeltaTests, avg);
                    MGame.Instance.MelodyReactor.AudioEngine.StopLiveStream();
                    NewAudioLatency = (int)Math.Round(avg);
                    this.ActivateVideoLatencyTest();
                }
            }
        }

        /// <summary>
        /// The bar sweeps left to right during one 0.5 s beat and back during the next, driven by
        /// the stopwatch.
        /// </summary>
        public void HandleVideoTestInput()
        {
            double gameBeatLength = 0.5;

            double totalSeconds = videoTestTimer.Elapsed.TotalSeconds;
            // Even-numbered beats are forward sweeps. On odd beats the phase is mirrored, so
            // posPercentage runs from 1 back to 0.
            bool isActive = ((int)Math.Floor(totalSeconds / gameBeatLength) % 2) == 0;

            totalSeconds %= gameBeatLength;

            if (!isActive)
                totalSeconds = gameBeatLength - totalSeconds;

            float posPercentage = (float)(totalSeconds / gameBeatLength);

            float rectWidth = 40;

            Vector2 rectPos = new Vector2(140, 200);
            Vector2 rectSize = new Vector2(300, 128);
            rectPos.X = (1280 - rectSize.X) / 2;

            float outlineWidth = 10;
            Color outlineColor = TextColor;

            // The highlight lasts for the first 0.14 s of every beat, since 28% of 0.5 s is 0.14
            // s. At that moment the bar is near the left edge on even beats and near the right
            // edge on odd ones.
            float hitzone = 0.28f;
            if ((posPercentage < hitzone && isActive == true) ||
                (posPercentage > 1 - hitzone && isActive == false))
            {
                outlineColor = MGame.Instance.InterfaceSpecialTextColor;
                outlineWidth = 20;
            }

            float edgeDisplacement = outlineWidth / 2;
            DrawingManager.DrawRectangleOutline(1, rectPos - new Vector2(edgeDisplacement), rectSize + new Vector2(outlineWidth), outlineWidth, outlineColor);

            // The bar's x offset runs from 0 to 300 - 40 = 260 px from the box's left edge.
            DrawingManager.DrawFilledRectangle(1, rectPos + new Vector2(posPercentage * (rectSize.X - rectWidth), 0), new Vector2(rectWidth, rectSize.Y), outlineColor);

            if (InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Escape) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Back))
            {
                this.SkipCalibrationTest();
            }
            else if (InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.W) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Y))
            {
                // Uses the raw stopwatch phase, not the mirrored one, so the offset is measured
                // from each beat start just as in the audio test.
                totalSeconds = videoTestTimer.Elapsed.TotalSeconds % gameBeatLength;
                this.lastVideoPos = totalSeconds;
                double half = gameBeatLength / 2;
                double posDelta = 0;
                if (totalSeconds > half)
                {
                    posDelta = -(gameBeatLength - totalSeconds); //Played too early!
                }
                else
                    posDelta = totalSeconds;

                posDelta = Math.Round(posDelta * 1000);
                this.totalVideoDeltaValue += posDelta;
                this.totalVideoDeltaTests++;

                // After 40 presses, the rounded mean becomes the pending video latency and the
                // results stage opens.
                if (this.totalVideoDeltaTests >= MinNumberOfTests)
                {
                    double avg = this.totalVideoDeltaValue / this.totalVideoDeltaTests;
                    Console.WriteLine("Video Press Total: {0} Delta: {1}", this.totalVideoDeltaTests, avg);
                    NewVideoLatency = (int)Math.Round(avg);
                    this.ActivateResults();
                }
            }
        }

        #endregion
    }
}
