/*
 * Brings the locally installed Steam Workshop mods in line with the user's subscriptions, then
 * moves on to skin selection. Activate starts a chain of asynchronous Steam calls in which each
 * callback issues the next request. First the subscribed file IDs are enumerated page by page,
 * then details are fetched one file at a time, then mod folders on disk that are absent from those
 * details are deleted. Each remaining mod is then checked in turn and downloaded if it is missing
 * or newer than the installed copy; downloads are gunzipped, untarred and handed to the mods
 * manager. Every step runs only after the previous callback returns, and any enumeration failure
 * skips straight to EndLoading.
 */
using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyEngine.SceneItems;

using MelodyEscape.Drawing;
using System;

using System.Globalization;
using System.Text;

using Steamworks;
using System.IO;
using System.IO.Compression;
using System.Collections.Generic;

using tar_cs;

namespace MelodyEscape.SceneComponents
{
    public class ModLoadingComponent : MBaseSceneComponent
    {

        private List<PublishedFileId_t> SubscribedFileIDs = new List<PublishedFileId_t>();
        private List<RemoteStorageGetPublishedFileDetailsResult_t> SubscribedFileDetails = new List<RemoteStorageGetPublishedFileDetailsResult_t>();

        /// <summary>
        /// Stays -1 until the first successful enumeration page reports the total.
        /// </summary>
        private int TotalSubscribedFiles = -1;
        /// <summary>
        /// Number of IDs received so far; it is also the start index passed to the next enumeration
        /// request.
        /// </summary>
        private uint CurrentSubscribedFilesReceived = 0;
        private int GetSubscriptionsRetryCount = 0;
        /// <summary>
        /// The counter is reset only when a check begins, not per page, so across all pages at most
        /// one failed enumeration is retried.
        /// </summary>
        private int GetSubscriptionsRetryMax = 1;
        /// <summary>
        /// Starts at -1 so that the first increment in GetNextFileDetails points at index 0;
        /// CurrentCheckedMod works the same way for CheckNextMod.
        /// </summary>
        private int CurrentSubscribedFileAnalyzed = -1;
        private int GetSubscriptionInfoRetryCount = 0;
        /// <summary>
        /// GetSubscriptionInfoRetryCount is reset for each file, so a single file gets up to 3
        /// retries, that is 4 detail requests in all.
        /// </summary>
        private int GetSubscriptionInfoRetryMax = 3;
        private int CurrentCheckedMod = -1;

        // Steam Workshop download stuff
        private ulong CurrentDownloadedModID;

        /// <summary>
        /// Created once in OnRegister and re-armed with Set for each request; their handlers drive
        /// the whole chain.
        /// </summary>
        CallResult<RemoteStorageEnumerateUserSubscribedFilesResult_t> SteamWorkshopSubscribedFilesEnumerated;
        CallResult<RemoteStorageGetPublishedFileDetailsResult_t> SteamWorkshopSubscribedFileDetailed;
        CallResult<RemoteStorageDownloadUGCResult_t> SteamWorkshopUGCDownloaded;

        private TextItem StatusTextItem;

        CompositeEntity LoadingEntity;

        public override void Activate()
        {

            StatusTextItem.Tint = MGame.Instance.InterfaceTextColor;

            // OnRegister must have run first, since both items are looked up there.
            Utils.SetComposityEntityColor(LoadingEntity, MGame.Instance.InterfaceTextColor);

            // Start the process of seeing if mods need to be installed/updated
            Console.WriteLine("\n=== Checking for Steam Subscriptions ===\n");
            // Every activation restarts the full check from an empty list.
            CheckWorkshopSubscriptions();

            base.Activate();


        }

        public override void Update(float elapsedTime)
        {
            base.Update(elapsedTime);
        }

