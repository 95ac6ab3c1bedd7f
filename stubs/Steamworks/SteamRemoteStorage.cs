// Stand-in for the Steam client API (Steamworks.NET shape): the user's cloud files and the Workshop, kept in
// the stand-in folder. Layout: cloud/<file name> holds the cloud files; workshop/<id>/ holds a published item's
// file and preview with item.txt ("key=value" lines: title, description, file, preview, tags, visibility,
// created, updated); subscribed.txt lists the user's subscribed item ids. An item's file handle is its id.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Steamworks
{
	public static class SteamRemoteStorage
	{
		private const int EnumeratePageSize = 50;

		private static readonly Dictionary<ulong, Dictionary<string, string>> updates = new Dictionary<ulong, Dictionary<string, string>>();
		private static ulong lastUpdate;
		private static readonly Dictionary<ulong, byte[]> downloads = new Dictionary<ulong, byte[]>();

		#region Cloud files

		private static string CloudPath(string name)
		{
			return StandIn.PathOf("cloud", name);
		}

		private static string[] CloudFiles()
		{
			return Directory.GetFiles(Path.GetDirectoryName(CloudPath("x"))).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		public static int GetFileCount()
		{
			return CloudFiles().Length;
		}

		public static string GetFileNameAndSize(int iFile, out int pnFileSizeInBytes)
		{
			string[] names = CloudFiles();
			pnFileSizeInBytes = 0;
			if (iFile < 0 || iFile >= names.Length)
				return "";
			pnFileSizeInBytes = (int)new FileInfo(CloudPath(names[iFile])).Length;
			return names[iFile];
		}

		public static bool FileWrite(string pchFile, byte[] pvData, int cubData)
		{
			using (FileStream file = File.Create(CloudPath(pchFile)))
				file.Write(pvData, 0, cubData);
			return true;
		}

		public static bool FileDelete(string pchFile)
		{
			if (!File.Exists(CloudPath(pchFile)))
				return false;
			File.Delete(CloudPath(pchFile));
			return true;
		}

		public static SteamAPICall_t FileShare(string pchFile)
		{
			return StandIn.Finish(new RemoteStorageFileShareResult_t { m_eResult = File.Exists(CloudPath(pchFile)) ? EResult.k_EResultOK : EResult.k_EResultFileNotFound });
		}

		#endregion
		#region Workshop items

		private static string ItemPath(ulong id, string name)
		{
			return StandIn.PathOf("workshop", id.ToString(CultureInfo.InvariantCulture), name);
		}

		private static Dictionary<string, string> ReadItem(ulong id)
		{
			string path = ItemPath(id, "item.txt");
			if (!File.Exists(path))
				return null;
			return File.ReadAllLines(path).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
		}

		private static void WriteItem(ulong id, Dictionary<string, string> item)
		{
			File.WriteAllLines(ItemPath(id, "item.txt"), item.Select(p => p.Key + "=" + p.Value));
		}

		/// <summary>Copies a cloud file into the item as its "file" or "preview", replacing the one it had.</summary>
		private static void SetItemFile(ulong id, Dictionary<string, string> item, string key, string cloudFile)
		{
			string old;
			if (item.TryGetValue(key, out old))
				File.Delete(ItemPath(id, old));
			File.Copy(CloudPath(cloudFile), ItemPath(id, cloudFile), true);
			item[key] = cloudFile;
		}

		private static uint Now()
		{
			return (uint)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		private static ulong[] Subscribed()
		{
			string path = StandIn.PathOf("subscribed.txt");
			if (!File.Exists(path))
				return new ulong[0];
			return File.ReadAllLines(path).Where(l => l.Length > 0).Select(l => ulong.Parse(l, CultureInfo.InvariantCulture)).Distinct().ToArray();
		}

		/// <summary>Publishes the cloud file (and preview) as a new item with the next free id, subscribed by the user.</summary>
		public static SteamAPICall_t PublishWorkshopFile(string pchFile, string pchPreviewFile, AppId_t nConsumerAppId, string pchTitle, string pchDescription, ERemoteStoragePublishedFileVisibility eVisibility, IList<string> pTags, EWorkshopFileType eWorkshopFileType)
		{
			var result = new RemoteStoragePublishFileResult_t { m_eResult = EResult.k_EResultFileNotFound };
			lock (StandIn.Sync)
			{
				if (File.Exists(CloudPath(pchFile)) && (pchPreviewFile == null || File.Exists(CloudPath(pchPreviewFile))))
				{
					ulong id = 1 + Directory.GetDirectories(Path.GetDirectoryName(StandIn.PathOf("workshop", "x")))
						.Select(d => { ulong n; return ulong.TryParse(Path.GetFileName(d), out n) ? n : 0; }).DefaultIfEmpty(0UL).Max();
					string now = Now().ToString(CultureInfo.InvariantCulture);
					var item = new Dictionary<string, string> { ["title"] = pchTitle, ["description"] = pchDescription, ["tags"] = string.Join(",", pTags),
						["visibility"] = eVisibility.ToString(), ["created"] = now, ["updated"] = now };
					SetItemFile(id, item, "file", pchFile);
					if (pchPreviewFile != null)
						SetItemFile(id, item, "preview", pchPreviewFile);
					WriteItem(id, item);
					File.AppendAllText(StandIn.PathOf("subscribed.txt"), id.ToString(CultureInfo.InvariantCulture) + Environment.NewLine);
					result = new RemoteStoragePublishFileResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(id) };
				}
			}
			return StandIn.Finish(result);
		}

		public static PublishedFileUpdateHandle_t CreatePublishedFileUpdateRequest(PublishedFileId_t unPublishedFileId)
		{
			lock (StandIn.Sync)
			{
				updates[++lastUpdate] = new Dictionary<string, string> { ["id"] = unPublishedFileId.m_PublishedFileId.ToString(CultureInfo.InvariantCulture) };
				return new PublishedFileUpdateHandle_t(lastUpdate);
			}
		}

		private static bool SetUpdate(PublishedFileUpdateHandle_t updateHandle, string key, string value)
		{
			lock (StandIn.Sync)
			{
				Dictionary<string, string> update;
				if (!updates.TryGetValue(updateHandle.m_PublishedFileUpdateHandle, out update))
					return false;
				update[key] = value;
				return true;
			}
		}

		public static bool UpdatePublishedFileFile(PublishedFileUpdateHandle_t updateHandle, string pchFile)
		{
			return SetUpdate(updateHandle, "file", pchFile);
		}

		public static bool UpdatePublishedFilePreviewFile(PublishedFileUpdateHandle_t updateHandle, string pchPreviewFile)
		{
			return SetUpdate(updateHandle, "preview", pchPreviewFile);
		}

		public static bool UpdatePublishedFileTags(PublishedFileUpdateHandle_t updateHandle, IList<string> pTags)
		{
			return SetUpdate(updateHandle, "tags", string.Join(",", pTags));
		}

		/// <summary>Applies the update's changes to the item; it fails if the item or a named cloud file is missing.</summary>
		public static SteamAPICall_t CommitPublishedFileUpdate(PublishedFileUpdateHandle_t updateHandle)
		{
			var result = new RemoteStorageUpdatePublishedFileResult_t { m_eResult = EResult.k_EResultInvalidParam };
			lock (StandIn.Sync)
			{
				Dictionary<string, string> update;
				if (updates.TryGetValue(updateHandle.m_PublishedFileUpdateHandle, out update))
				{
					updates.Remove(updateHandle.m_PublishedFileUpdateHandle);
					ulong id = ulong.Parse(update["id"], CultureInfo.InvariantCulture);
					Dictionary<string, string> item = ReadItem(id);
					result.m_nPublishedFileId = new PublishedFileId_t(id);
					result.m_eResult = EResult.k_EResultFileNotFound;
					if (item != null && new[] { "file", "preview" }.All(k => !update.ContainsKey(k) || File.Exists(CloudPath(update[k]))))
					{
						foreach (string key in new[] { "file", "preview" }.Where(update.ContainsKey))
							SetItemFile(id, item, key, update[key]);
						if (update.ContainsKey("tags"))
							item["tags"] = update["tags"];
						item["updated"] = Math.Max(Now(), uint.Parse(item["updated"], CultureInfo.InvariantCulture) + 1).ToString(CultureInfo.InvariantCulture);
						WriteItem(id, item);
						result.m_eResult = EResult.k_EResultOK;
					}
				}
			}
			return StandIn.Finish(result);
		}

		public static SteamAPICall_t EnumerateUserSubscribedFiles(uint unStartIndex)
		{
			ulong[] ids;
			lock (StandIn.Sync)
				ids = Subscribed();
			PublishedFileId_t[] page = ids.Skip((int)unStartIndex).Take(EnumeratePageSize).Select(id => new PublishedFileId_t(id)).ToArray();
			return StandIn.Finish(new RemoteStorageEnumerateUserSubscribedFilesResult_t { m_eResult = EResult.k_EResultOK,
				m_nResultsReturned = page.Length, m_nTotalResultCount = ids.Length, m_rgPublishedFileId = page });
		}

		public static SteamAPICall_t GetPublishedFileDetails(PublishedFileId_t unPublishedFileId, uint unMaxSecondsOld)
		{
			ulong id = unPublishedFileId.m_PublishedFileId;
			var result = new RemoteStorageGetPublishedFileDetailsResult_t { m_eResult = EResult.k_EResultFileNotFound, m_nPublishedFileId = unPublishedFileId };
			lock (StandIn.Sync)
			{
				Dictionary<string, string> item = ReadItem(id);
				if (item != null)
				{
					result.m_eResult = EResult.k_EResultOK;
					result.m_hFile = new UGCHandle_t(id);
					result.m_pchFileName = item["file"];
					result.m_rtimeCreated = uint.Parse(item["created"], CultureInfo.InvariantCulture);
					result.m_rtimeUpdated = uint.Parse(item["updated"], CultureInfo.InvariantCulture);
				}
			}
			return StandIn.Finish(result);
		}

		#endregion
		#region Downloads

		/// <summary>Downloads the item's file; UGCRead then reads it.</summary>
		public static SteamAPICall_t UGCDownload(UGCHandle_t hContent, uint unPriority)
		{
			var result = new RemoteStorageDownloadUGCResult_t { m_eResult = EResult.k_EResultFileNotFound, m_hFile = hContent };
			lock (StandIn.Sync)
			{
				Dictionary<string, string> item = ReadItem(hContent.m_UGCHandle);
				if (item != null)
				{
					byte[] data = File.ReadAllBytes(ItemPath(hContent.m_UGCHandle, item["file"]));
					downloads[hContent.m_UGCHandle] = data;
					result.m_eResult = EResult.k_EResultOK;
					result.m_pchFileName = item["file"];
					result.m_nSizeInBytes = data.Length;
				}
			}
			return StandIn.Finish(result);
		}

		/// <summary>Copies downloaded bytes from the offset and returns their count; 0 for a file not downloaded.</summary>
		public static int UGCRead(UGCHandle_t hContent, byte[] pvData, int cubDataToRead, uint cOffset, EUGCReadAction eAction)
		{
			lock (StandIn.Sync)
			{
				byte[] data;
				if (!downloads.TryGetValue(hContent.m_UGCHandle, out data))
					return 0;
				int count = Math.Max(0, Math.Min(cubDataToRead, data.Length - (int)cOffset));
				Array.Copy(data, cOffset, pvData, 0, count);
				if (eAction == EUGCReadAction.k_EUGCRead_Close || (eAction == EUGCReadAction.k_EUGCRead_ContinueReadingUntilFinished && cOffset + count >= data.Length))
					downloads.Remove(hContent.m_UGCHandle);
				return count;
			}
		}

		#endregion
	}
}
