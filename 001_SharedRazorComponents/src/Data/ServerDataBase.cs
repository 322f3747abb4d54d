/*
 * Declares the host's server settings as abstract read-write properties: a temp folder, folder
 * auto-refresh, buffer and timeout sizes, per-provider download threads and read lengths, a global
 * rate limit, hash files, forced garbage collection, task limits, extra folders, file name replace
 * rules and an update channel. A host subclass stores the values; nothing here sets defaults or
 * checks ranges.
 */
namespace SharedRazorComponents.Data
{
    public abstract class ServerDataBase
    {
        public abstract string TempFolder { get; set; }
        public abstract bool AutoRefreshFolder { get; set; }
        public abstract int FolderRefreshTimeInSeconds { get; set; }
        public abstract long MaxBufferPoolSize { get; set; }
        /// <summary>
        /// Units come only from the name suffixes, such as InSeconds, InKB, InMB, MBPS and
        /// BytesPerSecond, and no conversion happens here.
        /// </summary>
        public abstract int ReadDataEventReadTimeoutInSeconds { get; set; }
        public abstract int Cloud115AttachedFileNum { get; set; }
        public abstract int Cloud115DownloadThreadsPerHost { get; set; }
        public abstract long Cloud115ThreadReadLengthInKB { get; set; }
        public abstract long Cloud115TargetDownloadMBPS { get; set; }
        public abstract int Cloud189DownloadThreads { get; set; }
        public abstract long Cloud189ThreadReadLengthInKB { get; set; }
        public abstract int CloudAliyunDriveDownloadThreads { get; set; }
        public abstract long CloudAliyunDriveThreadReadLengthInKB { get; set; }
        public abstract bool CloudAliyunDriveKeepAlive { get; set; }
        public abstract long MaxGlobalDownloadBytesPerSecond { get; set; }
        public abstract bool EnableCloudFSFile { get; set; }
        public abstract bool SaveHashFiles { get; set; }
        public abstract long HashFileMinSizeInMB { get; set; }
        public abstract bool UploadImageFileAsHash { get; set; }
        public abstract bool ForceGCOnCloseFile { get; set; }
        public abstract long GCIntervalInMiniSeconds { get; set; }
        public abstract long MaxTransferTasks { get; set; }
        public abstract long MaxPreprocessTasks { get; set; }
        public abstract bool SaveDataToCloud { get; set; }
        public abstract bool AddShareFileDir { get; set; }
        public abstract bool AddCompressFileDir { get; set; }
        public abstract bool KeepOfficeFileHistory { get; set; }
        public abstract bool LoadBaiduMap { get; set; }
        public abstract string FileNameReplaceRules { get; set; }

        public abstract string UpdateChannel { get; set; }
    }
}