        public override void OnRegister()
        {
            // Get references to the components
            LoadingEntity = this.Owner.GetSceneItem<CompositeEntity>("LoadingTextEntity");

            StatusTextItem = Owner.GetSceneItem<TextItem>("StatusText");
            StatusTextItem.Text = "";

            // Binds each request type to its handler; these must exist before Activate issues the
            // first request.
            SteamWorkshopSubscribedFilesEnumerated = new CallResult<RemoteStorageEnumerateUserSubscribedFilesResult_t>(OnSteamWorkshopEnumerateUserSubscribedFiles);
            SteamWorkshopSubscribedFileDetailed = new CallResult<RemoteStorageGetPublishedFileDetailsResult_t>(OnSteamWorkshopGetSubscribedFileDetails);
            SteamWorkshopUGCDownloaded = new CallResult<RemoteStorageDownloadUGCResult_t>(OnSteamWorkshopUGCDownloaded);

            // We want to receive updates
            this.Enabled = true;
        }

        private void EndLoading()
        {
            MGame.Instance.SceneDirector.ShowScene(GameScene.SkinSelection, true);
        }

        private void OnEndofSubsciptionGet(bool succeeded)
        {
            // A failed enumeration skips the detail, removal and download steps entirely, so no
            // folders are deleted on that path.
            if (!succeeded)
            {
                EndLoading();
                return;
            }

            StatusTextItem.Text = "Found " + SubscribedFileIDs.Count + " subscription(s)";

            Console.WriteLine("Found {0} Workshop Subscriptions", SubscribedFileIDs.Count);

            CurrentSubscribedFileAnalyzed = -1;

            // Verify that each of the mods are correct
            if (SubscribedFileIDs.Count > 0)
                GetNextFileDetails();
            else
            {
                // With no subscriptions the detail step is skipped, and RemoveUnsubscribedMods
                // then deletes every workshop folder with a nonzero ID.
                OnEndIndividualSubscriptionsAnalysis(true);
            }


        }


        private void OnEndIndividualSubscriptionsAnalysis(bool succeeded)
        {
            if (!succeeded)
            {
                EndLoading();
                return;
            }

            Console.WriteLine("Analyzed {0} Workshop Subscriptions", this.SubscribedFileDetails.Count);

            // Remove unsubscribed mods
            RemoveUnsubscribedMods();

            // Check subscriptions to see if there are mods to download/update

            CurrentCheckedMod = -1;
            CheckNextMod();
        }

        private void RemoveUnsubscribedMods()
        {

            string[] moddirs = MGame.Instance.ModsManager.GetWorkshopDirectories();

            for (int i = 0; i < moddirs.Length; i++)
            {
                // Get the fully qualified directory name ...

                string dirname = new DirectoryInfo(moddirs[i]).Name;

                // Extract the workshop ID 
                ulong modid = MGame.Instance.ModsManager.GetModIDFromDirectoryName(dirname);

                // Check if the mod was in our list
                bool found = false;

                // A zero ID, from a directory name that yields none, leaves the folder untouched.
                if (modid>0)
                {
                    for (int o = 0; o < SubscribedFileDetails.Count; o++)
                    {
                        if (SubscribedFileDetails[o].m_nPublishedFileId.m_PublishedFileId == modid)
                        {
                            found = true;
                            break;
                        }
                    }

                    if (!found)
                    {
                        StatusTextItem.Text = "Removing unsubscribed mod #\"" + modid + "\"";
                        Console.WriteLine("Mod {0} wasn't found in subscriptions, removing its folder", modid);
                        // This mod was NOT subscribe
                        MGame.Instance.ModsManager.DeleteModOnDisk(modid);
                        
                    }
                }
            }
        }

        private void CheckNextMod()
        {
            CurrentCheckedMod++;
            // Once the index passes the last detail, EndLoading runs. Every path through CheckMod
            // and the download callback comes back here, so the loop always ends with it.
            if (CurrentCheckedMod < SubscribedFileDetails.Count)
            {
                CheckMod(SubscribedFileDetails[CurrentCheckedMod]);
                return;
            }
            
            // End
            EndLoading();

        }
        

