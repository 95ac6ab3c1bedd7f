using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems;

using MelodyEscape;
using MelodyEscape.Drawing;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;

using Xunit;

using Reactor = MelodyReactor.Reactor;
using BassAudioEngine = MelodyReactor.AudioEngines.BassAudioEngine;

namespace MelodyEscape.Tests
{
    /// <summary>
    /// Track: generation from an analysed music file, the track cache, and a track played to its end.
    /// </summary>
    public class TrackTests : IDisposable
    {
        readonly string folder;
        readonly MGame game;

        public TrackTests()
        {
            folder = TestGame.CreateFolder("TrackTests_");

            // The game without its window: the members the track and its generator use
            game = TestGame.Create(folder);
            game.MelodyReactor = new Reactor();
            game.MelodyReactor.Initialize(new BassAudioEngine(IntPtr.Zero));
            DifficultyRules.InitializeDefaultDifficulties();
        }

        public void Dispose()
        {
            game.MelodyReactor.AudioEngine.UnloadLiveStream();
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// A 16 second mono WAV: a click every half second, quiet, then loud, then quiet again, each click on one
        /// of four pitches, and a held note near the end.
        /// </summary>
        internal static string WriteClickTrack(string folder)
        {
            const int rate = 22050;
            const int seconds = 16;
            short[] pcm = new short[rate * seconds];
            double[] pitches = { 440, 554, 659, 880 };

            for (int beat = 0; beat < seconds * 2; beat++)
            {
                double t0 = beat * 0.5;
                double gain = (t0 >= 5 && t0 < 11) ? 0.9 : 0.2;
                int start = (int)(t0 * rate);

                for (int i = 0; i < rate / 8 && start + i < pcm.Length; i++)
                {
                    double envelope = Math.Exp(-i / (rate * 0.03));
                    pcm[start + i] = (short)(short.MaxValue * gain * envelope * Math.Sin(2 * Math.PI * pitches[beat % 4] * i / rate));
                }
            }

            // Held note of 2 seconds
            for (int i = 0; i < rate * 2; i++)
            {
                pcm[(int)(12.2 * rate) + i] += (short)(short.MaxValue * 0.3 * Math.Sin(2 * Math.PI * 523 * i / rate));
            }

            string path = Path.Combine(folder, "clicks.wav");

            using (BinaryWriter w = new BinaryWriter(File.Create(path)))
            {
                w.Write("RIFF".ToCharArray()); w.Write(36 + pcm.Length * 2); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(pcm.Length * 2);
                foreach (short s in pcm) w.Write(s);
            }

            return path;
        }

        internal static MelodyReactor.MusicData Analyse(MGame game, string path)
        {
            var engine = game.MelodyReactor.AudioEngine;
            engine.SetMusicFile(path);
            Assert.True(engine.InitMusicFile(true), engine.LastError);
            Assert.True(engine.AnalyzeMusicFile(), engine.LastError);

            return engine.MusicData;
        }

        /// <summary>
        /// The Track scene content, loaded the way the game loads it, with the Melody entity.
        /// </summary>
        internal static void LoadTrackScene(MGame game, GraphicsDevice device)
        {
            DrawingManager.LoadContent(device);
            SceneManager.InitializeGlobal(new GameServiceContainer(), true, "Content");
            MRenderTargetsManager.LoadContent(device);

            game.SceneDirector = new SceneDirector(GameScene.Track);
            game.TrackScene = game.SceneDirector.LoadScene(GameScene.Track, "Content/Scenes/Track.icescene");

            Track.LoadContent(device);
            game.ModsManager = new ModsManager();
            game.ModsManager.LoadDefaultData();

            CompositeEntity melodyEntity = game.TrackScene.CreateCopy<CompositeEntity>("Melody");
            melodyEntity.AddComponent(new Melody());
            game.Melody = melodyEntity.GetComponent<Melody>();
            game.Melody.LoadDynamicHairTexture();
            game.TrackScene.RegisterSceneItemNow(melodyEntity);
        }

        static string Describe(Track track)
        {
            return string.Join(" ", track.Transitions.Select(t => t.Start + ">" + t.End + ":" + t.StartIntensityLevel + ">" + t.EndIntensityLevel))
                + " | " + string.Join(" ", track.Obstacles.Select(o => o.StartSampleID + "-" + o.EndSampleID + ":" + o.Type + (o.IsAngelJump ? "A" : "") + ":" + o.IntensityLevel));
        }

        [Fact]
        public void GeneratedTrackIsWrittenToTheCacheAndReloadsToTheSameObstacles()
        {
            var data = Analyse(game, WriteClickTrack(folder));
            var rules = DifficultyRules.DefaultDifficulties[(int)Difficulty.Medium];
            game.Settings.CacheTrackData = true;

            Track track = new Track(null, game.MelodyReactor, data, Difficulty.Medium, rules, SyncMethod.Tempo);
            track.Generate();

            Assert.NotEmpty(track.Obstacles);
            Assert.Equal(data.MusicInfo.TotalSamples, track.TrackPieces.Count);

            // The cache file MGame looks for when the same file is loaded again
            string cacheFile = Path.Combine(folder, MGame.TRACK_CACHE_FOLDER_NAME,
                Track.GetDifficultyRulesHeaderID(track.SynchMethod, rules) + "_clicks.wav" + MGame.TRACK_CACHE_EXTENSION);
            Assert.True(File.Exists(cacheFile));

            Track reloaded = new Track(null, game.MelodyReactor, data, Difficulty.Medium, rules, track.SynchMethod);
            reloaded.Generate(File.ReadAllLines(cacheFile));

            Assert.Equal(Describe(track), Describe(reloaded));
            Assert.Equal(track.GetExportTrackData(), reloaded.GetExportTrackData());
            Assert.Equal(track.TrackPieces.Count, reloaded.TrackPieces.Count);
        }

        [Fact]
        public void AutoplayTrackPlayedToItsEndHandsItsStatsOver()
        {
            var data = Analyse(game, WriteClickTrack(folder));

            LoadTrackScene(game, new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, new PresentationParameters()));
            IceScene statsScene = game.SceneDirector.LoadScene(GameScene.TrackEndStats, "Content/Scenes/TrackEndStats.icescene");
            TrackEndStatsComponent stats = new TrackEndStatsComponent();
            statsScene.SceneComponents.Add(stats);

            var rules = DifficultyRules.DefaultDifficulties[(int)Difficulty.Autoplay];
            Track track = new Track(game.Melody, game.MelodyReactor, data, Difficulty.Autoplay, rules, SyncMethod.Tempo);
            track.MusicFileName = data.MusicInfo.FilenameWithoutExt;
            track.Generate();
            game.Track = track;
            track.Initialize();

            // Played twice faster than real time, one frame every few milliseconds
            game.MelodyReactor.AudioEngine.SetPlaybackSpeed(2);
            DateTime timeout = DateTime.Now.AddSeconds(30);

            while (game.SceneDirector.NextScene != GameScene.TrackEndStats && DateTime.Now < timeout)
            {
                game.MelodyReactor.AudioEngine.Update(1 / 60.0);
                track.UpdateBeforeGameEngine(1 / 60f);
                game.TrackScene.Update(1 / 60f);
                track.UpdatePostGameEngine(1 / 60f);
                Thread.Sleep(1);
            }

            Assert.Equal(GameScene.TrackEndStats, game.SceneDirector.NextScene);
            Assert.Equal(track.Obstacles.Count, stats.TotalObstaclesCount);
            Assert.Equal(track.Obstacles.Count, stats.TimingPerfectCount + stats.TimingGoodCount + stats.TimingOKCount);
            Assert.Equal(0, stats.TimingMissedCount);
            Assert.Equal(6, stats.HeartsScore);
            Assert.Equal(stats.TargetChain, stats.BestChain);
            Assert.True(stats.Score > 0);
            Assert.Equal("clicks", stats.FileName);
            Assert.Equal(Difficulty.Autoplay, stats.Difficulty);
        }
    }
}
