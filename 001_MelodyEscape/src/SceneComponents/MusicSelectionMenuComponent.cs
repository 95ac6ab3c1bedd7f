/*
 * Builds and runs a music picker: a folder column, a files column, an info or error panel and a
 * PLAY item, all registered in one GUIMenu by OnRegister. A folder cell goes through SelectFolder.
 * It either fills the files column from a special source (recents, favorites, favorite folders,
 * bundled tracks), parses a playlist, or changes CurrentFolderPath and rebuilds both columns
 * through RefreshDirectoryList and RefreshMusicFileList. A file cell analyzes the track in the
 * game's audio engine and shows its tags and best score, or the load error. Playing is requested
 * by setting flags on MGame.Instance. OnRegister must run before Update or Activate, since both
 * use the items it creates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Audio;

namespace MelodyEscape.SceneComponents
{
    public class MusicSelectionMenuComponent : MBaseSceneComponent
    {
        /// <summary>
        /// Semicolon-separated patterns are split by GetFiles and searched one at a time. The
        /// empty pattern after the trailing semicolon is dropped by the split.
        /// </summary>
        public static string EXTENSIONS_SEARCH_PATTERN = "*.mp3;*.flac;*.ogg;*.wav;*.mp2;*.mp1;*.aiff;*.m2a;*.mpa;*.m1a;*.mpg;*.mpeg;*.aif;*.mp3pro;*.bwf;*.mus;*.wma;*.wmv;*.aac;*.adts;*.mp4;*.m4a;*.m4b;*.mov;*.avi;";
        /// <summary>
        /// The trailing semicolon leaves an empty entry that GetFiles drops, so this runs a single
        /// "*.m3u" search.
        /// </summary>
        public static string PLAYLIST_EXTENSIONS_SEARCH_PATTERN = "*.m3u;";

        /// <summary>
        /// Shown by GetTagString for blank tags, and by LoadMusicDataInfo when there is no score or
        /// in autoplay.
        /// </summary>
        public static string EMPTY_TAG_DISPLAY_STRING = "[n/c]";
        public static string NO_SCORE_DISPLAY_STRING = "-";
        public static string AUTOPLAY_SCORE_DISPLAY_STRING = "[AutoPlay]";

        #region Properties

        /// <summary>
        /// Holds every GUI item. The code's own comments treat SelectItem(1) as the files list and
        /// SelectItem(3) as PLAY, which matches the order items are added in OnRegister.
        /// </summary>
        private GUIMenu MainMenu;
        /// <summary>
        /// Update handles input only while this is non-null. OnRegister and Activate both set it to
        /// MainMenu.
        /// </summary>
        private GUIMenu ActiveMenu;

        private GUIScrollList DrivesList;
        /// <summary>
        /// Items hold full paths, which are used directly as MusicFilename and checked with
        /// File.Exists.
        /// </summary>
        private GUIScrollList FilesList;

        #endregion

        #region Update & Draw

        /// <summary>
        /// A copy of the scene template "GUIMenuPlayAllText". It is visible only while the files
        /// list has entries.
        /// </summary>
        private CompositeEntity PlayAllFilesEntity;
        private Sprite PlayAllFilesTooltipIcon;
        /// <summary>
        /// Written by HandleMouseInput at the end of Update but read earlier in Update for opacity,
        /// so the highlight lags the mouse by one frame.
        /// </summary>
        private bool isPlayAllTextHovered;
        private GUIMusicInfo MusicInfoItem;
        private GUIMusicLoadErrorInfo MusicLoadErrorInfoItem;
        private GUISelectableText PlayItem;

        public override void Update(float elapsedTime)
        {
            // Cleared every frame and set again through ActiveMenu, so the menu stays active only
            // while ActiveMenu is set.
            MainMenu.IsActive = false;

            if (ActiveMenu != null)
            {
                ActiveMenu.IsActive = true;
                ActiveMenu.HandleInput();

                // The favorite toggle only works while the info panel is showing, that is, after a
                // track loaded successfully. When the toggle fires, the panel gets no mouse input
                // that frame.
                if (MusicInfoItem.Visible)
                {
                    if (InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Y, -1) || InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.F, 0))
                    {
                        ToggleFavorite();
                    }
                    else
                    {
                        MusicInfoItem.HandleMouseInput();
                    }
                }

                // Runs even when the files list is empty. PlayWholePlaylist then adds nothing and
                // does not set the start flags.
                if (InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.X, -1) || InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.P, 0))
                {
                    PlayWholePlaylist();
                }

                // Full strength (255) when hovered, otherwise 192, scaled by the list's fade. For
                // example, with FilesList.Opacity 128 and no hover, 192 × 128/255 gives 96.
                PlayAllFilesEntity.Opacity = (byte)((isPlayAllTextHovered ? 255 : 192) * (FilesList.Opacity / 255f));
                PlayAllFilesEntity.Visible = FilesList.Items.Length > 0;

                Microsoft.Xna.Framework.Rectangle sourceRectangle = PlayAllFilesTooltipIcon.SourceRectangle.Value;
                // Shifts the icon's source rectangle: X=0 while a gamepad is in use, 19 otherwise.
                sourceRectangle.X = MGame.Instance.IsUsingGamePad ? 0 : 19;
                PlayAllFilesTooltipIcon.SourceRectangle = sourceRectangle;

                // Runs after the opacity update, so this frame's hover state shows on the next
                // frame.
                HandleMouseInput();
            }

            base.Update(elapsedTime);
        }

        public void HandleMouseInput()
        {
            Microsoft.Xna.Framework.Point currentMousePoint = MGame.Instance.CurrentRelativeMousePos;

            isPlayAllTextHovered = false;

            // The hit area keeps the icon's position and height but is widened to 78 pixels, so
            // the area to the icon's right also counts.
            Microsoft.Xna.Framework.Rectangle playAllRect = PlayAllFilesTooltipIcon.BoundingRect;
            playAllRect.Width = 78;

            // No hover is possible while the game window is inactive or the entity is hidden, so a
            // click then does nothing.
            if (MGame.Instance.IsActive && PlayAllFilesEntity.Visible)
            {
                if (IceMath.IsPointInsideRectangle(currentMousePoint, playAllRect))
                {
                    isPlayAllTextHovered = true;
                }
            }
            
            if (isPlayAllTextHovered && InputCore.IsLeftMouseClicked())
            {
                PlayWholePlaylist();
            }
        }

        #endregion

        #region Register

        public override void OnRegister()
        {
            this.Enabled = true;
            
            // Every other item is placed relative to this menu, whose origin is (50,50).
            MainMenu = new GUIMenu(new Microsoft.Xna.Framework.Vector2(50, 50), MelodyEscape.Drawing.GUI.GUIBackButtonTooltipType.BackToMainMenu);
            MainMenu.TargetSize = new Microsoft.Xna.Framework.Vector2(1180, 630);
            MainMenu.Pivot = new Microsoft.Xna.Framework.Vector2(0f);
            MainMenu.Name = "Music Selection          (tip: you can also drag and drop a music file on the game's window at any time to play it)";
            MainMenu.IsHorizontalSelectDirection = true;
            this.Owner.RegisterSceneItemNow(MainMenu);
            MainMenu.ItemConfirmed += new EventHandler(OnItemConfirmed);
            MainMenu.BackRequest += new EventHandler(OnMainMenuBackRequest);
            
            DrivesList = new GUIScrollList(GUIScrollList.ScrollListType.Folder, "Folders", new Microsoft.Xna.Framework.Vector2(320, 552));
            MainMenu.AddGUIItem(DrivesList, 0);
            DrivesList.CellSelected += new EventHandler(OnFolderSelected);
            DrivesList.SetRelativePosition(new Microsoft.Xna.Framework.Vector2(20, 40));

            FilesList = new GUIScrollList(GUIScrollList.ScrollListType.Files, "Music Files", new Microsoft.Xna.Framework.Vector2(480, 552));
            MainMenu.AddGUIItem(FilesList, 0);
            FilesList.CellSelected += new EventHandler(OnMusicFileSelected);
            // Placed right of the folders column with a 20-pixel gap: 320 + 40 gives an X of 360.
            FilesList.SetRelativePosition(new Microsoft.Xna.Framework.Vector2(DrivesList.Size.X + 40, 40));

            // Column for the right-hand panels: 320 + 480 + 60 gives 860.
            float x = DrivesList.Size.X + FilesList.Size.X + 60;

            MusicInfoItem = new GUIMusicInfo("Music info", new Microsoft.Xna.Framework.Vector2(300, 290), this);
            MainMenu.AddGUIItem(MusicInfoItem, 0);
            MusicInfoItem.SetRelativePosition(new Microsoft.Xna.Framework.Vector2(x, 40));

            PlayItem = new GUISelectableText("PLAY THIS TRACK", 400, "");
            MainMenu.AddGUIItem(PlayItem, 0);
            // PLAY sits below the info panel: x = 907, y = 80 + 290 = 370.
            PlayItem.SetRelativePosition(new Microsoft.Xna.Framework.Vector2(x + 47, 80 + MusicInfoItem.Size.Y));

            MusicLoadErrorInfoItem = new GUIMusicLoadErrorInfo("Music Load Error", new Microsoft.Xna.Framework.Vector2(300, 160));
            MainMenu.AddGUIItem(MusicLoadErrorInfoItem, 0);
            // Shares its position with MusicInfoItem. ShowMusicInfo, ShowMusicLoadErrorInfo and
            // HideMusicInfo keep at most one of the two visible.
            MusicLoadErrorInfoItem.SetRelativePosition(new Microsoft.Xna.Framework.Vector2(x, 40));

            ActiveMenu = MainMenu;
            // A null value makes the first Activate pick a default source instead of restoring a
            // folder.
            LastSelectedFolder = null;

            // Requires the scene to hold a template with this name and an "icon" item that is a
            // Sprite, or the cast below throws.
            PlayAllFilesEntity = MainMenu.SceneParent.CreateCopy<CompositeEntity>("GUIMenuPlayAllText");
            PlayAllFilesEntity.Layer = MainMenu.Layer;
            PlayAllFilesEntity.Position = new Microsoft.Xna.Framework.Vector2(787, 656);
            PlayAllFilesTooltipIcon = (Sprite)PlayAllFilesEntity.SceneItemBank["icon"];
            
            MainMenu.SceneParent.RegisterSceneItemNow(PlayAllFilesEntity);

            // CurrentFolderPath is still null here, so this builds the home list of special
            // entries and drives.
            MainMenu.SelectItem(0, false);
            RefreshDirectoryList(false);
        }

        #endregion

        #region ActivatableComponent

        /// <summary>
        /// Restores the last source or picks a default, then refreshes the panel colors. The old
        /// track panel is hidden first so a previous visit's info does not linger.
        /// </summary>
        public override void Activate()
        {
            ActiveMenu = MainMenu;
            MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
            HideMusicInfo();
            
            // LastSelectedFolder can be a special token, a playlist path or a resolved folder.
            // SelectFolder reloads each kind from scratch.
            if (!string.IsNullOrWhiteSpace(LastSelectedFolder))
            {
                SelectFolder(LastSelectedFolder);
            }
            else
            {
                bool recentsChoosable = false;

                // Recents become the default only with at least 7 recent files and once bundled
                // music has been opened before; otherwise bundled music is shown. Cells 1 and 0
                // match the positions of "{R}" and "{BUNDLED}" in the home list.
                if (MGame.Instance.RecentFiles.Count >= 7)
                {
                    if (MGame.Instance.Settings.BundledMusicWasSelected)
                    {
                        recentsChoosable = true;
                    }
                }

                if (recentsChoosable)
                {
                    DrivesList.SelectCell(1);
                    SelectFolder("{R}");
                }
                else
                {
                    DrivesList.SelectCell(0);
                    SelectFolder("{BUNDLED}");
                }


            }

            // Colors are refreshed on every activation, not only at registration.
            MusicInfoItem.OnUpdateColors();
            MusicLoadErrorInfoItem.OnUpdateColors();

            base.Activate();
        }

        /// <summary>
        /// The info panel and PLAY are shown and enabled together, so PLAY can only be confirmed
        /// after a successful analysis.
        /// </summary>
        private void ShowMusicInfo()
        {
            MusicLoadErrorInfoItem.Visible = false;
            MusicInfoItem.Visible = true;
            PlayItem.Visible = true;
            PlayItem.IsEnabled = true;
        }

        private void ShowMusicLoadErrorInfo()
        {
            MusicLoadErrorInfoItem.Visible = true;
            MusicInfoItem.Visible = false;
            PlayItem.Visible = false;
            PlayItem.IsEnabled = false;
        }

        /// <summary>
        /// Hides both panels and disables PLAY. Every files-list refresh calls this, so a stale
        /// track cannot be played from a new list.
        /// </summary>
        private void HideMusicInfo()
        {
            MusicLoadErrorInfoItem.Visible = false;
            MusicInfoItem.Visible = false;
            PlayItem.Visible = false;
            PlayItem.IsEnabled = false;
        }

        #endregion

        #region Events

        /// <summary>
        /// Acts on MGame.Instance.MusicFilename, the last track set by OnMusicFileSelected or
        /// PlayWholePlaylist.
        /// </summary>
        public void ToggleFavorite()
        {
            if (MGame.Instance.IsFavoriteFile(MGame.Instance.MusicFilename))
            {
                MGame.Instance.UISFXManager.PlaySound(UISFX.Reset);
                MGame.Instance.RemoveFavoriteFile(MGame.Instance.MusicFilename);
                MusicInfoItem.IsFavorite = false;
            }
            else
            {
                MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
                MGame.Instance.AddFavoriteFile(MGame.Instance.MusicFilename);
                MusicInfoItem.IsFavorite = true;
            }

            // While favorites are listed, the list is rebuilt so the change shows. That rebuild
            // also hides the info panel.
            if (LastSelectedFolder == "{F}")
            {
                RefreshFavoriteFileList(MGame.Instance.FavoriteFiles);
            }
        }

        public void OnItemConfirmed(object sender, EventArgs eventArgs)
        {
            GUIItem confirmedItem = sender as GUIItem;

            // Only the PLAY item starts a game. Other confirmations are ignored here.
            if (confirmedItem.LayoutID == 3)
            {
                // Selection moves back to the files list only when the mouse idle counter is 0,
                // and input is dropped for the rest of the frame.
                if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
                {
                    MainMenu.IgnoreInputUntilNextUpdate = true;
                    MainMenu.SelectItem(1, false);
                }

                //start game
                MGame.Instance.FileDragged = true;
                // The start is signalled by flags. Resources are not forced free here because
                // OnMusicFileSelected has already analyzed the track, whereas PlayWholePlaylist
                // sets this to true.
                MGame.Instance.ForceMusicFreeResourcesBeforeAnalysis = false;
                MGame.Instance.UISFXManager.PlaySound(UISFX.Select);
            }
        }

        /// <summary>
        /// With mouse or keyboard, back always leaves for the main menu. With a gamepad it steps
        /// the selection back one item and leaves only from item 0. For example, PLAY (3) moves to
        /// item 2. If nothing is selected, nothing happens.
        /// </summary>
        public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
        {
            bool exitMenu = true;

            if (MGame.Instance.IsUsingGamePad)
            {
                exitMenu = false;
                
                for (int i = 0; i < MainMenu.Items.Count; i++)
                {
                    GUIItem item = MainMenu.Items[i];
                    bool isActive = item.IsSelected;
                    if (isActive)
                    {
                        if (i == 0)
                        {
                            exitMenu = true;
                        }
                        else
                        {
                            MainMenu.SelectPrevItem();
                        }
                        break;
                    }
                }
            }
            
            if (exitMenu)
            {
                MainMenu.SetFadeStatus(MenuFadeStatus.FadingOut);
                MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, true);
                MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
            }
        }

        /// <summary>
        /// searches for files matching any of the (semicolon-separated) file patterns (e.g. *.png;*.jpg;*.tif)
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <param name="searchPattern"></param>
        /// <param name="searchOption"></param>
        /// <returns></returns>
        public string[] GetFiles(string directoryPath, string searchPattern, SearchOption searchOption)
        {
            // Paths carry the directoryPath prefix. A missing directory throws, and the callers
            // catch it.
            List<string> results = new List<string>();
            // Each pattern is searched separately and then merged and sorted; a file matching two
            // patterns is listed once.
            foreach (string pattern in searchPattern.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                results.AddRange(Directory.GetFiles(directoryPath, pattern, searchOption));
            }
            // Sorting before Distinct keeps the result sorted, since Distinct keeps the first
            // occurrence of each path.
            results.Sort();
            return results.Distinct().ToArray();
        }

        /// <summary>
        /// Puts the distinct parent folders of the favorite files, sorted, into the folders column.
        /// CurrentFolderPath is not changed.
        /// </summary>
        public void RefreshFavoriteFoldersList()
        {
            try
            {
                FilesList.SetLabel("Parent Folders of each Favorite files");
                // The files list is emptied first, so it stays empty if an exception follows.
                FilesList.SetTextCells(new string[0]);

                List<string> directories = new List<string>();

                // Each favorite is a file path, so Parent is its containing folder. Folders that
                // no longer exist are skipped.
                foreach (string s in MGame.Instance.FavoriteFiles)
                {
                    DirectoryInfo info = new DirectoryInfo(s);

                    if (info != null)
                    {
                        string path = info.Parent.FullName;

                        if (!directories.Contains(path) && Directory.Exists(path))
                        {
                            directories.Add(path);
                        }
                    }
                }

                directories.Sort();
                // "{B}" here goes back from CurrentFolderPath, not from these favorites, and leads
                // to the home list when that is null.
                directories.Insert(0, "{B}"); // .. folder

                DrivesList.SetTextCells(directories.ToArray());
            }
            catch (Exception ex)
            {
                // Any failure plays the reset sound and logs, leaving the folders column
                // unchanged.
                MGame.Instance.UISFXManager.PlaySound(UISFX.Reset);
                System.Console.WriteLine("Error while trying to display \"favorite\" paths: {0}", ex.Message);
            }
        }

        private bool IsDirectoryVisible(string directory)
        {
            try
            {
                // Folders that cannot be read count as hidden and are left out of the list.
                return ((File.GetAttributes(directory) & FileAttributes.Hidden) != FileAttributes.Hidden);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error while trying to check attributes of path \"{0}\": {1}", directory, ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Null or empty means the home list is shown.
        /// </summary>
        private string CurrentFolderPath;
        /// <summary>
        /// Replayed by Activate. A special token, a playlist path or a resolved folder, never "{B}"
        /// or "{M}".
        /// </summary>
        private string LastSelectedFolder;

        public void RefreshDirectoryList(bool isGoingBack)
        {
            try
            {
                bool isHome = false;

                // The home list order is {BUNDLED} 0, {R} 1, {F} 2, {M} 3, then the ready drives,
                // then {FDIR}. Activate depends on the first two positions.
                if (string.IsNullOrEmpty(CurrentFolderPath))
                {
                    // show special entries and root drives
                    isHome = true;
                    List<string> roots = new List<string>();
                    roots.Add("{BUNDLED}");
                    roots.Add("{R}"); // recently played songs
                    roots.Add("{F}"); // favorite songs
                    roots.Add("{M}"); // music folder

                    DriveInfo[] drives = DriveInfo.GetDrives();
                    foreach (DriveInfo drive in drives)
                    {
                        if (drive.IsReady)
                        {
                            roots.Add(drive.RootDirectory.FullName);
                        }
                    }

                    roots.Add("{FDIR}"); // favorite folders

                    DrivesList.SetTextCells(roots.ToArray());
                }
                else
                {
                    List<string> directories = new List<string>();
                    // Inside a folder, the list is "{B}", then visible subfolders sorted, then
                    // .m3u playlists sorted.
                    string[] directories2 = Directory.GetDirectories(CurrentFolderPath);

                    foreach (string d in directories2)
                    {
                        if (IsDirectoryVisible(d))
                        {
                            directories.Add(d);
                        }
                    }

                    directories.Sort();

                    directories.Insert(0, "{B}"); // .. folder

                    string[] files = GetFiles(CurrentFolderPath, PLAYLIST_EXTENSIONS_SEARCH_PATTERN, SearchOption.TopDirectoryOnly);
                    Array.Sort(files);

                    foreach (string file in files)
                    {
                        directories.Add(file);
                    }

                    DrivesList.SetTextCells(directories.ToArray());
                }
                
                // Keyboard or gamepad users (idle counter 0) get a hovered cell. Entering a folder
                // with entries hovers cell 1, the first entry after "{B}". Going back or showing
                // home hovers cell 0.
                if (MGame.Instance.MouseIdleCounter.CurrentValue == 0 && DrivesList.Items.Length > 0)
                {
                    if (DrivesList.Items.Length > 1 && !isHome && !isGoingBack)
                    {
                        DrivesList.HoverCell(1);
                    }
                    else
                    {
                        DrivesList.HoverCell(0);
                    }
                }
                
                // At home this only sets the "(Select a folder)" label and leaves the previous
                // files in the list.
                RefreshMusicFileList(CurrentFolderPath);
            }
            catch (Exception ex)
            {
                // For example, when GetDirectories is denied, CurrentFolderPath keeps the new
                // value while the columns keep the old contents.
                MGame.Instance.UISFXManager.PlaySound(UISFX.Reset);
                System.Console.WriteLine("Error while trying to display path \"{0}\": {1}", CurrentFolderPath, ex.Message);
            }
        }

        public void OnFolderSelected(object sender, EventArgs eventArgs)
        {
            GUITextCell cell = sender as GUITextCell;

            // ItemID indexes the raw entries: special tokens or full paths.
            string fullPath = DrivesList.Items[cell.ItemID];

            SelectFolder(fullPath);

        }

        /// <summary>
        /// Special tokens fill only the files column and leave CurrentFolderPath as it was.
        /// </summary>
        public void SelectFolder(string fullPath)
        {
            if (fullPath == "{R}")
            {
                RefreshRecentsFileList(MGame.Instance.RecentFiles);
                LastSelectedFolder = fullPath;
                return;
            }

            if (fullPath == "{F}")
            {
                RefreshFavoriteFileList(MGame.Instance.FavoriteFiles);
                LastSelectedFolder = fullPath;
                return;
            }

            if (fullPath == "{FDIR}")
            {
                RefreshFavoriteFoldersList();
                LastSelectedFolder = fullPath;
                return;
            }

            if (fullPath == "{BUNDLED}")
            {
                RefreshBundledMusicFileList();
                LastSelectedFolder = fullPath;
                return;
            }

            bool isFile = false;

            // A dot fourth from the end means a three-letter extension such as ".m3u". If no such
            // file exists, the path falls through to the folder branch, so a folder named "x.abc"
            // is still entered.
            if (fullPath.Length > 4 && fullPath[fullPath.Length - 4] == '.')
            {
                isFile = true;
            }

            if (isFile && File.Exists(fullPath))
            {
                //we just selected a playlist file

                CurrentFolderPath = Path.GetDirectoryName(fullPath);

                // The playlist's folder becomes current before parsing. If parsing returns null,
                // both lists stay as they were.
                List<string> entries = MelodyReactor.Reactor.ParsePlaylistFile(fullPath);

                if (entries != null)
                {
                    string[] entriesArray = entries.ToArray();

                    FilesList.SetTextCells(entriesArray);
                    FilesList.SetLabel(Path.GetFileNameWithoutExtension(fullPath) + " [playlist]");

                    HideMusicInfo();
                    LastSelectedFolder = fullPath;

                    // Entries are shown as listed, even missing ones. PlayWholePlaylist skips
                    // those that are not on disk.
                    if (entriesArray.Length > 0)
                    {
                        if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
                        {
                            //change selection of main menu so that the files list is selected, only if mouse idle counter
                            //is not telling us that someone is using clicking!

                            MainMenu.IgnoreInputUntilNextUpdate = true;
                            MainMenu.SelectItem(1, false);
                        }
                    }

                    return;
                }
            }
            else
            {
                bool isGoingBack = false;
                if (fullPath == "{B}")
                {
                    // "go back" folder was selected
                    if (CurrentFolderPath != null)
                    {
                        // Back moves to the parent folder. For example, "C:\Music\Rock" becomes
                        // "C:\Music". A drive root, where GetParent is null, or the user's music
                        // folder returns to the home list.
                        DirectoryInfo d = Directory.GetParent(CurrentFolderPath);
                        if (d != null && CurrentFolderPath != Environment.GetFolderPath(Environment.SpecialFolder.MyMusic))
                        {
                            CurrentFolderPath = d.FullName;
                        }
                        else
                        {
                            CurrentFolderPath = null;
                        }
                    }

                    isGoingBack = true;
                }
                else if (fullPath == "{M}")
                {
                    // music folder
                    CurrentFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
                }
                else
                {
                    // path selected, just go into
                    CurrentFolderPath = fullPath;
                }

                // Stores the resolved folder, so Activate re-enters it. After going back to home
                // this is null, and the next Activate picks a default.
                LastSelectedFolder = CurrentFolderPath;

                RefreshDirectoryList(isGoingBack);

            }
        }

        public void PlayWholePlaylist()
        {
            MGame.Instance.ResetPlaylist();

            // Only entries that exist on disk are queued, in list order.
            foreach (string file in FilesList.Items)
            {
                if (File.Exists(file))
                {
                    MGame.Instance.PlaylistMusicFilenames.Add(file);
                }
            }

            // The first queued file becomes MusicFilename and the start flags are set. If no entry
            // exists, no start is requested.
            if (MGame.Instance.PlaylistMusicFilenames.Count > 0)
            {
                MGame.Instance.CurrentPlaylistMusicIndex = 0;
                MGame.Instance.MusicFilename = MGame.Instance.PlaylistMusicFilenames[MGame.Instance.CurrentPlaylistMusicIndex.Value];
                MGame.Instance.ForceMusicFreeResourcesBeforeAnalysis = true;
                MGame.Instance.FileDragged = true;
            }
        }

        public void OnMusicFileSelected(object sender, EventArgs eventArgs)
        {
            // Stops any live stream before a new track is set.
            MGame.Instance.MelodyReactor.AudioEngine.StopLiveStream();

            GUITextCell cell = sender as GUITextCell;

            string fullPath = FilesList.Items[cell.ItemID];
            // Picking one file clears any queued playlist, so the track plays alone.
            MGame.Instance.ResetPlaylist();
            MGame.Instance.MusicFilename = fullPath;

            // evaluate music
            bool hasEvaluatedWithPreload = false;

            MelodyReactor.MusicData currentMusicData = MGame.Instance.MelodyReactor.AudioEngine.MusicData;

            // Analysis is skipped when the engine already holds fully analyzed data for this exact
            // path, for example when the same track is selected again.
            if (currentMusicData != null
                && currentMusicData.MusicInfo != null
                && currentMusicData.MusicInfo.FileFullPath == fullPath
                && currentMusicData.IsFullyAnalyzed)
            {
                // music already evaluated previously
                
                hasEvaluatedWithPreload = true;
            }
            else
            {
                // re-evaluate music
                hasEvaluatedWithPreload = MGame.Instance.InitializeMusicFileData();
            }

            // On success, a preview plays at volume 1 if the setting allows it. The panel is then
            // filled and shown, and with the idle counter at 0 the selection jumps to PLAY.
            if (hasEvaluatedWithPreload)
            {
                // preload

                if (MGame.Instance.Settings.PlaySongPreviewOnSelect)
                {
                    // volume to 1, load as preview
                    MGame.Instance.MelodyReactor.AudioEngine.LoadMusicFile(false, 1f);

                    // start music
                    MGame.Instance.MelodyReactor.AudioEngine.PlayMusicFile();
                }   

                LoadMusicDataInfo();
                ShowMusicInfo();
                
                if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
                {
                    //change selection of main menu so that "PLAY" is selected, only if mouse idle counter
                    //is not telling us that someone is using clicking!

                    MainMenu.SelectItem(3, false);
                }
            }
            else
            {
                //evaluate didn't give result
                LoadMusicErrorLoadingDataInfo();
                // Failure shows the error panel, which disables PLAY.
                ShowMusicLoadErrorInfo();
            }
        }

        /// <summary>
        /// Null, empty or whitespace tags become "[n/c]".
        /// </summary>
        private string GetTagString(string tag)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                return MusicSelectionMenuComponent.EMPTY_TAG_DISPLAY_STRING;
            }
            
            return tag;
        }

        private void LoadMusicDataInfo()
        {
            MelodyReactor.MusicData currentMusicData = MGame.Instance.MelodyReactor.AudioEngine.MusicData;
            
            MusicInfoItem.SetItemText(MusicInfoItem.TagTitleTextItem.TextItem, GetTagString(currentMusicData.MusicInfo.TagTitle));
            MusicInfoItem.SetItemText(MusicInfoItem.TagArtistTextItem.TextItem, GetTagString(currentMusicData.MusicInfo.TagArtist));

            string displayDuration;

            // Duration is in seconds. Under an hour it shows as m:ss, for example 245 gives
            // "4:05". Otherwise it is h:mm:ss, for example 3725 gives "1:02:05".
            TimeSpan time = TimeSpan.FromSeconds(currentMusicData.MusicInfo.Duration);

            if (time.TotalSeconds < 3600)
            {
                displayDuration = time.ToString(@"m\:ss");
            }
            else
            {
                displayDuration = time.ToString(@"h\:mm\:ss");
            }

            MusicInfoItem.SetItemText(MusicInfoItem.DurationTextItem.TextItem, displayDuration);
            
            // -1 means no score, which hides the hearts.
            int bestHearts = -1;

            // Autoplay shows "[AutoPlay]" with no lookup and no hearts.
            if (MGame.Instance.CurrentDifficulty != Difficulty.Autoplay)
            {
                // Scores are kept per difficulty, indexed by the enum value, and looked up by file
                // name without extension. Same-named files in different folders therefore share a
                // record.
                HighScoresCollection hsCollection = MGame.Instance.HighScores[(int)MGame.Instance.CurrentDifficulty];
                int highScoreID = hsCollection.GetHighScoreID(currentMusicData.MusicInfo.FilenameWithoutExt);
                if (highScoreID != -1)
                {
                    bestHearts = hsCollection.HighScores[highScoreID].Hearts;
                    MusicInfoItem.SetItemText(MusicInfoItem.BestScoreTextItem.TextItem, hsCollection.HighScores[highScoreID].Score.ToString());
                }
                else
                {
                    MusicInfoItem.SetItemText(MusicInfoItem.BestScoreTextItem.TextItem, MusicSelectionMenuComponent.NO_SCORE_DISPLAY_STRING);
                }
            }
            else
            {
                MusicInfoItem.SetItemText(MusicInfoItem.BestScoreTextItem.TextItem, MusicSelectionMenuComponent.AUTOPLAY_SCORE_DISPLAY_STRING);
            }

            if (bestHearts != -1)
            {
                // Clamped to 0–6 and used as the animation ID. For example, 9 plays animation 6.
                bestHearts = IceMath.Clamp(bestHearts, 0, 6);
                MusicInfoItem.ShowHeartsScore = true;
                MusicInfoItem.HeartsScore.PlayAnimationID(bestHearts, 0);
            }
            else
            {
                MusicInfoItem.ShowHeartsScore = false;
            }

            // Recomputed on every load, so the flag follows the current track.
            MusicInfoItem.IsFavorite = MGame.Instance.IsFavoriteFile(MGame.Instance.MusicFilename);
        }

        private void LoadMusicErrorLoadingDataInfo()
        {
            // Uses the engine's MusicFile, not MGame.Instance.MusicFilename.
            string fileName = System.IO.Path.GetFileName(MGame.Instance.MelodyReactor.AudioEngine.MusicFile);

            MusicLoadErrorInfoItem.SetItemText(MusicLoadErrorInfoItem.FileNameTextItem.TextItem, fileName);
            
            // An empty message becomes "[no error message]".
            string error = MGame.Instance.MelodyReactor.AudioEngine.LastError;

            if (string.IsNullOrEmpty(error))
            {
                error = "[no error message]";
            }

            string errorCode = MGame.Instance.MelodyReactor.AudioEngine.LastErrorCode;
            // A BASS codec error replaces the message with the lower-case extension. For example,
            // "Song.MP3" gives ".mp3", and on Linux an .mp3 also gets the libmpg123 hint.
            if (errorCode == "BASS_ERROR_CODEC")
            {
                string extension = Path.GetExtension(fileName).ToLowerInvariant();
                error = "Missing CODEC for \"" + extension + "\"";

                if (Program.Platform == "Linux")
                {
                    if (extension == ".mp3")
                    {
                        error += "\nInstall \"libmpg123\" (i386) to support MP3s";
                    }
                }
            }

            MusicLoadErrorInfoItem.SetItemText(MusicLoadErrorInfoItem.ErrorTitleTextItem.TextItem, error);
        }

        /// <summary>
        /// Files come from CurrentFolderPath. The directory argument is used only as the label.
        /// </summary>
        public void RefreshMusicFileList(string directory)
        {
            if (!string.IsNullOrEmpty(CurrentFolderPath))
            {
                // Matches audio and video extensions in the top folder only, sorted, as full
                // paths.
                string[] files = GetFiles(CurrentFolderPath, EXTENSIONS_SEARCH_PATTERN, SearchOption.TopDirectoryOnly);
                Array.Sort(files);

                FilesList.SetTextCells(files);
                FilesList.SetLabel(directory);
                HideMusicInfo();
            }
            else
            {
                FilesList.SetLabel("(Select a folder)");
            }
        }

        /// <summary>
        /// Recent files are shown in the order given, without sorting. Focus moves to the files
        /// list only when the list has entries and the idle counter is 0.
        /// </summary>
        public void RefreshRecentsFileList(List<string> recentFiles)
        {
            FilesList.SetLabel("Recently played files");

            string[] files = recentFiles.ToArray();
            
            FilesList.SetTextCells(files);
            HideMusicInfo();

            if (files.Length > 0)
            {
                if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
                {
                    //change selection of main menu so that the files list is selected, only if mouse idle counter
                    //is not telling us that someone is using clicking!

                    MainMenu.IgnoreInputUntilNextUpdate = true;
                    MainMenu.SelectItem(1, false);
                }
            }
        }

        /// <summary>
        /// Same flow as recents, for the favorites list. ToggleFavorite calls it again so the list
        /// shows its change.
        /// </summary>
        public void RefreshFavoriteFileList(List<string> files)
        {
            FilesList.SetLabel("Favorite files");
            
            string[] filesArray = files.ToArray();

            FilesList.SetTextCells(filesArray);
            HideMusicInfo();

            if (filesArray.Length > 0)
            {
                if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
                {
                    //change selection of main menu so that the files list is selected, only if mouse idle counter
                    //is not telling us that someone is using clicking!

                    MainMenu.IgnoreInputUntilNextUpdate = true;
                    MainMenu.SelectItem(1, false);
                }
            }
        }

        public void RefreshBundledMusicFileList()
        {
            // The flag is saved on the first visit only. Activate requires it before defaulting to
            // recents.
            if (MGame.Instance.Settings.BundledMusicWasSelected == false)
            {
                MGame.Instance.Settings.BundledMusicWasSelected = true;
                MGame.Instance.Settings.Save();
            }

            FilesList.SetLabel("Bundled Music");

            // Bundled entries are listed as given, without sorting.
            string[] files = Gameplay.BundledTracks.MusicFiles;

            FilesList.SetTextCells(files);
            HideMusicInfo();

            if (files.Length > 0)
            {
                if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
                {
                    //change selection of main menu so that the files list is selected, only if mouse idle counter
                    //is not telling us that someone is using clicking!

                    MainMenu.IgnoreInputUntilNextUpdate = true;
                    MainMenu.SelectItem(1, false);
                }
            }
        }

        #endregion

        /// <summary>
        /// Empty, because every item is built in OnRegister.
        /// </summary>
        public MusicSelectionMenuComponent()
            : base()
        {
        }
    }
}
