/*
 * Exposes a cloud drive folder tree as a Windows volume through WinFsp: each host callback turns a
 * backslash path into a slash path under MountInfo.RootPath and resolves it to a FileTreeItem
 * through CloudDriveManager.cloudAPIList.Root. Mount runs Init, which replaces any earlier
 * FileSystemHost, and then Host.Mount, which calls back into Init(Object) and then Mounted. Read,
 * Write and ReadDirectory return STATUS_PENDING and finish on a thread-pool task that answers
 * through Host, using a request hint captured beforehand. When a file is opened or created, the
 * caller's process id is stored as its descriptor and handed back to the item on each read and
 * write. Most mutating callbacks answer access denied while MountInfo.ReadOnly is set.
 */
using Fsp;
using FspFileInfo = Fsp.Interop.FileInfo;
using System;
using System.IO;
using Zenbevan.CloudAPI;
using System.Collections.Generic;
using VolumeInfo = Fsp.Interop.VolumeInfo;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.RenderTree;
using static Fsp.FileSystemBase;
using System.Security.Policy;
using Zenbevan.CloudAPI.Data;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Security.Principal;

namespace CloudDriveService
{
    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public class FSPFileSystem : Fsp.FileSystemBase, IFileSystem, IDisposable {
        public MountInfo MountInfo { get; set; }
        /// <summary>
        /// Reported geometry: 512-byte sectors with one sector per allocation unit, so the volume
        /// advertises 512-byte clusters.
        /// </summary>
        public const UInt16 MEMFS_SECTOR_SIZE = 512;
        public const UInt16 MEMFS_SECTORS_PER_ALLOCATION_UNIT = 1;

        CloudDriveManager cloudDriveManager;

        private static NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Maps "/" and null to "" so that prefixing it to a path starting with "/" never doubles
        /// the slash; any other root is returned unchanged.
        /// </summary>
        private string RootPath {
            get {
                return MountInfo.RootPath == "/" ? "" : MountInfo.RootPath ?? "";
            }
        }

        /// <summary>
        /// Strips the mount root from the item's full path and switches to backslashes, for example
        /// root "/Cloud" and "/Cloud/a/b.txt" give "\a\b.txt". It assumes the item lies under the
        /// root.
        /// </summary>
        private string RelativePath(FileTreeItem file)
        {
            return file.FullPathDisplayName.Substring(RootPath.Length).Replace('/', '\\');
        }

        /// <summary>
        /// WinFsp paths arrive converted to "/a/b.txt"; with root "/Cloud/" this yields
        /// "/Cloud/a/b.txt", and with an empty root the path is used as is.
        /// </summary>
        public string FullPath(string path)
        {
            return RootPath.TrimEnd('/') + path;
        }

        /// <summary>
        /// Every lookup goes through the shared CloudDriveManager.cloudAPIList.Root, not through
        /// the cloudDriveManager instance field.
        /// </summary>
        public async Task<FileTreeItem> FindFileByPath(string path)
        {  
            return (await CloudDriveManager.cloudAPIList.Root.FindFileByPath(FullPath(path)));
        }

        protected async Task<FileTreeItem> Root()
        {
            return (await CloudDriveManager.cloudAPIList.Root.FindFileByPath(RootPath));
        }
        public async Task<FileTreeItem> FindParentFileByPath(string path)
        {
            return (await CloudDriveManager.cloudAPIList.Root.FindParentFileByPath(FullPath(path)));
        }

        /// <summary>
        /// Space figures come from the item at the mount root, not from the whole account tree.
        /// </summary>
        private async Task<DiskSpaceInfo> GetSpaceInfo()
        {
            var file = await CloudDriveManager.cloudAPIList.Root.FindFileByPath(RootPath);
            return await file.GetSpaceInfo();
        }

        string volumeLabel = "";
        List<string> ExcludedProcesses = new List<string> { "tsvncache", "dllhost" };

        /// <summary>
        /// The descriptor built from RootSddl is written into the static FileSecurity array, so
        /// every instance rebuilds the same shared default.
        /// </summary>
        public FSPFileSystem(CloudDriveManager driveManager, MountInfo mi)
        {
            MountInfo = mi;
            cloudDriveManager = driveManager;
            RawSecurityDescriptor rawSecurityDescriptor = new RawSecurityDescriptor(RootSddl);
            FileSecurity = new byte[rawSecurityDescriptor.BinaryLength];
            rawSecurityDescriptor.GetBinaryForm(FileSecurity, 0);
        }

        /// <summary>
        /// Unmounts and disposes any previous host first, so calling Mount twice does not leave an
        /// older host attached to the same mount point.
        /// </summary>
        public async Task Init()
        {
            volumeLabel = MountInfo.Name == null ? "" : MountInfo.Name;

            if (Host != null)
            {
                Host.Unmount();
                Host.Dispose();
            }

            // The new host is bound to this instance, so the WinFsp callbacks below all run on it.
            Host = new FileSystemHost(this);
            Host.FileSystemName = Program.DriveFormat;

            await Task.CompletedTask;
        }

        public async Task<bool> Mount()
        {
            await Init();
            if (Host == null) return false;
            // An empty prefix mounts as a local disk, while a "\CloudDrive\<Name>" prefix gives
            // WinFsp a network-style name for the volume.
            if (MountInfo.DriveType == MountDriveType.Local)
            {
                Host.Prefix = ""; // drive root for passthrough-file
            }
            else
            {
                Host.Prefix = @"\CloudDrive\" + MountInfo.Name;
            }

            // Arguments are the mount point, no security descriptor, not synchronized, and a debug
            // log mask of 0; on failure the status name is stored on MountInfo, and on success the
            // stored reason is cleared.
            int res = Host.Mount(MountInfo.MountPoint, null, false, 0);
            MountInfo.MountFailedReason = res == STATUS_SUCCESS ? null : GetStatusString(res);
            return res == STATUS_SUCCESS;
        }
        public bool UnMount()
        {
            if (Host != null)
            {
                Host.Unmount();
            }
            return true;
        }

        /// <summary>
        /// Turns an NTSTATUS into a readable name by scanning FileSystemBase's public Int32 fields
        /// for a matching value, for example returning "STATUS_ACCESS_DENIED" for that constant;
        /// codes with no match come back as decimal text.
        /// </summary>
        static string GetStatusString(int code)
        {
            // This one code is not among the FileSystemBase constants, so it is named here before
            // the reflection scan.
            if (code == unchecked((int)0x80070050)) return "STATUS_MOUNTPOINT_EXISTS";
            foreach (var p in typeof(FileSystemBase).GetFields())
            {
                if (p.FieldType == typeof(Int32) && (Int32)p.GetValue(null) == code)
                    return p.Name;
            }
            return code.ToString();
        }

        /// <summary>
        /// Builds WinFsp metadata from an item: allocation size equals the byte size, change time
        /// copies write time, and access time stays zero. Attributes depend only on the directory
        /// flag and the name, not on the item's Attributes property.
        /// </summary>
        public static FspFileInfo GetFileInfo(FileTreeItem file)
        {
            FspFileInfo fileInfo = new FspFileInfo();
            fileInfo.FileSize = (ulong)file.Size;
            fileInfo.AllocationSize = (ulong)file.Size;
            fileInfo.CreationTime = (ulong)file.CreateTime.ToFileTimeUtc();
            fileInfo.LastWriteTime = (ulong)file.WriteTime.ToFileTimeUtc();
            fileInfo.ChangeTime = (ulong)file.WriteTime.ToFileTimeUtc();
            fileInfo.FileAttributes = (UInt32)(file.IsDirectory ? FileAttributes.Directory : FileAttributes.Archive);
            // For example ".git" reports Directory|Hidden|System and "desktop.ini" reports
            // Archive|Hidden|System.
            if (file.DisplayName.StartsWith(".") || file.DisplayName == "desktop.ini")
            {
                fileInfo.FileAttributes = fileInfo.FileAttributes | (uint)FileAttributes.Hidden | (uint)FileAttributes.System;
            }
            fileInfo.ReparseTag = 0;

            return fileInfo;
        }

        /// <summary>
        /// SDDL default for every item: owner and group are built-in Administrators, and a
        /// protected DACL grants full file access to SYSTEM, Administrators and Everyone.
        /// </summary>
        const string RootSddl =
            "O:BAG:BAD:" +
            "P" +
            "(A;;FA;;;SY)" +
            "(A;;FA;;;BA)" +
            "(A;;FA;;;WD)"; 
        static byte[] FileSecurity;
        /// <summary>
        /// Holds the descriptors that Create received, keyed weakly by item so an entry disappears
        /// with its item; lookups fall back to the static FileSecurity.
        /// </summary>
        readonly ConditionalWeakTable<FileTreeItem, byte[]> fileSecurity = new ConditionalWeakTable<FileTreeItem, byte[]>();

        /// <summary>
        /// Called by WinFsp during Host.Mount to set volume parameters before any file callback
        /// arrives.
        /// </summary>
        public override int Init(Object Host0)
        {
            FileSystemHost Host = (FileSystemHost)Host0;
            Host.SectorSize = MEMFS_SECTOR_SIZE;
            // WinFsp may reuse the last GetVolumeInfo answer for 1000 ms, which limits how often
            // the blocking cloud space query runs.
            Host.VolumeInfoTimeout = 1000;
            Host.SectorsPerAllocationUnit = MEMFS_SECTORS_PER_ALLOCATION_UNIT;
            Host.VolumeCreationTime = (ulong)DateTime.Now.ToFileTimeUtc();   //创建时间
            // Creation time is in 100 ns ticks; dividing by 10,000,000 gives whole seconds since
            // 1601, truncated to 32 bits for the serial number.
            Host.VolumeSerialNumber = (uint)(Host.VolumeCreationTime / (10000 * 1000));
            // Names are matched without regard to case, which matters for the lookups that
            // FindFileByPath performs.
            Host.CaseSensitiveSearch = false;
            Host.CasePreservedNames = false;
            Host.UnicodeOnDisk = true;
            Host.PersistentAcls = true;
            Host.ReparsePoints = false;
            Host.ReparsePointsAccessCheck = false;
            Host.NamedStreams = false;
            Host.PostCleanupWhenModifiedOnly = false;
            Host.AllowOpenInKernelMode = true;
            Host.FlushAndPurgeOnCleanup = true;
            Host.PassQueryDirectoryFileName = false;
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// WinFsp reports that the mount succeeded; the flags on MountInfo are updated before the
        /// manager is told.
        /// </summary>
        public override int Mounted(object Host)
        {
            MountInfo.IsMounted = true;
            MountInfo.MountFailedReason = null;
            cloudDriveManager.OnDriveMounted(this);
            return STATUS_SUCCESS;
        }

        public override void Unmounted(object Host)
        {
            MountInfo.IsMounted = false;
            MountInfo.MountFailedReason = null;
            cloudDriveManager.OnDriveUnmounted(this);
        }

        /// <summary>
        /// Blocks the WinFsp thread on the async space query; the label comes from the volumeLabel
        /// field set in Init or by SetVolumeLabel.
        /// </summary>
        public override int GetVolumeInfo(
            out VolumeInfo VolumeInfo)
        {
            DiskSpaceInfo spaceInfo = this.GetSpaceInfo().GetAwaiter().GetResult();

            VolumeInfo = new VolumeInfo();
            VolumeInfo.FreeSize = (ulong)spaceInfo.free_size;
            VolumeInfo.TotalSize = (ulong)spaceInfo.total_size;
            VolumeInfo.SetVolumeLabel(volumeLabel);

            return STATUS_SUCCESS;
        }

        /// <summary>
        /// On a read-only mount the new label is ignored, but the call still succeeds and returns
        /// the current volume info.
        /// </summary>
        public override int SetVolumeLabel(
            String VolumeLabel,
            out VolumeInfo VolumeInfo)
        {
            if (!MountInfo.ReadOnly)
                this.volumeLabel = VolumeLabel;
            return GetVolumeInfo(out VolumeInfo);
        }

        /// <summary>
        /// WinFsp asks for this before Open or Create to run its access check; any exception during
        /// lookup is logged and reported as not found.
        /// </summary>
        public override int GetSecurityByName(
            String FileName,
            out UInt32 FileAttributes,
            ref Byte[] SecurityDescriptor)
        {
            FileAttributes = 0;
            try
            {
                FileTreeItem file = this.FindFileByPath(FileName.Replace("\\", "/")).Result;
                if (file == null)
                    return STATUS_OBJECT_NAME_NOT_FOUND;

                // A descriptor stored by Create takes precedence over the shared default.
                SecurityDescriptor = fileSecurity.TryGetValue(file, out var security) ? security : FileSecurity;
                if (file.IsDirectory)
                    FileAttributes = (UInt32)System.IO.FileAttributes.Directory;
                return STATUS_SUCCESS;
            }
            catch(Exception ex)
            {
                logger.Error("FSP GetSecurityByName " + FileName + " error: " + ex.Message);
                return STATUS_OBJECT_NAME_NOT_FOUND;
            }
        }
        /// <summary>
        /// Parent lookup comes first, so a missing folder gives path-not-found rather than
        /// name-not-found.
        /// </summary>
        public override int Create(
            String FileName,
            UInt32 CreateOptions,
            UInt32 GrantedAccess,
            UInt32 FileAttributes,
            Byte[] SecurityDescriptor,
            UInt64 AllocationSize,
            out Object FileNode0,
            out Object FileDesc,
            out FspFileInfo FileInfo,
            out String NormalizedName)
        {
            FileNode0 = null;
            FileDesc = null;
            FileInfo = default(FspFileInfo);
            NormalizedName = null;
            if (MountInfo.ReadOnly) return STATUS_ACCESS_DENIED;

            FileTreeItem parentNode = this.FindParentFileByPath(FileName.Replace("\\", "/")).GetAwaiter().GetResult();
            if (parentNode == null)
                return STATUS_OBJECT_PATH_NOT_FOUND;

            FileTreeItem fileNode = FindFileByPath(FileName.Replace("\\", "/")).GetAwaiter().GetResult();
            // An existing target is opened when a directory is requested, which makes creating an
            // existing folder succeed; for a file request it is a collision.
            if (fileNode != null)
            {
                if ((FileAttributes & (UInt32)System.IO.FileAttributes.Directory) != 0)
                {
                    FileNode0 = fileNode;
                    FileInfo = GetFileInfo(fileNode);
                    NormalizedName = this.RelativePath(fileNode);
                    return STATUS_SUCCESS;
                }
                else
                {
                    return STATUS_OBJECT_NAME_COLLISION;
                }
            }

            string name = Path.GetFileName(FileName.Replace("\\", "/"));
            FileTreeItem newFileItem = null;
            if ((FileAttributes & (UInt32)System.IO.FileAttributes.Directory) != 0)
                newFileItem = parentNode.CreateFolder(name).GetAwaiter().GetResult();
            else
            {
                // The calling process id becomes the file descriptor and is later cast back to int
                // by Read and Write; folders leave the descriptor null.
                int ctx = GetOperationProcessId();
                FileDesc = ctx;
                newFileItem = parentNode.CreateFile(name, true, ctx).GetAwaiter().GetResult();
             }

            if (newFileItem == null)
            {
                logger.Error("FSPError Create " + FileName);
                return STATUS_ACCESS_DENIED;
            }

            // Only descriptors supplied by the caller are stored; otherwise later queries get the
            // shared default.
            if (SecurityDescriptor != null)
                fileSecurity.AddOrUpdate(newFileItem, SecurityDescriptor);

            FileNode0 = newFileItem;
            FileInfo = GetFileInfo(newFileItem);
            NormalizedName = this.RelativePath(newFileItem);
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Directories get a null FileDesc; only files open the backing item with the caller's
        /// process id, in read mode.
        /// </summary>
        public override int Open(
            String FileName,
            UInt32 CreateOptions,
            UInt32 GrantedAccess,
            out Object FileNode0,
            out Object FileDesc,
            out FspFileInfo FileInfo,
            out String NormalizedName)
        {
            FileNode0 = null;
            FileDesc = null;
            FileInfo = default(FspFileInfo);
            NormalizedName = null;

            FileTreeItem fileNode = FindFileByPath(FileName.Replace("\\", "/")).GetAwaiter().GetResult();
            if (fileNode == null)
            {
                logger.Error("FSPError Open " + FileName);
                // Lookup failures are logged and answered with this fixed status code instead of a
                // named constant.
                return unchecked((int)0xC00002F0);
            }

            FileNode0 = fileNode;
            FileInfo = GetFileInfo(fileNode);
            NormalizedName = this.RelativePath(fileNode);
            if(!fileNode.IsDirectory)
            {
                int ctx = GetOperationProcessId();
                FileDesc = ctx;
                fileNode.OpenFile(FileMode.OpenOrCreate, FileAccess.Read, ctx);
            }
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Closes the backing file before truncating it to zero and stamping all times with the
        /// current time; the returned size is forced to 0 whatever the item reports.
        /// </summary>
        public override int Overwrite(
            Object FileNode0,
            Object FileDesc,
            UInt32 FileAttributes,
            Boolean ReplaceFileAttributes,
            UInt64 AllocationSize,
            out FspFileInfo FileInfo)
        {
            if (MountInfo.ReadOnly)
            {
                FileInfo = default(FspFileInfo);
                return STATUS_ACCESS_DENIED;
            }
            FileTreeItem fileNode = (FileTreeItem)FileNode0;
            fileNode.CloseFile();
            fileNode.SetSize(0);
            fileNode.SetAllTimes(DateTime.Now);
            FileInfo = GetFileInfo(fileNode);
            FileInfo.FileSize = 0;
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// WinFsp calls this when the last handle is cleaned up; Flags says which updates to apply,
        /// and deletion comes last so the other updates run on the item first.
        /// </summary>
        public override void Cleanup(
            Object FileNode0,
            Object FileDesc,
            String FileName,
            UInt32 Flags)
        {
            FileTreeItem fileNode = (FileTreeItem)FileNode0;
            if (fileNode == null) return;
            if ((Flags & CleanupSetArchiveBit) != 0)
                 if (!fileNode.IsDirectory)
                    fileNode.Attributes |= FileAttributes.Archive;
            
            // Change time has no field of its own here; only access and write times are stamped.
            if ((Flags & (CleanupSetLastAccessTime | CleanupSetLastWriteTime | CleanupSetChangeTime)) != 0)
            {
                DateTime now = DateTime.Now;
                if ((Flags & CleanupSetLastAccessTime) != 0)
                    fileNode.AccessTime = now;
                if ((Flags & CleanupSetLastWriteTime) != 0)
                    fileNode.WriteTime = now;
            }

            // A change to the allocation size is treated as a cue to flush pending data.
            if ((Flags & CleanupSetAllocationSize) != 0)
            {
                fileNode.FlushFile();
            }

            // CanDelete has already rejected non-empty directories; on a read-only mount the
            // delete flag is ignored silently.
            if ((Flags & CleanupDelete) != 0)
            {
                if (!MountInfo.ReadOnly)
                fileNode.Delete().GetAwaiter().GetResult();
            }
        }

        /// <summary>
        /// Runs once per handle after Cleanup; directories own no open file, so only files are
        /// closed.
        /// </summary>
        public override void Close(
            Object FileNode0,
            Object FileDesc)
        {
            FileTreeItem fileNode = (FileTreeItem)FileNode0;
            if (!fileNode.IsDirectory)
            {
                fileNode.CloseFile();
            }
        }

        /// <summary>
        /// Completes a pending read: it reads into a managed buffer, copies the bytes into WinFsp's
        /// buffer, and always sends exactly one response for RequestHint.
        /// </summary>
        async Task InternalRead(
            Object FileNode0,
            IntPtr Buffer,
            UInt64 Offset,
            UInt32 Length,
            UInt64 RequestHint, int context)
        {
            UInt32 BytesTransferred = 0;
            FileTreeItem file = (FileTreeItem)FileNode0;

            byte[] buf = new byte[Length];
            int ret;
            try
            {
                // A thrown exception is logged and turned into ret = -1 so that the error branch
                // still answers the request.
                ret = await file.ReadFileAsync(buf, (long)Offset, (int)Length, context);
            }
            catch (Exception ex)
            {
                logger.Error("FSP Read " + file.DisplayName + " error: " + ex.Message);
                ret = -1;
            }
            if (ret < 0)
            {
                BytesTransferred = 0;
                Host.SendReadResponse(RequestHint, unchecked((int)0xC0000032), BytesTransferred);
            }
            else if (ret == 0)
            {
                BytesTransferred = 0;
                if ((long)Offset < file.Size && Length > 0)
                {
                    Host.SendReadResponse(RequestHint, unchecked((int)0xC0000032), BytesTransferred);
                }
                else
                {
                    Host.SendReadResponse(RequestHint, STATUS_END_OF_FILE, BytesTransferred);
                }
            }
            else
            {
                // Only ret bytes are copied, so a short read leaves the rest of the kernel buffer
                // untouched.
                Marshal.Copy(buf, 0, Buffer, ret);
                BytesTransferred = (UInt32)ret;
                Host.SendReadResponse(RequestHint, STATUS_SUCCESS, BytesTransferred);
            }
        }


        /// <summary>
        /// The request hint must be taken on this callback thread, because it identifies the
        /// current operation; the task then answers through SendReadResponse.
        /// </summary>
        public override int Read(
            Object FileNode0,
            Object FileDesc,
            IntPtr Buffer,
            UInt64 Offset,
            UInt32 Length,
            out UInt32 BytesTransferred)
        {
            var RequestHint = Host.GetOperationRequestHint();
            Task.Run(() =>
            {
                // FileDesc holds the process id that Open or Create stored for files.
                return InternalRead(FileNode0, Buffer, Offset, Length, RequestHint, (int)FileDesc);
            });
            BytesTransferred = 0;
            return STATUS_PENDING;
        }

        /// <summary>
        /// Completes a pending write synchronously inside the task: it copies WinFsp's buffer out,
        /// writes at the resolved offset, and sends one response with updated metadata.
        /// </summary>
        async Task InternalWrite(
            Object FileNode0,
            IntPtr Buffer,
            UInt64 Offset,
            UInt32 Length,
            Boolean WriteToEndOfFile, ulong RequestHint, int context)
        {
            UInt32 BytesTransferred;
            FileTreeItem file = (FileTreeItem)FileNode0;

            byte[] buf = new byte[Length];
            Marshal.Copy(Buffer, buf, 0, (int)Length);
            // Appending resolves the offset from the item's current size when the task runs, not
            // when the request arrived.
            if (WriteToEndOfFile) Offset = (ulong)file.Size;
            int ret = file.WriteFile(buf, (long)Offset, (int)Length, context);
            BytesTransferred = ret < 0 ? 0 : (uint)ret;

            FspFileInfo fileInfo = GetFileInfo(file);
            // The reported size covers the written range even if the item has not grown yet: size
            // 100 and 50 bytes at offset 80 report 130.
            fileInfo.FileSize = Math.Max(fileInfo.FileSize, Offset + Length);
            
            if (ret >= 0)
            {
                Host.SendWriteResponse(RequestHint, STATUS_SUCCESS, BytesTransferred, ref fileInfo);
            }
            else
            {
                Host.SendWriteResponse(RequestHint, unchecked((int)0xC0000904), BytesTransferred,ref fileInfo);
            }
            await Task.CompletedTask;
        }

        public override int Write(
            Object FileNode0,
            Object FileDesc,
            IntPtr Buffer,
            UInt64 Offset,
            UInt32 Length,
            Boolean WriteToEndOfFile,
            Boolean ConstrainedIo,
            out UInt32 BytesTransferred,
            out FspFileInfo FileInfo)
        {
            if(MountInfo.ReadOnly)
            {
                BytesTransferred = 0;
                FileInfo = default(FspFileInfo);
                return STATUS_ACCESS_DENIED;
            }


            FileTreeItem file = (FileTreeItem)FileNode0; 
            // Paging writes may not extend the file; one starting at or beyond the end completes
            // at once with zero bytes and no pending response.
            if (ConstrainedIo && (long)Offset >= file.Size)
            {
                BytesTransferred = 0;
                FileInfo = default(FspFileInfo);
                return STATUS_SUCCESS;
            }

            var RequestHint = Host.GetOperationRequestHint();

            Task.Run(() =>
            {
                return InternalWrite(FileNode0, Buffer, Offset, Length, WriteToEndOfFile, RequestHint, (int)FileDesc);
            });
            BytesTransferred = 0;
            FileInfo = default(FspFileInfo);
            return STATUS_PENDING;
        }

        /// <summary>
        /// FileInfo is filled before the result is checked, so callers get metadata even when the
        /// flush fails.
        /// </summary>
        public override int Flush(
            Object FileNode0,
            Object FileDesc,
            out FspFileInfo FileInfo)
        {
            if (MountInfo.ReadOnly)
            {
                FileInfo = default(FspFileInfo);
                return STATUS_ACCESS_DENIED;
            }
            FileTreeItem fileNode = (FileTreeItem)FileNode0;

            bool ret = fileNode.FlushFile();
            
            FileInfo = GetFileInfo(fileNode);
            if (!ret)
            {
                return unchecked((int)0xC0380013);
            }

            return STATUS_SUCCESS;
        }

        public override int GetFileInfo(
            Object FileNode0,
            Object FileDesc,
            out FspFileInfo FileInfo)
        {
            FileTreeItem fileNode = (FileTreeItem)FileNode0;

            FileInfo = GetFileInfo(fileNode);
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Looks the name up among the parent's children only; the returned name is the path
        /// relative to the mount root.
        /// </summary>
        public override int GetDirInfoByName(
            Object ParentNode0,
            Object FileDesc,
            String FileName,
            out String NormalizedName,
            out FspFileInfo FileInfo)
        {
            FileTreeItem parent = (FileTreeItem)ParentNode0;
            FileTreeItem file = parent.FindSubFileByName(FileName.Replace("\\", "/")).Result;
            if (file == null)
            {
                NormalizedName = null;
                FileInfo = default(FspFileInfo);
                return STATUS_OBJECT_NAME_NOT_FOUND;
            }

            NormalizedName = this.RelativePath(file);
            FileInfo = GetFileInfo(file);
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// A value of 0xFFFFFFFF leaves the attributes alone, and a zero time leaves that time
        /// alone; ChangeTime is not applied.
        /// </summary>
        public override int SetBasicInfo(
            Object FileNode0,
            Object FileDesc,
            UInt32 FileAttributes,
            UInt64 CreationTime,
            UInt64 LastAccessTime,
            UInt64 LastWriteTime,
            UInt64 ChangeTime,
            out FspFileInfo FileInfo)
        {
            if(MountInfo.ReadOnly)
            {
                FileInfo = default(FspFileInfo);
                return STATUS_ACCESS_DENIED;
            }
            FileTreeItem fileNode = (FileTreeItem)FileNode0;
            if (FileAttributes != unchecked((UInt32)(-1)))
                fileNode.Attributes = (System.IO.FileAttributes)FileAttributes;
            // A time that DateTime cannot represent throws here; it is logged and the call still
            // reports success with the current metadata.
            try
            {
                if (CreationTime != 0)
                    fileNode.CreateTime = DateTime.FromFileTimeUtc((long)CreationTime);
                if (LastAccessTime != 0)
                    fileNode.AccessTime = DateTime.FromFileTimeUtc((long)LastAccessTime);
                if (LastWriteTime != 0)
                    fileNode.WriteTime = DateTime.FromFileTimeUtc((long)LastWriteTime);
            }
            catch(Exception e)
            {
                logger.Error("FSP Error: SetBasicInfo " + fileNode.DisplayName + " : " + e.Message);
            }
            FileInfo = GetFileInfo(fileNode);
             
            return STATUS_SUCCESS;
        }

        public override int SetFileSize(
            Object FileNode0,
            Object FileDesc,
            UInt64 NewSize,
            Boolean SetAllocationSize,
            out FspFileInfo FileInfo)
        {
            if (MountInfo.ReadOnly)
            {
                FileInfo = default(FspFileInfo);
                return STATUS_ACCESS_DENIED;
            }
            FileTreeItem fileNode = (FileTreeItem)FileNode0;
            // A request that only changes allocation size alters nothing and just returns current
            // metadata; a failed resize returns the fixed code below.
            if (!SetAllocationSize)
            {
                if (!fileNode.SetSize((long)NewSize))
                {
                    FileInfo = default(FspFileInfo);
                    return unchecked((int)0xC0000904);
                }
            }
            FileInfo = GetFileInfo(fileNode);
            
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Checked before delete-on-close is set; a folder with any sub-file is refused, so Cleanup
        /// never deletes a non-empty one.
        /// </summary>
        public override int CanDelete(
            Object FileNode0,
            Object FileDesc,
            String FileName)
        {
            if (MountInfo.ReadOnly)
            {
                return STATUS_ACCESS_DENIED;
            }
            FileTreeItem fileNode = (FileTreeItem)FileNode0;
            if (fileNode.IsDirectory && fileNode.SubfileCount > 0)
                return STATUS_DIRECTORY_NOT_EMPTY;

            return STATUS_SUCCESS;
        }

        public override int Rename(
            Object FileNode0,
            Object FileDesc,
            String FileName,
            String NewFileName,
            Boolean ReplaceIfExists)
        {
            if (MountInfo.ReadOnly)
            {
                return STATUS_ACCESS_DENIED;
            }
            FileTreeItem fileNode = (FileTreeItem)FileNode0;
            bool success = true;
                 
            // The destination folder is resolved from the new path's directory part; a missing
            // folder gives path-not-found.
            FileTreeItem newParent = this.FindFileByPath(Path.GetDirectoryName(NewFileName).Replace("\\", "/")).GetAwaiter().GetResult();
            string newName = Path.GetFileName(NewFileName);
                // Same folder means a plain rename. Otherwise the item is renamed first, only when
                // the name differs, and then moved, and a failed rename stops before the move.
                if (newParent == fileNode.Parent)
                {
                success = fileNode.Rename(newName).GetAwaiter().GetResult();
                }
                else if (newParent != null)
                {
                //move then rename
                if (newName != fileNode.DisplayName)
                {
                    success = fileNode.Rename(newName).GetAwaiter().GetResult();
                }
                if (!success)
                {
                    return STATUS_ACCESS_DENIED;
                }
                success = fileNode.MoveTo(newParent, true).GetAwaiter().GetResult();
            }
            else
            {
                logger.Error("WinFSP rename file error: newParent not found");
                return STATUS_OBJECT_PATH_NOT_FOUND;
            }
            
            if (!success)
            {
                logger.Error("FSPError Rename " + fileNode?.DisplayName);
                return STATUS_ACCESS_DENIED;
            }

            return STATUS_SUCCESS;
        }

        public override int GetSecurity(
            Object FileNode0,
            Object FileDesc,
            ref Byte[] SecurityDescriptor)
        {
            // Returns the descriptor stored at Create, or the shared default.
            SecurityDescriptor = fileSecurity.TryGetValue((FileTreeItem)FileNode0, out var security) ? security : FileSecurity;
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Apart from the read-only check, the call succeeds without storing SecurityDescriptor, so
        /// GetSecurity keeps returning the earlier value.
        /// </summary>
        public override int SetSecurity(
            Object FileNode0,
            Object FileDesc,
            AccessControlSections Sections,
            Byte[] SecurityDescriptor)
        {
            if (MountInfo.ReadOnly)
            {
                return STATUS_ACCESS_DENIED;
            }
            return STATUS_SUCCESS;
        }

        /// <summary>
        /// Called repeatedly by SeekableReadDirectory, one entry per call; Context keeps the
        /// enumerator between calls and is null on the first.
        /// </summary>
        public override Boolean ReadDirectoryEntry(
            Object FileNode0,
            Object FileDesc,
            String Pattern,
            String Marker,
            ref Object Context,
            out String FileName,
            out FspFileInfo FileInfo)
        {
            FileName = default(String);
            FileInfo = default(FspFileInfo);
            FileTreeItem parent = (FileTreeItem)FileNode0;

             
            // The try block is the body of the null check, so the listing is fetched only once per
            // enumeration.
            IEnumerator<FileTreeItem> context = (IEnumerator<FileTreeItem>)Context;
            if (null == context)
            try
            {
                var items = parent.GetSubFiles().GetAwaiter().GetResult();
                // Resumes after the entry named by Marker; a null or unknown marker gives index
                // -1, so the range starts at 0 and covers the whole list. Pattern is not applied.
                int markerIndex = Marker == null ? -1 : items.FindIndex(s => s.DisplayName == Marker);
                context = items.GetRange(markerIndex + 1, items.Count - markerIndex - 1).GetEnumerator();
                Context = context;
            }
            catch(Exception e)
            {
                logger.Error("FSP ReadDirectoryEntry " + RelativePath(parent) + " error: " + e.Message);
                return false;
            }

            while (context.MoveNext())
            {
                // "." and ".." are produced only if the listing itself contains the parent or its
                // parent item.
                if(context.Current == parent)
                {
                    FileName = ".";
                }
                else if (context.Current == parent.Parent)
                {
                    FileName = "..";
                }
                else
                {
                    FileName = context.Current.DisplayName;
                }
                FileInfo = GetFileInfo(context.Current);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Answers asynchronously like Read: the hint is captured here, and the task fills Buffer
        /// through SeekableReadDirectory and then sends the directory response.
        /// </summary>
        public override Int32 ReadDirectory(
            Object FileNode,
            Object FileDesc,
            String Pattern,
            String Marker,
            IntPtr Buffer,
            UInt32 Length,
            out UInt32 BytesTransferred)
        {
            FileTreeItem parent = (FileTreeItem)FileNode;

            ulong Hint = Host.GetOperationRequestHint();

            Task.Run(() => {
                ReadCloudDirectoryTask(FileNode,
                FileDesc,
                Pattern,
                Marker,
                Buffer,
                Length,
                Hint);
            });

            BytesTransferred = 0;
            return FileSystemBase.STATUS_PENDING;
        }

        /// <summary>
        /// SeekableReadDirectory calls ReadDirectoryEntry until it returns false or Buffer is full,
        /// and the result is then sent for RequestHint.
        /// </summary>
        void ReadCloudDirectoryTask(
            Object FileNode,
            Object FileDesc,
            String Pattern,
            String Marker,
            IntPtr Buffer,
            UInt32 Length,
            UInt64 RequestHint)
        {
            UInt32 BytesTransferred;

            int Result = SeekableReadDirectory(FileNode, FileDesc, Pattern, Marker, Buffer, Length, out BytesTransferred);

            Host.SendReadDirectoryResponse(RequestHint, Result, BytesTransferred);
        }

        /// <summary>
        /// Builds a list of names with "." and ".." for folders other than "/" and relative paths
        /// for the children, then resolves each path again with FindFileByPath as it is yielded.
        /// </summary>
        public bool ReadDirectoryEntry_(
            Object FileNode0,
            Object FileDesc,
            String Pattern,
            String Marker,
            ref Object Context,
            out String FileName,
            out FspFileInfo FileInfo)
        {
            FileName = default(String);
            FileInfo = default(FspFileInfo);
            FileTreeItem parent = (FileTreeItem)FileNode0;

            IEnumerator<string> context = (IEnumerator<string>)Context;
            if (null == context)
                try
                {
                    var names = new List<string>();
                    var items = parent.GetSubFiles().GetAwaiter().GetResult();
                    if(parent.DisplayName != "/")
                    {
                        // Marker null starts at "."; marker "." resumes at "..". For any other
                        // marker both are skipped.
                        if(null == Marker) names.Add(".");
                        if (null == Marker || "." == Marker) names.Add("..");
                    }
                    // FindIndex returns -1 for a null or unmatched marker, so start becomes 0 and
                    // every child is listed.
                    var start = items.FindIndex(s => s.DisplayName == Marker) + 1;
                    var right = items.GetRange(start, items.Count - start);
                    foreach (var f in right)
                    {
                        names.Add(RelativePath(f));
                    }
                    Context = context = names.GetEnumerator();
                }
                catch (Exception e)
                {
                    logger.Error("FSP ReadDirectoryEntry " + parent.FullPathDisplayName + " error: " + e.Message);
                    return false;
                }

            while (context.MoveNext())
            {
                String filename = context.Current;
                if ("." == filename)
                {
                    FileName = ".";
                    FileInfo = GetFileInfo(parent);
                    return true;
                }
                // At a folder without a parent, ".." yields nothing and the loop goes on to the
                // next name.
                if (".." == filename)
                {
                    FileTreeItem file = parent.Parent;
                    if (null != file)
                    {
                        FileName = "..";
                        FileInfo = GetFileInfo(file);
                        return true;
                    }
                }
                else
                {
                    FileTreeItem file = FindFileByPath(filename).GetAwaiter().GetResult();
                    if (null != file)
                    {
                        FileName = file.DisplayName;
                        FileInfo = GetFileInfo(file);
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Set by Init and used by Mount, UnMount and the pending-operation responses; Dispose sets
        /// it to null.
        /// </summary>
        FileSystemHost Host;

        /// <summary>
        /// After disposal Host is null, so Mount must run Init again, which creates a new host.
        /// </summary>
        public void Dispose()
        {
            if (Host != null)
            {
                Host.Dispose();
            }
            Host = null;
        }
    }

    /// <summary>
    /// Plain holder for a Unix owner id, group id and permission bits.
    /// </summary>
    public class UnixFileInfo
    {
        public long uid;
        public long gid;
        public Mono.Unix.Native.FilePermissions filePermissions;
    }
}
