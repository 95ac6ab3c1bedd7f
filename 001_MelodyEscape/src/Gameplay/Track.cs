using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using MelodyEngine;
using MelodyEngine.Input;
using MelodyEngine.SceneItems;

using MelodyReactor;

using MelodyEscape.Audio;
using MelodyEscape.Drawing;
using MelodyEscape.SceneComponents;

using MelodyHairStyle;

namespace MelodyEscape.Gameplay
{
    /// <summary>
    /// One song made playable: the generated pieces, transitions and obstacles, and the gameplay
    /// that runs them while the music plays (input, scoring, character, camera and renderers).
    /// The statics hold what the Track scene provides once for every track.
    /// </summary>
    public class Track
    {
        #region STATICS

        /// <summary>
        /// Base points of each obstacle type, indexed by ObstacleType.
        /// </summary>
        public static int[] SCORE_POINTS = new int[] { 10, 10, 10, 10, 5, 5, 5, 5 };

        /// <summary>
        /// Chain lengths at which the score multiplier goes to x2 and x3.
        /// </summary>
        static readonly int[] MULTIPLIER_CHAIN_THRESHOLDS = new int[] { 20, 50 };

        /// <summary>
        /// Part of the track's full chain the best chain must reach for each of the five hearts;
        /// the full chain (no miss) is the perfect sixth heart.
        /// </summary>
        static readonly float[] HEARTS_CHAIN_RATIOS = new float[] { 0.1f, 0.2f, 0.35f, 0.5f, 0.75f };

        /// <summary>
        /// Layer before which the terrain, obstacles and trails are drawn (behind the character).
        /// </summary>
        const int TERRAIN_LAYER = 9;

        const float STARTUP_WALK_SECONDS = 1.5f;

        /// <summary>
        /// Width of the game's native resolution, the view at zoom 1.
        /// </summary>
        const float VIEW_WIDTH = 1280f;

        public static Color[] ObstacleColors = new Color[] { Color.Yellow, Color.Green, Color.Blue, Color.Red };
        public static Color[] IntensityColors = new Color[] { new Color(40, 60, 90), new Color(60, 40, 90), new Color(90, 40, 60), new Color(110, 30, 30) };
        public static Color ObstacleDirectionColor = Color.White;
        public static Color GroundColor = Color.Black;

        public static float ZoomLevel = 1f;

        /// <summary>
        /// Sprite rotations indexed by ObstacleOrientation (Up, Down, Left, Right).
        /// </summary>
        public static float[] SpriteRotationsValues = new float[] { 0f, MathHelper.Pi, MathHelper.Pi * 1.5f, MathHelper.PiOver2 };

        public static GameSFXManager SFXManager;
        public static HairRenderer HairRenderer;
        public static BackgroundRenderer BackgroundRenderer;
        public static ObstaclesRenderer ObstaclesRenderer;
        public static TrackProgressRenderer TrackProgressRenderer;

        public static CompositeEntity HUDEntity;
        public static Sprite ScoreMultSprite;
        public static CompositeEntity[] IndividualHeartsEntities = new CompositeEntity[5];
        public static CompositeEntity TagInfoEntity;
        public static Sprite SkyBackgroundGradientSprite;

        public static string[] WallBrickNames = new string[] { "1", "2", "3", "4", "5", "6", "7" };
        public static ParticleEffect[] WallBrickParticleEffects = new ParticleEffect[7];
        public static ParticleEffect[] ExplosionParticleEffects = new ParticleEffect[4];
        public static ParticleEffect[] SlidingParticleEffects = new ParticleEffect[4];
        public static ParticleEffect[] FootTrailParticleEffects = new ParticleEffect[2];
        public static ParticleEffect[] BackgroundLightsEffects = new ParticleEffect[27];

        static CompositeText scoreText;
        static CompositeText chainText;
        static CompositeText accuracyText;

        /// <summary>
        /// Obstacle scene items not in use, by intensity level and item slot (the ObstacleType
        /// value Obstacle.CreateObstacleSceneItem takes: Backslide = orb, Jump = arrow, FrontDive =
        /// double arrow, Wall = breakable wall).
        /// </summary>
        static List<ObstacleSceneItem>[,] sceneItemsPool = new List<ObstacleSceneItem>[4, 4];
        static Dictionary<CompositeEntity, int> sceneItemsSlots = new Dictionary<CompositeEntity, int>();

