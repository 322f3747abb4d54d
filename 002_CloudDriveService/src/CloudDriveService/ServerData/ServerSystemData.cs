/*
 * Exposes the server's system settings to the shared UI by overriding each ServerDataBase property
 * with a getter and setter on the matching member of CloudDriveManager.systemSettings. No value is
 * kept in this class, so every instance reads and changes the one shared settings object, and a
 * write is visible at once to any other code reading it. No range checks or conversions are done
 * here, and whatever value is set is stored as is.
 */
using SharedRazorComponents.Data;
using System.Net.Sockets;
using Zenbevan.CloudAPI;

namespace CloudDriveService.ServerData
{
    /// <summary>
    /// Adds no validation, saving or default values of its own, only pass-through accessors.
    /// </summary>
    public class ServerSystemData : ServerDataBase
    {
        /// <summary>
        /// The folder path is stored as given, with no check that it exists.
        /// </summary>
        public override string TempFolder { get => CloudDriveManager.systemSettings.TempFolder; set=>CloudDriveManager.systemSettings.TempFolder=value; }
        public override bool AutoRefreshFolder { get => CloudDriveManager.systemSettings.AutoRefreshFolder; set=>CloudDriveManager.systemSettings.AutoRefreshFolder=value; }
        /// <summary>
        /// Passed through unchanged, so zero or negative values are not rejected here.
        /// </summary>
        public override int FolderRefreshTimeInSeconds { get => CloudDriveManager.systemSettings.FolderRefreshTimeInSeconds; set=>CloudDriveManager.systemSettings.FolderRefreshTimeInSeconds=value; }
        /// <summary>
        /// Backed by MaxBufferPoolSizeNew rather than a member of the same name, so code reading
        /// systemSettings directly must use that name.
        /// </summary>
        public override long MaxBufferPoolSize { get => CloudDriveManager.systemSettings.MaxBufferPoolSizeNew; set=>CloudDriveManager.systemSettings.MaxBufferPoolSizeNew=value; }
        /// <summary>
        /// This and the next two properties map onto systemSettings members whose names end in New.
        /// </summary>
        public override int Cloud115AttachedFileNum { get => CloudDriveManager.systemSettings.Cloud115AttachedFileNumNew; set=>CloudDriveManager.systemSettings.Cloud115AttachedFileNumNew=value;}
        public override int Cloud115DownloadThreadsPerHost { get => CloudDriveManager.systemSettings.Cloud115DownloadThreadsPerHostNew; set => CloudDriveManager.systemSettings.Cloud115DownloadThreadsPerHostNew = value; }
        /// <summary>
        /// The backing member is spelled Cloud115ThreadReadLenghtInKBNew, and the value stays in
        /// kilobytes with no conversion to bytes.
        /// </summary>
        public override long Cloud115ThreadReadLengthInKB { get => CloudDriveManager.systemSettings.Cloud115ThreadReadLenghtInKBNew; set=>CloudDriveManager.systemSettings.Cloud115ThreadReadLenghtInKBNew=value; }
        /// <summary>
        /// Unlike its neighbours above, this maps to a member of the same name.
        /// </summary>
        public override long Cloud115TargetDownloadMBPS { get => CloudDriveManager.systemSettings.Cloud115TargetDownloadMBPS; set=>CloudDriveManager.systemSettings.Cloud115TargetDownloadMBPS=value; }
        /// <summary>
        /// The Cloud189 and CloudAliyunDrive thread and read-length settings that follow all map to
        /// members of the same name.
        /// </summary>
        public override int Cloud189DownloadThreads { get => CloudDriveManager.systemSettings.Cloud189DownloadThreads; set=>CloudDriveManager.systemSettings.Cloud189DownloadThreads=value; }
        public override long Cloud189ThreadReadLengthInKB { get => CloudDriveManager.systemSettings.Cloud189ThreadReadLengthInKB; set=>CloudDriveManager.systemSettings.Cloud189ThreadReadLengthInKB=value; }
        public override int CloudAliyunDriveDownloadThreads { get => CloudDriveManager.systemSettings.CloudAliyunDriveDownloadThreads; set=>CloudDriveManager.systemSettings.CloudAliyunDriveDownloadThreads=value; }
        public override long CloudAliyunDriveThreadReadLengthInKB { get => CloudDriveManager.systemSettings.CloudAliyunDriveThreadReadLengthInKB; set=>CloudDriveManager.systemSettings.CloudAliyunDriveThreadReadLengthInKB=value; }
        public override bool CloudAliyunDriveKeepAlive { get => CloudDriveManager.systemSettings.CloudAliyunDriveKeepAlive; set=>CloudDriveManager.systemSettings.CloudAliyunDriveKeepAlive=value; }
        /// <summary>
        /// Stored in bytes per second, with no conversion between units.
        /// </summary>
        public override long MaxGlobalDownloadBytesPerSecond { get => CloudDriveManager.systemSettings.MaxGlobalDownloadBytesPerSecond; set=>CloudDriveManager.systemSettings.MaxGlobalDownloadBytesPerSecond=value; }
        public override bool EnableCloudFSFile { get => CloudDriveManager.systemSettings.EnableCloudFSFile; set=>CloudDriveManager.systemSettings.EnableCloudFSFile=value; }
        public override int ReadDataEventReadTimeoutInSeconds { get => CloudDriveManager.systemSettings.ReadDataEventReadTimeoutInSeconds; set=>CloudDriveManager.systemSettings.ReadDataEventReadTimeoutInSeconds=value; }
        public override bool SaveHashFiles { get => CloudDriveManager.systemSettings.SaveHashFiles; set=>CloudDriveManager.systemSettings.SaveHashFiles=value; }
        public override long HashFileMinSizeInMB { get => CloudDriveManager.systemSettings.HashFileMinSizeInMB; set=>CloudDriveManager.systemSettings.HashFileMinSizeInMB=value; }
        public override bool UploadImageFileAsHash { get => CloudDriveManager.systemSettings.UploadImageFileAsHash; set=>CloudDriveManager.systemSettings.UploadImageFileAsHash=value; }
        public override bool ForceGCOnCloseFile { get => CloudDriveManager.systemSettings.ForceGCOnCloseFile; set=>CloudDriveManager.systemSettings.ForceGCOnCloseFile=value; }
        /// <summary>
        /// The interval keeps the unit named by its member, with no conversion.
        /// </summary>
        public override long GCIntervalInMiniSeconds { get => CloudDriveManager.systemSettings.GCIntervalInMiniSeconds; set=>CloudDriveManager.systemSettings.GCIntervalInMiniSeconds=value; }
        public override long MaxTransferTasks { get => CloudDriveManager.systemSettings.MaxTransferTasks; set=>CloudDriveManager.systemSettings.MaxTransferTasks=value; }
        /// <summary>
        /// Backed by MaxPreprocessTasksCount, a member whose name differs from the property's.
        /// </summary>
        public override long MaxPreprocessTasks { get => CloudDriveManager.systemSettings.MaxPreprocessTasksCount; set=>CloudDriveManager.systemSettings.MaxPreprocessTasksCount=value; }
        public override bool SaveDataToCloud { get => CloudDriveManager.systemSettings.SaveDataToCloud; set=>CloudDriveManager.systemSettings.SaveDataToCloud=value; }
        public override bool AddShareFileDir { get => CloudDriveManager.systemSettings.AddShareFileDir; set=>CloudDriveManager.systemSettings.AddShareFileDir=value; }
        public override bool AddCompressFileDir { get => CloudDriveManager.systemSettings.AddCompressFileDir; set=>CloudDriveManager.systemSettings.AddCompressFileDir=value; }
        public override bool KeepOfficeFileHistory { get => CloudDriveManager.systemSettings.KeepOfficeFileHistory; set=>CloudDriveManager.systemSettings.KeepOfficeFileHistory=value; }
        /// <summary>
        /// The update channel and the replace rules below are stored as plain strings, with no
        /// parsing here.
        /// </summary>
        public override string UpdateChannel { get => CloudDriveManager.systemSettings.UpdateChannel; set => CloudDriveManager.systemSettings.UpdateChannel = value; }
        public override bool LoadBaiduMap { get => CloudDriveManager.systemSettings.LoadBaiduMap; set => CloudDriveManager.systemSettings.LoadBaiduMap = value; }
        public override string FileNameReplaceRules { get => CloudDriveManager.systemSettings.FileNameReplaceRules; set => CloudDriveManager.systemSettings.FileNameReplaceRules = value; }

    }
}