        private void CheckMod(RemoteStorageGetPublishedFileDetailsResult_t modDetails)
        {
            ulong wsid = modDetails.m_nPublishedFileId.m_PublishedFileId;
            // The extension is stripped twice to drop a double extension, e.g. "song.tar.gz" gives
            // "song.tar" and then "song".
            string modname = System.IO.Path.GetFileNameWithoutExtension(
                System.IO.Path.GetFileNameWithoutExtension(modDetails.m_pchFileName));


            Console.WriteLine("- Checking mod \"{0}\" details ({1})", modname, wsid);


            uint installedTimestamp;

            if (MGame.Instance.ModsManager.IsModOnDisk(wsid, out installedTimestamp))
            {
                // Check timestamp
                bool needsUpdate = modDetails.m_rtimeUpdated != modDetails.m_rtimeCreated && modDetails.m_rtimeUpdated > installedTimestamp;
                if (needsUpdate)
                {
                    Console.WriteLine("- Update available!");
                    StatusTextItem.Text = "Updating \"" + modname + "\"...";

                    // Delete the old files
                    MGame.Instance.ModsManager.DeleteModOnDisk(wsid);

                    // Download the new version
                    DownloadMod(modDetails);
                    // The return keeps the download path from calling CheckNextMod; the download
                    // callback continues the loop instead.
                    return;
                }
                Console.WriteLine("- No changes");
            }
            else
            {

                StatusTextItem.Text = "Downloading new mod: \"" + modname + "\"...";
                DownloadMod(modDetails);
                return;
            }


            // Let's move on to the next mod!
            CheckNextMod();

        }

        private void DownloadMod(RemoteStorageGetPublishedFileDetailsResult_t modDetails)
        {
            Console.WriteLine("Downloading mod {0}", modDetails.m_nPublishedFileId.m_PublishedFileId);

            CurrentDownloadedModID = modDetails.m_nPublishedFileId.m_PublishedFileId;

            UGCHandle_t hUGC = modDetails.m_hFile;
            SteamAPICall_t hSteamAPICall = SteamRemoteStorage.UGCDownload(hUGC, 0);
            
            // The result arrives in OnSteamWorkshopUGCDownloaded, which reads
            // CurrentDownloadedModID set just above.
            SteamWorkshopUGCDownloaded.Set(hSteamAPICall);

        }


        // Start off the process of check Steam Workshop Subscription Files
        private void CheckWorkshopSubscriptions()
        {

            StatusTextItem.Text = "Initializing";

            // Clear the current list
            SubscribedFileIDs.Clear();
            SubscribedFileDetails.Clear();

            this.TotalSubscribedFiles = -1;
            this.CurrentSubscribedFilesReceived = 0;
            this.GetSubscriptionsRetryCount = 0;


            SteamAPICall_t hSteamAPICall = SteamRemoteStorage.EnumerateUserSubscribedFiles(0);
            SteamWorkshopSubscribedFilesEnumerated.Set(hSteamAPICall);

            StatusTextItem.Text = "Checking subscriptions";

        }


        private void OnSteamWorkshopEnumerateUserSubscribedFiles(RemoteStorageEnumerateUserSubscribedFilesResult_t pCallback, bool bIOFailure)
        {
            Console.WriteLine("Workshop Subscriptions Enumeration result: {0}", pCallback.m_eResult);

            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                this.TotalSubscribedFiles = pCallback.m_nTotalResultCount;
                // For example, with a total of 120 and a first page of 50, received becomes 50 and
                // the next request starts at index 50, continuing until received reaches 120.
                this.CurrentSubscribedFilesReceived += (uint)pCallback.m_nResultsReturned;

                // Copy the elements into our list
                for (int i=0; i < pCallback.m_nResultsReturned; i++)
                {
                    PublishedFileId_t subbedFile = pCallback.m_rgPublishedFileId[i];
                    SubscribedFileIDs.Add(subbedFile);
                }


                if (CurrentSubscribedFilesReceived < TotalSubscribedFiles)
                {
                    SteamAPICall_t hSteamAPICall = SteamRemoteStorage.EnumerateUserSubscribedFiles(CurrentSubscribedFilesReceived);
                    SteamWorkshopSubscribedFilesEnumerated.Set(hSteamAPICall);

                    return;
                }

                OnEndofSubsciptionGet(true);


                return;
            }

