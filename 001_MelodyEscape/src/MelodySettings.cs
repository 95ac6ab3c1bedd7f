/*
 * Holds the game's user settings as properties and public fields, fills them with defaults in the
 * constructor, and stores them as XML in settings.xml under MGame.Instance.LocalFilesDirectory
 * through XmlSerializer. LoadSettings reads that file and, if anything in the read throws, logs
 * the message, builds a default instance, writes it out with Save and returns it. Save, and
 * ApplyAdapterSpecificValues through it, write the current values back and only log failures. The
 * Copy...ValuesTo methods move groups of values onto another instance, and CopyAllValuesTo runs
 * every group.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Xna.Framework.Input;
using System.Xml.Serialization;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace MelodyEscape
{
    /// <summary>
    /// Keep track of the settings
    /// </summary>
    public class MelodySettings
    {
        /// <summary>
        /// Combined with LocalFilesDirectory in both LoadSettings and Save, so reads and writes go
        /// to the same path.
        /// </summary>
        const string SETTINGS_FILENAME = "settings.xml";

        /// <summary>
        /// XmlIgnore keeps this flag out of the written XML. It is false after construction and
        /// becomes true only in LoadSettings, after a read that did not throw.
        /// </summary>
        [XmlIgnore]
        internal bool WasLoadedFromFile;

        public int WindowMode { get; set; }
        public int ResolutionWidth { get; set; }
        public int ResolutionHeight { get; set; }
        public bool VSync { get; set; }
        public bool KeepAspectRatio { get; set; }

        public int MusicVolume { get; set; }
        public int InterfaceVolume { get; set; }
        public int SoundFXVolume { get; set; }
        public int InGameSFXType { get; set; }
        public bool NormalizeMusicVolume { get; set; }
        public bool PlaySongPreviewOnSelect { get; set; }
        /// <summary>
        /// AudioLatencyInMs, VideoLatencyInMs and GamePadID get no value in the constructor, so a
        /// fresh instance holds 0 for each.
        /// </summary>
        public int AudioLatencyInMs { get; set; }
        public int VideoLatencyInMs { get; set; }
        public int MainMenuMusicMode { get; set; }

        public int ShowAccuracyFloatingText { get; set; }
        public bool CacheTrackData { get; set; }
        public bool ResumeDelay { get; set; }
        public int ZoomMode { get; set; }
        public int ScrollingMode { get; set; }

        public bool ShowFPS { get; set; }
        public bool EnableAntiAliasing { get; set; }
        public bool EnableBackgroundVisualization { get; set; }
        public int PostProcess { get; set; }
        public bool EnableHairsSimulation { get; set; }
        public bool IgnorePerformanceOptimizationSuggestions{ get; set; }
        public bool IgnoreDualGPUWarning { get; set; }

        public int GamePadID { get; set; }
        public int VibrationsGamePlay { get; set; }
        public int VibrationsAutoMode { get; set; }
        public int VibrationsMotorsFreqDiversity { get; set; }
        public int VibrationsIntensity { get; set; }

        /// <summary>
        /// These are public fields rather than properties; XmlSerializer writes public fields too,
        /// so the key bindings are saved, as enum names.
        /// </summary>
        public Keys KeyColorUp, KeyColorDown, KeyColorLeft, KeyColorRight;
        public Keys KeyUp, KeyDown, KeyLeft, KeyRight;

        public int LastDifficulty { get; set; }
        public bool InvertColorDirectionMix { get; set; }
        public bool UseDirectionColor { get; set; }
        public bool UseAlternateLightOrbsArt { get; set; }
        public string Skin { get; set; }
        public string HairStyle { get; set; }
        public string ColorPalette { get; set; }

        public int CustomDifficultyInputMode { get; set; }
        public int CustomDifficultyInputTimingWindow { get; set; }
        public int CustomDifficultyTempoAdjustments { get; set; }
        public int CustomDifficultyEnergyPeaksAdjustments { get; set; }
        public int CustomDifficultyMovementSpeed { get; set; }
        public int CustomDifficultyRespawnGracePeriod { get; set; }
        public bool BundledMusicWasSelected { get; set; }

        /// <summary>
        /// Default Constructor
        /// </summary>
        public MelodySettings()
        {
            // XmlSerializer creates objects through this parameterless constructor before it fills
            // them, so any element missing from an older or partial file keeps the default set
            // here.
            WasLoadedFromFile = false;
            //General
            ShowAccuracyFloatingText = 2;
            CacheTrackData = true;
            ResumeDelay = true;
            ZoomMode = 0;
            ScrollingMode = 0;

            //Performance
            ShowFPS = true;
            EnableBackgroundVisualization = true;
            EnableAntiAliasing = true;
            PostProcess = 0;
            EnableHairsSimulation = true;
            IgnorePerformanceOptimizationSuggestions = false;
            IgnoreDualGPUWarning = false;

            //Video
            WindowMode = 1;
            // For example, a settings file with no ResolutionWidth element loads with 1280 here.
            ResolutionWidth = 1280;
            ResolutionHeight = 720;
            VSync = true;
            KeepAspectRatio = true;

            //Audio
            MusicVolume = 100;
            InterfaceVolume = 50;
            SoundFXVolume = 100;
            InGameSFXType = 2;
            NormalizeMusicVolume = true;
            PlaySongPreviewOnSelect = true;
            MainMenuMusicMode = 1;

            //Controls
            KeyColorUp = Keys.W;
            KeyColorDown = Keys.S;
            KeyColorLeft = Keys.A;
            KeyColorRight = Keys.D;
            KeyUp = Keys.Up;
            KeyDown = Keys.Down;
            KeyLeft = Keys.Left;
            KeyRight = Keys.Right;

            //Gamepad
            VibrationsGamePlay = 1;
            VibrationsAutoMode = 1;
            VibrationsMotorsFreqDiversity = 3;
            VibrationsIntensity = 100;

            //Gameplay
            LastDifficulty = 1;
            InvertColorDirectionMix = false;
            UseDirectionColor = true;
            UseAlternateLightOrbsArt = false;
            // Skin, HairStyle and ColorPalette start empty. None of the Copy groups includes them,
            // so CopyAllValuesTo leaves them unchanged on the target. The same holds for
            // LastDifficulty and BundledMusicWasSelected.
            Skin = string.Empty;
            HairStyle = string.Empty;
            ColorPalette = string.Empty;

            //Custom Difficulty Settings
            CustomDifficultyInputMode = 0;
            CustomDifficultyInputTimingWindow = 0;
            CustomDifficultyTempoAdjustments = 0;
            CustomDifficultyEnergyPeaksAdjustments = 0;
            CustomDifficultyMovementSpeed = 0;
            CustomDifficultyRespawnGracePeriod = 0;

            BundledMusicWasSelected = false;
        }

        public void ApplyAdapterSpecificValues(bool isUsingIntegratedGPU)
        {
            // Passing true gives EnableAntiAliasing false and PostProcess 2. Passing false gives
            // true and 0.
            EnableAntiAliasing = isUsingIntegratedGPU ? false : true;
            PostProcess = isUsingIntegratedGPU ? 2 : 0;
            // The adapter-based values are written to disk at once, overwriting the previous file
            // contents.
            Save();
        }

        /// <summary>
        /// Copy All Values To Another Melody Settings
        /// </summary>
        public void CopyAllValuesTo(MelodySettings target)
        {
            // The seven group copies touch separate members, so their order does not matter. A
            // null target throws NullReferenceException at the first assignment in
            // CopyGeneralValuesTo.
            CopyGeneralValuesTo(target);
            CopyPerformancesValuesTo(target);
            CopyControlsValuesTo(target);
            CopyGamepadValuesTo(target);
            CopyVideoValuesTo(target);
            CopyAudioValuesTo(target);
            CopyCustomDifficultyValuesTo(target);
        }

        /// <summary>
        /// Copy General Values To Another Melody Settings
        /// </summary>
        public void CopyGeneralValuesTo(MelodySettings target)
        {
            target.ShowAccuracyFloatingText = ShowAccuracyFloatingText;
            target.CacheTrackData = CacheTrackData;
            target.ResumeDelay = ResumeDelay;
            target.ZoomMode = ZoomMode;
            target.ScrollingMode = ScrollingMode;
            // These three gameplay options travel with the general group, so copying only
            // gameplay-related choices still needs this method.
            target.InvertColorDirectionMix = InvertColorDirectionMix;
            target.UseDirectionColor = UseDirectionColor;
            target.UseAlternateLightOrbsArt = UseAlternateLightOrbsArt;

        }

        /// <summary>
        /// Copy Performances Values To Another Melody Settings
        /// </summary>
        public void CopyPerformancesValuesTo(MelodySettings target)
        {
            target.ShowFPS = ShowFPS;
            target.EnableAntiAliasing = EnableAntiAliasing;
            target.EnableBackgroundVisualization = EnableBackgroundVisualization;
            target.PostProcess = PostProcess;
            target.EnableHairsSimulation = EnableHairsSimulation;
            target.IgnorePerformanceOptimizationSuggestions = IgnorePerformanceOptimizationSuggestions;
            target.IgnoreDualGPUWarning = IgnoreDualGPUWarning;
        }

        /// <summary>
        /// Copy Controls Values To Another Melody Settings
        /// </summary>
        public void CopyControlsValuesTo(MelodySettings target)
        {
            target.KeyColorUp = KeyColorUp;
            target.KeyColorDown = KeyColorDown;
            target.KeyColorLeft = KeyColorLeft;
            target.KeyColorRight = KeyColorRight;
            target.KeyUp = KeyUp;
            target.KeyDown = KeyDown;
            target.KeyLeft = KeyLeft;
            target.KeyRight = KeyRight;
        }

        /// <summary>
        /// Copy Gamepad Values To Another Melody Settings
        /// </summary>
        public void CopyGamepadValuesTo(MelodySettings target)
        {
            target.GamePadID = GamePadID;
            target.VibrationsGamePlay = VibrationsGamePlay;
            target.VibrationsAutoMode = VibrationsAutoMode;
            target.VibrationsMotorsFreqDiversity = VibrationsMotorsFreqDiversity;
            target.VibrationsIntensity = VibrationsIntensity;
        }

        /// <summary>
        /// Copy Video Values To Another Melody Settings
        /// </summary>
        public void CopyVideoValuesTo(MelodySettings target)
        {
            target.WindowMode = WindowMode;
            target.ResolutionWidth = ResolutionWidth;
            target.ResolutionHeight = ResolutionHeight;
            target.VSync = VSync;
            target.KeepAspectRatio = KeepAspectRatio;
        }

        /// <summary>
        /// Copy Audio Values To Another Melody Settings
        /// </summary>
        public void CopyAudioValuesTo(MelodySettings target)
        {
            target.MusicVolume = MusicVolume;
            target.InterfaceVolume = InterfaceVolume;
            target.SoundFXVolume = SoundFXVolume;
            target.InGameSFXType = InGameSFXType;
            target.NormalizeMusicVolume = NormalizeMusicVolume;
            target.PlaySongPreviewOnSelect = PlaySongPreviewOnSelect;
            target.AudioLatencyInMs = AudioLatencyInMs;
            target.VideoLatencyInMs = VideoLatencyInMs;
            target.MainMenuMusicMode = MainMenuMusicMode;
        }

        /// <summary>
        /// Copy Custom Difficulty Values To Another Melody Settings
        /// </summary>
        public void CopyCustomDifficultyValuesTo(MelodySettings target)
        {
            target.CustomDifficultyInputMode = CustomDifficultyInputMode;
            target.CustomDifficultyInputTimingWindow = CustomDifficultyInputTimingWindow;
            target.CustomDifficultyTempoAdjustments = CustomDifficultyTempoAdjustments;
            target.CustomDifficultyEnergyPeaksAdjustments = CustomDifficultyEnergyPeaksAdjustments;
            target.CustomDifficultyMovementSpeed = CustomDifficultyMovementSpeed;
            target.CustomDifficultyRespawnGracePeriod = CustomDifficultyRespawnGracePeriod;
        }

        /// <summary>
        /// Load Settings, Create new one if needed
        /// </summary>
        public static MelodySettings LoadSettings()
        {
            try
            {
                // Everything inside the try, including the MGame.Instance lookup, is covered by
                // the catch below. A missing file, unreadable XML or a failed path all end in
                // defaults.
                string xmlPath = Path.Combine(MGame.Instance.LocalFilesDirectory, SETTINGS_FILENAME);
                MelodySettings settingsXml = DeserializeXML(xmlPath);
                // Set after deserialization because the deserialized object was built by the
                // constructor, which set the flag to false.
                settingsXml.WasLoadedFromFile = true;
                return settingsXml;
            }
            catch (Exception error)
            {
                Console.WriteLine("Error while trying to load SETTINGS: {0}", error.Message);
                // The defaults replace whatever file was there: a malformed settings.xml is
                // overwritten by the Save call below.
                MelodySettings settingsXml = new MelodySettings();
                // Save catches its own errors, so LoadSettings still returns the default instance
                // even when writing fails.
                settingsXml.Save();
                return settingsXml;
            }
        }

        /// <summary>
        /// Save Settings
        /// </summary>
        public void Save()
        {
            // Failures are only printed to the console. The caller gets no signal that the file on
            // disk is stale.
            try
            {
                string xmlPath = Path.Combine(MGame.Instance.LocalFilesDirectory, SETTINGS_FILENAME);
                SerializeXML(xmlPath);
            }
            catch (Exception error)
            {
                Console.WriteLine("Error while trying to serialize SETTINGS: " + error.Message);
            }
        }

        /// <summary>
        /// Deserialize Melody Settings
        /// </summary>
        static MelodySettings DeserializeXML(string filePath)
        {
            // XmlSerializer reads the public properties and fields of MelodySettings. Members
            // marked XmlIgnore are left out.
            XmlSerializer serializer = new XmlSerializer(typeof(MelodySettings));
            XmlReaderSettings readerSettings = new XmlReaderSettings();
            // A DOCTYPE in the file is skipped instead of processed.
            readerSettings.DtdProcessing = DtdProcessing.Ignore;
            // With no resolver, the reader does not fetch any external resource the XML refers to.
            readerSettings.XmlResolver = null;
            MelodySettings m;
            // Both readers are disposed when the block ends, even when Deserialize throws. The
            // exception then propagates to LoadSettings.
            using (TextReader reader = new StreamReader(filePath))
            using (XmlReader xmlReader = XmlReader.Create(reader, readerSettings))
            {
                // Malformed XML or mismatched element content makes Deserialize throw, which sends
                // LoadSettings down its default path.
                m = (MelodySettings)serializer.Deserialize(xmlReader);
            }
            return m;
        }

        /// <summary>
        /// Serialize Melody Settings
        /// </summary>
        void SerializeXML(string filePath)
        {
            // GetDirectoryName of the combined path gives LocalFilesDirectory. CreateDirectory
            // also creates any missing parent folders, so the first save works on a clean install.
            string fileDirectory = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(fileDirectory))
                Directory.CreateDirectory(fileDirectory);

            XmlSerializer serializer = new XmlSerializer(typeof(MelodySettings));
            // StreamWriter with a path truncates an existing file, so the XML always reflects only
            // the current instance.
            using (TextWriter writer = new StreamWriter(filePath))
            {
                serializer.Serialize(writer, this);
            }
        }
    }
}
