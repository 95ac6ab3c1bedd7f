// Stand-in for the Steam client API (Steamworks.NET shape): the handle types, enums and call result /
// callback structs the game uses.

namespace Steamworks
{
	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
	}

	public struct PublishedFileId_t
	{
		public ulong m_PublishedFileId;
		public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
	}

	public struct UGCHandle_t
	{
		public ulong m_UGCHandle;
		public UGCHandle_t(ulong value) { m_UGCHandle = value; }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
		public SteamAPICall_t(ulong value) { m_SteamAPICall = value; }
	}

	public struct PublishedFileUpdateHandle_t
	{
		public ulong m_PublishedFileUpdateHandle;
		public PublishedFileUpdateHandle_t(ulong value) { m_PublishedFileUpdateHandle = value; }
	}

	public enum EResult
	{
		k_EResultOK = 1,
		k_EResultInvalidParam = 8,
		k_EResultFileNotFound = 9,
		k_EResultNotLoggedOn = 21,
	}

	public enum EUGCReadAction
	{
		k_EUGCRead_ContinueReadingUntilFinished = 0,
		k_EUGCRead_Close = 2,
	}

	public enum ERemoteStoragePublishedFileVisibility
	{
		k_ERemoteStoragePublishedFileVisibilityPrivate = 2,
	}

	public enum EWorkshopFileType
	{
		k_EWorkshopFileTypeCommunity = 0,
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
	}

	public struct RemoteStorageFileShareResult_t
	{
		public EResult m_eResult;
	}

	public struct RemoteStoragePublishFileResult_t
	{
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
	}

	public struct RemoteStorageUpdatePublishedFileResult_t
	{
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
	}

	public struct RemoteStorageEnumerateUserSubscribedFilesResult_t
	{
		public EResult m_eResult;
		public int m_nResultsReturned;
		public int m_nTotalResultCount;
		public PublishedFileId_t[] m_rgPublishedFileId;
	}

	public struct RemoteStorageGetPublishedFileDetailsResult_t
	{
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
		public UGCHandle_t m_hFile;
		public string m_pchFileName;
		public uint m_rtimeCreated;
		public uint m_rtimeUpdated;
	}

	public struct RemoteStorageDownloadUGCResult_t
	{
		public EResult m_eResult;
		public UGCHandle_t m_hFile;
		public string m_pchFileName;
		public int m_nSizeInBytes;
	}
}
