// Plain stand-in for the WinFsp .NET binding (winfsp-msil.dll, shipped with the WinFsp driver and
// not served by any registry here). There is no driver behind it: FileSystemHost.Mount only calls
// the file system's Init and Mounted and reports success, Unmount calls Unmounted, and no
// operation ever arrives from an operating system.
using System.Security.AccessControl;

namespace Fsp.Interop
{
    public struct FileInfo
    {
        public UInt32 FileAttributes;
        public UInt32 ReparseTag;
        public UInt64 AllocationSize;
        public UInt64 FileSize;
        public UInt64 CreationTime;
        public UInt64 LastAccessTime;
        public UInt64 LastWriteTime;
        public UInt64 ChangeTime;
        public UInt64 IndexNumber;
        public UInt32 HardLinks;
        public UInt32 EaSize;
    }

    public struct VolumeInfo
    {
        public UInt64 TotalSize;
        public UInt64 FreeSize;
        public string VolumeLabel;

        /// <summary>
        /// Keeps the whole label string, whereas WinFsp copies the label into a fixed buffer of 32
        /// UTF-16 characters and cuts any longer label short.
        /// </summary>
        public void SetVolumeLabel(String label) => VolumeLabel = label;
    }
}

namespace Fsp
{
    using FileInfo = Fsp.Interop.FileInfo;
    using VolumeInfo = Fsp.Interop.VolumeInfo;

    public class FileSystemBase
    {
        public const Int32 STATUS_SUCCESS = 0;
        public const Int32 STATUS_PENDING = 0x00000103;
        public const Int32 STATUS_END_OF_FILE = unchecked((Int32)0xC0000011);
        public const Int32 STATUS_INVALID_DEVICE_REQUEST = unchecked((Int32)0xC0000010);
        public const Int32 STATUS_ACCESS_DENIED = unchecked((Int32)0xC0000022);
        public const Int32 STATUS_OBJECT_NAME_NOT_FOUND = unchecked((Int32)0xC0000034);
        public const Int32 STATUS_OBJECT_NAME_COLLISION = unchecked((Int32)0xC0000035);
        public const Int32 STATUS_OBJECT_PATH_NOT_FOUND = unchecked((Int32)0xC000003A);
        public const Int32 STATUS_DIRECTORY_NOT_EMPTY = unchecked((Int32)0xC0000101);
        public const UInt32 CleanupDelete = 0x01;
        public const UInt32 CleanupSetAllocationSize = 0x02;
        public const UInt32 CleanupSetArchiveBit = 0x10;
        public const UInt32 CleanupSetLastAccessTime = 0x20;
        public const UInt32 CleanupSetLastWriteTime = 0x40;
        public const UInt32 CleanupSetChangeTime = 0x80;

        /// <summary>
        /// Gives this process's own id, whereas in WinFsp it is the id of the process that issued
        /// the file system request being served.
        /// </summary>
        public static int GetOperationProcessId() => Environment.ProcessId;