            // A not-logged-on result is never retried. Other failures are retried from the current
            // offset, so pages already stored are not requested again.
            if (pCallback.m_eResult != EResult.k_EResultNotLoggedOn && GetSubscriptionsRetryCount < GetSubscriptionsRetryMax)
            {
                GetSubscriptionsRetryCount++;
                SteamAPICall_t hSteamAPICall = SteamRemoteStorage.EnumerateUserSubscribedFiles(CurrentSubscribedFilesReceived);
                SteamWorkshopSubscribedFilesEnumerated.Set(hSteamAPICall);

                return;
            }

            OnEndofSubsciptionGet(false);
            
        }

        private void GetNextFileDetails()
        {
            this.GetSubscriptionInfoRetryCount = 0;

            CurrentSubscribedFileAnalyzed++;

            // Details are requested for one file at a time; the callback calls back into this
            // method, which advances the index and ends the step after the last ID.
            if (CurrentSubscribedFileAnalyzed < SubscribedFileIDs.Count)
            {
                SteamAPICall_t hSteamAPICall = SteamRemoteStorage.GetPublishedFileDetails(SubscribedFileIDs[CurrentSubscribedFileAnalyzed], 0);
                SteamWorkshopSubscribedFileDetailed.Set(hSteamAPICall);

                return;
            }

            // Done
            OnEndIndividualSubscriptionsAnalysis(true);

            return;
        }

        private void OnSteamWorkshopGetSubscribedFileDetails(RemoteStorageGetPublishedFileDetailsResult_t pCallback, bool bIOFailure)
        {
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                this.SubscribedFileDetails.Add(pCallback);

                GetNextFileDetails();
                return;
            }


            // File not found, skip the file
            if (pCallback.m_eResult == EResult.k_EResultFileNotFound)
            {
                GetNextFileDetails();
                return;
            }

            if (GetSubscriptionInfoRetryCount < GetSubscriptionInfoRetryMax)
            {
                GetSubscriptionInfoRetryCount++;
                // Retries re-request the same index, because the index only advances in
                // GetNextFileDetails.
                SteamAPICall_t hSteamAPICall = SteamRemoteStorage.GetPublishedFileDetails(SubscribedFileIDs[CurrentSubscribedFileAnalyzed], 0);
                SteamWorkshopSubscribedFileDetailed.Set(hSteamAPICall);

                return;
            }

