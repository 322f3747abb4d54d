/*
 * Maps each tree node to a path on the local disk and carries out each tree operation directly
 * with System.IO. Only the top node stores a full path; every other node rebuilds its path from
 * its parent's LocalPath plus its own DisplayName, so children keep no path of their own. Child
 * nodes come from enumerating the folder and take a snapshot of size, attributes and times from a
 * FileSystemInfo. Writes and size changes share one read-write handle per node, opened on first
 * use, which RenameCore, DeleteCore and MoveCore close before touching the disk entry.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// A file or folder on the local disk. The top one is a disk folder added under the root with
    /// a display name of its own (CloudAPIList.AddLocalFolder); the others take their disk names.
    /// Every operation acts on the disk.
    /// </summary>
    public class LocalFileTreeItem : FileTreeItem
    {
        /// <summary>
        /// Set only by the public constructor for the top node; null on every other node, which
        /// makes LocalPath derive from the parent.
        /// </summary>
        readonly string rootPath;
        /// <summary>
        /// Opened by the first WriteFile or SetSize and reused by later ones; guarded by lock(this)
        /// and released by CloseFile.
        /// </summary>
        SafeFileHandle writeHandle;

        /// <summary>
        /// The top of a local folder: the disk folder at path, shown as displayName.
        /// </summary>
        public LocalFileTreeItem(string path, string displayName) : this(new DirectoryInfo(path), displayName)
        {
            // Stored as a full path so that children combining onto it get absolute paths even
            // when path was relative to the current directory.
            rootPath = Path.GetFullPath(path);
        }

        /// <summary>
        /// Used for children and new items; displayName must be the disk name, because LocalPath
        /// combines it with the parent's path to find the entry.
        /// </summary>
        LocalFileTreeItem(FileSystemInfo info, string displayName)
        {
            SetName(displayName);
            // The kind comes from the runtime class of info, not from its attributes.
            FileType = info is DirectoryInfo ? FileType.Directory : FileType.File;
            Read(info);
        }

        void Read(FileSystemInfo info)
        {
            // Folders always report size 0.
            size = info is FileInfo f ? f.Length : 0;
            Attributes = info.Attributes;
            base.CreateTime = info.CreationTime;
            base.AccessTime = info.LastAccessTime;
            base.WriteTime = info.LastWriteTime;
        }

        public override bool IsLocal => true;

        /// <summary>
        /// The node's place on the disk.
        /// </summary>
        public string LocalPath => rootPath ?? Path.Combine(((LocalFileTreeItem)Parent).LocalPath, DisplayName);

        /// <summary>
        /// Built anew on each use from the current LocalPath, so the time setters act on wherever
        /// the node sits now.
        /// </summary>
        FileSystemInfo Info => IsDirectory ? new DirectoryInfo(LocalPath) : new FileInfo(LocalPath);

        /// <summary>
        /// The disk is set first, so if that setter throws, the cached time keeps its old value.
        /// </summary>
        public override DateTime CreateTime { get => base.CreateTime; set { Info.CreationTime = value; base.CreateTime = value; } }
        public override DateTime AccessTime { get => base.AccessTime; set { Info.LastAccessTime = value; base.AccessTime = value; } }
        public override DateTime WriteTime { get => base.WriteTime; set { Info.LastWriteTime = value; base.WriteTime = value; } }

        protected override bool ListsChildren => true;

        protected override Task<List<FileTreeItem>> LoadSubFiles(CancellationToken token)
        {
            // Reads the folder as it is at the time of the call; each child gets no rootPath, so
            // its path is derived through this node.
            var list = new DirectoryInfo(LocalPath).EnumerateFileSystemInfos().Select(x => (FileTreeItem)new LocalFileTreeItem(x, x.Name)).ToList();
            return Task.FromResult(list);
        }

        protected override Task<FileTreeItem> CreateFolderCore(string name)
        {
            // Directory.CreateDirectory returns the existing folder without error if it is already
            // there.
            return Task.FromResult<FileTreeItem>(new LocalFileTreeItem(Directory.CreateDirectory(Path.Combine(LocalPath, name)), name));
        }

        protected override Task<FileTreeItem> CreateFileCore(string name, int openContext)
        {
            var path = Path.Combine(LocalPath, name);
            // File.Create leaves an empty file (truncating one that exists) and returns an open
            // stream; disposing it frees the file so WriteHandle can open it later.
            File.Create(path).Dispose();
            return Task.FromResult<FileTreeItem>(new LocalFileTreeItem(new FileInfo(path), name));
        }

        protected override Task<bool> RenameCore(string newName)
        {
            // The write handle is closed first so the file is not held open while it moves.
            CloseFile();
            // The new name stays in the same folder: C:\a\b.txt renamed to c.txt becomes
            // C:\a\c.txt.
            var dest = Path.Combine(Path.GetDirectoryName(LocalPath), newName);
            if (IsDirectory)
                Directory.Move(LocalPath, dest);
            else
                File.Move(LocalPath, dest);
            return Task.FromResult(true);
        }

        protected override Task<bool> DeleteCore(bool recycle)
        {
            CloseFile();
            if (IsDirectory)
                Directory.Delete(LocalPath, true);
            else
                File.Delete(LocalPath);
            return Task.FromResult(true);
        }

        /// <summary>
        /// MoveCore casts dest to LocalFileTreeItem, which this check guarantees.
        /// </summary>
        protected override bool CanMoveInPlace(FileTreeItem dest) => dest is LocalFileTreeItem;

        protected override Task<bool> MoveCore(FileTreeItem dest, CancellationToken token)
        {
            CloseFile();
            // Keeps the current name under the destination folder.
            var target = Path.Combine(((LocalFileTreeItem)dest).LocalPath, DisplayName);
            if (IsDirectory)
                Directory.Move(LocalPath, target);
            else
                File.Move(LocalPath, target);
            return Task.FromResult(true);
        }

        public override int ReadFile(byte[] buffer, long offset, int count)
        {
            return ReadAt(LocalPath, buffer, offset, count);
        }

        /// <summary>
        /// Reads up to count bytes of the disk file at offset (fewer only at its end); -1 on error.
        /// </summary>
        internal static int ReadAt(string path, byte[] buffer, long offset, int count)
        {
            try
            {
                // Opened for each call; the sharing flags let it coexist with the node's write
                // handle and with deletes.
                using var handle = File.OpenHandle(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
                int total = 0, read;
                // RandomAccess.Read may return less than asked, so it loops until count is filled
                // or a read gives 0. Count 10 at offset 95 of a 100-byte file: reads 5, then 0,
                // returns 5.
                while (total < count && (read = RandomAccess.Read(handle, buffer.AsSpan(total, count - total), offset + total)) > 0)
                    total += read;
                return total;
            }
            catch (Exception ex)
            {
                logger.Error($"Read {path}: {ex.Message}");
                // -1 tells failure apart from a short read at the end of the file.
                return -1;
            }
        }

        SafeFileHandle WriteHandle()
        {
            // The lock keeps concurrent writers from opening two handles.
            lock (this)
                return writeHandle ??= File.OpenHandle(LocalPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        public override int WriteFile(byte[] buffer, long offset, int count, int context)
        {
            try
            {
                RandomAccess.Write(WriteHandle(), buffer.AsSpan(0, count), offset);
                // The cached size grows only when writing past the end: size 100 and 10 bytes at
                // 95 gives 105; 10 bytes at 0 keeps 100.
                size = Math.Max(size, offset + count);
                // Sets only the cached time, bypassing the override, so no extra disk call is
                // made.
                base.WriteTime = DateTime.Now;
                return count;
            }
            catch (Exception ex)
            {
                logger.Error($"Write {LocalPath}: {ex.Message}");
                return -1;
            }
        }

        public override bool SetSize(long newSize)
        {
            try
            {
                // SetLength may grow or shrink the file through the shared handle.
                RandomAccess.SetLength(WriteHandle(), newSize);
                size = newSize;
                return true;
            }
            catch (Exception ex)
            {
                logger.Error($"SetSize {LocalPath}: {ex.Message}");
                return false;
            }
        }

        public override bool FlushFile()
        {
            // Flushes only if a write handle is open; it returns true either way.
            lock (this)
                if (writeHandle != null)
                    RandomAccess.FlushToDisk(writeHandle);
            return true;
        }

        public override void CloseFile()
        {
            lock (this)
            {
                writeHandle?.Dispose();
                writeHandle = null;
            }
        }

        public override Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
        {
            // Reports the space of the drive that holds this node's path.
            return Task.FromResult(DiskSpaceInfo.OfDrive(LocalPath));
        }
    }
}
