/*
 * Lets the player pick a local mod folder under ./Mods and publish it to the Steam Workshop, or
 * update the item that folder was published as before. OnRegister builds the menu and binds four
 * Steam CallResults. Selecting a folder runs ShowModInfo, which scans its files to set tags,
 * labels and any stored published ID. Confirming the upload button leads to UploadModToWorkshop,
 * which clears Steam Cloud and then writes and shares an optional preview and a tar.gz archive.
 * Each share callback calls CheckForPublishAfterShare, and the one that completes the set sends
 * the publish or update request. Every step shares state through the ModUploadData field and the
 * progress panel.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Steamworks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEscape.Drawing;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using tar_cs;
using System.Globalization;
using System.Diagnostics;
using System.IO.Compression;

namespace MelodyEscape.SceneComponents
{
    /// <summary>
    /// Scene component for the Workshop upload screen. OnRegister must run before Activate, because
    /// Activate and the event handlers use the menu items and CallResults that OnRegister creates.
    /// </summary>
    public class ModUploadComponent : MBaseSceneComponent
    {
        #region Public Constants

        /// <summary>
        /// Number of extra FileShare attempts per file after the first failure. With 3, a file can
        /// be tried up to 4 times before OnUploadError is shown.
        /// </summary>
        public static int FILE_SHARE_RETRY_COUNT = 3;
        /// <summary>
        /// Name of the file, inside the mod folder, that holds the Workshop ID as ASCII decimal
        /// text. OnSteamWorkshopUpload writes it after a first publish, and ShowModInfo reads it to
        /// offer an update instead.
        /// </summary>
        public const string WS_PUBLISHED_DATA_FILENAME = "workshop_item_id.txt";
        /// <summary>
        /// Cloud file names that DeleteAllCloudFiles keeps. Names are compared exactly, including
        /// case.
        /// </summary>
        public static string[] EXCLUDED_CLOUD_AUTODELETE_FILES = new string[] { "settings.xml" };

        /// <summary>
        /// Optional preview image looked for in the mod folder. In the cloud it is stored as
        /// "&lt;modname&gt;_" plus this name.
        /// </summary>
        public static string WORKSHOP_PREVIEW_FILE = "preview.jpg";

        #endregion
        #region Private Fields

        /// <summary>
        /// State for the upload in progress. UploadModToWorkshop replaces it at the start of each
        /// upload, so retry counts and shared flags start at zero and false, and the Steam
        /// callbacks read and update it.
        /// </summary>
        private ModUploadData ModUploadData;

        /// <summary>
        /// Each CallResult is created once in OnRegister with its handler. Calling Set with a new
        /// API call handle routes that call's completion to the handler, which is how the retries
        /// reuse them.
        /// </summary>
        private CallResult<RemoteStorageFileShareResult_t> SteamCloudArchiveFileShared;
        private CallResult<RemoteStorageFileShareResult_t> SteamCloudPreviewFileShared;
        private CallResult<RemoteStoragePublishFileResult_t> SteamCloudWorkshopUploaded;
        private CallResult<RemoteStorageUpdatePublishedFileResult_t> SteamCloudWorkshopUpdated;

        private GUIMenu MainMenu;
        private GUIMenu ActiveMenu;

        private GUIScrollList ModsList;
        private GUISelectableText PlayItem;
        private GUIModInfo ModInfoItem;
        private GUIModUploadInfo ModUploadInfoItem;

        /// <summary>
        /// Compared with a menu item's LayoutID in OnItemConfirmed and used as an index into
        /// MainMenu.Items in ShowModInfo. PlayItem is the second item OnRegister adds, at position
        /// 1.
        /// </summary>
        int UploadTextGUIItemID = 1;

        /// <summary>
        /// Position of the upload progress panel, the fourth item OnRegister adds.
        /// UploadSelectedMod moves the selection to it.
        /// </summary>
        int UploadProgressGUIItemID = 3;

        #endregion
        #region Activation

        /// <summary>
        /// Resets the screen on each activation. The list is rebuilt so folders added since the
        /// last visit appear, and the info, upload button and progress panels stay hidden until a
        /// mod is picked.
        /// </summary>
        public override void Activate()
        {
            ActiveMenu = MainMenu;
            MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);

            base.Activate();

            PopulateModsList();

            this.ModsList.IsEnabled = true;
            this.ModInfoItem.Visible = false;
            this.PlayItem.Visible = false;
            this.PlayItem.IsEnabled = false;
            this.ModUploadInfoItem.Visible = false;

            this.ModInfoItem.OnUpdateColors();
            this.ModUploadInfoItem.OnUpdateColors();
        }

        #endregion
        #region Update

        /// <summary>
        /// Only ActiveMenu takes input. MainMenu is first marked inactive, so if ActiveMenu is null
        /// no menu handles input this frame.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            this.MainMenu.IsActive = false;

            if (this.ActiveMenu != null)
            {
                this.ActiveMenu.IsActive = true;
                this.ActiveMenu.HandleInput();
            }

            base.Update(elapsedTime);
        }

        #endregion

        #region Scene Registering

        /// <summary>
        /// Builds the menu and its four items. The order of the AddGUIItem calls fixes the
        /// positions that UploadTextGUIItemID and UploadProgressGUIItemID refer to.
        /// </summary>
        public override void OnRegister()
        {
            SteamCloudArchiveFileShared = new CallResult<RemoteStorageFileShareResult_t>(OnSteamCloudArchiveFileShare);
            SteamCloudPreviewFileShared = new CallResult<RemoteStorageFileShareResult_t>(OnSteamCloudPreviewFileShare);
            SteamCloudWorkshopUploaded = new CallResult<RemoteStoragePublishFileResult_t>(OnSteamWorkshopUpload);
            SteamCloudWorkshopUpdated = new CallResult<RemoteStorageUpdatePublishedFileResult_t>(OnSteamWorkshopUpdated);

            Enabled = true;

            MainMenu = new GUIMenu(new Vector2(50f, 50f), GUIBackButtonTooltipType.BackToMainMenu);
            MainMenu.TargetSize = new Vector2(1180f, 620f);
            MainMenu.Pivot = new Vector2(0f);

            MainMenu.Name = "Workshop Mod Upload Manager";
            MainMenu.IsHorizontalSelectDirection = true;

            Owner.RegisterSceneItemNow(MainMenu);

            // Cells show the mod folder paths that PopulateModsList supplies. OnModSelected maps a
            // cell's ItemID back to that path.
            this.ModsList = new GUIScrollList(GUIScrollList.ScrollListType.Folder, "Your custom mods", new Vector2(440f, 552f));
            MainMenu.AddGUIItem(this.ModsList, 0);
            this.ModsList.CellSelected += OnModSelected;
            this.ModsList.SetRelativePosition(new Vector2(20f, 40f));

            MainMenu.ItemConfirmed += OnItemConfirmed; // add event listener
            MainMenu.BackRequest += OnMainMenuBackRequest;

            // This is the upload/update button. Its label is replaced in ShowModInfo, and it stays
            // hidden and disabled until a mod is selected.
            this.PlayItem = new GUISelectableText("temp name", 660, "");
            MainMenu.AddGUIItem(this.PlayItem, 0);
            this.PlayItem.SetRelativePosition(new Vector2(490f, 310f));
            this.PlayItem.FadeOutMenuOnConfirm = false;
            this.PlayItem.Visible = false;
            this.PlayItem.IsEnabled = false;

            this.ModInfoItem = new GUIModInfo("Mod info", new Vector2(680f, 254f));
            MainMenu.AddGUIItem(this.ModInfoItem, 0);
            this.ModInfoItem.SetRelativePosition(new Vector2(480f, 40f));
            this.ModInfoItem.Visible = false;

            // The progress panel is handed the scene's "Spin" entity, looked up by name in the
            // owning scene.
            this.ModUploadInfoItem = new GUIModUploadInfo("Upload Progress", new Vector2(680f, 192f), Owner.GetSceneItem<CompositeEntity>("Spin"));
            MainMenu.AddGUIItem(this.ModUploadInfoItem, 0);
            this.ModUploadInfoItem.SetRelativePosition(new Vector2(480f, 400f));
            this.ModUploadInfoItem.Visible = false;

            ActiveMenu = MainMenu;
        }
        /// <summary>
        /// Fills the info panel for one folder. It checks only top-level file names against the
        /// known skin, hairstyle and palette names and the published-ID file. modTags holds Skin,
        /// Hairstyle and Color Scheme at indices 0, 1 and 2, and UploadModToWorkshop turns them
        /// into Workshop tags.
        /// </summary>
        private void ShowModInfo(string modName, string modDir)
        {
            ModInfoItem.ModName = modName;
            ModInfoItem.ModPath = modDir;

            ModInfoItem.Visible = true;
            PlayItem.Visible = true;
            PlayItem.IsEnabled = true;

            // resolve features
            ModInfoItem.SetItemText(ModInfoItem.TagNameTextItem.TextItem, modName);

            // Index 0 and 1 record which of the two known file names in each set were found. Only
            // certain pairs produce a non-"[none]" status below.
            bool[] __skinsets = { false, false };
            bool[] __hairsets = { false, false };
            bool __palset = false;

            bool __wspublishedFile = false;
            ulong __wspublishedID = 0;

            bool[] modTags = new bool[3];

            string[] modFiles = Directory.GetFiles(modDir);

            foreach (string modFile in modFiles)
            {
                string modFilename = Path.GetFileName(modFile);

                if (modFilename == ModsManager.SKIN_FILENAMES[0])
                {
                    modTags[0] = true;
                    __skinsets[0] = true;
                }
                else if (modFilename == ModsManager.SKIN_FILENAMES[1])
                {
                    modTags[0] = true;
                    __skinsets[1] = true;
                }
                else if (modFilename == ModsManager.HAIRSTYLE_FILENAMES[0])
                {
                    modTags[1] = true;
                    __hairsets[0] = true;
                }
                else if (modFilename == ModsManager.HAIRSTYLE_FILENAMES[1])
                {
                    modTags[1] = true;
                    __hairsets[1] = true;
                }
                else if (modFilename == "colors.txt")
                {
                    modTags[2] = true;
                    __palset = true;
                }
                else if (modFilename == WS_PUBLISHED_DATA_FILENAME)
                {
                    // A file that cannot be read or parsed gives 0. That counts as "not
                    // published", so the mod is offered as a new upload.
                    __wspublishedID = GetPublishedItemID(modFile);
                    if (__wspublishedID > 0)
                        __wspublishedFile = true;
                }
            }

            string __skinstatus = "[none]";
            string __hairstatus = "[none]";
            string __palstatus = "[none]";

            // Skin status needs SKIN_FILENAMES[0]. If only SKIN_FILENAMES[1] is present, the
            // status stays "[none]", although modTags[0] is still set.
            if (__skinsets[0] && !__skinsets[1])
                __skinstatus = "Custom texture, default area definitions";
            else if (__skinsets[0] && __skinsets[1])
                __skinstatus = "Custom texture, custom area definitions";

            // Hair status keys on HAIRSTYLE_FILENAMES[1]. If only HAIRSTYLE_FILENAMES[0] is
            // present, the status stays "[none]", although modTags[1] is still set.
            if (__hairsets[1] && !__hairsets[0])
                __hairstatus = "Custom hair style definition, default texture";
            else if (__hairsets[1] && __hairsets[0])
                __hairstatus = "Custom hair style definition, custom texture";

            if (__palset)
                __palstatus = "Yes";

            // A folder with none of the three content kinds gets its upload button disabled below.
            // A folder holding only the ID file or other files can be viewed but not uploaded.
            bool __isEmpty = true;
            for (int i = 0; i < modTags.Length; i++)
            {
                if (modTags[i])
                {
                    __isEmpty = false;
                    break;
                }
            }

            ModInfoItem.Tags = modTags;

            ModInfoItem.SetItemText(ModInfoItem.TagSkinTextItem.TextItem, __skinstatus);
            ModInfoItem.SetItemText(ModInfoItem.TagHairStyleTextItem.TextItem, __hairstatus);
            ModInfoItem.SetItemText(ModInfoItem.TagColorPaletteTextItem.TextItem, __palstatus);

            // For example, an ID file containing 12345 makes the button read "UPDATE WORKSHOP ITEM
            // #12345".
            PlayItem.SetText(__wspublishedFile ? "UPDATE WORKSHOP ITEM #" + __wspublishedID : "UPLOAD TO WORKSHOP");

            ModUploadInfoItem.Visible = false;

            MainMenu.Items[UploadTextGUIItemID].IsEnabled = !__isEmpty;

            // Stored here so UploadSelectedMod can pass it on. A non-zero value makes the upload
            // an update of that item.
            ModInfoItem.PublishedItemID = __wspublishedFile ? __wspublishedID : 0;
        }

        /// <summary>
        /// Reads the whole file as ASCII and parses it as an unsigned decimal. UInt64.Parse accepts
        /// surrounding whitespace such as a trailing newline. Any exception, such as a missing
        /// file, text that is not a number, a negative number or an overflow, returns 0.
        /// </summary>
        private ulong GetPublishedItemID(string file)
        {
            try
            {
                string content = File.ReadAllText(file, Encoding.ASCII);
                return UInt64.Parse(content, CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Only the upload button's confirmation starts an upload. Every other confirmed item is
        /// ignored here.
        /// </summary>
        public void OnItemConfirmed(object sender, EventArgs eventArgs)
        {
            // A sender that is not a GUIItem makes menuItem null, and the next line then throws.
            GUIItem menuItem = sender as GUIItem;

            if (menuItem.LayoutID == UploadTextGUIItemID)
            {
                UploadSelectedMod();
            }
        }

        public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
        {
            // disallow backout if uploading
            if (ModUploadInfoItem.Visible && !ModUploadInfoItem.IsResultVisible)
            {
                MGame.Instance.UISFXManager.PlaySound(Audio.UISFX.Reset);
                return;
            }

            MainMenu.SetFadeStatus(MenuFadeStatus.FadingOut);
            MGame.Instance.SceneDirector.ShowScene(GameScene.SkinSelection, true);
            MGame.Instance.UISFXManager.PlaySound(Audio.UISFX.Back);
        }

        public void OnModSelected(object sender, EventArgs eventArgs)
        {
            GUITextCell cell = sender as GUITextCell;
            // ModsList.Items holds the folder paths from PopulateModsList. The last path segment
            // is used as the display name, for example "./Mods/MySkin" becomes "MySkin".
            string modDir = ModsList.Items[cell.ItemID];
            string modName = Path.GetFileName(modDir);

            ShowModInfo(modName, modDir);
        }

        #endregion

        #region Steam Stuff

        /// <summary>
        /// Reads the folder and published ID from the info panel, so ShowModInfo must have run
        /// first. It locks the list and button while the upload runs. OnUploadError unlocks both,
        /// and OnUploadSuccess unlocks only the list.
        /// </summary>
        public void UploadSelectedMod()
        {
            string modName = this.ModInfoItem.ModName;
            string modDir = this.ModInfoItem.ModPath;

            bool isSelect = true;
            
            if (isSelect)
            {
                // reset lists
                this.ModsList.IsEnabled = false;
                this.PlayItem.IsEnabled = false; // temp disable

                // select progress element
                MainMenu.SelectItem(UploadProgressGUIItemID, false);

                // setup progress screen vars
                ModUploadInfoItem.Visible = true;
                // Clears the previous upload's result and progress before this upload writes new
                // status.
                ModUploadInfoItem.ResetState();
                ModUploadInfoItem.SetItemText(ModUploadInfoItem.TagStatusTextItem.LabelTextItem, "Uploading \"" + modName + "\" to Workshop");
                ModUploadInfoItem.SetStatus("Initializing");

                UploadModToWorkshop(modDir, ModInfoItem.PublishedItemID, ModInfoItem.Tags);
            }
        }

        /// <summary>
        /// Lists each subfolder of ./Mods, relative to the working directory, whose name does not
        /// start with '_' and which holds at least one file directly. If ./Mods does not exist, the
        /// list is set to empty.
        /// </summary>
        public void PopulateModsList()
        {
            List<string> modCellsList = new List<string>();

            Console.WriteLine("\n=== Checking for upload-able mods ===\n");
            if (Directory.Exists("./Mods/"))
            {
                string[] modDirs = Directory.GetDirectories("./Mods/");

                foreach (string modDir in modDirs)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(modDir);
                    string modName = dirInfo.Name;

                    if (modName[0] != '_')
                    {
                        string[] dirFiles = Directory.GetFiles(modDir);

                        if (dirFiles.Length > 0)
                        {
                            Console.WriteLine("Mod dir found: \"{0}\" ({1} files)", modDir, dirFiles.Length);
                            modCellsList.Add(modDir);
                        }
                    }
                }
            }

            ModsList.SetTextCells(modCellsList.ToArray());
            Console.WriteLine("\n=== Mods check end ===\n");
        }

        private void OnUploadSuccess(ulong sharedFileID)
        {
            ModUploadInfoItem.SetStatus("Uploaded. Item ID: #" + sharedFileID);
            ModUploadInfoItem.ShowResult("Upload successful!", false);
            ModsList.IsEnabled = true;
        }

        private void OnUploadError(string errorMessage)
        {
            ModUploadInfoItem.IsErrorState = true;
            ModUploadInfoItem.SetStatus(errorMessage);
            ModUploadInfoItem.ShowResult("Error! Please try again.", true);
            ModsList.IsEnabled = true;
            PlayItem.IsEnabled = true;
        }

        /// <summary>
        /// Drops the first 9 characters of the enum name, which is the length of "k_EResult". For
        /// example "k_EResultTimeout" becomes "Timeout". Names of 9 characters or fewer are
        /// returned whole.
        /// </summary>
        private string GetEResultString(EResult eResult)
        {
            string r = eResult.ToString();
            if (r.Length > 9)
                return eResult.ToString().Substring(9);
            return r;
        }

        /// <summary>
        /// Completion of the archive FileShare. On success it marks the archive shared and may
        /// trigger publishing. On failure it reshares until FILE_SHARE_RETRY_COUNT is used up, then
        /// reports the error.
        /// </summary>
        private void OnSteamCloudArchiveFileShare(RemoteStorageFileShareResult_t pCallback, bool bIOFailure)
        {
            System.Console.WriteLine("Archive file CallResult: {0}", pCallback.m_eResult);

            if (pCallback.m_eResult == EResult.k_EResultOK) // file share success
            {
                // Once an error has been shown, later progress messages do not overwrite the error
                // status.
                if (!ModUploadInfoItem.IsErrorState)
                    ModUploadInfoItem.SetStatus("Archive file shared");

                ModUploadData.CurrentModUploadArchiveShared = true;

                CheckForPublishAfterShare();

                ModUploadInfoItem.StatesProgress[2] = 1;
            }
            else
            {
                if (ModUploadData.ArchiveRetryCount < FILE_SHARE_RETRY_COUNT)
                {
                    ModUploadData.ArchiveRetryCount++;

                    SteamAPICall_t hSteamAPICall = SteamRemoteStorage.FileShare(ModUploadData.CloudArchiveFile);
                    SteamCloudArchiveFileShared.Set(hSteamAPICall);

                    string statusString = "Mod archive sharing failed (" + GetEResultString(pCallback.m_eResult) + "), retrying (" + ModUploadData.ArchiveRetryCount + "/" + FILE_SHARE_RETRY_COUNT + ")";
                    ModUploadInfoItem.SetStatus(statusString);
                    // Retry progress stays below a full bar. With 3 retries, attempts 1, 2 and 3
                    // show 0.25, 0.5 and 0.75.
                    float progress = (float)ModUploadData.ArchiveRetryCount / FILE_SHARE_RETRY_COUNT * .75f;
                    ModUploadInfoItem.StatesProgress[2] = progress;
                }
                else
                {
                    OnUploadError("Could not share mod archive file (" + GetEResultString(pCallback.m_eResult) + ")");
                }
            }
        }

        /// <summary>
        /// Same success, retry and error flow as the archive handler, but for the preview image. It
        /// drives progress slot 1 instead of slot 2.
        /// </summary>
        private void OnSteamCloudPreviewFileShare(RemoteStorageFileShareResult_t pCallback, bool bIOFailure)
        {
            System.Console.WriteLine("Preview file CallResult: {0}", pCallback.m_eResult);

            if (pCallback.m_eResult == EResult.k_EResultOK) // file share success
            {
                if (!ModUploadInfoItem.IsErrorState)
                    ModUploadInfoItem.SetStatus("Preview image shared");

                ModUploadData.CurrentModUploadPreviewShared = true;

                CheckForPublishAfterShare();

                ModUploadInfoItem.StatesProgress[1] = 1;
            }
            else
            {
                if (ModUploadData.PreviewRetryCount < FILE_SHARE_RETRY_COUNT)
                {
                    ModUploadData.PreviewRetryCount++;

                    SteamAPICall_t hSteamAPICall = SteamRemoteStorage.FileShare(ModUploadData.CloudPreviewFile);
                    SteamCloudPreviewFileShared.Set(hSteamAPICall);

                    string statusString = "Preview image sharing failed (" + GetEResultString(pCallback.m_eResult) + "), retrying (" + ModUploadData.PreviewRetryCount + "/" + FILE_SHARE_RETRY_COUNT + ")";
                    ModUploadInfoItem.SetStatus(statusString);
                    float progress = (float)ModUploadData.PreviewRetryCount / FILE_SHARE_RETRY_COUNT * .75f;
                    ModUploadInfoItem.StatesProgress[1] = progress;
                }
                else
                {
                    OnUploadError("Could not share preview image file (" + GetEResultString(pCallback.m_eResult) + ")");
                }
            }
        }

        /// <summary>
        /// Completion of a first-time publish. On success it opens the item's Steam page, reports
        /// success, and saves the new ID in the mod folder so later selections of the folder offer
        /// an update.
        /// </summary>
        private void OnSteamWorkshopUpload(RemoteStoragePublishFileResult_t pCallback, bool bIOFailure)
        {
            System.Console.WriteLine("Workshop Upload: {0}", pCallback.m_eResult);

            if (pCallback.m_eResult != EResult.k_EResultOK)
            {
                OnUploadError("Error when publishing item (" + GetEResultString(pCallback.m_eResult) + ")");
            }
            else
            {
                ulong publishedID = pCallback.m_nPublishedFileId.m_PublishedFileId;

                Utils.OpenSteamPage("steam://url/CommunityFilePage/" + publishedID);

                OnUploadSuccess(publishedID);
                ModUploadInfoItem.StatesProgress[3] = 1;

                // Writing the ID file can fail, for example on a read-only folder. That failure is
                // only logged, because the upload itself already succeeded.
                if(publishedID > 0)
                {
                    try
                    {
                        File.WriteAllText(ModUploadData.ResultPublishedIDFile, publishedID.ToString(CultureInfo.InvariantCulture), Encoding.ASCII);
                    }
                    catch
                    {
                        Console.WriteLine("Could not write result file with Published ID!");
                    }
                }
            }
        }

        /// <summary>
        /// Completion of an update to an existing item. The ID file is not rewritten because the
        /// item ID does not change.
        /// </summary>
        private void OnSteamWorkshopUpdated(RemoteStorageUpdatePublishedFileResult_t pCallback, bool bIOFailure)
        {
            System.Console.WriteLine("Workshop Item Updated: {0}", pCallback.m_eResult);

            if (pCallback.m_eResult != EResult.k_EResultOK)
            {
                OnUploadError("Error when updating item (" + GetEResultString(pCallback.m_eResult) + ")");
            }
            else
            {
                ulong publishedID = pCallback.m_nPublishedFileId.m_PublishedFileId;

                Utils.OpenSteamPage("steam://url/CommunityFilePage/" + publishedID);

                OnUploadSuccess(publishedID);
                ModUploadInfoItem.StatesProgress[3] = 1;
            }
        }

        /// <summary>
        /// Called after each successful share. It acts only when the archive is shared and the
        /// preview is either shared or absent, so whichever share completes last sends the request.
        /// CloudPreviewFile is set only when a preview image exists, so null means there is no
        /// preview to wait for.
        /// </summary>
        private void CheckForPublishAfterShare()
        {
            if (ModUploadData.CurrentModUploadArchiveShared)
            {
                if (ModUploadData.CloudPreviewFile == null || ModUploadData.CurrentModUploadPreviewShared)
                {
                    if (!ModUploadData.IsUpdate)
                    {
                        // New items are published as private, with the folder name as both title
                        // and description, and with the collected tags.
                        SteamAPICall_t hSteamAPICall2 = SteamRemoteStorage.PublishWorkshopFile(
                            ModUploadData.CloudArchiveFile,
                            ModUploadData.CloudPreviewFile,
                            MGame.Instance.AppID_t,
                            ModUploadData.ModName,
                            ModUploadData.ModDescription,
                            ERemoteStoragePublishedFileVisibility.k_ERemoteStoragePublishedFileVisibilityPrivate,
                            ModUploadData.ModTags,
                            EWorkshopFileType.k_EWorkshopFileTypeCommunity);

                        SteamCloudWorkshopUploaded.Set(hSteamAPICall2);
                    }
                    else
                    {
                        // An update opens a request on the stored item ID, replaces the archive
                        // and, if present, the preview and tags, then commits. Nothing is sent
                        // unless the archive replacement is accepted.
                        PublishedFileId_t publishedFileID = new PublishedFileId_t(ModUploadData.UpdatePublishedFileID);

                        PublishedFileUpdateHandle_t fileUpdate = SteamRemoteStorage.CreatePublishedFileUpdateRequest(publishedFileID);

                        bool updateRequest = 
                            SteamRemoteStorage.UpdatePublishedFileFile(fileUpdate, ModUploadData.CloudArchiveFile);

                        if (updateRequest)
                        {
                            if (!string.IsNullOrEmpty(ModUploadData.CloudPreviewFile))
                                SteamRemoteStorage.UpdatePublishedFilePreviewFile(fileUpdate, ModUploadData.CloudPreviewFile);

                            SteamRemoteStorage.UpdatePublishedFileTags(fileUpdate, ModUploadData.ModTags);

                            SteamAPICall_t hSteamAPICall3 = SteamRemoteStorage.CommitPublishedFileUpdate(fileUpdate);
                            SteamCloudWorkshopUpdated.Set(hSteamAPICall3);
                        }
                        else
                        {
                            OnUploadError("Error: Item update request was denied");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Packs only the known skin, hairstyle and palette files from the folder's top level into
        /// a gzip-compressed tar, using each file's bare name as its entry name. Other files,
        /// including the preview and the ID file, are left out.
        /// </summary>
        public byte[] CreateWorkshopArchiveData(string itemDirectory)
        {
            string[] itemFiles = Directory.GetFiles(itemDirectory);

            using (MemoryStream tarDataStream = new MemoryStream())
            {
                using (GZipStream gzStream = new GZipStream(tarDataStream, CompressionMode.Compress))
                using (TarWriter tarWriter = new TarWriter(gzStream))
                {
                    foreach (var itemFile in itemFiles)
                    {
                        string itemName = Path.GetFileName(itemFile);

                        if (
                            ModsManager.SKIN_FILENAMES.Contains(itemName) ||
                            ModsManager.HAIRSTYLE_FILENAMES.Contains(itemName) ||
                            itemName == "colors.txt"
                            )
                        {
                            using (var file = File.OpenRead(itemFile))
                            {
                               tarWriter.Write(file, file.Length, Path.GetFileName(itemFile));
                               file.Close();
                            }
                        }
                    }
                }

                // ToArray is read after the GZip and tar writers are disposed, because disposing
                // flushes the final compressed data. MemoryStream.ToArray still works after the
                // stream is closed.
                byte[] tarData = tarDataStream.ToArray();
                return tarData;
            }
        }

        /// <summary>
        /// Lists every file in the app's Steam Cloud storage by index, then deletes all of them
        /// except the excluded names. This is done before each upload so files from earlier uploads
        /// are removed.
        /// </summary>
        public void DeleteAllCloudFiles()
        {
            List<string> fileNames = new List<string>();

            // Get file count
            int nFileCount = SteamRemoteStorage.GetFileCount();

            for (int iFile = 0; iFile < nFileCount; iFile++)
            {
                int nFileSize;
                string pszFileName = SteamRemoteStorage.GetFileNameAndSize(iFile, out nFileSize);

                System.Console.WriteLine("Found cloud file \"{0}\" of size {1}.", pszFileName, nFileSize);

                if(!EXCLUDED_CLOUD_AUTODELETE_FILES.Contains(pszFileName))
                    fileNames.Add(pszFileName);
            }

            bool deleteFiles = true;

            if (deleteFiles)
            {
                foreach (var cloudFile in fileNames)
                {
                    bool bDeleteSuccess = SteamRemoteStorage.FileDelete(cloudFile);
                    System.Console.WriteLine("- Cloud file \"{0}\" Delete Success: [{1}]", cloudFile, bDeleteSuccess);
                }
            }
        }

        /// <summary>
        /// Starts the upload and returns without waiting for it to finish. True means the cloud
        /// writes succeeded and share requests are pending, and the outcome arrives later through
        /// the CallResult handlers. False means an error has already been shown.
        /// </summary>
        public bool UploadModToWorkshop(string modDirectory, ulong publishedFileUpdateID, bool[] tags)
        {
            // ===== CLEAR CLOUD DATA =====

            DeleteAllCloudFiles();
            
            // ===== WRITE TO CLOUD DATA =====

            try
            {
                // A fresh state object per upload. Callbacks from this upload read these values,
                // so they must be set before the share requests below are issued.
                ModUploadData = new ModUploadData();

                // An ID of 0 means a new item. Any other value makes CheckForPublishAfterShare
                // update that existing item.
                if (publishedFileUpdateID > 0)
                {
                    ModUploadData.UpdatePublishedFileID = publishedFileUpdateID;
                    ModUploadData.IsUpdate = true;
                }

                DirectoryInfo modInfo = new DirectoryInfo(modDirectory);
                ModUploadData.ModName = modInfo.Name;
                ModUploadData.ModDescription = modInfo.Name;
                ModUploadData.ResultPublishedIDFile = Path.Combine(modDirectory, WS_PUBLISHED_DATA_FILENAME);

                ModUploadInfoItem.StatesProgress[0] = .5F;

                ModUploadInfoItem.SetStatus("Writing files to cloud");

                string workshopPreviewPath = Path.Combine(modDirectory, WORKSHOP_PREVIEW_FILE);
                int cloudFileCount = SteamRemoteStorage.GetFileCount();

                // If there is no preview image, the preview progress slot is marked complete at
                // once and CloudPreviewFile stays unset, so publishing waits only for the archive.
                if (File.Exists(workshopPreviewPath))
                {
                    ModUploadData.CloudPreviewFile = ModUploadData.ModName + "_" + WORKSHOP_PREVIEW_FILE;

                    // upload preview image
                    byte[] thumbData = File.ReadAllBytes(workshopPreviewPath);

                    bool previewResult = SteamRemoteStorage.FileWrite(ModUploadData.CloudPreviewFile, thumbData, thumbData.Length);
                    if (previewResult)
                    {
                        SteamAPICall_t hSteamAPICall = SteamRemoteStorage.FileShare(ModUploadData.CloudPreviewFile);
                        SteamCloudPreviewFileShared.Set(hSteamAPICall);
                    }
                    else
                    {
                        System.Console.WriteLine("Could not write preview file on Steam Cloud");
                        OnUploadError("Error, could not write preview file on Steam Cloud");
                        return false;
                    }
                }
                else
                {
                    ModUploadInfoItem.StatesProgress[1] = 1;
                }

                // Maps the flags from ShowModInfo to Workshop tags. For example, flags {true,
                // false, true} give "Skin" and "Color Scheme".
                ModUploadData.ModTags = new List<string>();

                if (tags[0])
                    ModUploadData.ModTags.Add("Skin");

                if (tags[1])
                    ModUploadData.ModTags.Add("Hairstyle");

                if (tags[2])
                    ModUploadData.ModTags.Add("Color Scheme");

                ModUploadData.ArchiveFileData = CreateWorkshopArchiveData(modDirectory);
                // The cloud archive is named after the folder, for example "MySkin.tar.gz". The
                // same name is later used to publish or update the item.
                ModUploadData.CloudArchiveFile = ModUploadData.ModName + ".tar.gz";

                bool archiveResult = SteamRemoteStorage.FileWrite(ModUploadData.CloudArchiveFile, ModUploadData.ArchiveFileData, ModUploadData.ArchiveFileData.Length);
                if (archiveResult)
                {
                    SteamAPICall_t hSteamAPICall = SteamRemoteStorage.FileShare(ModUploadData.CloudArchiveFile);
                    SteamCloudArchiveFileShared.Set(hSteamAPICall);
                }
                else
                {
                    OnUploadError("Error, could not write archive file on Steam Cloud");
                    System.Console.WriteLine("Could not write archive file on Steam Cloud");
                    return false;
                }

                ModUploadInfoItem.StatesProgress[0] = 1;

                return true;
            }
            catch (Exception ex)
            {
                OnUploadError("Exception raised while creating mod: " + ex.Message);
                System.Console.WriteLine("Exception while creating mod from \"{0}\": {1}", modDirectory, ex.Message);
                return false;
            }
        }

        #endregion
    }
}