        /// <summary>
        /// Sets up the statics from the Track scene; MGame.TrackScene must already be loaded.
        /// </summary>
        public static void LoadContent(GraphicsDevice graphicsDevice)
        {
            IceScene scene = MGame.Instance.TrackScene;

            SFXManager = new GameSFXManager();
            SFXManager.LoadContent();

            HairRenderer = new HairRenderer(graphicsDevice, MRenderTargetsManager.HairRendererRenderTarget, MelodyEngine.Drawing.DrawingManager.PixelTexture);
            ObstaclesRenderer = new ObstaclesRenderer(graphicsDevice);
            ObstaclesRenderer.OutputSize = MGame.Instance.NativeResolution;
            TrackProgressRenderer = new TrackProgressRenderer(graphicsDevice);

            // HUD
            HUDEntity = scene.GetSceneItem<CompositeEntity>("Hud");
            ScoreMultSprite = scene.GetSceneItem<Sprite>("ScoreMult");
            TagInfoEntity = scene.GetSceneItem<CompositeEntity>("TagInfo");
            SkyBackgroundGradientSprite = scene.GetSceneItem<Sprite>("SkyGradient");

            for (int i = 0; i < IndividualHeartsEntities.Length; i++)
            {
                IndividualHeartsEntities[i] = scene.GetSceneItem<CompositeEntity>("Heart" + (i + 1));
            }

            scoreText = new CompositeText(scene, "HudScore");
            chainText = new CompositeText(scene, "HudChain");
            accuracyText = new CompositeText(scene, "AccuracyText");
            accuracyText.CompositeEntity.Visible = false;

            // Particle effects
            for (int i = 0; i < WallBrickParticleEffects.Length; i++)
            {
                WallBrickParticleEffects[i] = CreateParticleEffect(scene, "WallBrick");
            }

            for (int i = 0; i < 4; i++)
            {
                ExplosionParticleEffects[i] = CreateParticleEffect(scene, "ObstacleExplosion");
                SlidingParticleEffects[i] = CreateParticleEffect(scene, "Sliding");
            }

            for (int i = 0; i < FootTrailParticleEffects.Length; i++)
            {
                FootTrailParticleEffects[i] = CreateParticleEffect(scene, "FootTrail");
            }

            // 27 light pillars 48 pixels apart across the 1280 pixels of the screen
            for (int i = 0; i < BackgroundLightsEffects.Length; i++)
            {
                BackgroundLightsEffects[i] = CreateParticleEffect(scene, "LightPillars");
                BackgroundLightsEffects[i].Position = new Vector2(24 + 48 * i, 250);
                BackgroundLightsEffects[i].Visible = MGame.Instance.Settings.EnableBackgroundVisualization;
                BackgroundLightsEffects[i].Play();
            }

            BackgroundRenderer = new BackgroundRenderer();

            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    sceneItemsPool[i, j] = new List<ObstacleSceneItem>();
                }
            }
        }

        static ParticleEffect CreateParticleEffect(IceScene scene, string name)
        {
            ParticleEffect effect = scene.CreateCopy<ParticleEffect>(name);
            effect.Visible = false;
            scene.RegisterSceneItemNow(effect);

            return effect;
        }

        /// <summary>
        /// Prefix of the track cache file names: the cache holds the transitions and obstacles,
        /// which depend on the sync method and on the tempo and energy peaks adjustments.
        /// </summary>
        public static string GetDifficultyRulesHeaderID(SyncMethod syncMethod, DifficultyRules difficultyRules)
        {
            return (syncMethod == SyncMethod.Tempo ? "T" : "E")
                + (int)difficultyRules.TempoAdjustments
                + (int)difficultyRules.EnergyPeaksAdjustments;
        }

        #endregion

        #region FIELDS

        public Melody Melody { get; private set; }
        public Reactor MelodyReactor { get; private set; }
        public MusicData MusicData { get; private set; }
        public TrackGenerator TrackGenerator { get; private set; }
        public VirtualPad VirtualPad { get; private set; }

        public Difficulty Difficulty;
        public DifficultyRules DifficultyRules;
        public SyncMethod SynchMethod;

        public string MusicFileName;
        public bool LoadedFromBundledCache;

        public float DisplayTempo;
        public int DisplayTempoConfidenceID;

        public TrackState State;

        /// <summary>
        /// Sample until which missed obstacles only count as grace failures, -1 when none.
        /// </summary>
        public int RespawnGraceTimeSampleID = -1;

        public float SampleRateMultiplier = 1f;
        public bool IsUsingDoubleArrows;
        public bool IsAutoplay;

        public List<Transition> Transitions = new List<Transition>();
        public List<Obstacle> Obstacles = new List<Obstacle>();
        public List<TrackPiece> TrackPieces = new List<TrackPiece>();
        public List<VertexPositionColorTexture> TrackVertices = new List<VertexPositionColorTexture>();
        public List<VertexPositionColorTexture> TrackBorderVertices = new List<VertexPositionColorTexture>();
        public List<AngelJumpInfo> AngelJumps = new List<AngelJumpInfo>();
        public List<VoiceHeldSegment> VoiceHeldSegments = new List<VoiceHeldSegment>();
        public List<int> IgnoredBeats = new List<int>();

        public Vector2 TrackOrigin;
        public Vector2 TrackSize;

        /// <summary>
        /// Visible pieces, and visible terrain quads (index of the quad's first vertex / 4).
        /// </summary>
        public int DrawFromTrackID;
        public int DrawToTrackID;
        public int DrawFromTrackV;
        public int DrawToTrackV;

        public IntensityLevel CurrentIntensityLevel;
        public Color CurrentBackgroundColor;

        // Score
        public int Score;
        public int Chain;
        public int BestChain;
        public int TargetChain;
        public int HeartsCount;
        public MultiplierType Multiplier = MultiplierType.One;
        public int[] TimingCounts = new int[5];
        public int TimingMissedCount;

        int currentSampleID;
        float currentSamplePosition;

        float startupWalkTime;
        bool musicStarted;
        bool isPaused;
        bool hasEnded;
        float playTime;
        bool wasOnHeldNote;

        int nextObstacleToLoad;
        int nextObstacleToDisable;
        List<Obstacle> loadedObstacles = new List<Obstacle>();

        Vector2 cameraPosition;

        // Low FPS detection
        Stopwatch fpsStopwatch = new Stopwatch();
        int fpsFrames;
        int lowFPSStrikes;
        bool lowFPSPromptShown;

        #endregion

        #region CONSTRUCTOR

        public Track(Melody melody, Reactor melodyReactor, MusicData musicData, Difficulty difficulty, DifficultyRules difficultyRules, SyncMethod syncMethod)
        {
            Melody = melody;
            MelodyReactor = melodyReactor;
            MusicData = musicData;
            Difficulty = difficulty;
            DifficultyRules = difficultyRules;
            SynchMethod = syncMethod;

            State = TrackState.Empty;
            IsAutoplay = (difficulty == Difficulty.Autoplay);
            IsUsingDoubleArrows = (difficultyRules.InputMethod == InputMethod.DirectionAndColorTandem
                || difficultyRules.InputMethod == InputMethod.DirectionAndColorMix);

            VirtualPad = new VirtualPad(this, MGame.Instance.CurrentInputDevice);
        }

        #endregion

        #region GENERATION

        /// <summary>
        /// Generates the track from the music analysis, then writes the track cache file.
        /// </summary>
        public void Generate()
        {
            State = TrackState.Loading;

            // The generator picks the sync method from the analysed tempo stability
            TrackGenerator = new TrackGenerator(this, MusicData);
            TrackGenerator.GenerateTrackFromMusicData();

            if (MGame.Instance.Settings.CacheTrackData)
            {
                MGame.Instance.ExportTrackToCache(this);
            }

            OnGenerated();
        }

        public void Generate(string[] cacheFileLines)
        {
            Generate(cacheFileLines, false);
        }

        /// <summary>
        /// Generates the track from a cache file or bundled track data.
        /// </summary>
        public void Generate(string[] cacheFileLines, bool ignoreDurationDifferences)
        {
            State = TrackState.Loading;

            SyncMethod cacheSyncMethod = SynchMethod;
            TrackGenerator = new TrackGenerator(this, MusicData);
            // The cache data was made with the sync method its file name tells
            SynchMethod = cacheSyncMethod;
            TrackGenerator.GenerateTrackFromCache(cacheFileLines, ignoreDurationDifferences);

            OnGenerated();
        }

        void OnGenerated()
        {
            TargetChain = 0;

            for (int i = 0; i < Obstacles.Count; i++)
            {
                TargetChain += Obstacles[i].GetChainScore();
            }

            State = TrackState.FirstUpdate;
        }

        /// <summary>
        /// The track in the cache format read by TrackGenerator.GenerateTrackFromCache.
        /// </summary>
        public string GetExportTrackData()
        {
            StringBuilder sb = new StringBuilder();

            // version
            sb.Append("1.02\n");

            // metadata
            sb.Append(MusicData.MusicInfo.TotalSamples.ToString(CultureInfo.InvariantCulture));
            sb.Append(';');
            sb.Append(MusicData.MusicInfo.Duration.ToString(CultureInfo.InvariantCulture));
            sb.Append(';');
            sb.Append(DisplayTempo.ToString(CultureInfo.InvariantCulture));
            sb.Append(';');
            sb.Append(DisplayTempoConfidenceID.ToString(CultureInfo.InvariantCulture));
            sb.Append('\n');

            // transitions
            for (int i = 0; i < Transitions.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(';');
                }

                sb.Append(GetIntensityLevelTextID(Transitions[i].StartIntensityLevel)).Append(':').Append(Transitions[i].Start.ToString(CultureInfo.InvariantCulture));
                sb.Append('-');
                sb.Append(GetIntensityLevelTextID(Transitions[i].EndIntensityLevel)).Append(':').Append(Transitions[i].End.ToString(CultureInfo.InvariantCulture));
            }

            sb.Append('\n');

            // obstacles
            for (int i = 0; i < Obstacles.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(';');
                }

                sb.Append(Obstacles[i].StartSampleID.ToString(CultureInfo.InvariantCulture));
                sb.Append(':');
                sb.Append(Obstacles[i].GetExportType());

                if (Obstacles[i].Size > 1)
                {
                    sb.Append('-').Append(Obstacles[i].Size.ToString(CultureInfo.InvariantCulture));
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Inverse of Transition.GetIntensityLevelFromTextID.
        /// </summary>
        static char GetIntensityLevelTextID(IntensityLevel level)
        {
            return (char)('0' + (int)level);
        }

        #endregion

        #region INITIALIZE / RESTART / DISPOSE

        /// <summary>
        /// Prepares the generated track to be played; runs on the game thread.
        /// </summary>
        public void Initialize()
        {
            ResetGameplay();

            TrackProgressRenderer.RenderSong(MusicData, this);

            string title = MusicData.MusicInfo.TagTitle;
            string artist = MusicData.MusicInfo.TagArtist;
            TextItem tagText = TagInfoEntity.SceneItemBank["text"] as TextItem;
            if (tagText != null)
            {
                tagText.Text = (String.IsNullOrEmpty(artist) ? "" : artist + " - ") + (String.IsNullOrEmpty(title) ? MusicFileName : title);
            }
        }

        /// <summary>
        /// Starts the track over from the startup walk (pause menu).
        /// </summary>
        public void Restart()
        {
            MelodyReactor.AudioEngine.StopLiveStream();

            ResetGameplay();
        }

        void ResetGameplay()
        {
            ReleaseAllSceneItems();

            for (int i = 0; i < Obstacles.Count; i++)
            {
                Obstacle obstacle = Obstacles[i];
                obstacle.Enabled = true;
                obstacle.State = ObstacleState.Idle;
                obstacle.InputError = false;
                obstacle.InputColorValidated = false;
                obstacle.InputDirectionValidated = false;
                obstacle.TimingResult = ObstacleTimingResult.Missed;
                obstacle.DisableCounter.Reset();
            }

            Score = 0;
            Chain = 0;
            BestChain = 0;
            HeartsCount = 0;
            Multiplier = MultiplierType.One;
            TimingCounts = new int[5];
            TimingMissedCount = 0;
            RespawnGraceTimeSampleID = -1;

            currentSampleID = 0;
            currentSamplePosition = 0;
            startupWalkTime = 0;
            musicStarted = false;
            isPaused = false;
            hasEnded = false;
            playTime = 0;
            wasOnHeldNote = false;
            nextObstacleToLoad = 0;
            nextObstacleToDisable = 0;
            fpsFrames = 0;
            lowFPSStrikes = 0;
            fpsStopwatch.Reset();

            CurrentIntensityLevel = TrackPieces.Count > 0 ? TrackPieces[0].IntensityLevel : IntensityLevel.Low;
            CurrentBackgroundColor = IntensityColors[(int)CurrentIntensityLevel];

            VirtualPad.Reset();
            SFXManager.Update(false);

            for (int i = 0; i < IndividualHeartsEntities.Length; i++)
            {
                SetHeartVisual(i, false);
            }

            UpdateHUD();

            State = TrackState.FirstUpdate;
        }

        public void Dispose()
        {
            ReleaseAllSceneItems();
            SFXManager.Update(false);
            VirtualPad.CancelVibrations();
            ObstaclesRenderer.ResetTrailSlices();

            State = TrackState.Empty;
        }

        #endregion

        #region AUDIO

        void StartMusic()
        {
            MelodyReactor.AudioEngine.LoadMusicFile(false);
            MelodyReactor.AudioEngine.PlayMusicFile();
            musicStarted = true;
        }

        void PauseTrack(GameScene scene)
        {
            isPaused = true;

            if (musicStarted)
            {
                MelodyReactor.AudioEngine.PauseLiveStream();
            }

            SFXManager.Update(false);
            VirtualPad.CancelVibrations();
            MGame.Instance.SceneDirector.ShowScene(scene);
        }

        /// <summary>
        /// Continues the paused track (back from the pause menu or the low FPS prompt).
        /// </summary>
        public void ResumeLiveStream()
        {
            isPaused = false;

            // The pad must not see keys pressed in the menu as game input
            VirtualPad.Reset();

            // The time spent in the menu is no frame time
            fpsFrames = 0;
            fpsStopwatch.Restart();

            if (State == TrackState.Playing && musicStarted && !hasEnded)
            {
                MelodyReactor.AudioEngine.PlayMusicFile();
            }
        }

        #endregion

        #region UPDATE

        public void UpdateBeforeGameEngine(float elapsed)
        {
            if (State == TrackState.Empty || State == TrackState.Loading || hasEnded)
            {
                return;
            }

            // Pause
            if (!isPaused && !MGame.Instance.SceneDirector.IsSwitchingScenes
                && (InputCore.IsNewKeyPress(Keys.Escape) || InputCore.IsNewButtonPress(Buttons.Start)))
            {
                PauseTrack(GameScene.TrackPause);
                MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
                return;
            }

            if (isPaused)
            {
                return;
            }

            if (State == TrackState.FirstUpdate)
            {
                Melody.Reset();
                ObstaclesRenderer.ResetTrailSlices();

                cameraPosition = GetCameraTarget(GetStartupPosition(0));
                Camera camera = MGame.Instance.TrackScene.ActiveCameras[0];
                camera.Zoom = new Vector2(ZoomLevel);
                camera.Position = cameraPosition;
                BackgroundRenderer.Reset(this, camera);

                if (TagInfoEntity != null)
                {
                    TagInfoEntity.Visible = true;
                    TagInfoEntity.PlayAnimationID(0);
                }

                State = TrackState.StartupWalk;
            }

            if (State == TrackState.StartupWalk)
            {
                startupWalkTime += elapsed;

                Melody.TrackUpdate(this, MusicData, CurrentIntensityLevel, null, null, InputResult.None);
                PlaceMelody(GetStartupPosition(startupWalkTime / STARTUP_WALK_SECONDS), 0f);
                UpdateView(elapsed, null);

                if (startupWalkTime >= STARTUP_WALK_SECONDS)
                {
                    State = TrackState.Playing;
                    StartMusic();
                    fpsStopwatch.Restart();
                }

                return;
            }

            // Playing
            playTime += elapsed;
            UpdateCurrentSample();

            TrackPiece piece = TrackPieces[currentSampleID];
            Obstacle obstacle = piece.Obstacle;
            Transition? transition = piece.Transition;

            CurrentIntensityLevel = piece.IntensityLevel;

            // Input
            InputResult inputResult = VirtualPad.UpdateInput(this, obstacle);
            HandleInputResult(inputResult, obstacle);

            // Character
            PlaceMelody(GetPiecePosition(currentSampleID, currentSamplePosition - currentSampleID), piece.IgnoreMelodyAngle ? 0f : piece.Angle);
            Melody.TrackUpdate(this, MusicData, CurrentIntensityLevel, obstacle, transition, inputResult);

            UpdateHeldNote(obstacle);
            DisablePassedObstacles();
            UpdateView(elapsed, transition);
            UpdateHUD();
            CheckLowFPS();

            // End of the song
            bool stopped = musicStarted && MusicData.MusicInfo.State != SongState.Playing && playTime >= MusicData.MusicInfo.Duration - 0.5;
            if (currentSampleID >= MusicData.MusicInfo.TotalSamples - 1 || stopped)
            {
                EndTrack();
            }
        }

        public void UpdatePostGameEngine(float elapsed)
        {
            if (State == TrackState.Empty || State == TrackState.Loading || isPaused)
            {
                return;
            }

            Melody.TrackUpdatePostGameEngine();
            Melody.UpdateHairStyle(elapsed);

            ObstaclesRenderer.FillPos = Melody.TruePosition.X;
        }

        void UpdateCurrentSample()
        {
            var info = MusicData.MusicInfo;

            currentSampleID = Math.Max(0, Math.Min(info.TotalSamples - 1, info.CurrentSampleID));

            // Position between two samples, from the playhead
            float exactPosition = (float)(info.PlayheadPosition * info.SamplesPerSeconds);
            currentSamplePosition = Math.Max(currentSampleID, Math.Min(currentSampleID + 1, exactPosition));
        }

        void HandleInputResult(InputResult inputResult, Obstacle obstacle)
        {
            switch (inputResult)
            {
                case InputResult.Error:
                    SFXManager.PlayInputFailSound(CurrentIntensityLevel);
                    break;

                case InputResult.EarlyRelease:
                    // Releasing a held note before its end stops its fill and breaks the chain
                    if (obstacle != null && obstacle.Size > 1 && currentSampleID < obstacle.EndSampleID && obstacle.State == ObstacleState.Activated)
                    {
                        obstacle.InteruptFill();
                        Melody.SetState(AnimState.ObstacleFillFailed, obstacle, null);
                        SFXManager.PlayInputFailReleasedound(obstacle.IntensityLevel);
                        BreakChain();
                    }
                    break;
            }
        }

        void UpdateHeldNote(Obstacle obstacle)
        {
            bool isOnHeldNote = obstacle != null && obstacle.Size > 1 && obstacle.State == ObstacleState.Activated
                && currentSampleID >= obstacle.StartSampleID && currentSampleID < obstacle.EndSampleID;

            if (isOnHeldNote && !wasOnHeldNote)
            {
                SFXManager.PlayHeldSound(obstacle.Type, obstacle.IntensityLevel, obstacle.Note);
            }

            SFXManager.Update(isOnHeldNote);
            wasOnHeldNote = isOnHeldNote;
        }

        /// <summary>
        /// Obstacles the character has gone past: one never judged counts as failed, then each is
        /// disabled (its vertices fade out).
        /// </summary>
        void DisablePassedObstacles()
        {
            while (nextObstacleToDisable < Obstacles.Count && Obstacles[nextObstacleToDisable].RenderingEndSampleID + 1 < currentSampleID)
            {
                Obstacle obstacle = Obstacles[nextObstacleToDisable];

                if (obstacle.State == ObstacleState.Idle)
                {
                    obstacle.Fail();
                }

                if (obstacle.Enabled)
                {
                    obstacle.SetState(ObstacleState.Disabled);
                }

                nextObstacleToDisable++;
            }
        }

        void EndTrack()
        {
            hasEnded = true;

            // Anything still waiting is missed
            for (int i = nextObstacleToDisable; i < Obstacles.Count; i++)
            {
                if (Obstacles[i].State == ObstacleState.Idle)
                {
                    Obstacles[i].Fail();
                }
            }

            SFXManager.Update(false);
            VirtualPad.CancelVibrations();

            TrackEndStatsComponent stats = null;
            IceScene statsScene = MGame.Instance.SceneDirector.Scenes[(int)GameScene.TrackEndStats];

            for (int i = 0; statsScene != null && i < statsScene.SceneComponents.Count; i++)
            {
                if (statsScene.SceneComponents[i] is TrackEndStatsComponent)
                {
                    stats = (TrackEndStatsComponent)statsScene.SceneComponents[i];
                }
            }

            if (stats != null)
            {
                FillEndStats(stats);
            }

            MGame.Instance.SceneDirector.ShowScene(GameScene.TrackEndStats);
        }

        /// <summary>
        /// Hands the results over to the end of track screen.
        /// </summary>
        public void FillEndStats(TrackEndStatsComponent stats)
        {
            stats.Score = Score;
            stats.HeartsScore = GetHeartsScore();
            stats.BestChain = BestChain;
            stats.TargetChain = TargetChain;
            stats.TotalObstaclesCount = Obstacles.Count;

            stats.TimingPerfectCount = TimingCounts[(int)ObstacleTiming.Perfect];
            stats.TimingGoodCount = TimingCounts[(int)ObstacleTiming.GoodEarly] + TimingCounts[(int)ObstacleTiming.GoodLate];
            stats.TimingOKCount = TimingCounts[(int)ObstacleTiming.OkEarly] + TimingCounts[(int)ObstacleTiming.OkLate];
            stats.TimingMissedCount = TimingMissedCount;

            string title = MusicData.MusicInfo.TagTitle;
            stats.TagTitle = String.IsNullOrEmpty(title) ? MusicFileName : title;
            stats.TagArtist = MusicData.MusicInfo.TagArtist;
            stats.FileName = MusicFileName;
            stats.Difficulty = Difficulty;
        }

        /// <summary>
        /// 0 to 5 hearts from the best chain, 6 when the whole track was chained (perfect).
        /// </summary>
        public int GetHeartsScore()
        {
            if (TargetChain > 0 && BestChain >= TargetChain)
            {
                return 6;
            }

            int hearts = 0;

            for (int i = 0; i < HEARTS_CHAIN_RATIOS.Length; i++)
            {
                if (TargetChain > 0 && BestChain >= TargetChain * HEARTS_CHAIN_RATIOS[i])
                {
                    hearts = i + 1;
                }
            }

            return hearts;
        }

        void CheckLowFPS()
        {
            if (lowFPSPromptShown || MGame.Instance.Settings.IgnorePerformanceOptimizationSuggestions)
            {
                return;
            }

            fpsFrames++;

            if (fpsStopwatch.Elapsed.TotalSeconds >= 2)
            {
                double fps = fpsFrames / fpsStopwatch.Elapsed.TotalSeconds;

                // Three measures in a row under 40 FPS
                lowFPSStrikes = (fps < 40) ? lowFPSStrikes + 1 : 0;
                fpsFrames = 0;
                fpsStopwatch.Restart();

                if (lowFPSStrikes >= 3)
                {
                    lowFPSPromptShown = true;
                    PauseTrack(GameScene.LowFPS);
                }
            }
        }

        #endregion

        #region SCORING

        public void ObstacleScored(Obstacle obstacle)
        {
            // Timing from the exact play position against the obstacle's sample
            float delta = currentSamplePosition - obstacle.StartSampleID;
            ObstacleTiming timing;

            if (delta <= -2.5f)
            {
                timing = ObstacleTiming.OkEarly;
            }
            else if (delta <= -1f)
            {
                timing = ObstacleTiming.GoodEarly;
            }
            else if (delta < 1.5f)
            {
                timing = ObstacleTiming.Perfect;
            }
            else if (delta < 3f)
            {
                timing = ObstacleTiming.GoodLate;
            }
            else
            {
                timing = ObstacleTiming.OkLate;
            }

            TimingCounts[(int)timing]++;

            switch (timing)
            {
                case ObstacleTiming.Perfect:
                    obstacle.TimingResult = ObstacleTimingResult.Perfect;
                    break;
                case ObstacleTiming.GoodEarly:
                case ObstacleTiming.GoodLate:
                    obstacle.TimingResult = ObstacleTimingResult.Good;
                    break;
                default:
                    obstacle.TimingResult = ObstacleTimingResult.OK;
                    break;
            }

            Chain += obstacle.GetChainScore();
            BestChain = Math.Max(BestChain, Chain);

            Multiplier = MultiplierType.One;
            for (int i = 0; i < MULTIPLIER_CHAIN_THRESHOLDS.Length; i++)
            {
                if (Chain >= MULTIPLIER_CHAIN_THRESHOLDS[i])
                {
                    Multiplier = (MultiplierType)(i + 2);
                }
            }

            Score += obstacle.GetScorePoints() * (int)Multiplier;

            SFXManager.PlaySuccessSound(obstacle.Type, obstacle.IntensityLevel, obstacle.Note);

            if (!IsAutoplay)
            {
                VirtualPad.Vibrate(obstacle.IsLightOrb ? VibrationType.HighFreq : VibrationType.LowFreq);
            }

            UpdateHearts();
            ShowAccuracy(obstacle.TimingResult);
        }

        public void ObstacleFailed(Obstacle obstacle)
        {
            TimingMissedCount++;
            BreakChain();

            SFXManager.PlayFailSound(obstacle.Type, obstacle.IntensityLevel, false);

            // Missed obstacles right after this one only count as grace failures
            if (!obstacle.IsLightOrb && RespawnGraceTimeSampleID == -1 && DifficultyRules.RespawnGracePeriod != RespawnGracePeriod.None)
            {
                float graceSeconds = DifficultyRules.RespawnGracePeriod == RespawnGracePeriod.Long ? 2.5f : 1.2f;
                RespawnGraceTimeSampleID = MusicData.GetSafeSampleID(currentSampleID + MusicData.SecondsToSamples(graceSeconds));
            }

            ShowAccuracy(ObstacleTimingResult.Missed);
        }

        public void ObstacleFailedGrace(Obstacle obstacle)
        {
            TimingMissedCount++;

            SFXManager.PlayFailSound(obstacle.Type, obstacle.IntensityLevel, true);
        }

        void BreakChain()
        {
            Chain = 0;
            Multiplier = MultiplierType.One;
        }

        /// <summary>
        /// Lights the hearts the best chain has earned; the gold heart sounds when the whole
        /// track has been chained.
        /// </summary>
        void UpdateHearts()
        {
            int hearts = GetHeartsScore();

            if (hearts > HeartsCount)
            {
                for (int i = HeartsCount; i < Math.Min(hearts, IndividualHeartsEntities.Length); i++)
                {
                    SetHeartVisual(i, true);
                }

                SFXManager.PlayHeartSound(hearts == 6);
                HeartsCount = hearts;
            }
        }

        void SetHeartVisual(int heartID, bool earned)
        {
            IndividualHeartsEntities[heartID].SceneItemBank["15"].Visible = earned;
        }

        void ShowAccuracy(ObstacleTimingResult result)
        {
            if (MGame.Instance.Settings.ShowAccuracyFloatingText == 0 || IsAutoplay || accuracyText.TextItem == null)
            {
                return;
            }

            accuracyText.TextItem.Text = result.ToString().ToUpperInvariant();
            accuracyText.CompositeEntity.Position = Melody.TruePosition + new Vector2(0, -260);
            accuracyText.CompositeEntity.Visible = true;
            accuracyText.CompositeEntity.PlayAnimationID(0);
        }

        void UpdateHUD()
        {
            if (scoreText.TextItem != null)
            {
                scoreText.TextItem.Text = Score.ToString();
            }

            if (chainText.TextItem != null)
            {
                chainText.TextItem.Text = Chain.ToString();
            }

            ScoreMultSprite.Visible = (Multiplier != MultiplierType.One);
            ScoreMultSprite.Scale = new Vector2((int)Multiplier);
        }

        #endregion

        #region POSITIONS & VIEW

        /// <summary>
        /// Ground position at a fraction between the start and the end of a piece.
        /// </summary>
        Vector2 GetPiecePosition(int sampleID, float fraction)
        {
            TrackPiece piece = TrackPieces[sampleID];

            return Vector2.Lerp(piece.TopLeft, piece.TopRight, fraction);
        }

        /// <summary>
        /// Ground position during the startup walk: the character walks at the low intensity speed
        /// to the start of the track (progress 1).
        /// </summary>
        Vector2 GetStartupPosition(float progress)
        {
            float walkSpeed = TrackGenerator.GetTrackSpeedOffset(IntensityLevel.Low) * (float)MusicData.MusicInfo.SamplesPerSeconds;
            float distance = walkSpeed * STARTUP_WALK_SECONDS;
            Vector2 start = TrackPieces.Count > 0 ? TrackPieces[0].TopLeft : Vector2.Zero;

            return start - new Vector2(distance * (1f - MathHelper.Clamp(progress, 0f, 1f)), 0);
        }

        void PlaceMelody(Vector2 groundPosition, float angle)
        {
            Melody.TruePosition = groundPosition;
            Melody.OwnerEntity.Rotation = angle;
            Melody.OwnerEntity.Position = Melody.GetPosition(groundPosition, angle);
        }

        /// <summary>
        /// Camera center keeping the character on the left third of the screen.
        /// </summary>
        Vector2 GetCameraTarget(Vector2 melodyPosition)
        {
            return melodyPosition + new Vector2(300f, -120f) / ZoomLevel;
        }

        /// <summary>
        /// Camera, background, visible part of the track and the obstacle scene items in it.
        /// </summary>
        void UpdateView(float elapsed, Transition? transition)
        {
            Camera camera = MGame.Instance.TrackScene.ActiveCameras[0];
            Vector2 target = GetCameraTarget(Melody.TruePosition);

            // X follows the character, Y eases toward it (a tenth per 60 Hz frame)
            float ease = MathHelper.Clamp(0.1f * elapsed * 60f, 0f, 1f);
            cameraPosition.X = target.X;
            cameraPosition.Y = MathHelper.Lerp(cameraPosition.Y, target.Y, ease);

            camera.Zoom = new Vector2(ZoomLevel);
            camera.Position = cameraPosition;

            // Background color
            bool isInTransition = transition.HasValue && State == TrackState.Playing;
            float transitionProgress = 0;
            IntensityLevel transitionLevel = CurrentIntensityLevel;

            if (isInTransition)
            {
                transitionProgress = transition.Value.GetProgress(currentSampleID);
                transitionLevel = transition.Value.EndIntensityLevel;
                CurrentBackgroundColor = Color.Lerp(IntensityColors[(int)transition.Value.StartIntensityLevel], IntensityColors[(int)transitionLevel], transitionProgress);
            }
            else
            {
                CurrentBackgroundColor = IntensityColors[(int)CurrentIntensityLevel];
            }

            BackgroundRenderer.UpdateCamera(elapsed, this, State == TrackState.Playing ? MusicData : null, camera, isInTransition, transitionProgress, transitionLevel, false);

            // Visible pieces
            float halfWidth = VIEW_WIDTH / 2f / ZoomLevel;
            float viewMinX = cameraPosition.X - halfWidth;
            float viewMaxX = cameraPosition.X + halfWidth;
            int lastPiece = TrackPieces.Count - 1;

            int from = Math.Min(currentSampleID, lastPiece);
            while (from > 0 && TrackPieces[from].TopLeft.X > viewMinX)
            {
                from--;
            }

            int to = Math.Min(currentSampleID, lastPiece);
            while (to < lastPiece && TrackPieces[to].TopRight.X < viewMaxX)
            {
                to++;
            }

            DrawFromTrackID = from;
            DrawToTrackID = to;

            // Visible terrain quads
            int quadsCount = TrackVertices.Count / 4;
            int fromV = 0;
            while (fromV < quadsCount - 1 && TrackVertices[fromV * 4 + 2].Position.X < viewMinX)
            {
                fromV++;
            }

            int toV = fromV;
            while (toV < quadsCount - 1 && TrackVertices[(toV + 1) * 4].Position.X <= viewMaxX)
            {
                toV++;
            }

            DrawFromTrackV = fromV;
            DrawToTrackV = toV;

            UpdateObstaclesSceneItems();
        }

        #endregion

        #region OBSTACLE SCENE ITEMS

        /// <summary>
        /// Obstacles coming into view take scene items from the pools; those gone out of view give
        /// them back.
        /// </summary>
        void UpdateObstaclesSceneItems()
        {
            for (int i = loadedObstacles.Count - 1; i >= 0; i--)
            {
                if (loadedObstacles[i].RenderingEndSampleID + 2 < DrawFromTrackID)
                {
                    ReleaseSceneItems(loadedObstacles[i]);
                    loadedObstacles.RemoveAt(i);
                }
            }

            while (nextObstacleToLoad < Obstacles.Count && Obstacles[nextObstacleToLoad].StartSampleID - Obstacles[nextObstacleToLoad].ActionZoneSampleSize <= DrawToTrackID)
            {
                Obstacle obstacle = Obstacles[nextObstacleToLoad];
                nextObstacleToLoad++;

                if (obstacle.RenderingEndSampleID + 2 < DrawFromTrackID)
                {
                    continue;
                }

                LoadSceneItems(obstacle);
                loadedObstacles.Add(obstacle);
            }
        }

        void LoadSceneItems(Obstacle obstacle)
        {
            TrackPiece piece = TrackPieces[obstacle.StartSampleID];
            int level = (int)obstacle.IntensityLevel;

            // Indicator: orbs at low intensity and for light orbs, otherwise one or two arrows
            int indicatorSlot = (int)ObstacleType.Backslide;
            if (obstacle.IntensityLevel != IntensityLevel.Low && !obstacle.IsLightOrb)
            {
                indicatorSlot = IsUsingDoubleArrows ? (int)ObstacleType.FrontDive : (int)ObstacleType.Jump;
            }

            ObstacleSceneItem indicator = TakeSceneItem(level, indicatorSlot, obstacle, piece.TopLeft);
            if (indicator.CompositeEntity != null)
            {
                piece.ObstacleIndicatorSceneItem = indicator;
                obstacle.HasIndicatorSceneItemLoaded = true;
            }

            // Action item: the wall the character breaks
            if (obstacle.Type == ObstacleType.Wall && obstacle.Size == 1 && !obstacle.IsLightOrb && obstacle.IntensityLevel != IntensityLevel.Low)
            {
                ObstacleSceneItem action = TakeSceneItem(level, (int)ObstacleType.Wall, obstacle, piece.TopLeft);
                if (action.CompositeEntity != null)
                {
                    piece.ObstacleActionSceneItem = action;
                    obstacle.HasActionSceneItemLoaded = true;
                }
            }

            TrackPieces[obstacle.StartSampleID] = piece;

            if (obstacle.HasIndicatorSceneItemLoaded && obstacle.State == ObstacleState.Idle)
            {
                obstacle.Idle();
            }
        }

        ObstacleSceneItem TakeSceneItem(int level, int slot, Obstacle obstacle, Vector2 position)
        {
            List<ObstacleSceneItem> pool = sceneItemsPool[level, slot];
            ObstacleSceneItem item;

            if (pool.Count > 0)
            {
                item = pool[pool.Count - 1];
                pool.RemoveAt(pool.Count - 1);
            }
            else
            {
                item = Obstacle.CreateObstacleSceneItem((IntensityLevel)level, slot);

                if (item.CompositeEntity != null)
                {
                    sceneItemsSlots[item.CompositeEntity] = slot;
                }
            }

            item.ParentObstacle = obstacle;

            if (item.CompositeEntity != null)
            {
                item.CompositeEntity.Position = position;
                item.CompositeEntity.Visible = true;
            }

            return item;
        }

        void ReleaseSceneItems(Obstacle obstacle)
        {
            TrackPiece piece = TrackPieces[obstacle.StartSampleID];
            int level = (int)obstacle.IntensityLevel;

            if (piece.ObstacleIndicatorSceneItem.HasValue)
            {
                GiveBackSceneItem(piece.ObstacleIndicatorSceneItem.Value, level);
                piece.ObstacleIndicatorSceneItem = null;
            }

            if (piece.ObstacleActionSceneItem.HasValue)
            {
                GiveBackSceneItem(piece.ObstacleActionSceneItem.Value, level);
                piece.ObstacleActionSceneItem = null;
            }

            TrackPieces[obstacle.StartSampleID] = piece;
            obstacle.HasIndicatorSceneItemLoaded = false;
            obstacle.HasActionSceneItemLoaded = false;
        }

        void GiveBackSceneItem(ObstacleSceneItem item, int level)
        {
            item.CompositeEntity.Visible = false;
            item.ParentObstacle = null;

            sceneItemsPool[level, sceneItemsSlots[item.CompositeEntity]].Add(item);
        }

        void ReleaseAllSceneItems()
        {
            for (int i = 0; i < loadedObstacles.Count; i++)
            {
                ReleaseSceneItems(loadedObstacles[i]);
            }

            loadedObstacles.Clear();
        }

        #endregion

        #region DRAWING

        public void Draw(float elapsed)
        {
            if (State == TrackState.Empty || State == TrackState.Loading)
            {
                return;
            }

            TrackProgressRenderer.UpdateContent(MusicData, this);

            // Hairs and the ground border go to the hair render target before the scene is drawn
            if (MGame.Instance.Settings.EnableHairsSimulation)
            {
                HairRenderer.RenderHairs();
                HairRenderer.SpriteBatch.Begin();
                BackgroundRenderer.RenderBorders(HairRenderer.SpriteBatch, new Vector2(0f, 448f));
                HairRenderer.SpriteBatch.End();

                MGame.Instance.GraphicsDevice.SetRenderTarget(null);
            }
        }

        public void OnBeforeLayerDrawing(int layer, Matrix matrix)
        {
            if (layer == TERRAIN_LAYER && TrackPieces.Count > 0 && State != TrackState.Empty && State != TrackState.Loading)
            {
                // RenderTrails sets the camera matrices the terrain and obstacles are drawn with
                ObstaclesRenderer.RenderTrails(this, MusicData, matrix);
                ObstaclesRenderer.Render(this, MusicData, matrix);
            }
        }

        #endregion
    }
}
