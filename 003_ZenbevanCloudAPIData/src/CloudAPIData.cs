/*
 * Plain data shapes that the cloud-drive program serializes with Newtonsoft.Json. Nearly every
 * member is an auto-property with no logic. Three types have behavior: DataRange derives Length
 * from inclusive start and end offsets, MountInfo.Name falls back to a value built from RootPath,
 * and WebSocketData stamps each new instance from a shared static counter. Members marked
 * JsonIgnore hold runtime-only state that is left out of the JSON. Several enums pin Error, None
 * or Other to far-off values so that those members stay apart from the ordinary sequence counting
 * up from zero.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace Zenbevan.CloudAPI.Data {
    

    #region Info Classes

    public enum CloudFileSyncStatus {
        Normal,
        Uploading,
        Error
    }

    /// <summary>
    /// Error is pinned to 999, so a new state added after Readahead takes 3 and Error's stored or
    /// transmitted value does not change.
    /// </summary>
    public enum DownloaderStatus {
        Idle,
        RequestingData,
        Readahead,
        Error = 999
    }

    public enum WorkingStatus {
        Idle,
        GetRange,
        Paused,
        GetStream,
        ReadAsync,
        AfterReadAsync,
        AfterAddToList,
        AfterRemoveReadDataEvents,
        CurrentLoopFinish,
        ThreadFinish,
        ErrorConnecting,
        ErrorReading,
        ErrorException
    }

    /// <summary>
    /// EndPos is inclusive, so StartPos 100 and EndPos 199 cover 100 bytes.
    /// </summary>
    public class DataRange
    {
        public long StartPos { get; set; }
        public long EndPos { get; set; }


        /// <summary>
        /// Length is computed from the inclusive bounds and is not written to JSON. For 100..199 it
        /// gives 199 - 100 + 1 = 100. Spans must stay within int range because the difference is
        /// cast to int.
        /// </summary>
        [JsonIgnore]
        public int Length { get { return (int)(EndPos - StartPos + 1); } }

        /// <summary>
        /// Newtonsoft.Json builds instances through this constructor. The parameter names s and e
        /// do not match StartPos or EndPos, so the public setters are what fill those properties
        /// from the JSON.
        /// </summary>
        [JsonConstructor]
        public DataRange(long s, long e) {
            StartPos = s; EndPos = e;
        }

        /// <summary>
        /// This is the length-based form, with EndPos = s + l - 1: (100, 100) ends at 199, and l =
        /// 0 puts EndPos one below StartPos with Length 0. A call such as new DataRange(0, 10) with
        /// an int literal binds to this overload rather than (long, long), so EndPos is 9.
        /// </summary>
        public DataRange(long s, int l) {
            StartPos = s;
            EndPos = s + l - 1;
        }
    }

    /// <summary>
    /// Error sits below Init at -1 and Other at int.MaxValue, which leaves 0 to 2 for the normal
    /// lifecycle.
    /// </summary>
    public enum OfflineFileStatus {
        Error = -1,
        Init = 0,
        Downloading = 1,
        Finished = 2,
        Other = int.MaxValue
    }

    public enum UpdateChannel {
        Release,
        Preview,
        Demo,
        Alpha,
        Beta,
        Other = int.MaxValue
    }

    /// <summary>
    /// The listed states count up from 0 in declaration order, so inserting a member shifts every
    /// later numeric value. Only Other is fixed, at int.MaxValue.
    /// </summary>
    public enum TransferStatus {
        WaitforPreprocessing,
        Preprocessing,
        Cancel,
        Transfer,
        Pause,
        Finish,
        InQueue,
        Error,
        Retry,
        Removed,
        FatalError,
        PrivilegeError,
        Other = int.MaxValue
    }

    /// <summary>
    /// None is 999 so that it differs from MD5, which is 0 and is therefore also the default of an
    /// unset HashType.
    /// </summary>
    public enum HashType {
        MD5,
        SHA1,
        None = 999
    }

    /// <summary>
    /// The capability (Can*, Has*) and state (Is*) flags all default to false, so a producer that
    /// sets none leaves every capability off.
    /// </summary>
    public class FileData {
        public string Name { get; set; }
        public long Size { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime WriteTime { get; set; }
        public DateTime AccessTime { get; set; }

        public bool CanSearch { get; set; }
        public bool CanShare { get; set; }
        public bool CanFave { get; set; }
        public bool CanFindDuplicate { get; set; }
        public bool CanMount { get; set; }
        public bool CanUnmount { get; set; }
        public bool CanCreateLink { get; set; }
        public bool HasDetailProperties { get; set; }
        public bool HasOriginalPath { get; set; }
        public bool HasMoreOptions { get; set; }
        public bool IsDirectory { get; set; }
        public bool IsUploading { get; set; }
        public bool IsFaved { get; set; }
        public bool IsShared { get; set; }

        public string? MountedFolder { get; set; }
    }

    public class FileDetailProperties {
        public string FileName { get; set; }
        public long TotalFileCount { get; set; }
        public long TotalFolderCount { get; set; }
        public long TotalSize { get; set; }
        public bool IsFaved { get; set; }
        public bool IsShared { get; set; }
        public string OriginalPath { get; set; }
    }

    public class FileSyncStatus {
        public CloudFileSyncStatus Status { get; set; }
    }

    /// <summary>
    /// The defaults describe a failure: Success is false, Code is -1 and the message is generic, so
    /// a result that is never filled in reads as an unknown error.
    /// </summary>
    public class FileUploadStatus {
        public bool Success { get; set; }
        public int Code { get; set; } = -1;
        public string ErrorMessage { get; set; } = "Unknown Error";
        public bool IsFatalError { get; set; }
    }

    public class OfflineFile {
        public string id { get; set; }
        public string fid { get; set; }
        public string Title { get; set; }
        public long Size { get; set; }
        public float progress { get; set; }
        public OfflineFileStatus status { get; set; }
        public string url { get; set; }
    }



	public class OfflineFileListResult {
		public List<OfflineFile> OfflineFiles { get; set; }
        public int MaxFilesPerPage { get; set; }
		public bool Success { get; set; }
		public string ErrMsg { get; set; }
		public int TotalFiles { get; set; }
		public int QuotaTotal { get; set; }
		public int Quota { get; set; }
	}

	public class OfflineFileAddResult {

        /// <summary>
        /// 表示是否远端设备成功处理了命令。如果用户手动取消了任务，也会返回 Success = true，但是 FilesAdded 为空；而当 Success = false 才表示真正的出错。
        /// </summary>
		public bool Success { get; set; }

        /// <summary>
        /// 错误消息，可以显示给用户
        /// </summary>
		public string ErrMsg { get; set; }

		public int ErrCode { get; set; }

		public List<OfflineFile> FilesAdded { get; set; }
	}

	/// <summary>
	/// ParameterJson carries the arguments as JSON text rather than a typed object, so one Commands
	/// list can hold commands whose arguments have different shapes.
	/// </summary>
	public class ShellCommand {
		public string Command { get; set; }
		public string ParameterJson { get; set; }
	}


	public class CommandResult {
		public List<ShellCommand> Commands { get; set; }
	}

	public class RefreshExplorerCommand {
		public List<string> Paths { get; set; }
		public bool CreateIfNotExist { get; set; }
	}

	public class CloseExplorerCommand {
		public List<string> Paths { get; set; }
	}

	public class SelectExplorersCommand {
		public List<string> SelectExplorers { get; set; }
	}

	/// <summary>
	/// Value is typed object, so on read Newtonsoft.Json fills it with a JSON token or a primitive
	/// rather than any specific class.
	/// </summary>
	public class PropertyData {
		public string PropertyName { get; set; }
		public object Value { get; set;}
	}

    public class UploadTaskInfo {
        public string FullPathDisplayName { get; set; }
        public long Size { get; set; }
        public long UploadedBytes { get; set;}
        public TransferStatus Status { get; set; }
        public string? ErrorMessage { get; set; }
    }

    public class UploadTaskResult {
        public int TotalCount { get; set; }
        public List<UploadTaskInfo> UploadTasks { get; set; }
    }


    /// <summary>
    /// The lowercase property names match the JSON keys exactly. expirationDate stays a string and
    /// is not parsed into a date here.
    /// </summary>
    public class EditThisCookieItem {
        public string domain { get; set; }
        public string expirationDate { get; set; }
        public bool hostOnly { get; set; }
        public bool httpOnly { get; set; }
        public string name { get; set; }
        public string path { get; set; }
        public string sameSite { get; set; }
        public bool secure { get; set; }
        public bool session{ get; set; }
        public string storeId { get; set; }
        public string value { get; set; }
        public int id { get; set; }
    }

    /// <summary>
    /// ExpiresIn is an absolute DateTimeOffset, a moment and not a duration, and CookieString keeps
    /// the cookies as a single string.
    /// </summary>
    public class CloudFileDownloadInfo {
        public string URL { get; set; }
        public string CookieString { get; set; }
        public DateTimeOffset ExpiresIn { get; set; }
    }

    public class FileHash {
        public HashType HashType { get; set; }
        public string HashString { get; set; }
    }

    public class SharedFileInfo {
        public string Name { get; set; }
        public long Size { get; set; }
        public HashType HashType { get; set; }
        public string HashString { get; set; }
        public string SliceHashString { get; set; }
    }

    /// <summary>
    /// This is a recursive tree in which each folder lists its child folders and files. The Total*
    /// counts are stored values and are not computed from those lists.
    /// </summary>
    public class SharedDirectoryInfo {
        public long TotalSize { get; set; }
        public int TotalFiles { get; set; }
        public int TotalFolders { get; set; }
        public string Name { get; set; }
        public List<SharedDirectoryInfo> Folders { get; set; }
        public List<SharedFileInfo> Files { get; set; }
    }

    public class SharedInfo {
        public long TotalSize { get; set; }
        public int TotalFiles { get; set; }
        public int TotalFolders { get; set; }
        public List<SharedDirectoryInfo> Folders { get; set; }
        public List<SharedFileInfo> Files { get; set; }
    }

    public class CloudFSServiceStatus {
        public bool IsLogin { get; set; }
        public string? UserName { get; set; }
        public string? ErrorMessage { get; set; }
    }

    public class CloudFSRegisterStatus {
        public bool IsSuccess { get; set; }
        public string? UserName { get; set; }
        public string? ErrorMessage { get; set; }
    }

    public enum ConnectionStatus {
        Init,
        Success,
        Failed
    }

    public class CloudAPIInfo {
        public bool IsLogin { get; set; }
        public string CloudTypeName { get; set; }
        public string? UserName { get; set; }
        public string CloudName { get; set; }
        public string? ErrorMessage { get; set; }
        public string? RootFolderPath { get; set; }
        public string OfficialURL { get; set; }
        public string MobileAppDownloadURL { get; set; }
        public string? OfflineFileDownloadPath { get; set; }
    }

    

    public class SpaceInfo {
        public long TotalSpace { get; set; }
        public long FreeSpace { get; set; }
        public long UsedSpace { get; set; }
    }

    /// <summary>
    /// Because Local is 0, the Flags attribute gives it no bit of its own:
    /// HasFlag(MountDriveType.Local) is true for every value, so test for Local by equality.
    /// </summary>
    [Flags]
    public enum MountDriveType {
        Local = 0,
        Network = 1
    }

    public class MountInfo {
        private string? _name;
        public string Name {
            get {
#nullable disable
                // Name falls back in order: an explicit name, then the last segment of RootPath,
                // then "CloudDrive". For example, RootPath "/data/Movies" yields "Movies", while a
                // RootPath ending in a separator yields an empty string. Nullable warnings are
                // switched off here because RootPath is declared non-nullable but is tested for
                // null.
                if (string.IsNullOrEmpty(_name)) {
                    if (string.IsNullOrEmpty(RootPath)) {
                        return "CloudDrive";
                    } else {
                        return System.IO.Path.GetFileName(RootPath);
                    }
                }
                return _name;
#nullable enable
            }
            set {
                _name = value;
            }
        }
        public bool AutoMount { get; set; }
        public bool ReadOnly { get; set; }
        public string RootPath { get; set; }
        public string MountPoint { get; set; }
        public MountDriveType DriveType { get; set; }
        /// <summary>
        /// The default is the text "0755", a Unix-style octal mode kept as a string.
        /// </summary>
        public string Permissions { get; set; } = "0755";

        public long Uid { get; set; }
        public long Gid { get; set; }

        /// <summary>
        /// IsMounted and MountFailedReason are excluded from JSON, so a MountInfo read back from
        /// JSON starts with false and null for them.
        /// </summary>
        [JsonIgnore]
        public bool IsMounted { get; set; }

        [JsonIgnore]
        public string? MountFailedReason { get; set; }
    }

    public class SystemInfo {
        public CloudFSServiceStatus CloudFSServiceStatus { get; set; }
        public MountInfo MountInfo { get; set; }
        public List<CloudAPIInfo> CloudAPIList { get; set; }
    }
    #endregion

    #region WebSocketClient

    /// <summary>
    /// Carries the same set of properties as System.Net.Cookie, as a plain serializable copy.
    /// </summary>
    public class CookieData {
        public DateTime TimeStamp { get; set; }
        public bool Secure { get; set; }
        public string Port { get; set; }
        public string Path { get; set; }
        public string Name { get; set; }
        public DateTime Expires { get; set; }
        public bool Expired { get; set; }
        public bool Discard { get; set; }
        public string Value { get; set; }
        public bool HttpOnly { get; set; }
        public Uri? CommentUri { get; set; }
        public string Comment { get; set; }
        public string Domain { get; set; }
        public int Version { get; set; }
    }


    public class WebSocketData {
        /// <summary>
        /// This private static counter is shared by every instance and is never serialized.
        /// </summary>
        private static int ID { get; set; }
        public int MessageID { get; set; }
        public string Command { get; set; }
        public string RawData { get; set; }

        /// <summary>
        /// Each construction takes the current counter value and then increments it, so IDs run 0,
        /// 1, 2 within a process. Deserialization also runs this constructor, which uses up a
        /// number before the MessageID from the JSON overwrites it.
        /// </summary>
        public WebSocketData() {
            MessageID = ID++;
        }
    }

    #endregion

    #region Forms

    public enum QRScanStatus {
        Init,
        WaitForConfirm,
        Finished,
        Error
    }

    public class QRCodeShowerParams {
        public int ID { get; set; }
        public CloudAPIInfo CloudAPIInfo { get; set; }
        public string QRImageURL { get; set; }
        public QRScanStatus Status { get; set; }
    }

    public class VerifyWebBrowserParameters {
        public string URL { get; set; }
        public bool Result { get; set; }
        public string PackedCookieContainer { get; set; }
    }

    


    /// <summary>
    /// 刷新资源管理器中的文件（夹）。
    /// </summary>
    public class RefreshExplorerParameter {
        /// <summary>
        /// 要刷新的路径。
        /// </summary>
        public string Path { get; set; }
        
        /// <summary>
        /// 路径不存在的话，是否要预先创建。
        /// </summary>
        public bool CreateIfNotExist { get; set; }
    }

    /// <summary>
    /// 执行程序的参数。
    /// </summary>
    public class ProcessStartParameter {
        /// <summary>
        /// 要启动的程序名字。
        /// </summary>
        public string ProcessName { get; set; }

        /// <summary>
        /// 指定的程序参数。
        /// </summary>
        public string Parameters { get; set; }
    }
    #endregion

}
