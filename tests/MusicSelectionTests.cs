using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MelodyEngine;
using MelodyEscape;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;
using Xunit;

using Reactor = MelodyReactor.Reactor;
using BassAudioEngine = MelodyReactor.AudioEngines.BassAudioEngine;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// The music selection screen (folders, playlists, info and error panels, play all) and files
	/// dropped on the game window.
	/// </summary>
	public class MusicSelectionTests : IDisposable
	{
		private readonly string localDir;

		public MusicSelectionTests()
		{
			localDir = TestGame.CreateFolder("melody-music-tests-");
		}

		public void Dispose()
		{
			if (MGame.Instance.MelodyReactor != null)
				MGame.Instance.MelodyReactor.AudioEngine.UnloadLiveStream();
			MGame.Instance = null;
			Directory.Delete(localDir, true);
		}

		/// <summary>
		/// The shared windowless game plus what music selection and the playlist use: the audio
		/// engine, the lists the constructor loads and the field initialisers the uninitialised
		/// object skips.
		/// </summary>
		private MGame CreateGame()
		{
			MGame game = TestGame.Create(localDir);
			game.MouseIdleCounter = new IceCounter(120f);
			game.MouseIdleCounter.Empty();
			game.PlaylistMusicFilenames = new List<string>();
			game.FavoriteFiles = new List<string>();
			game.RecentFiles = new List<string>();
			TestGame.LoadHighScores(game);
			game.MelodyReactor = new Reactor();
			game.MelodyReactor.Initialize(new BassAudioEngine(IntPtr.Zero));
			return game;
		}

		private static T Field<T>(object owner, string name)
		{
			return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
		}

		[Fact]
		public void FolderListsItsMusicFilesAndAPlaylistPlaysItsExistingEntries()
		{
			// A short silent track from the game's bundled music, a text file named as audio, a
			// sub folder and a playlist with relative entries, one of them missing.
			string song = Path.Combine(localDir, "Song.ogg");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BundledMusic", "01 Silent Track.ogg"), song);
			string broken = Path.Combine(localDir, "Broken.wav");
			File.WriteAllText(broken, "not audio");
			Directory.CreateDirectory(Path.Combine(localDir, "Sub"));
			string playlist = Path.Combine(localDir, "Mix.m3u");
			File.WriteAllLines(playlist, new[] { "#EXTM3U", "Song.ogg", "Sub/missing.ogg" });

			MGame game = CreateGame();
			game.CurrentDifficulty = Difficulty.Intense;
			game.HighScores[(int)Difficulty.Intense].AddHighScore("Song", 1500, 4);

			IceScene scene = new IceScene("MusicSelection");
			MusicSelectionMenuComponent musicSelection = new MusicSelectionMenuComponent();
			scene.RegisterComponent(musicSelection);
			GUIScrollList drives = Field<GUIScrollList>(musicSelection, "DrivesList");
			GUIScrollList files = Field<GUIScrollList>(musicSelection, "FilesList");

			musicSelection.SelectFolder(localDir);
			Assert.Equal(new[] { "{B}", Path.Combine(localDir, "Sub"), playlist }, drives.Items);
			Assert.Equal(new[] { broken, song }, files.Items);

			// A music file shows its info with the best score and hearts, and plays as a preview.
			files.SelectCell(1);
			GUIMusicInfo info = Field<GUIMusicInfo>(musicSelection, "MusicInfoItem");
			Assert.True(info.Visible);
			Assert.Equal("1500", info.BestScoreTextItem.TextItem.Text);
			Assert.True(info.ShowHeartsScore);
			Assert.Equal(4, info.HeartsScore.CurrentAnimationID);
			Assert.Equal(MelodyReactor.SongState.Playing, game.MelodyReactor.AudioEngine.MusicData.MusicInfo.State);

			// A file that is not audio shows the error panel instead.
			files.SelectCell(0);
			Assert.False(info.Visible);
			Assert.True(Field<GUIMusicLoadErrorInfo>(musicSelection, "MusicLoadErrorInfoItem").Visible);

			// The playlist lists its entries; play all queues those that exist and starts the first.
			musicSelection.SelectFolder(playlist);
			Assert.Equal(new[] { song, Path.Combine(localDir, "Sub", "missing.ogg") }, files.Items);
			musicSelection.PlayWholePlaylist();
			Assert.Equal(new List<string> { song }, game.PlaylistMusicFilenames);
			Assert.Equal(song, game.MusicFilename);
			Assert.True(game.FileDragged);
		}

		private static void Drop(Form form, params string[] files)
		{
			DataObject data = new DataObject(DataFormats.FileDrop, files);
			DragEventArgs args = new DragEventArgs(data, 0, 0, 0, DragDropEffects.Copy, DragDropEffects.Copy);
			typeof(Control).GetMethod("OnDragDrop", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { args });
		}

		[Fact]
		public void DroppedFileStartsThatTrackAndSeveralBecomeAPlaylist()
		{
			MGame game = CreateGame();

			using (Form form = new Form())
			{
				// As MGame.InitDragDropHandler does, on the window's form.
				DragDropHandler handler = new DragDropHandler(form.Handle);
				typeof(MGame).GetField("dragDropHandler", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(game, handler);
				MethodInfo onFileDrag = typeof(MGame).GetMethod("OnFileDrag", BindingFlags.Instance | BindingFlags.NonPublic);
				handler.FileDragged += (EventHandler)Delegate.CreateDelegate(typeof(EventHandler), game, onFileDrag);
				Assert.True(form.AllowDrop);

				Drop(form, "/music/a.ogg", "/music/b.mp3", "/music/c.wav");
				Assert.True(game.FileDragged);
				Assert.Equal("/music/a.ogg", game.MusicFilename);
				Assert.True(game.IsInPlaylistMode());

				// The end of a track on autoplay goes straight on to the next file.
				game.FileDragged = false;
				TestGame.ShowEndStats(Difficulty.Autoplay, "x", 0, 0);
				Assert.True(game.FileDragged);
				Assert.Equal("/music/b.mp3", game.MusicFilename);
				TestGame.ShowEndStats(Difficulty.Autoplay, "x", 0, 0);
				Assert.Equal("/music/c.wav", game.MusicFilename);
				Assert.True(game.IsPlayingLastSongInPlaylist());

				// One file replaces the playlist and starts alone.
				Drop(form, "/music/d.ogg");
				Assert.True(game.FileDragged);
				Assert.Equal("/music/d.ogg", game.MusicFilename);
				Assert.False(game.IsInPlaylistMode());
				Assert.Empty(game.PlaylistMusicFilenames);
			}
		}
	}
}
