/*
 * Bundles a mod upload's text, archive bytes, cloud file names, share flags, retry counts and
 * update target.
 */
using System.Collections.Generic;

namespace MelodyEscape.SceneComponents
{
    public struct ModUploadData
    {
        public string ModName;
        public string ModDescription;
       public string CloudArchiveFile;
        public string CloudPreviewFile;
        public byte[] ArchiveFileData;
        public string ResultPublishedIDFile;
        public bool CurrentModUploadArchiveShared;
        public bool CurrentModUploadPreviewShared;
        /// <summary>
        /// Struct copies share this list and the archive array, as both are reference types.
        /// </summary>
        public List<string> ModTags;
        public int ArchiveRetryCount;
        public int PreviewRetryCount;
        public bool IsUpdate;
        public ulong UpdatePublishedFileID;
    }
}