            // After the retries are used up, the file is dropped and analysis moves on.
            GetNextFileDetails();
        }

        public string CapitalizeAllWordsandFixUTF8(string input)
        {
            // Encodes the text with the system default code page and decodes those bytes as UTF-8,
            // so UTF-8 text that was mis-decoded as the default code page is read back correctly.
            // The invariant TextInfo then capitalises the first letter of each word, e.g. "my cool
            // mod" becomes "My Cool Mod".
            byte[] ansiBytes = Encoding.Default.GetBytes(input);
            input = Encoding.UTF8.GetString(ansiBytes);
            TextInfo myTI = CultureInfo.InvariantCulture.TextInfo;
            return myTI.ToTitleCase(input);
        }

        private void OnSteamWorkshopUGCDownloaded(RemoteStorageDownloadUGCResult_t pCallback, bool bIOFailure)
        {
            // Any other result skips installation but still moves on to the next mod.
            if (pCallback.m_eResult == EResult.k_EResultOK)
            {
                ulong modid = CurrentDownloadedModID;

                // Construct the local directory
                string modname = System.IO.Path.GetFileNameWithoutExtension(
                    System.IO.Path.GetFileNameWithoutExtension(pCallback.m_pchFileName));

                modname = CapitalizeAllWordsandFixUTF8(modname);

                StatusTextItem.Text = "Downloaded \"" + modname + "\". Installing...";

                Console.WriteLine("- Mod \"{0}\" downloaded!", modname);

                // Make the folders
                string directory = MGame.Instance.ModsManager.CreateModFolders(modid, modname);

                byte[] pvData = new byte[pCallback.m_nSizeInBytes];

                // Reads the whole file from offset 0 into the buffer sized by the callback, and
                // the Close action releases the UGC handle afterwards.
                SteamRemoteStorage.UGCRead(pCallback.m_hFile, pvData, pCallback.m_nSizeInBytes, 0, EUGCReadAction.k_EUGCRead_Close);

                // Decompress it
                byte[] data = Decompress(pvData);


                // Extract it ...
                using (var memStream = new MemoryStream(data))
                {
                    TarReader reader = new TarReader(memStream);
                    ExtractArchive(reader, directory);
                }

                StatusTextItem.Text = "\"" + modname + "\" was installed";
                Console.WriteLine("- Mod \"{0}\" extracted!", directory);

                // The mods manager scans only the top-level files of the new folder;
                // Directory.GetFiles does not recurse.
                OnNewModInstalled(directory, modid);
            }

            CheckNextMod();


        }

        // Runs after that the mod was updated/installed
        private void OnNewModInstalled(string dir, ulong uniqueID)
        {
            string[] files = Directory.GetFiles(dir);
            Console.WriteLine("Importing new mod: \"{0}\" ({1} files)", dir, files.Length);

            // Check for files we can use and move them to the appropriate folders
            MGame.Instance.ModsManager.CheckForModFiles(dir, files, uniqueID);
        }

        // Extracts every entry of the archive below the given directory
        private static void ExtractArchive(TarReader reader, string destDirectory)
        {
            // The trailing separator matters for the prefix test below: without it, a base of
            // "mods/abc" would also accept "mods/abc2/...".
            string basePath = Path.GetFullPath(destDirectory);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            while (reader.MoveNext(true))
            {
                string entryName = reader.FileInfo.FileName;
                if (string.IsNullOrEmpty(entryName))
                    continue;

                string fullPath = Path.GetFullPath(Path.Combine(basePath, entryName));
                // Entries whose combined path resolves outside the destination, such as "../x",
                // are skipped rather than written.
                if (!fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                    continue;

                char last = entryName[entryName.Length - 1];
                // An entry counts as a directory when its name ends in a slash or its header says
                // so; only the folder is created.
                if (last == '/' || last == '\\' || reader.FileInfo.EntryType == EntryType.Directory)
                {
                    Directory.CreateDirectory(fullPath);
                    continue;
                }

                // The parent folders are created first, because File.Create fails when the
                // directory is missing.
                Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                using (FileStream file = File.Create(fullPath))
                {
                    reader.Read(file);
                }
            }
        }

        private byte[] Decompress(byte[] gzip)
        {
            // Create a GZIP stream with decompression mode.
            // ... Then create a buffer and write into while reading from the GZIP stream.
            using (GZipStream stream = new GZipStream(new MemoryStream(gzip), CompressionMode.Decompress))
            {
                const int size = 4096;
                byte[] buffer = new byte[size];
                using (MemoryStream memory = new MemoryStream())
                {
                    int count = 0;
                    do
                    {
                        // Reads in 4096-byte chunks until Read returns 0, so the whole
                        // decompressed archive is held in memory before extraction.
                        count = stream.Read(buffer, 0, size);
                        if (count > 0)
                        {
                            memory.Write(buffer, 0, count);
                        }
                    }
                    while (count > 0);
                    return memory.ToArray();
                }
            }
        }


    }
}
