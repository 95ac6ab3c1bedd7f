/*
 * Runs the game's top-level loop: the constructor and Initialize load settings, recent and
 * favorite lists, the audio reactor, video, input and palette state, and then Update drives a
 * GameState machine that Draw moves out of None. SetState performs each state's entry work, and
 * OnSceneActivated turns scene activations into SetState calls. Track loading runs on a background
 * thread that picks one source: bundled data, analysed audio still in memory, a cache file, or
 * fresh analysis. The result comes back through the NewTrack field and the trackAnalysisCompleted
 * flag, which Update polls on the main thread before swapping the track in. Dropped files and
 * playlist advances only set MusicFilename and FileDragged, and the next Update turns that into a
 * track load.
 */
#region Using Statements
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;

using System.Windows.Forms;
using System.Reflection;
using System.Text;
using System.Threading;

using MelodyReactor;

using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.Input;
using MelodyEngine.SceneItems;

using MelodyEscape.Gameplay;
using MelodyEscape.Drawing.GUI;
using System.Security.Cryptography;
using MelodyEscape.Audio;
using MelodyEscape.Drawing;
using MelodyEscape.SceneComponents;

using Steamworks;

using Keys = Microsoft.Xna.Framework.Input.Keys;
#endregion

namespace MelodyEscape
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class MGame : MelodyEngine.Game
    {
        #region VARIABLES & PROPERTIES

        /// <summary>
        /// Subfolder of the roaming application-data folder that SetupAppDataDirectory creates;
        /// recents, favorites, the audio data cache and the track cache all live under it.
        /// </summary>
        public const string LOCAL_FOLDER_NAME = "MelodyEscape";
        /// <summary>
        /// Subfolder of LocalFilesDirectory holding generated tracks. ExportTrackToCache writes
        /// there and the LoadingTrack branch of SetState reads there, both naming files as header
        /// ID, underscore, music file name, then TRACK_CACHE_EXTENSION.
        /// </summary>
        public const string TRACK_CACHE_FOLDER_NAME = "TracksCache";

        /// <summary>
        /// Appended after the music file name including that file's own extension, so "song.mp3"
        /// with header H becomes "H_song.mp3.track".
        /// </summary>
        public const string TRACK_CACHE_EXTENSION = ".track";

        /// <summary>
        /// Relative to the working directory; the constructor resolves it to an absolute path with
        /// Path.GetFullPath before passing it to BundledTracks.Initialize.
        /// </summary>
        public const string BUNDLED_MUSIC_FOLDER_NAME = "BundledMusic";

        /// <summary>
        /// Upper bound on RecentFiles, enforced both when reading recents.txt and in AddRecentFile.
        /// </summary>
        public const int RECENT_FILES_MAX = 23;

        public GameScene DebugDefaultScene = GameScene.MusicSelection;

        /// <summary>
        /// Assigned in the constructor before anything that reads it, such as LoadRecentsFile,
        /// which builds its path from Instance.LocalFilesDirectory.
        /// </summary>
        public static MGame Instance;

        public CLIOptions CLIOptions;

        public string WindowTitlePrefix;

        public SceneDirector SceneDirector;
        public IceScene TrackScene;

        public string Version;

        public string BundledMusicFullPath;

        public MelodySettings Settings;

        public HighScoresCollection[] HighScores;

        /// <summary>
        /// Window modes used by ApplyVideoSettings: 0 is full screen (passed to SetVideoResolution
        /// as windowMode == 0), 1 a fixed bordered window, and 2 a borderless window placed at the
        /// desktop origin. The constructor starts it at 1.
        /// </summary>
        public int CurrentWindowMode;

        /// <summary>
        /// Most recent first; filled from recents.txt with files that still exist, and rewritten to
        /// disk on every AddRecentFile call.
        /// </summary>
        public List<string> RecentFiles;

        /// <summary>
        /// Uncapped list loaded from favorites.txt; only paths that exist at load time are kept,
        /// and each change is saved at once.
        /// </summary>
        public List<string> FavoriteFiles;

        /// <summary>
        /// The four Interface* colors are copied from the active palette by
        /// ApplyCustomColorPalette.
        /// </summary>
        public Color InterfaceBackgroundColor;

        public Color InterfaceTextColor;

        public Color InterfaceSpecialTextColor;

        public Color InterfaceMenuBackgroundColor;

        public ModsManager ModsManager;

        /// <summary>
        /// Raised by Update roughly each time fixedTimeStepCounter runs out, and only when no fixed
        /// time step is used; the next Update clears it, so it lasts one frame.
        /// </summary>
        public bool IsSimulatedFixedTimeStepFrame;

        /// <summary>
        /// Created in LoadGlobalTrackContent. The loading-screen branches of Update and Draw and
        /// the audio and track status handlers all forward to it, so they expect global content
        /// loading to have run.
        /// </summary>
        public TrackLoadRenderer TrackLoadRenderer;

        /// <summary>
        /// Changed through SetState; Update and Draw branch on it every frame.
        /// </summary>
        public GameState GameState;

        public Reactor MelodyReactor;
        public Melody Melody;

        /// <summary>
        /// Track is the track on screen; NewTrack is written by the loading thread and moved into
        /// Track by Update, which disposes the old track first.
        /// </summary>
        public Track Track;
        public Track NewTrack;

        public bool DrawGUIEnabled;

        public UISFXManager UISFXManager;

        /// <summary>
        /// Set by SetupAppDataDirectory in the constructor, before any recents, favorites or cache
        /// path is built from it.
        /// </summary>
        public string LocalFilesDirectory;

        public Difficulty CurrentDifficulty;
        
        /// <summary>
        /// Taken from DifficultyRules.DefaultDifficulties by CurrentDifficulty at the start of each
        /// track load; it feeds both the cache file header ID and the new Track.
        /// </summary>
        public DifficultyRules CurrentDifficultyRules;

        public InputDevice CurrentInputDevice;

        public TextItem DebugTextItem;
        public string TextInfoHeader;

        /// <summary>
        /// Checked near the end of Update; when set, a running loading thread is aborted and the
        /// live stream stopped before Exit is called.
        /// </summary>
        public bool ExitGameAtNextUpdate;

        public Color[] ObstacleColors = new Color[4];
        public Color[] IntensityColors = new Color[4];

        /// <summary>
        /// Decremented once per Update while above zero; when it is no longer above zero the cursor
        /// is hidden, and mouse movement or a left click resets it and shows the cursor again.
        /// </summary>
        public IceCounter MouseIdleCounter = new IceCounter(120f);
        /// <summary>
        /// -1 marks that no position has been sampled yet, so the first Update does not compare
        /// against it and cannot read the first sample as movement.
        /// </summary>
        public Point LastRelativeMousePos = new Point(-1, -1);
        public Point CurrentRelativeMousePos;

        /// <summary>
        /// Index into ModsManager.ColorPalettesManager.ColorPalettes; ApplyColorPalette falls back
        /// to 0 when the saved palette name is not found.
        /// </summary>
        public int CurrentColorPaletteID;

        /// <summary>
        /// Filled only when more than one file is dropped. CurrentPlaylistMusicIndex stays null
        /// without a playlist, and IsInPlaylistMode needs both at least two names and a non-null
        /// index.
        /// </summary>
        public List<string> PlaylistMusicFilenames = new List<string>();

        public int? CurrentPlaylistMusicIndex = null;

        /// <summary>
        /// The file that the next track load opens; OnFileDrag and PlayNextInPlaylist set it.
        /// </summary>
        public string MusicFilename = "";

        /// <summary>
        /// Set by OnFileDrag and PlayNextInPlaylist, consumed by Update, which then opens the
        /// TrackLoading scene; it stays pending while the game is still in LoadingGame.
        /// </summary>
        public bool FileDragged;

        /// <summary>
        /// When true, the next LoadingTrack entry frees the engine's music file before setting the
        /// new one, and clears the flag.
        /// </summary>
        public bool ForceMusicFreeResourcesBeforeAnalysis;

        /// <summary>
        /// Chosen on the main thread in the LoadingTrack branch of SetState and read afterwards by
        /// AsyncLoadTrackFromCache; null means no cache file was found.
        /// </summary>
        private string cacheFileFullPath;

        /// <summary>
        /// Sync method matching the chosen data source: Tempo for bundled data or a tempo cache
        /// file, EnergyPeaks otherwise.
        /// </summary>
        SyncMethod cacheSyncMethod = SyncMethod.EnergyPeaks;

        public bool RefreshWorkshop = true;

        /// <summary>
        /// Set by DetectGraphicsAdapter; together with IsDedicatedGPUAvailable it decides whether
        /// OnSplashScreenEnd shows the dual-GPU warning, and Initialize passes it to
        /// Settings.ApplyAdapterSpecificValues when no settings file was loaded.
        /// </summary>
        public bool IsIntegratedGPU = false;

        public bool IsDedicatedGPUAvailable = false;

        DragDropHandler dragDropHandler;

        /// <summary>
        /// Client area size captured at the end of ApplyVideoSettings; GetRelativeMousePos only
        /// rescales mouse coordinates when it differs from the native resolution.
        /// </summary>
        Vector2 windowClientSize = Vector2.Zero;

        /// <summary>
        /// Time limit of the author splash screen; when its Decrement reports it has run out, the
        /// splash ends even without input.
        /// </summary>
        IceCounter authorSplashCounter = new IceCounter(240);

        /// <summary>
        /// One slot reused for the global content load and for every track load; the LoadingTrack
        /// branch joins it before starting a new worker.
        /// </summary>
        Thread analysisThread;

        /// <summary>
        /// Set last by LoadGlobalTrackContent, possibly on the loading thread; Update polls it in
        /// LoadingGame and clears it once handled.
        /// </summary>
        bool contentLoadingCompleted;

        /// <summary>
        /// Set by each Async* loader when it finishes, whether or not NewTrack was produced; Update
        /// polls it in LoadingTrack and clears it before looking at NewTrack.
        /// </summary>
        bool trackAnalysisCompleted;

        /// <summary>
        /// Only consulted when the game runs without a fixed time step; each time it runs out,
        /// Update flags IsSimulatedFixedTimeStepFrame for one frame.
        /// </summary>
        IceCounter fixedTimeStepCounter = new IceCounter(0.95f);
        /// <summary>
        /// When true, InitialLoading skips the loading scene and opens music selection directly,
        /// and global track content is instead loaded on the first LoadingTrack entry.
        /// </summary>
        bool qqqDisableLoading = false;

        /// <summary>
        /// Both hold the app ID read from the Steam API in the constructor, one as the raw number
        /// and one as the wrapper type.
        /// </summary>
        public uint SteamAppID;
        public AppId_t AppID_t;

        #endregion

        #region CONSTRUCTORS

        /// <summary>
        /// Builds the long-lived objects in an order the code relies on: Instance before
        /// LoadRecentsFile and LoadFavoritesFile, which read Instance.LocalFilesDirectory; the
        /// Reactor before SetupAppDataDirectory, which sets its cache folder; and the
        /// application-data folder before any file in it is read.
        /// </summary>
        public MGame(CLIOptions cliOptions) : base(new Point(1280, 720), true)
        {
            AppID_t = SteamUtils.GetAppID();
            SteamAppID = AppID_t.m_AppId;

            Instance = this;

            CLIOptions = cliOptions;

            Version = Assembly.GetEntryAssembly().GetName().Version.ToString(3);

            WindowTitlePrefix = "Melody's Escape";

            // The scene director starts on GameLoading while GameState starts at None; Draw moves
            // the state machine on.
            SceneDirector = new SceneDirector(GameScene.GameLoading);

            CurrentWindowMode = 1;

            MouseIdleCounter.Empty();

            Window.Title = WindowTitlePrefix;

            // The command line decides between fixed and variable time steps, and IceCore gets the
            // same value so Update knows whether to flag simulated fixed-step frames.
            this.IsFixedTimeStep = cliOptions.UseFixedTimeStep;
            IceCore.IsUsingFixedTimeStep = IsFixedTimeStep;

            this.DefaultClearColor = new Color(0, 0, 0);
            
            this.GameState = MelodyEscape.GameState.None;

            this.IsMouseVisible = true;

            Window.AllowUserResizing = false;
            
            UISFXManager = new UISFXManager();
            
            MelodyReactor = new Reactor();
            // Whether the audio reactor updates on its own thread comes from the command line.
            this.MelodyReactor.UseOwnThread = this.CLIOptions.UseAudioMultiThreadUpdate;

            CurrentDifficulty = Difficulty.Medium;

            DrawGUIEnabled = true;

            TextInfoHeader = "";

            // Fills the difficulty table that ApplyCustomDifficultySettings later edits at its
            // custom entry and that SetState reads when a track load starts.
            DifficultyRules.InitializeDefaultDifficulties();

            // Setup local save folder
            SetupAppDataDirectory();

            BundledMusicFullPath = Path.GetFullPath("./" + BUNDLED_MUSIC_FOLDER_NAME);
            BundledTracks.Initialize(BundledMusicFullPath);

            // load the settings
            Settings = MelodySettings.LoadSettings();
            // Overrides the loaded value, so hair simulation is on after every start whatever was
            // saved.
            Settings.EnableHairsSimulation = true; 

            graphics.PreferMultiSampling = false;

            // One high-score collection per file, hs_0.mel to hs_4.mel, at indices 0 to 4.
            HighScores = new HighScoresCollection[5];
            HighScores[0] = new HighScoresCollection("hs_0.mel");
            HighScores[1] = new HighScoresCollection("hs_1.mel");
            HighScores[2] = new HighScoresCollection("hs_2.mel");
            HighScores[3] = new HighScoresCollection("hs_3.mel");
            HighScores[4] = new HighScoresCollection("hs_4.mel");

            LoadRecentsFile();

            LoadFavoritesFile();
        }

        /// <summary>
        /// Resolves the per-user roaming application-data folder plus LOCAL_FOLDER_NAME, creates it
        /// when missing, and logs which case occurred.
        /// </summary>
        private void SetupAppDataDirectory()
        {
            string localAppFolderRoot = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            LocalFilesDirectory = Path.Combine(localAppFolderRoot, LOCAL_FOLDER_NAME);

            bool folderExists = Directory.Exists(LocalFilesDirectory);

            if (!folderExists)
            {
                Console.WriteLine("Local files directory \"{0}\" not found, creating it...", LocalFilesDirectory);
                Directory.CreateDirectory(LocalFilesDirectory);
                Console.WriteLine("Local files directory \"{0}\" created.", LocalFilesDirectory);
            }
            else
            {
                Console.WriteLine("Local files directory \"{0}\" found.", LocalFilesDirectory);
            }

            // MelodyReactor must already exist here, which is why the constructor creates the
            // Reactor before calling this method.
            MelodyReactor.CacheFolderPath = Path.Combine(LocalFilesDirectory, "AudioDataCache");
        }

        /// <summary>
        /// Rebuilds RecentFiles from recents.txt, read as UTF-16 (Encoding.Unicode), keeping only
        /// paths that still exist. A missing file leaves the list empty; a read error is logged and
        /// keeps whatever was added before it.
        /// </summary>
        private void LoadRecentsFile()
        {
            RecentFiles = new List<string>();

            try
            {
                string recentsFileFullPath = Path.Combine(Instance.LocalFilesDirectory, "recents.txt");

                if (File.Exists(recentsFileFullPath))
                {
                    string[] recentFiles = File.ReadAllLines(recentsFileFullPath, Encoding.Unicode);

                    foreach (string file in recentFiles)
                    {
                        if (File.Exists(file))
                        {
                            RecentFiles.Add(file);

                            // Missing files do not count toward the cap: with 30 existing paths in
                            // the file, the loop stops after the 23rd.
                            if (RecentFiles.Count >= RECENT_FILES_MAX)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error while trying to load RECENTS file: " + ex.Message);
            }
        }

        /// <summary>
        /// Overwrites recents.txt with the current list in the same UTF-16 encoding that
        /// LoadRecentsFile reads; errors are only logged, so the in-memory list still drives the
        /// rest of the session.
        /// </summary>
        private void SaveRecentsFile()
        {
            try
            {
                string recentsFileFullPath = Path.Combine(Instance.LocalFilesDirectory, "recents.txt");
                string[] recentFiles = RecentFiles.ToArray();

                File.WriteAllLines(recentsFileFullPath, recentFiles, Encoding.Unicode);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error while trying to load RECENTS file: " + ex.Message);
            }
        }

        /// <summary>
        /// Moves newFile to the front, dropping every earlier copy, then trims from the end to
        /// RECENT_FILES_MAX and saves. Example: [a, b, c] plus b gives [b, a, c]; a full list of 23
        /// plus a new d loses its last entry.
        /// </summary>
        private void AddRecentFile(string newFile)
        {
            while (RecentFiles.Contains(newFile))
            {
                RecentFiles.Remove(newFile);
            }

            RecentFiles.Insert(0, newFile);

            while (RecentFiles.Count > RECENT_FILES_MAX)
            {
                RecentFiles.RemoveAt(RecentFiles.Count - 1);
            }

            SaveRecentsFile();
        }

        /// <summary>
        /// Same pattern as LoadRecentsFile for favorites.txt, without a cap. Entries whose file no
        /// longer exists are dropped, and the next save writes the list without them.
        /// </summary>
        private void LoadFavoritesFile()
        {
            FavoriteFiles = new List<string>();

            try
            {
                string recentsFileFullPath = Path.Combine(Instance.LocalFilesDirectory, "favorites.txt");

                if (File.Exists(recentsFileFullPath))
                {
                    string[] recentFiles = File.ReadAllLines(recentsFileFullPath, Encoding.Unicode);

                    foreach (string file in recentFiles)
                    {
                        if (File.Exists(file))
                        {
                            FavoriteFiles.Add(file);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error while trying to load FAVORITES file: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes the whole list back in UTF-16; AddFavoriteFile and RemoveFavoriteFile only call
        /// it after an actual change.
        /// </summary>
        private void SaveFavoritesFile()
        {
            try
            {
                string recentsFileFullPath = Path.Combine(Instance.LocalFilesDirectory, "favorites.txt");
                string[] recentFiles = FavoriteFiles.ToArray();

                File.WriteAllLines(recentsFileFullPath, recentFiles, Encoding.Unicode);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error while trying to load FAVORITES file: " + ex.Message);
            }
        }

        public bool IsFavoriteFile(string file)
        {
            return FavoriteFiles.Contains(file);
        }

        /// <summary>
        /// Adding a path that is already present changes nothing and does not touch the file.
        /// </summary>
        public void AddFavoriteFile(string newFile)
        {
            if (!FavoriteFiles.Contains(newFile))
            {
                FavoriteFiles.Add(newFile);
                SaveFavoritesFile();
            }
        }

        /// <summary>
        /// Removing an absent path changes nothing; otherwise the matching entry is removed and the
        /// file rewritten.
        /// </summary>
        public void RemoveFavoriteFile(string file)
        {
            if (FavoriteFiles.Contains(file))
            {
                FavoriteFiles.Remove(file);
                SaveFavoritesFile();
            }
        }

        /// <summary>
        /// Flips vertical sync on the device immediately without changing Settings.VSync, so the
        /// next ApplyVideoSettings finds a difference from the saved value and reapplies video
        /// settings.
        /// </summary>
        public void ToggleVSync()
        {
            graphics.SynchronizeWithVerticalRetrace = !graphics.SynchronizeWithVerticalRetrace;
            graphics.ApplyChanges();
        }


        public bool GetVSyncValue()
        {
            return graphics.SynchronizeWithVerticalRetrace;
        }

        /// <summary>
        /// Merges saved video settings with command-line overrides and calls SetVideoResolution
        /// only when back-buffer size, vsync or window mode differ from the current ones.
        /// KeepAspectRatio and the cached client size are refreshed on every call.
        /// </summary>
        public void ApplyVideoSettings()
        {
            int width = Settings.ResolutionWidth;
            int height = Settings.ResolutionHeight;
            int windowMode = Settings.WindowMode;
            bool vsync = Settings.VSync;

            // Check compatibility against CLI options
            if (CLIOptions.ResolutionWidth > 0)
            {
                // Each positive CLI dimension replaces the saved one on its own: saved 1920x1080
                // with CLI width 1280 and height 0 gives 1280x1080. A CLI window mode of -1 or
                // lower keeps the saved mode.
                width = CLIOptions.ResolutionWidth;
            }
            if (CLIOptions.ResolutionHeight > 0)
            {
                height = CLIOptions.ResolutionHeight;
            }
            if (CLIOptions.WindowMode > -1)
            {
                windowMode = CLIOptions.WindowMode;
            }

            // Any single difference triggers the full reapply. The check compares against the live
            // back buffer and device vsync, not earlier settings, so changes made elsewhere, such
            // as by ToggleVSync, are caught too.
            bool needApplyChanges = (graphics.GraphicsDevice.PresentationParameters.BackBufferWidth != width ||
                                     graphics.GraphicsDevice.PresentationParameters.BackBufferHeight != height ||
                                     graphics.SynchronizeWithVerticalRetrace != vsync ||
                                     CurrentWindowMode != windowMode);
                                     
            if (needApplyChanges)
            {
                // Apply resolution changes
                this.SetVideoResolution(width, height, (windowMode == 0), vsync);

                // Border changes go through the WinForms form behind the game window; if the
                // handle does not belong to a form, the resolution is still applied but the border
                // is left alone.
                System.Windows.Forms.Form form = (System.Windows.Forms.Form)System.Windows.Forms.Control.FromHandle(Window.Handle);
                if (form != null)
                {
                    // Mode 2 removes the border and stretches the window from the desktop origin
                    // to the chosen size; mode 0 needs nothing here because the full-screen flag
                    // already went to SetVideoResolution.
                    if (windowMode == 2)
                    {
                        form.FormBorderStyle = FormBorderStyle.None;
                        form.SetDesktopBounds(0, 0, width, height);
                    }
                    else if (windowMode == 1)
                    {
                        form.FormBorderStyle = FormBorderStyle.FixedSingle;
                    }
                }

                CurrentWindowMode = windowMode;

                // After a mode change the drag-drop handler is pointed at the current window
                // handle again.
                RefreshDragDropHandler();
               
            }

            DrawingManager.KeepAspectRatio = Settings.KeepAspectRatio;

            // Captured after any change so GetRelativeMousePos compares the real client area with
            // the native resolution.
            windowClientSize = new Vector2(Window.ClientBounds.Width, Window.ClientBounds.Height);
        }


        /// <summary>
        /// Restores the last used difficulty and maps the saved zoom mode to a zoom factor: 1.2 for
        /// ExtremeZoomIn, 0.75 for ZoomOut, 0.88 for SlightZoomOut, and 1 for Default or any
        /// unknown value.
        /// </summary>
        public void ApplyGeneralSettings()
        {
            CurrentDifficulty = (Difficulty)Settings.LastDifficulty;

            switch ((ZoomModes)Settings.ZoomMode)
            {
                case ZoomModes.ExtremeZoomIn:
                    Track.ZoomLevel = 1.2f;
                    break;

                case ZoomModes.ZoomOut:
                    Track.ZoomLevel = 0.75f;
                    break;

                case ZoomModes.SlightZoomOut:
                    Track.ZoomLevel = 0.88f;
                    break;

                case ZoomModes.Default:
                default:
                    Track.ZoomLevel = 1f;
                    break;
            }
        }

        /// <summary>
        /// Pushes performance options to the reactor and renderer. Melody is null until
        /// LoadGlobalTrackContent has run, so during Initialize the hair choice is skipped here and
        /// applied later by LoadGlobalTrackContent itself.
        /// </summary>
        public void ApplyPerformancesSettings()
        {
            MelodyReactor.EnableRealTimeFrequencyData = Settings.EnableBackgroundVisualization;

            if (Melody != null)
            {
                Melody.SelectHairSprites(Settings.EnableHairsSimulation);
            }

            // The saved post-process index is clamped between 0 and the number of values in
            // PostProcessingQualityType before the cast.
            DrawingManager.PostProcessingQuality = (DrawingManager.PostProcessingQualityType)IceMath.Clamp(Settings.PostProcess, 0, IceMath.GetEnumValuesCount(typeof(DrawingManager.PostProcessingQualityType)));

            DrawingManager.RenderTargetManager.UseMultiSampling = Settings.EnableAntiAliasing;
        }

        /// <summary>
        /// Selects the gamepad index that input reads from, and resets the current track's virtual
        /// pad when a track and pad exist.
        /// </summary>
        public void ApplyControlSettings()
        {
            InputCore.CurrentDefaultGamePadIndex = Settings.GamePadID;

            // Update virtual pad
            if (Track != null && Track.VirtualPad != null)
            {
                Track.VirtualPad.Reset();
            }
        }

        /// <summary>
        /// Volume, normalization and latency are set only when the audio engine exists, so before
        /// InitMelodyReactor this does nothing. Volume is clamped to 0-100 and scaled: 75 becomes
        /// 0.75 and 150 becomes 1.
        /// </summary>
        public void ApplyAudioSettings()
        {
            if (MelodyReactor.AudioEngine != null)
            {
                MelodyReactor.AudioEngine.SetVolume((float)IceMath.Clamp(Settings.MusicVolume, 0, 100) / 100);
                MelodyReactor.EnablePlaybackNormalization = Settings.NormalizeMusicVolume;

                int audioLatency = Settings.AudioLatencyInMs;
                int videoLatency = Settings.VideoLatencyInMs;

                ApplyAudioVideoLatencyCalibration(audioLatency, videoLatency);
            }
        }

        /// <summary>
        /// Clamps each latency to 0-500 ms, converts both to seconds and stores their difference;
        /// it reads only its arguments, not Settings. Example: audio 120 and video 40 give 0.08 s;
        /// audio 0 and video 600 clamp video to 500 and give -0.5 s.
        /// </summary>
        public void ApplyAudioVideoLatencyCalibration(int audioLatency, int videoLatency)
        {
            audioLatency = Reactor.Clamp(audioLatency, 0, 500);
            videoLatency = Reactor.Clamp(videoLatency, 0, 500);

            if (MelodyReactor.AudioEngine != null)
            {
                MelodyReactor.AudioEngine.LatencyCompensationInSeconds = (audioLatency / 1000d) - (videoLatency / 1000d);
            }
        }

        /// <summary>
        /// Apply custom difficulties, the used object is stored at DifficultyRules.DefaultDifficulties[4], the 5th object of the array
        /// </summary>
        public void ApplyCustomDifficultySettings()
        {
            // A fresh rules object is built on every call from the integer settings cast to their
            // enums. SetState copies an entry from this table when a track load starts, so a
            // change affects the next load, not the running track.
            DifficultyRules customDifficulty = new DifficultyRules();
            
            customDifficulty.InputMethod = (InputMethod)Settings.CustomDifficultyInputMode;
            customDifficulty.InputTimingWindow = (InputTimingWindow)Settings.CustomDifficultyInputTimingWindow;
            customDifficulty.TempoAdjustments = (TempoAdjustments)Settings.CustomDifficultyTempoAdjustments;
            customDifficulty.EnergyPeaksAdjustments = (EnergyPeaksAdjustments)Settings.CustomDifficultyEnergyPeaksAdjustments;
            customDifficulty.MovementSpeed = (MovementSpeed)Settings.CustomDifficultyMovementSpeed;
            customDifficulty.RespawnGracePeriod = (RespawnGracePeriod)Settings.CustomDifficultyRespawnGracePeriod;

            
            DifficultyRules.DefaultDifficulties[4] = customDifficulty;
        }

        /// <summary>
        /// Touches layers 1 to 16 inclusive; layer 0 is left as it is.
        /// </summary>
        public void SetAllLayersVisibleState(bool visible)
        {
            for (int i = 1; i <= 16; i++)
            {
                DrawingManager.SetLayerVisibility(i, visible);
            }
        }

        #endregion

        #region APPLY COLOR PALETTE

        /// <summary>
        /// Looks up the saved palette by name; a negative ID, meaning not found, selects palette 0
        /// before applying.
        /// </summary>
        public void ApplyColorPalette()
        {
            CurrentColorPaletteID = Instance.ModsManager.ColorPalettesManager.GetColorPaletteID(Instance.Settings.ColorPalette);

            if (CurrentColorPaletteID < 0)
            {
                CurrentColorPaletteID = 0;
            }

            Instance.ApplyCustomColorPalette(CurrentColorPaletteID);
        }

        /// <summary>
        /// Copies one palette into the track, the Obstacle color fields and the interface colors;
        /// an out-of-range ID also falls back to 0. The palette needs at least four obstacle
        /// colors, and the track's intensity array must be at least as long as the palette's.
        /// </summary>
        public void ApplyCustomColorPalette(int paletteID)
        {
            if (paletteID < 0 || paletteID >= Instance.ModsManager.ColorPalettesManager.ColorPalettes.Count)
            {
                paletteID = 0;
            }

            CustomColorPaletteData palette = Instance.ModsManager.ColorPalettesManager.ColorPalettes[paletteID];

            Track.ObstacleColors[0] = palette.ObstacleColors[0];
            Track.ObstacleColors[1] = palette.ObstacleColors[1];
            Track.ObstacleColors[2] = palette.ObstacleColors[2];
            Track.ObstacleColors[3] = palette.ObstacleColors[3];

            for (int i = 0; i < palette.IntensityColors.Length; i++)
            {
                Track.IntensityColors[i] = palette.IntensityColors[i];
            }

            Track.ObstacleDirectionColor = palette.ObstacleDirectionColor;

            Track.GroundColor = palette.GroundColor;

            Obstacle.OUTLINE_COLOR = palette.OutlineColor;
            Obstacle.ACTIVE_COLOR = palette.ObstacleActivedColor;
            Obstacle.FAIL_COLOR = palette.ObstacleFailedColor;
            Obstacle.FAIL_GRACE_COLOR = palette.ObstacleGraceColor;

            InterfaceBackgroundColor = palette.InterfaceBackgroundColor;
            InterfaceTextColor = palette.InterfaceTextColor;
            InterfaceSpecialTextColor = palette.InterfaceSpecialTextColor;
            InterfaceMenuBackgroundColor = palette.InterfaceMenuBackgroundColor;

            Utils.SetComposityEntityColor(Track.HUDEntity, palette.HUDColor);
            Track.ScoreMultSprite.Tint = palette.HUDColor;
            // Each of the five heart entities is tinted with the HUD color first, then its
            // sub-item keyed "15" gets the special text color; swapping the two steps would leave
            // that item in the HUD color.
            for (int i = 0; i < 5; i++)
            {
                Utils.SetComposityEntityColor(Track.IndividualHeartsEntities[i], palette.HUDColor);
                ((Sprite)Track.IndividualHeartsEntities[i].SceneItemBank["15"]).Tint = palette.InterfaceSpecialTextColor;
            }
            // The shared interface background particles follow the palette's text color.
            Utils.SetParticleEffectColor(Instance.SceneDirector.InterfaceBackgroundParticles, palette.InterfaceTextColor);
            
            Utils.SetComposityEntityColor(Track.TagInfoEntity, palette.HUDColor);
        }

        #endregion

        #region LOAD & INIT

        /// <summary>
        /// Stores the selected adapter's description and sets IsIntegratedGPU when it contains one
        /// fixed substring. It then logs every adapter and sets IsDedicatedGPUAvailable when any
        /// description contains either of two other substrings, keeping the last such adapter in
        /// Program.OptionalGPUAdapter. With no adapter it assumes a dedicated GPU and no integrated
        /// one, so no dual-GPU warning follows.
        /// </summary>
        private void DetectGraphicsAdapter()
        {
            bool enableAdapterDetection = true;

            if (enableAdapterDetection && GraphicsDevice.Adapter != null)
            {
                Program.GPUAdapter = GraphicsDevice.Adapter.Description;

                if (GraphicsDevice.Adapter.Description.ToLowerInvariant().Contains("intel"))
                {
                    IsIntegratedGPU = true;
                }

                System.Console.WriteLine("_____________________________");
                System.Console.WriteLine("Selected GraphicsDevice Adapter: \"{0}\" (\"{1}\")", GraphicsDevice.Adapter.Description, GraphicsDevice.Adapter.DeviceName);
                System.Console.WriteLine("List of all available adapters:");
                foreach (GraphicsAdapter adapter in GraphicsAdapter.Adapters)
                {
                    System.Console.WriteLine("- Adapter: \"{0}\" (\"{1}\")", adapter.Description, adapter.DeviceName);

                    string desc = adapter.Description.ToLowerInvariant();

                    if (desc.Contains("ati") || desc.Contains("nvidia"))
                    {
                        IsDedicatedGPUAvailable = true;
                        Program.OptionalGPUAdapter = adapter.Description;
                    }
                }
                System.Console.WriteLine("_____________________________" + Environment.NewLine);
            }
            else
            {
                IsDedicatedGPUAvailable = true;
                IsIntegratedGPU = false;
            }
        }

        /// <summary>
        /// Runs from inside base.Initialize, so adapter detection finishes before Initialize passes
        /// IsIntegratedGPU to ApplyAdapterSpecificValues.
        /// </summary>
        protected override void LoadContent()
        {
            base.LoadContent();

            // Set before InitMelodyReactor checks it, so the Linux-only device buffer option stays
            // off on this path.
            Program.Platform = "Windows";
            DetectGraphicsAdapter();

            Window.Title = WindowTitlePrefix;

            // Fonts always need a little 'spacing' for kerning
            SceneManager.GlobalDataHolder.GetFont("HudNumbersFont").Font.Spacing = 1;
            SceneManager.GlobalDataHolder.GetFont("SmallFont").Font.Spacing = 1;
            SceneManager.GlobalDataHolder.GetFont("NormalFont").Font.Spacing = 2;
            SceneManager.GlobalDataHolder.GetFont("BigFont").Font.Spacing = 3;

            GUIMenu.BackButtonSpriteMaterials[0] = SceneManager.GlobalDataHolder.GetMaterial("GUIButtonEsc");
            GUIMenu.BackButtonSpriteMaterials[1] = SceneManager.GlobalDataHolder.GetMaterial("GUIButtonBack");

            // Load UI SFX
            UISFXManager.LoadContent();

            MRenderTargetsManager.LoadContent(graphics.GraphicsDevice);


            // ModsManager exists from here on; ApplyColorPalette and the LoadingGame branch of
            // Update rely on it.
            ModsManager = new ModsManager();

            // These layers get zero parallax and ignore the camera, so what they draw stays fixed
            // on screen while the camera moves.
            SetFixedCameraLayer(1);
            SetFixedCameraLayer(2);
            SetFixedCameraLayer(3);
            SetFixedCameraLayer(12);
            SetFixedCameraLayer(13);
            SetFixedCameraLayer(14);
            SetFixedCameraLayer(15);
            SetFixedCameraLayer(16);

            DrawingManager.IgnoreClearBeforeRendering = false;
            DrawingManager.EnableResolutionIndependence = true;

            // Every layer draw is reported to OnBeforeLayerDrawing, which passes it on to the
            // track only during gameplay or on the resume scene.
            DrawingManager.BeforeLayerDrawing += OnBeforeLayerDrawing;

            SceneDirector.LoadBaseInterfaceScene("Content/Scenes/InterfaceBackground.icescene");
        }

        /// <summary>
        /// Order matters: InitDragDropHandler must come before ApplyVideoSettings, which may call
        /// RefreshDragDropHandler, and InitMelodyReactor before ApplyAudioSettings, which does
        /// nothing without an audio engine.
        /// </summary>
        protected override void Initialize()
        {
            base.Initialize();

            // Adapter-based defaults apply only when no settings file was loaded, so saved choices
            // are kept.
            if (!Settings.WasLoadedFromFile)
            {
                Settings.ApplyAdapterSpecificValues(IsIntegratedGPU);
            }

            // Init drag and drop handler
            InitDragDropHandler();

            // Init melodyreactor
            InitMelodyReactor();

            ApplyGeneralSettings();
            ApplyPerformancesSettings();
            ApplyControlSettings();
            ApplyVideoSettings();
            ApplyAudioSettings();
            ApplyCustomDifficultySettings();
        }


        /// <summary>
        /// Creates the audio engine, configures the reactor, and routes the engine's analysis and
        /// status events to the handlers that forward to TrackLoadRenderer.
        /// </summary>
        private void InitMelodyReactor()
        {
            // BASS AUDIO
            MelodyReactor.RealTimeFFTBandsPerOctave = 3;
            IntPtr windowHandle = Window.Handle;

            global::MelodyReactor.AudioEngines.BassAudioEngine.USE_CONFIG_DEVICE_BUFFER = (Program.Platform == "Linux");

            global::MelodyReactor.AudioEngine audioEngine = new global::MelodyReactor.AudioEngines.BassAudioEngine(IntPtr.Zero);
            MelodyReactor.Initialize(audioEngine);

            // Turned on here, then overwritten from Settings.EnableBackgroundVisualization by
            // ApplyPerformancesSettings later in Initialize.
            MelodyReactor.EnableRealTimeFrequencyData = true;

            MelodyReactor.CacheMusicSamples = false;
            
            MelodyReactor.UseSoftwareSampling = CLIOptions.UseSoftwareAudioSampling;

            // Events
            MelodyReactor.AudioEngine.MusicAnalyzed += OnMusicFileAnalyzed;
            MelodyReactor.AudioEngine.StatusChanged += OnMusicLoadingStatusChanged;
        }

        /// <summary>
        /// Stops vibration on all four player indices, pauses any live stream and shuts down the
        /// Steam API before the base exit handling.
        /// </summary>
        protected override void OnExiting(Object sender, EventArgs args)
        {
            // Make sure to stop force feedback before exiting at least
            for (int i = 0; i < 4; i++)
            {
                GamePad.SetVibration((PlayerIndex)i, 0f, 0f);
            }

            // Stop any audio
            if (MelodyReactor != null && MelodyReactor.AudioEngine != null)
            {
                MelodyReactor.AudioEngine.PauseLiveStream();
            }

            // Shutdown steam API
            SteamAPI.Shutdown();

            base.OnExiting(sender, args);
        }

        #endregion

        #region CONTENT LOADING

        /// <summary>
        /// Loads the track scene, the player character, default mod data and every menu scene. With
        /// Program.UseAsyncLoading it runs on analysisThread, and the main thread only learns it
        /// has finished through contentLoadingCompleted, which is therefore set as the very last
        /// step.
        /// </summary>
        void LoadGlobalTrackContent()
        {
            TrackLoadRenderer = new TrackLoadRenderer();

            Material pixelBlack = SceneManager.GlobalDataHolder.GetMaterial("PixelTransparent");
            pixelBlack.IgnoreDrawRequest = true;

            // Track
            SceneDirector.LoadScene(GameScene.Track, "Content/Scenes/Track.icescene");
            // Index 1 of SceneDirector.Scenes is taken as the track scene loaded on the line
            // above.
            TrackScene = SceneDirector.Scenes[1];
            Track.LoadContent(GraphicsDevice);

            // Track loading status update handler (only initialized once and will be used for each track)
            TrackGenerator.LoadingStatusChanged += OnTrackLoadingStatusChanged;

            // load some mods
            ModsManager.LoadDefaultData();

            // Init contents
            CompositeEntity melodyEntity = TrackScene.CreateCopy<CompositeEntity>("Melody");
            // The Melody component is attached to a copy of the scene's "Melody" entity and read
            // back, and the entity is then registered with the scene.
            melodyEntity.AddComponent(new Melody());
            Melody = melodyEntity.GetComponent<Melody>();

            Melody.LoadDynamicHairTexture();
            TrackScene.RegisterSceneItemNow(melodyEntity);
            Melody.SelectHairSprites(Settings.EnableHairsSimulation);

            // Debug text
            DebugTextItem = TrackScene.GetSceneItem<TextItem>("DebugText");
            DebugTextItem.Text = "";
            DebugTextItem.Opacity = 255;
            DebugTextItem.Position = new Vector2(10f, 672f);
            DebugTextItem.Opacity = 0;
            // The debug text ends hidden and fully transparent.
            DebugTextItem.Visible = false;

            // Now load the menu scenes
            LoadMenuScenes();


            contentLoadingCompleted = true;
        }

        /// <summary>
        /// Each menu scene gets its controlling component; the author splash scene has none,
        /// because its timing and input are handled in Update's AuthorSplashScreen branch.
        /// </summary>
        void LoadMenuScenes()
        {
            // ==== SCENES ===
            SceneDirector.LoadScene(GameScene.MainMenu, "Content/Scenes/MainMenu.icescene").RegisterComponent(new MainMenuComponent());
            SceneDirector.LoadScene(GameScene.Options, "Content/Scenes/Options.icescene").RegisterComponent(new OptionsMenuComponent());
            SceneDirector.LoadScene(GameScene.Credits, "Content/Scenes/Credits.icescene").RegisterComponent(new CreditsMenuComponent());
            SceneDirector.LoadScene(GameScene.MusicSelection, "Content/Scenes/MusicSelection.icescene").RegisterComponent(new MusicSelectionMenuComponent());
            SceneDirector.LoadScene(GameScene.TrackPause, "Content/Scenes/TrackPauseMenu.icescene").RegisterComponent(new PauseMenuComponent());
            SceneDirector.LoadScene(GameScene.TrackResume, "Content/Scenes/TrackResume.icescene").RegisterComponent(new TrackResumeComponent());
            SceneDirector.LoadScene(GameScene.TrackEndStats, "Content/Scenes/TrackEndStats.icescene").RegisterComponent(new TrackEndStatsComponent());
            SceneDirector.LoadScene(GameScene.AuthorSplashScreen, "Content/Scenes/SplashAuthor.icescene");
            SceneDirector.LoadScene(GameScene.SkinSelection, "Content/Scenes/SkinSelection.icescene").RegisterComponent(new SkinsSelectionMenuComponent());
            SceneDirector.LoadScene(GameScene.CustomDifficulty, "Content/Scenes/CustomDifficulty.icescene").RegisterComponent(new CustomDifficultyComponent());
            SceneDirector.LoadScene(GameScene.LowFPS, "Content/Scenes/LowFPS.icescene").RegisterComponent(new LowFPSMenuComponent());
            SceneDirector.LoadScene(GameScene.DualGPUWarning, "Content/Scenes/DualGPU.icescene").RegisterComponent(new DualGPUMenuComponent());
            SceneDirector.LoadScene(GameScene.LatencyCalibration, "Content/Scenes/Calibration.icescene").RegisterComponent(new CalibrationMenuComponent());
            SceneDirector.LoadScene(GameScene.ModLoading, "Content/Scenes/LoadingMods.icescene").RegisterComponent(new ModLoadingComponent());
            SceneDirector.LoadScene(GameScene.ModUpload, "Content/Scenes/ModUpload.icescene").RegisterComponent(new ModUploadComponent());
        }

        /// <summary>
        /// Zero parallax plus ignoring the camera pins a layer to screen space.
        /// </summary>
        private void SetFixedCameraLayer(int layer)
        {
            DrawingManager.SetLayerParallax(layer, new Vector3(0, 0, 0));
            DrawingManager.SetLayerIgnoreCamera(layer, true);
        }

        /// <summary>
        /// Builds the title from the prefix, difficulty, selected input device, a playback sample
        /// rate shown only when it is not 44100, tempo rounded to two decimals, and the lower-cased
        /// confidence label with its rounded percentage, giving for example "... Track Info: Medium
        /// - Keyboard -  48000hz 128.46 BPM (confidence: medium 87%)".
        /// </summary>
        public void SetWindowTitleWithTrackInfo()
        {
            MusicData data = MelodyReactor.AudioEngine.MusicData;

            Window.Title =  
                            Instance.WindowTitlePrefix 
                            + "    ||    Track Info: "
                            + Track.Difficulty 
                            + " - " 
                            + Track.VirtualPad.SelectedInputDevice
                            + " - "
                            + (data.MusicInfo.SampleRatePlayback != 44100 ? " " + data.MusicInfo.SampleRatePlayback + "hz " : "")
                            + Math.Round(Track.DisplayTempo, 2)
                            + " BPM (confidence: "
                            + ((BPMStability)Track.DisplayTempoConfidenceID).ToString().ToLower()
                            + " "
                            + Math.Round(data.MusicInfo.BPMConfidence, 0)
                            + "%)";
        }

        #endregion

        #region DRAG AND DROP


        /// <summary>
        /// The handler is bound to the window handle at start-up; RefreshDragDropHandler rebinds it
        /// after window mode changes.
        /// </summary>
        private void InitDragDropHandler()
        {
            dragDropHandler = new DragDropHandler(Window.Handle);
            dragDropHandler.FileDragged += OnFileDrag;
        }

        private void RefreshDragDropHandler()
        {
            dragDropHandler.RefreshStatus(Window.Handle);
        }

        #endregion

        #region FILE LOADING & PLAYLIST MANAGEMENT

        /// <summary>
        /// Clearing the list and nulling the index makes IsInPlaylistMode and
        /// IsPlayingLastSongInPlaylist return false.
        /// </summary>
        public void ResetPlaylist()
        {
            PlaylistMusicFilenames.Clear();
            CurrentPlaylistMusicIndex = null;
        }

        /// <summary>
        /// Advances to the next playlist file and requests a reload by setting MusicFilename,
        /// FileDragged and the resource-freeing flag. It returns false with fewer than two files or
        /// on the last entry, and a null index counts as 0. Example: with three files, index 1
        /// moves to 2 and returns true; at index 2 it returns false.
        /// </summary>
        public bool PlayNextInPlaylist()
        {
            if (Instance.PlaylistMusicFilenames.Count > 1)
            {
                if (Instance.CurrentPlaylistMusicIndex == null)
                {
                    Instance.CurrentPlaylistMusicIndex = 0;
                }

                if (Instance.CurrentPlaylistMusicIndex < Instance.PlaylistMusicFilenames.Count - 1)
                {
                    Instance.CurrentPlaylistMusicIndex++;
                    Instance.ForceMusicFreeResourcesBeforeAnalysis = true;
                    Instance.MusicFilename = Instance.PlaylistMusicFilenames[Instance.CurrentPlaylistMusicIndex.Value];
                    Instance.FileDragged = true;

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only records the drop: the first file is loaded next, and more than one file also
        /// becomes a playlist starting at index 0. A single file clears any previous playlist. The
        /// load itself starts in Update once FileDragged is seen.
        /// </summary>
        void OnFileDrag(object sender, EventArgs eventArgs)
        {
            List<string> files = dragDropHandler.Filenames;

            if (files.Count > 0)
            {
                ResetPlaylist();

                Console.WriteLine(Environment.NewLine + "Dragged file: \"" + files[0] + "\"");

                MusicFilename = files[0];

                if (files.Count > 1)
                {
                    // The List constructor copies the handler's list, so later changes to
                    // dragDropHandler.Filenames do not alter the playlist.
                    PlaylistMusicFilenames = new List<string>(files);
                    CurrentPlaylistMusicIndex = 0;
                }

                ForceMusicFreeResourcesBeforeAnalysis = true;
                FileDragged = true;
            }
        }

        /// <summary>
        /// Analysis events can arrive before TrackLoadRenderer is created, so it is checked for
        /// null first.
        /// </summary>
        private void OnMusicFileAnalyzed(object sender, EventArgs e)
        {
            if (TrackLoadRenderer != null)
            {
                TrackLoadRenderer.OnMusicAnalyzed();
            }
        }

        private void OnMusicLoadingStatusChanged(object sender, EventArgs e)
        {
            TrackLoadRenderer.OnMusicLoadingStatusChanged(sender, e);
        }

        private void OnTrackLoadingStatusChanged(object sender, EventArgs e)
        {
            TrackLoadRenderer.OnTrackLoadingStatusChanged(sender, e);
        }
        #endregion

        #region GAME STATE

        /// <summary>
        /// Writes IsUsingGamePad only when the value changes.
        /// </summary>
        public void SetInputDevice(bool isUsingGamePad)
        {
            if (IsUsingGamePad != isUsingGamePad)
            {
                IsUsingGamePad = isUsingGamePad;
            }
        }

        /// <summary>
        /// Runs a state's entry work only when overrideStateWithoutAction is false and the state
        /// actually changes; otherwise it logs and simply assigns the state. Entry actions run
        /// before the assignment after the switch, so a case can still read the state being left.
        /// </summary>
        public void SetState(GameState gameState, bool overrideStateWithoutAction = false)
        {
            if (!overrideStateWithoutAction && this.GameState != gameState)
            {
                switch (gameState)
                {
                    case GameState.LoadingGame:

                        // Assigned before the load starts, in addition to the assignment after the
                        // switch.
                        this.GameState = gameState;

                        // Load game content in an asynchronous thread (must unload at game exit)
                        contentLoadingCompleted = false;

                        // With Program.UseAsyncLoading the content load goes to analysisThread and
                        // Update waits for contentLoadingCompleted; otherwise it blocks here and
                        // the flag is already set when Update first checks it.
                        if (Program.UseAsyncLoading)
                        {
                            analysisThread = new System.Threading.Thread(LoadGlobalTrackContent);
                            analysisThread.Start();
                        }
                        else
                        {
                            LoadGlobalTrackContent();
                        }

                        break;

                    case GameState.LoadingTrack:

                        // Stop/reset any pending task
                        if (analysisThread != null && analysisThread.IsAlive)
                        {
                            // Join blocks the calling thread until the previous load or analysis
                            // finishes, so it neither sets trackAnalysisCompleted after the reset
                            // below nor reads the audio that is unloaded below.
                            analysisThread.Join();
                        }

                        // When qqqDisableLoading skipped the loading scene, global track content
                        // is loaded here, synchronously, on the first track load.
                        if (qqqDisableLoading && TrackScene == null)
                        {
                            LoadGlobalTrackContent();
                        }

                        // The track scene stays disabled while the new track loads.
                        TrackScene.Enabled = false;

                        // Cleared after the join and before the new worker starts, so a true left
                        // by the previous load cannot be mistaken for this one.
                        trackAnalysisCompleted = false;

                        // Unload previous song and init new song as soon as possible
                        if (MelodyReactor.AudioEngine.MusicData != null)
                        {
                            MelodyReactor.AudioEngine.UnloadLiveStream();
                        }
                            
                        // Now reset the state
                        TrackLoadRenderer.ResetState();
                        // The loading screen is reset and given the file name and the title
                        // without extension before any audio work starts.
                        TrackLoadRenderer.SetCurrentLoadingStatusText("Opening file \"" + Path.GetFileName(MusicFilename) + "\"");
                        TrackLoadRenderer.SetSongTitle(Path.GetFileNameWithoutExtension(MusicFilename));

                        // when 'dragging' a new file this will unload some internal audio resources
                        if (ForceMusicFreeResourcesBeforeAnalysis)
                        {
                            ForceMusicFreeResourcesBeforeAnalysis = false;
                            MelodyReactor.AudioEngine.FreeMusicFile();
                        }

                        MelodyReactor.AudioEngine.SetMusicFile(MusicFilename);

                        // Set difficulty rules
                        CurrentDifficultyRules = DifficultyRules.DefaultDifficulties[(int)CurrentDifficulty];
                        
                        // Check if a cached version of the track data is available
                        string musicFilenameInvariant = Path.GetFileName(MusicFilename);
                        // The rules were chosen first because both header IDs are derived from
                        // them. For a tempo header H and "C:\Music\song.mp3", the tempo cache path
                        // is TracksCache\H_song.mp3.track under LocalFilesDirectory.
                        string headerTempo = Track.GetDifficultyRulesHeaderID(SyncMethod.Tempo, CurrentDifficultyRules);
                        string headerEnergyPeaks = Track.GetDifficultyRulesHeaderID(SyncMethod.EnergyPeaks, CurrentDifficultyRules);
                        string tempoFolder = Path.Combine(Instance.LocalFilesDirectory, TRACK_CACHE_FOLDER_NAME);
                        string tempoTrackCachedFile = Path.Combine(tempoFolder, headerTempo + "_" + musicFilenameInvariant + TRACK_CACHE_EXTENSION);
                        string peaksTrackCachedFile = Path.Combine(tempoFolder, headerEnergyPeaks + "_" + musicFilenameInvariant + TRACK_CACHE_EXTENSION);
                        // Source priority is bundled data, then a tempo cache file, then an
                        // energy-peaks cache file; the chosen path and sync method stay in fields
                        // for the worker thread.
                        bool useBundledData = false;
                        cacheFileFullPath = null;
                        cacheSyncMethod = SyncMethod.EnergyPeaks;

                        // Use bundled data if found
                        if (BundledTracks.IsTrackBundled(musicFilenameInvariant))
                        {
                            useBundledData = true;
                            cacheSyncMethod = SyncMethod.Tempo;
                        }
                        // Otherwise check if cached data is available
                        else if (File.Exists(tempoTrackCachedFile))
                        {
                            cacheFileFullPath = tempoTrackCachedFile;
                            cacheSyncMethod = SyncMethod.Tempo;
                        }
                        else if (File.Exists(peaksTrackCachedFile))
                        {
                            cacheFileFullPath = peaksTrackCachedFile;
                            cacheSyncMethod = SyncMethod.EnergyPeaks;
                        }

                        // Cleared so that a failed load leaves it null, which Update reports as an
                        // error.
                        NewTrack = null;

                        MusicData data = MelodyReactor.AudioEngine.MusicData;
                        // In-memory reuse needs music data for this exact full path that is
                        // already fully analysed, and never applies to bundled tracks.
                        bool canUseExistingMusicData = !useBundledData && data != null && data.MusicInfo != null && data.MusicInfo.FileFullPath == MusicFilename && data.IsFullyAnalyzed;

                        // Loader choice: bundled data, then in-memory data, then the cache file
                        // (only when CacheTrackData is on), then analysis alone if the engine is
                        // ready to analyse, else initialisation plus analysis. The cache and
                        // bundled loaders fall back to initialisation plus analysis themselves.
                        if (useBundledData)
                        {
                            // Good!
                            Console.WriteLine("[loading] Loading from bundled cache");
                            analysisThread = new System.Threading.Thread(AsyncLoadTrackFromBundledCacheData);
                        }
                        else if (canUseExistingMusicData)
                        {
                            // Good!
                            Console.WriteLine("[loading] Loading from memory");
                            analysisThread = new System.Threading.Thread(AsyncLoadTrackFromMusicDataMemory);
                        }
                        else if (cacheFileFullPath != null && Instance.Settings.CacheTrackData)
                        {
                            // Good! (with data from cache)
                            Console.WriteLine("[loading] Loading from cache");
                            analysisThread = new System.Threading.Thread(AsyncLoadTrackFromCache);
                        }
                        else if (MelodyReactor.AudioEngine.IsReadyToAnalyze())
                        {
                            // Okay but with full music data analysis
                            Console.WriteLine("[loading] Loading from audio data");
                            analysisThread = new System.Threading.Thread(AsyncAnalyzeAndLoadTrack);
                        }
                        else
                        {
                            Console.WriteLine("[loading] Loading from audio data + init");
                            analysisThread = new System.Threading.Thread(AsyncInitAnalyzeAndLoadTrack);
                        }


                        // Each branch above assigns analysisThread, so exactly one loader starts
                        // per track load.
                        analysisThread.Start();

                        break;

                    case GameState.TrackLoadedWaitingForInput:
                        // Only tracks that loaded successfully reach this state, so only they join
                        // the recent list.
                        AddRecentFile(MusicFilename);
                        TrackLoadRenderer.OnReadyToPlay();
                        break;

                    case GameState.MainMenu:
                        PlayMainMenuMusic();
                        break;

                    case GameState.Gameplay:
                        // Reads the state being left: the live stream resumes only when coming
                        // back from TrackPause or LowFPS.
                        if (this.GameState == GameState.TrackPause || this.GameState == GameState.LowFPS)
                        {
                            Track.ResumeLiveStream();
                        }
                        break;
                }

                this.GameState = gameState;
            }
            else
            {
                System.Console.WriteLine("Trying to set state " + gameState + " but the current state is " + this.GameState);
                this.GameState = gameState;
            }
        }

        /// <summary>
        /// Maps each activated scene to its GameState through SetState; scenes without a case, such
        /// as TrackResume, only log and leave the state unchanged.
        /// </summary>
        public void OnSceneActivated(GameScene scene, GameScene oldScene)
        {
            switch (scene)
            {
                case GameScene.GameLoading:
                    SetState(MelodyEscape.GameState.LoadingGame);
                    break;

                case GameScene.Track:
                    SetState(MelodyEscape.GameState.Gameplay);
                    break;

                case GameScene.TrackLoading:
                    // After the renderer is activated, an existing loading error sends the game to
                    // TrackLoadError and no load is started.
                    TrackLoadRenderer.Activate();
                   

                    if (TrackLoadRenderer.LoadingError)
                    {
                        SetState(MelodyEscape.GameState.TrackLoadError);
                    }
                    else
                    {
                        SetState(MelodyEscape.GameState.LoadingTrack);
                    }


                     break;

                case GameScene.MainMenu:
                    SetState(MelodyEscape.GameState.MainMenu);
                    break;

                case GameScene.Options:
                    // Options opened from the main menu and from anywhere else are kept as two
                    // states, chosen from the current state.
                    if (this.GameState == GameState.MainMenu)
                    {
                        SetState(MelodyEscape.GameState.MainMenuOptions);
                    }
                    else
                    {
                        SetState(MelodyEscape.GameState.InGameOptions);
                    }
                    break;

                case GameScene.Credits:
                    SetState(MelodyEscape.GameState.Credits);
                    break;

                case GameScene.MusicSelection:
                    SetState(MelodyEscape.GameState.MusicSelection);
                    break;

                case GameScene.TrackPause:
                    SetState(MelodyEscape.GameState.TrackPause);
                    break;

                case GameScene.TrackEndStats:
                    SetState(MelodyEscape.GameState.TrackEndStats);
                    break;

                case GameScene.AuthorSplashScreen:
                    SetState(MelodyEscape.GameState.AuthorSplashScreen);
                    break;

                case GameScene.SkinSelection:
                    SetState(MelodyEscape.GameState.SkinSelection);
                    break;

                case GameScene.CustomDifficulty:
                    SetState(MelodyEscape.GameState.CustomDifficultySelection);
                    break;

                case GameScene.ModLoading:
                    SetState(MelodyEscape.GameState.ModLoading);
                    break;

                case GameScene.ModUpload:
                    SetState(MelodyEscape.GameState.ModUpload);
                    break;
                    
                case GameScene.LowFPS:
                    SetState(MelodyEscape.GameState.LowFPS);
                    break;

                case GameScene.DualGPUWarning:
                    SetState(MelodyEscape.GameState.DualGPUWarning);
                    break;
                    
                case GameScene.LatencyCalibration:
                    SetState(MelodyEscape.GameState.LatencyCalibration);
                    break;

                default:
                    System.Console.WriteLine(" --- NO GAMESTATE ASSOCIATED WITH SCENE {0} ---", scene);
                    break;
            }
        }

        /// <summary>
        /// Frees the engine's current music file, sets MusicFilename and returns the result of
        /// InitMusicFile; freeing first makes the file be opened again.
        /// </summary>
        public bool InitializeMusicFileData()
        {
            // Make sure the latest version is used
            MelodyReactor.AudioEngine.FreeMusicFile();

            MelodyReactor.AudioEngine.SetMusicFile(MusicFilename);

            // Get some music data (will also analyze the song)
            bool result = MelodyReactor.AudioEngine.InitMusicFile(true);

            return result;
        }

        /// <summary>
        /// Loads the track from cacheFileFullPath on the loading thread, initialising the music
        /// file first if the engine is not ready. If initialisation or cache parsing fails it falls
        /// back to AsyncInitAnalyzeAndLoadTrack, which sets trackAnalysisCompleted itself.
        /// </summary>
        void AsyncLoadTrackFromCache()
        {
            Track track = null;

            if (cacheFileFullPath != null)
            {
                bool initOkay = true;

                // Init music file first if not done already
                if (!MelodyReactor.AudioEngine.IsReadyToAnalyze())
                {
                    bool result = MelodyReactor.AudioEngine.InitMusicFile(true);

                    if (!result)
                    {
                        initOkay = false;
                    }
                }

                
                if (initOkay)
                {
                    Console.WriteLine("Found cache version using sync method: " + cacheSyncMethod + " (difficulty: " + CurrentDifficulty + "): \"" + Path.GetFileName(cacheFileFullPath) + "\"");
                    track = LoadTrackFromCache(cacheSyncMethod, cacheFileFullPath);
                }
            }

            if (track != null)
            {
                NewTrack = track;
                trackAnalysisCompleted = true;
            }
            else
            {
                Console.WriteLine("[loading] Loading from audio data as load from cache failed");
                AsyncInitAnalyzeAndLoadTrack();
            }
        }


        /// <summary>
        /// Same flow as AsyncLoadTrackFromCache, but the data comes from the bundled entry for the
        /// music file name, and cacheSyncMethod is Tempo on this path.
        /// </summary>
        void AsyncLoadTrackFromBundledCacheData()
        {
            Track track = null;

            bool initOkay = true;

            // Init music file first if not done already
            if (!MelodyReactor.AudioEngine.IsReadyToAnalyze())
            {
                bool result = MelodyReactor.AudioEngine.InitMusicFile(true);

                if (!result)
                {
                    initOkay = false;
                }
            }

            if (initOkay)
            {
                Console.WriteLine("[bundled cache] Found bundled cache data");
                track = LoadTrackFromBundledData(cacheSyncMethod, Path.GetFileName(MusicFilename));
            }


            if (track != null)
            {
                NewTrack = track;
                trackAnalysisCompleted = true;
            }
            else
            {
                Console.WriteLine("[loading] Loading from audio data as load from bundled data failed!");
                AsyncInitAnalyzeAndLoadTrack();
            }
        }

        /// <summary>
        /// Reuses music data analysed earlier: a BPMStability of Medium or above selects the Tempo
        /// sync method, anything lower EnergyPeaks.
        /// </summary>
        void AsyncLoadTrackFromMusicDataMemory()
        {
            SyncMethod sync = (SyncMethod)(MelodyReactor.AudioEngine.MusicData.BPMStability >= BPMStability.Medium ? SyncMethod.Tempo : SyncMethod.EnergyPeaks);
            NewTrack = LoadTrack(sync);
            trackAnalysisCompleted = true;
        }

        /// <summary>
        /// Analyses a file the engine has already initialised; on failure NewTrack stays null, and
        /// trackAnalysisCompleted is set either way so Update can show the error.
        /// </summary>
        void AsyncAnalyzeAndLoadTrack()
        {
            bool result = MelodyReactor.AudioEngine.AnalyzeMusicFile();

            if (result)
            {
                // CBR is used if the tempo stability analysis is at least Medium, otherwise dynamic sync track generation must be used
                SyncMethod sync = (SyncMethod)(MelodyReactor.AudioEngine.MusicData.BPMStability >= BPMStability.Medium ? SyncMethod.Tempo : SyncMethod.EnergyPeaks);
                NewTrack = LoadTrack(sync);
            }

            trackAnalysisCompleted = true;
        }


        /// <summary>
        /// Initialises and analyses the file on the loading thread; analysis is not attempted when
        /// initialisation fails.
        /// </summary>
        void AsyncInitAnalyzeAndLoadTrack()
        {
            bool initOkay = MelodyReactor.AudioEngine.InitMusicFile(true);
            // If init or analysis fails, NewTrack stays null and Update shows the engine's last
            // error.
            if (initOkay && MelodyReactor.AudioEngine.AnalyzeMusicFile())
            {
                // CBR is used if the tempo stability analysis is at least Medium, otherwise dynamic sync track generation must be used
                SyncMethod sync = (SyncMethod)(MelodyReactor.AudioEngine.MusicData.BPMStability >= BPMStability.Medium ? SyncMethod.Tempo : SyncMethod.EnergyPeaks);
                NewTrack = LoadTrack(sync);
            }

            trackAnalysisCompleted = true;
        }



        /// <summary>
        /// Builds a track from the engine's current music data with the current difficulty and
        /// rules, and generates it from the analysis.
        /// </summary>
        Track LoadTrack(SyncMethod syncMethod)
        {
            Track track = new Track(Melody, MelodyReactor, MelodyReactor.AudioEngine.MusicData, CurrentDifficulty, CurrentDifficultyRules, syncMethod);
            track.MusicFileName = track.MusicData.MusicInfo.FilenameWithoutExt;
            track.Generate();

            return track;
        }

        /// <summary>
        /// Same construction as LoadTrack, but generation is fed the cache file's lines. Read and
        /// generation errors are logged and return null, which makes the caller fall back to
        /// analysis; the Track constructor runs outside the try.
        /// </summary>
        Track LoadTrackFromCache(SyncMethod syncMethod, string cacheFilePath)
        {
            Track track = new Track(Melody, MelodyReactor, MelodyReactor.AudioEngine.MusicData, CurrentDifficulty, CurrentDifficultyRules, syncMethod);
            track.MusicFileName = track.MusicData.MusicInfo.FilenameWithoutExt;

            try
            {
                string[] trackData = File.ReadAllLines(cacheFilePath);
                track.Generate(trackData);

                return track;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[cache] Could not load cached version of track: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// The bundled entry is looked up by file name and its data picked by the rules' tempo
        /// adjustment as an integer; a missing entry throws inside the try and returns null.
        /// LoadedFromBundledCache is set before Generate runs.
        /// </summary>
        Track LoadTrackFromBundledData(SyncMethod syncMethod, string localName)
        {
            Track track = new Track(Melody, MelodyReactor, MelodyReactor.AudioEngine.MusicData, CurrentDifficulty, CurrentDifficultyRules, syncMethod);
            track.MusicFileName = track.MusicData.MusicInfo.FilenameWithoutExt;

            try
            {
                // Retrieve bundled cache data
                BundleTrackData bundledTrackData = BundledTracks.TracksData[localName];

                // Get the cached data
                int tempoAdjustment = (int)CurrentDifficultyRules.TempoAdjustments;
                string[] cacheData = bundledTrackData.GetCacheData(tempoAdjustment);
                
                // Generate the track using the cached data
                track.LoadedFromBundledCache = true;
                track.Generate(cacheData, true);

                return track;
            }
            catch (Exception ex)
            {
                Console.WriteLine("[cache] Could not load cached version of track: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Writes the track's export data under the name the LoadingTrack branch of SetState looks
        /// for: header from the track's own sync method and rules, underscore, file name,
        /// extension. The folder is created when missing, an identical existing file is left alone,
        /// and every error is only logged.
        /// </summary>
        public void ExportTrackToCache(Track track)
        {
            string tempoFolderFullPath = Path.Combine(LocalFilesDirectory, TRACK_CACHE_FOLDER_NAME);
            string localFilename = Track.GetDifficultyRulesHeaderID(track.SynchMethod, track.DifficultyRules) + "_" + Path.GetFileName(track.MusicData.MusicInfo.FileFullPath) + TRACK_CACHE_EXTENSION;
            string fileFullPath = Path.Combine(tempoFolderFullPath, localFilename);

            try
            {

                bool folderExists = Directory.Exists(tempoFolderFullPath);

                if (!folderExists)
                {
                    Console.WriteLine("[cache] Track Cache files directory \"{0}\" not found, creating it...", tempoFolderFullPath);
                    Directory.CreateDirectory(tempoFolderFullPath);
                    Console.WriteLine("[cache] Track Cache files directory \"{0}\" created.", tempoFolderFullPath);
                }

                string newContent = track.GetExportTrackData();

                if (File.Exists(fileFullPath))
                {
                    string oldContent = File.ReadAllText(fileFullPath);

                    if (oldContent != newContent)
                    {
                        Console.WriteLine("[cache] Track Cache DIFFERENCES, overwriting: " + localFilename);
                        File.WriteAllText(fileFullPath, newContent);
                    }
                    else
                    {
                        Console.WriteLine("[cache] Identical Cache Files, no action taken: " + localFilename);
                    }
                }
                else
                {
                    Console.WriteLine("[cache] Wrote track cache file: " + localFilename);
                    File.WriteAllText(fileFullPath, newContent);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("[cache] Could not write track cache file \"" + fileFullPath + "\": " + ex.Message);
            }
        }

        /// <summary>
        /// Called from Update in the FirstUpdate state. Normally it loads and shows the GameLoading
        /// scene, which OnSceneActivated turns into LoadingGame; with qqqDisableLoading it loads
        /// only the menu scenes and opens music selection.
        /// </summary>
        private void InitialLoading()
        {
            if (qqqDisableLoading)
            {
                LoadMenuScenes();
                SceneDirector.ShowScene(GameScene.MusicSelection, true);
            }
            else
            {
                SceneDirector.LoadScene(GameScene.GameLoading, "Content/Scenes/LoadingGame.icescene");
                SceneDirector.ShowScene(GameScene.GameLoading, true);
            }
        }
        #endregion

        #region FUNCTIONS


        /// <summary>
        /// True when Enter, Space or any of the eight configured movement and color keys is among
        /// the pressed keys; every other key, including Escape unless it is bound, is ignored.
        /// </summary>
        public bool IsAnyGameKeyboardKeyPressed()
        {
            Keys[] keys = InputCore.GetPressedKeys();

            foreach (Keys key in keys)
            {

                switch (key)
                {
                    // Common keys to trivialize during UI handling
                    case Keys.Enter:
                    case Keys.Space:

                        return true;

                    default:

                        if (key == Instance.Settings.KeyColorDown || key == Instance.Settings.KeyColorUp || key == Instance.Settings.KeyColorLeft || key == Instance.Settings.KeyColorRight
                        || key == Instance.Settings.KeyDown || key == Instance.Settings.KeyUp || key == Instance.Settings.KeyLeft || key == Instance.Settings.KeyRight)
                        {
                            return true;
                        }

                        break;
                }
            }

            return false;
        }

        /// <summary>
        /// The dual-GPU warning appears only when the active adapter was judged integrated, a
        /// dedicated one was also found, and the warning is not set to be ignored; otherwise the
        /// main menu opens.
        /// </summary>
        void OnSplashScreenEnd()
        {
            // Check for dual gpus
            bool forceDualGPUWarning = false;

            if (this.IsIntegratedGPU && this.IsDedicatedGPUAvailable)
            {
                forceDualGPUWarning = true;
            }

            if (forceDualGPUWarning && !Settings.IgnoreDualGPUWarning)
            {
                SceneDirector.ShowScene(GameScene.DualGPUWarning, false);
            }
            else
            {
                SceneDirector.ShowScene(GameScene.MainMenu, false);
            }
        }

        /// <summary>
        /// Plays entry 1 of BundledTracks.MusicFiles as menu music unless MainMenuMusicMode is 0 or
        /// a song is already playing; loading and playback follow only a successful init.
        /// </summary>
        public void PlayMainMenuMusic()
        {
            if (Settings.MainMenuMusicMode == 0)
            {
                return;
            }

            if (MelodyReactor.AudioEngine.MusicData != null 
                && MelodyReactor.AudioEngine.MusicData.MusicInfo != null 
                && MelodyReactor.AudioEngine.MusicData.MusicInfo.State == SongState.Playing) // do not override music when changing difficulty
            {
                return;
            }
            
            MelodyReactor.AudioEngine.FreeMusicFile();

            string musicFullPath = BundledTracks.MusicFiles[1];
            MelodyReactor.AudioEngine.SetMusicFile(musicFullPath);

            bool initOkay = MelodyReactor.AudioEngine.InitMusicFile(true);
            
            if (initOkay)
            {
                MelodyReactor.AudioEngine.LoadMusicFile(false);
                MelodyReactor.AudioEngine.PlayMusicFile();
            }
        }

        #endregion

        #region HANDLING METHODS

        /// <summary>
        /// Per-frame driver. The audio engine updates first or last, depending on the command line;
        /// between them the current GameState branch runs, then scene, drop, exit, full-screen,
        /// base engine, mouse-idle, post-gameplay, fixed-step and Steam callback work. base.Update
        /// must follow the state logic and precede Track.UpdatePostGameEngine.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (!CLIOptions.UseAudioUpdateAfterGame)
            {
                MelodyReactor.AudioEngine.Update(gameTime.ElapsedGameTime.TotalSeconds);
            }

            // Draw loading screen or error only
            if (GameState == MelodyEscape.GameState.None)
            {
                // In None only audio is updated; Draw moves the state to FirstUpdate.
                return;
            }
            // Required for some black screen issue at startup
            else if (GameState == MelodyEscape.GameState.FirstUpdate)
            {
                // FirstUpdate runs InitialLoading and the base update, then skips the rest of the
                // frame.
                InitialLoading();

                base.Update(gameTime);

                return;
            }
            // When loading the first Scenes (menu scenes)
            else if (GameState == MelodyEscape.GameState.LoadingGame)
            {
                if (contentLoadingCompleted)
                {
                    // Cleared so this block runs once; it then checks mods, applies the
                    // character's appearance, initialises achievements and opens the author
                    // splash.
                    contentLoadingCompleted = false;

                    ModsManager.CheckForMods();

                    // Setup melody appearance
                    Melody.ApplyAppearanceSettings(Instance.Settings);

                    // Init the achievements manager
                    AchievementsManager.Initialize();
                    
                    SceneDirector.ShowScene(GameScene.AuthorSplashScreen);
                }
            }
            else if (GameState == MelodyEscape.GameState.AuthorSplashScreen)
            {
                // Splash input and timeout are ignored while the scene is fading out.
                if (SceneDirector.SceneFadeStatus != SceneFadeStatus.FadingOut)
                {
                    // Ends on timeout whether or not the window has focus, or on a game key,
                    // gamepad button or left click while the window is active.
                    if (authorSplashCounter.Decrement() 
                        || (base.IsActive && (IsAnyGameKeyboardKeyPressed()
                            || InputCore.AnyButtonPressed()
                            || InputCore.IsLeftMouseClicked())))
                    {
                        OnSplashScreenEnd();
                    }
                }
            }

            else if (GameState == MelodyEscape.GameState.LoadingTrack)
            {
                TrackLoadRenderer.Update(IceCore.Elapsed);

                if (trackAnalysisCompleted)
                {
                    // Cleared before the result is used, so each finished load is handled once.
                    trackAnalysisCompleted = false;

                    if (NewTrack != null)
                    {
                        // Dispose the previous track (especially important for the FX and speedtrails Render targets!)
                        if (Track != null)
                        {
                            // The old track is disposed before the new one is initialised.
                            Track.Dispose();
                            Track = null;
                        }

                        Track = NewTrack;
                        NewTrack = null;
                        Track.Initialize();
                        SetWindowTitleWithTrackInfo();
                        SetState(GameState.TrackLoadedWaitingForInput);
                    }
                    else
                    {
                        // Without a new track the engine's last error is shown; a codec error code
                        // is replaced by a message naming the file extension, with an extra hint
                        // for MP3 files on Linux.
                        string userMessage = Instance.MelodyReactor.AudioEngine.LastError;

                        if (Instance.MelodyReactor.AudioEngine.LastErrorCode == "BASS_ERROR_CODEC")
                        {
                            string extension = Path.GetExtension(MusicFilename).ToLowerInvariant();
                            userMessage = "Missing CODEC for this specific audio format (" + extension + ")";

                            // Add a specific message for Linux
                            if (Program.Platform == "Linux")
                            {
                                if (extension == ".mp3")
                                {
                                    userMessage += "\n\nPlease install \"libmpg123\" (i386) to support MP3 files";
                                }
                            }
                        }

                        TrackLoadRenderer.SetErrorMessageText("Unable to load \"" + MusicFilename + "\"\n" + userMessage);
                        SetState(GameState.TrackLoadError);
                    }
                }
            }
            else if (GameState == MelodyEscape.GameState.TrackLoadedWaitingForInput)
            {
                TrackLoadRenderer.Update(IceCore.Elapsed);

                // check input
                if (SceneDirector.SceneFadeStatus == SceneFadeStatus.NotFading)
                {
                    // Always start track in autoplay no mater what input is used
                    if (CurrentDifficulty == Difficulty.Autoplay && IsInPlaylistMode())
                    {
                        // This path does not need the window to be active and records the keyboard
                        // as the device.
                        CurrentInputDevice = InputDevice.Keyboard;
                        Track.VirtualPad.SelectedInputDevice = InputDevice.Keyboard;
                        SceneDirector.ShowScene(GameScene.Track);
                    }
                    // Continue normally with user selecting the input
                    else if (base.IsActive)
                    {
                        // Back is checked first, so a right click returns to music selection;
                        // otherwise a left click or game key starts with keyboard input, and a
                        // gamepad button with XInput gamepad input.
                        if (IsNewInterfaceBackPress())
                        {
                            SceneDirector.ShowScene(GameScene.MusicSelection);
                            Instance.UISFXManager.PlaySound(UISFX.Back);
                        }
                        else if (InputCore.IsLeftMouseClicked() || IsAnyGameKeyboardKeyPressed())
                        {
                            CurrentInputDevice = InputDevice.Keyboard;
                            Track.VirtualPad.SelectedInputDevice = InputDevice.Keyboard;
                            SceneDirector.ShowScene(GameScene.Track);
                        }
                        else if (InputCore.AnyButtonPressed())
                        {
                            CurrentInputDevice = InputDevice.XInputGamepad;
                            Track.VirtualPad.SelectedInputDevice = InputDevice.XInputGamepad;
                            SceneDirector.ShowScene(GameScene.Track);
                        }
                    }
                }
            }
            else if (GameState == MelodyEscape.GameState.TrackLoadError)
            {
                TrackLoadRenderer.Update(IceCore.Elapsed);

                // check input
                if (base.IsActive)
                {
                    // A click, game key or gamepad button leaves the error screen for music
                    // selection, but only while the window is active.
                    if (InputCore.IsLeftMouseClicked() || IsAnyGameKeyboardKeyPressed())
                    {
                        SceneDirector.ShowScene(GameScene.MusicSelection);
                    }
                    else if (InputCore.AnyButtonPressed())
                    {
                        SceneDirector.ShowScene(GameScene.MusicSelection);
                    }
                }
            }
            else if (GameState == MelodyEscape.GameState.Gameplay && Track != null)
            {
                // Gameplay runs the track's pre-engine update here and its post-engine update
                // after base.Update.
                Track.UpdateBeforeGameEngine(IceCore.Elapsed);
            }

            if (SceneDirector.BaseInterfaceScene.WillRenderNotActive)
            {
                if (Instance.SceneDirector.InterfaceBackgroundParticles != null)
                {
                    Instance.SceneDirector.InterfaceBackgroundParticles.Update(IceCore.Elapsed);
                }
            }

            // Update boot scene/
            SceneDirector.Update();

            // refresh music
            if (FileDragged && GameState != MelodyEscape.GameState.LoadingGame)
            {
                // A pending drop waits while LoadingGame lasts; during ModLoading or ModUpload it
                // is consumed and discarded, and in any other state it opens the TrackLoading
                // scene.
                FileDragged = false;

                if (GameState != MelodyEscape.GameState.ModLoading
                    && GameState != MelodyEscape.GameState.ModUpload)
                {
                    TrackLoadRenderer.ResetState();
                    SceneDirector.ShowScene(GameScene.TrackLoading);
                }
            }

            // Exit game if option has been used at the end of a gameplay
            if (ExitGameAtNextUpdate)
            {
                if (analysisThread != null && analysisThread.IsAlive)
                {
                    analysisThread.Abort();
                }

                MelodyReactor.AudioEngine.StopLiveStream();

                Instance.Exit();
            }

            // Fullscreen toggle
            if (InputCore.IsNewKeyPress(Keys.LeftAlt) || InputCore.IsNewKeyPress(Keys.Enter))
            {
                // Either key being newly pressed while both are down toggles, so Alt then Enter
                // and Enter then Alt both work.
                if (InputCore.IsKeyDown(Keys.LeftAlt) && InputCore.IsKeyDown(Keys.Enter))
                {
                    ToggleFullScreen();
                }
            }

            // MUST BE CALLED AFTER THE ENTIRE UPDATE LOGIC!
            base.Update(gameTime);

            // Joystick (mouse-ish) idle timer
            if (MouseIdleCounter.CurrentValue > 0)
            {
                // Hides the cursor once the idle counter is no longer above zero; the check below
                // shows it again on movement or a left click.
                MouseIdleCounter.Decrement();
            }
            else if (IsMouseVisible)
            {
                IsMouseVisible = false;
                
            }

            CurrentRelativeMousePos = GetRelativeMousePos(InputCore.CurrentMouseState.X, InputCore.CurrentMouseState.Y);

            // Skipped on the first sample, while LastRelativeMousePos still holds -1.
            if (LastRelativeMousePos.X != -1)
            {
                if (CurrentRelativeMousePos != LastRelativeMousePos || InputCore.IsLeftMouseClicked())
                {
                    MouseIdleCounter.Reset();
                    IsMouseVisible = true;
                }
            }

            LastRelativeMousePos = CurrentRelativeMousePos;

            // Post-Game logic
            if (this.GameState == MelodyEscape.GameState.Gameplay && Track != null)
            {
                Track.UpdatePostGameEngine(IceCore.Elapsed);
            }

            // Track Simulated "fixed" (actually fixed /uncapped) timestep frames
            if (IsSimulatedFixedTimeStepFrame)
            {
                IsSimulatedFixedTimeStepFrame = false;
            }
            // Without a fixed time step, each time the counter runs out it is reset and this frame
            // is flagged; the block above clears the flag on the next Update.
            if (!IceCore.IsUsingFixedTimeStep && fixedTimeStepCounter.Decrement())
            {
                fixedTimeStepCounter.Reset();
                IsSimulatedFixedTimeStepFrame = true;
            }

            // Perform all best-effort platform callbacks
            SteamAPI.RunCallbacks();

            // The alternative audio update position, after all game logic, chosen by the command
            // line.
            if(this.CLIOptions.UseAudioUpdateAfterGame)
            {
                MelodyReactor.AudioEngine.Update(gameTime.ElapsedGameTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Draws according to the state, then the scenes, with the base draw last.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            switch (GameState)
            {
                // Just a one frame update to make sure we don't get any black screen issue on game startup
                case GameState.None:
                    // The first Draw paints a black 1280x720 rectangle and moves the state to
                    // FirstUpdate; Update returns early in None, so this is what moves the game
                    // on.
                    DrawingManager.DrawFilledRectangle(1, new Vector2(0, 0), new Vector2(1280, 720), Color.Black);
                    SetState(GameState.FirstUpdate);
                    break;

                // All three track-loading states show the loading renderer.
                case GameState.LoadingTrack:
                case GameState.TrackLoadedWaitingForInput:
                case GameState.TrackLoadError:
                    TrackLoadRenderer.Draw();
                    break;

                case GameState.Gameplay:
                    if (Track != null)
                    {
                        Track.Draw((float)gameTime.ElapsedGameTime.TotalSeconds);
                    }

                    break;
            }

            SceneDirector.Draw();

            // MUST BE PUT AT THE END EVERYTIME
            base.Draw(gameTime);
        }

        /// <summary>
        /// Switches between full screen and window mode 1 by saving the new mode and reapplying
        /// video settings; from borderless mode 2 it also goes to full screen.
        /// </summary>
        private void ToggleFullScreen()
        {
            if (CurrentWindowMode == 0)
            {
                // Apply windowed settings
                Instance.Settings.WindowMode = 1;

                Instance.Settings.Save();
                ApplyVideoSettings();
            }
            else
            {
                // Apply fullscreen settings
                Instance.Settings.WindowMode = 0;

                Instance.Settings.Save();
                ApplyVideoSettings();
            }
        }


        /// <summary>
        /// Use this instead of Mouse.GetState().X etc to get the mouse pos relative to the current window resolution ( was used to fix mouse position at 720p when using 1366 * 768 as game resolution)
        /// </summary>
        Point GetRelativeMousePos(int mouseX, int mouseY)
        {
            Point fixedMousePos = new Point(mouseX, mouseY);
            
            Rectangle currentViewportRectangle = DrawingManager.LastViewPortRectangle;

            Point nativeResolution = NativeResolution;

            // Rescales only when the client area differs from the native resolution. Example:
            // native 1280x720 in a 1920x1080 viewport at (0, 0) gives a ratio of 2/3, so the mouse
            // at (960, 540) maps to (640, 360); a viewport offset, as with letterboxing, is
            // subtracted first.
            if (windowClientSize.X != nativeResolution.X || windowClientSize.Y != nativeResolution.Y)
            {
                double ratioX = (double)nativeResolution.X / currentViewportRectangle.Width;
                double ratioY = (double)nativeResolution.Y / currentViewportRectangle.Height;

                fixedMousePos.X = (int)Math.Round((fixedMousePos.X - currentViewportRectangle.X) * ratioX);
                fixedMousePos.Y = (int)Math.Round((fixedMousePos.Y - currentViewportRectangle.Y) * ratioY);
            }

            return fixedMousePos;
        }



        /// <summary>
        /// True only with at least two playlist files and a current index.
        /// </summary>
        public bool IsInPlaylistMode()
        {
            return PlaylistMusicFilenames.Count > 1 && CurrentPlaylistMusicIndex != null;
        }

        /// <summary>
        /// With three files, index 2 returns true and index 1 false; without a playlist it returns
        /// false.
        /// </summary>
        public bool IsPlayingLastSongInPlaylist()
        {
            if (PlaylistMusicFilenames.Count > 1 && CurrentPlaylistMusicIndex != null)
            {
                return CurrentPlaylistMusicIndex >= PlaylistMusicFilenames.Count - 1;
            }

            return false;
        }

        /// <summary>
        /// Enter, gamepad A, or a left click unless ignoreMouse is set.
        /// </summary>
        public bool IsNewInterfaceValidationPress(bool ignoreMouse = false)
        {
            return InputCore.IsNewKeyPress(Keys.Enter)
                || InputCore.IsNewButtonPress(Buttons.A)
                || (!ignoreMouse && InputCore.IsLeftMouseClicked());
        }

        /// <summary>
        /// Escape, a right click or gamepad B.
        /// </summary>
        public bool IsNewInterfaceBackPress()
        {
            return InputCore.IsNewKeyPress(Keys.Escape)
                || InputCore.IsRightMouseClicked()
                || InputCore.IsNewButtonPress(Buttons.B);
        }

        /// <summary>
        /// The sender carries the number of the layer being drawn and is unboxed for the track. The
        /// resume scene is checked by scene because activating it sets no GameState of its own.
        /// </summary>
        public void OnBeforeLayerDrawing(object sender, EventArgs eventArgs)
        {
            if (Track != null)
            {
                if (GameState == MelodyEscape.GameState.Gameplay ||  SceneDirector.CurrentScene == GameScene.TrackResume)
                {
                    Track.OnBeforeLayerDrawing((int)sender, DrawingManager.BeforeLayerDrawingMatrix);
                }
            }
        }

        #endregion
    }
}