        public virtual Int32 Init(Object Host) => STATUS_SUCCESS;
        public virtual Int32 Mounted(Object Host) => STATUS_SUCCESS;
        public virtual void Unmounted(Object Host) { }
        public virtual Int32 GetVolumeInfo(out VolumeInfo VolumeInfo) { VolumeInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 SetVolumeLabel(String VolumeLabel, out VolumeInfo VolumeInfo) { VolumeInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 GetSecurityByName(String FileName, out UInt32 FileAttributes, ref Byte[] SecurityDescriptor) { FileAttributes = 0; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 Create(String FileName, UInt32 CreateOptions, UInt32 GrantedAccess, UInt32 FileAttributes, Byte[] SecurityDescriptor, UInt64 AllocationSize, out Object FileNode, out Object FileDesc, out FileInfo FileInfo, out String NormalizedName)
        { FileNode = FileDesc = null; FileInfo = default; NormalizedName = null; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 Open(String FileName, UInt32 CreateOptions, UInt32 GrantedAccess, out Object FileNode, out Object FileDesc, out FileInfo FileInfo, out String NormalizedName)
        { FileNode = FileDesc = null; FileInfo = default; NormalizedName = null; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 Overwrite(Object FileNode, Object FileDesc, UInt32 FileAttributes, Boolean ReplaceFileAttributes, UInt64 AllocationSize, out FileInfo FileInfo) { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual void Cleanup(Object FileNode, Object FileDesc, String FileName, UInt32 Flags) { }
        public virtual void Close(Object FileNode, Object FileDesc) { }
        public virtual Int32 Read(Object FileNode, Object FileDesc, IntPtr Buffer, UInt64 Offset, UInt32 Length, out UInt32 BytesTransferred) { BytesTransferred = 0; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 Write(Object FileNode, Object FileDesc, IntPtr Buffer, UInt64 Offset, UInt32 Length, Boolean WriteToEndOfFile, Boolean ConstrainedIo, out UInt32 BytesTransferred, out FileInfo FileInfo)
        { BytesTransferred = 0; FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 Flush(Object FileNode, Object FileDesc, out FileInfo FileInfo) { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 GetFileInfo(Object FileNode, Object FileDesc, out FileInfo FileInfo) { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 GetDirInfoByName(Object ParentNode, Object FileDesc, String FileName, out String NormalizedName, out FileInfo FileInfo)
        { NormalizedName = null; FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 SetBasicInfo(Object FileNode, Object FileDesc, UInt32 FileAttributes, UInt64 CreationTime, UInt64 LastAccessTime, UInt64 LastWriteTime, UInt64 ChangeTime, out FileInfo FileInfo)
        { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 SetFileSize(Object FileNode, Object FileDesc, UInt64 NewSize, Boolean SetAllocationSize, out FileInfo FileInfo) { FileInfo = default; return STATUS_INVALID_DEVICE_REQUEST; }
        public virtual Int32 CanDelete(Object FileNode, Object FileDesc, String FileName) => STATUS_INVALID_DEVICE_REQUEST;
        public virtual Int32 Rename(Object FileNode, Object FileDesc, String FileName, String NewFileName, Boolean ReplaceIfExists) => STATUS_INVALID_DEVICE_REQUEST;
        public virtual Int32 GetSecurity(Object FileNode, Object FileDesc, ref Byte[] SecurityDescriptor) => STATUS_INVALID_DEVICE_REQUEST;
        public virtual Int32 SetSecurity(Object FileNode, Object FileDesc, AccessControlSections Sections, Byte[] SecurityDescriptor) => STATUS_INVALID_DEVICE_REQUEST;
        public virtual Boolean ReadDirectoryEntry(Object FileNode, Object FileDesc, String Pattern, String Marker, ref Object Context, out String FileName, out FileInfo FileInfo)
        { FileName = null; FileInfo = default; return false; }
        public virtual Int32 ReadDirectory(Object FileNode, Object FileDesc, String Pattern, String Marker, IntPtr Buffer, UInt32 Length, out UInt32 BytesTransferred)
            => SeekableReadDirectory(FileNode, FileDesc, Pattern, Marker, Buffer, Length, out BytesTransferred);

        /// <summary>
        /// Walks ReadDirectoryEntry to its end; with no driver there is no buffer to fill.
        /// </summary>
        public Int32 SeekableReadDirectory(Object FileNode, Object FileDesc, String Pattern, String Marker, IntPtr Buffer, UInt32 Length, out UInt32 BytesTransferred)
        {
            // Fills no buffer and reports 0 bytes transferred, whereas WinFsp adds each entry to
            // Buffer until the buffer is full and marks the end of the listing.
            Object context = null;
            while (ReadDirectoryEntry(FileNode, FileDesc, Pattern, Marker, ref context, out _, out _))
            {
            }
            BytesTransferred = 0;
            return STATUS_SUCCESS;
        }
    }

    public class FileSystemHost : IDisposable
    {
        private readonly FileSystemBase fileSystem;
        private ulong nextHint;
        private bool mounted;

        public FileSystemHost(FileSystemBase fileSystem)
        {
            this.fileSystem = fileSystem;
        }

        public String FileSystemName { get; set; }
        public String Prefix { get; set; }
        public UInt16 SectorSize { get; set; }
        public UInt16 SectorsPerAllocationUnit { get; set; }
        public UInt32 VolumeInfoTimeout { get; set; }
        public UInt64 VolumeCreationTime { get; set; }
        public UInt32 VolumeSerialNumber { get; set; }
        public Boolean CaseSensitiveSearch { get; set; }
        public Boolean CasePreservedNames { get; set; }
        public Boolean UnicodeOnDisk { get; set; }
        public Boolean PersistentAcls { get; set; }
        public Boolean ReparsePoints { get; set; }
        public Boolean ReparsePointsAccessCheck { get; set; }
        public Boolean NamedStreams { get; set; }
        public Boolean PostCleanupWhenModifiedOnly { get; set; }
        public Boolean AllowOpenInKernelMode { get; set; }
        public Boolean FlushAndPurgeOnCleanup { get; set; }
        public Boolean PassQueryDirectoryFileName { get; set; }

        /// <summary>
        /// MountPoint, SecurityDescriptor, Synchronized and DebugLog are ignored. An exception from
        /// Init or Mounted reaches the caller here, whereas WinFsp turns it into a status. Any
        /// status other than STATUS_SUCCESS from Init ends the mount here, where WinFsp stops only
        /// on a negative (failure) status.
        /// </summary>
        public Int32 Mount(String MountPoint, Byte[] SecurityDescriptor = null, Boolean Synchronized = false, UInt32 DebugLog = 0)
        {
            int result = fileSystem.Init(this);
            if (result != FileSystemBase.STATUS_SUCCESS)
                return result;
            result = fileSystem.Mounted(this);
            mounted = result == FileSystemBase.STATUS_SUCCESS;
            return result;
        }

        public void Unmount()
        {
            if (!mounted)
                return;
            mounted = false;
            fileSystem.Unmounted(this);
        }

        /// <summary>
        /// Returns a new counter value (1, 2, 3, ...) on each call, whereas WinFsp returns the hint
        /// of the request now being served, which the Send*Response calls then answer.
        /// </summary>
        public UInt64 GetOperationRequestHint() => Interlocked.Increment(ref nextHint);

        /// <summary>
        /// Does nothing, as do the other two Send*Response methods, whereas in WinFsp they complete
        /// a request that was left pending.
        /// </summary>
        public void SendReadResponse(UInt64 RequestHint, Int32 Status, UInt32 BytesTransferred) { }

        public void SendWriteResponse(UInt64 RequestHint, Int32 Status, UInt32 BytesTransferred, ref Fsp.Interop.FileInfo FileInfo) { }

        public void SendReadDirectoryResponse(UInt64 RequestHint, Int32 Status, UInt32 BytesTransferred) { }

        public void Dispose() => Unmount();
    }
}
