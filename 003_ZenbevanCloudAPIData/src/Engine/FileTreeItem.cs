using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// Directory and File feed the matching values of the gRPC FileType enum.
    /// </summary>
    public enum FileType
    {
        Directory = 0,
        File = 1,
        Other = 2
    }

    /// <summary>
    /// A node of the one tree the service shows: the root, local folders, cloud folders, mounted
    /// archives and virtual files. Paths are "/"-separated; the root's path is "/". A node object
    /// stays the same while it exists (each folder caches its children and a refresh keeps the
    /// nodes it already had), so callers may compare nodes by reference.
    /// Kinds override the protected *Core members; the public members keep the caches right.
    /// </summary>
    public class FileTreeItem
    {
        protected static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        string name = "";
        protected long size;
        DateTime createTime, accessTime, writeTime;
        List<FileTreeItem> subFiles;
        DateTime subFilesTime;
        readonly List<FileTreeItem> mountedFolders = new List<FileTreeItem>();

        public FileTreeItem()
        {
        }

        public string DisplayName => name;
        public FileTreeItem Parent { get; internal set; }
        public FileType FileType { get; set; }
        public bool IsDirectory => FileType == FileType.Directory;
        public FileAttributes Attributes { get; set; }
        public object UserData { get; set; }
        public string ThumbnailURL { get; set; }
        public string PreviewURL { get; set; }
        public bool CanDirectAccessThumbnailURL { get; set; }
        /// <summary>
        /// The folder an archive mounted from this file shows in, or null.
        /// </summary>
        public FileTreeItem MountedFolder { get; internal set; }
        /// <summary>
        /// Last result of GetFileDetailProperties, or null.
        /// </summary>
        public FileDetailProperties DetailProperties { get; protected set; }
        public virtual bool HasDetailProperties => false;
        public virtual bool IsSearchResult => false;
        public virtual bool IsLocal => false;

        public virtual string FullPathDisplayName => Parent == null ? "/" + name : Parent.FullPathDisplayName.TrimEnd('/') + "/" + name;

        public virtual long Size => size;
        public virtual DateTime CreateTime { get => createTime; set => createTime = value; }
        public virtual DateTime AccessTime { get => accessTime; set => accessTime = value; }
        public virtual DateTime WriteTime { get => writeTime; set => writeTime = value; }

        public int SubfileCount => IsDirectory ? GetSubFiles().GetAwaiter().GetResult().Count : 0;

        protected internal void SetName(string newName)
        {
            name = newName;
        }

        public void SetAllTimes(DateTime time)
        {
            CreateTime = time;
            AccessTime = time;
            WriteTime = time;
        }

        /// <summary>
        /// Takes over what a fresh listing says about the node this one stands for.
        /// </summary>
        protected internal virtual void UpdateFrom(FileTreeItem fresh)
        {
            size = fresh.size;
            createTime = fresh.createTime;
            accessTime = fresh.accessTime;
            writeTime = fresh.writeTime;
            ThumbnailURL = fresh.ThumbnailURL;
            PreviewURL = fresh.PreviewURL;
            CanDirectAccessThumbnailURL = fresh.CanDirectAccessThumbnailURL;
        }

        #region children

        /// <summary>
        /// The children of a folder (empty for a file), from the cache unless forceRefresh, the cache
        /// is empty, or AutoRefreshFolder is on and the cache is older than FolderRefreshTimeInSeconds.
        /// Folders mounted from archives in this folder come last.
        /// </summary>
        public async Task<List<FileTreeItem>> GetSubFiles(CancellationToken token = default, bool forceRefresh = false)
        {
            if (!IsDirectory)
                return new List<FileTreeItem>();
            var settings = Vars.Settings;
            bool expired = settings.AutoRefreshFolder && (DateTime.Now - subFilesTime).TotalSeconds > settings.FolderRefreshTimeInSeconds;
            if (subFiles == null || forceRefresh || expired)
                Merge(await LoadSubFiles(token));
            lock (this)
                return subFiles.Concat(mountedFolders).ToList();
        }

        /// <summary>
        /// Lists the children afresh. The default keeps the children the node holds (root, archives).
        /// </summary>
        protected virtual Task<List<FileTreeItem>> LoadSubFiles(CancellationToken token)
        {
            lock (this)
                return Task.FromResult(subFiles?.ToList() ?? new List<FileTreeItem>());
        }

        /// <summary>
        /// Keeps the node already cached for each name that is still listed, so references stay valid.
        /// </summary>
        void Merge(List<FileTreeItem> fresh)
        {
            lock (this)
            {
                var old = (subFiles ?? new List<FileTreeItem>()).GroupBy(x => x.DisplayName).ToDictionary(g => g.Key, g => g.First());
                var result = new List<FileTreeItem>();
                foreach (var f in fresh)
                {
                    if (old.Remove(f.DisplayName, out var o) && o.FileType == f.FileType && o.GetType() == f.GetType())
                    {
                        if (o != f)
                            o.UpdateFrom(f);
                    }
                    else
                    {
                        f.Parent = this;
                        o = f;
                    }
                    result.Add(o);
                }
                result.AddRange(old.Values.Where(x => x.KeepOnRefresh));
                subFiles = result;
                subFilesTime = DateTime.Now;
            }
        }

        /// <summary>
        /// True for a node a listing can't know yet (a new cloud file waiting for its upload).
        /// </summary>
        protected internal virtual bool KeepOnRefresh => false;

        /// <summary>
        /// True when LoadSubFiles lists the children from elsewhere (disk, cloud); a child added to
        /// such a folder before its first listing comes with that listing.
        /// </summary>
        protected virtual bool ListsChildren => false;

        internal void AddChild(FileTreeItem item)
        {
            lock (this)
            {
                item.Parent = this;
                if (subFiles == null && ListsChildren)
                    return;
                subFiles ??= new List<FileTreeItem>();
                if (!subFiles.Contains(item))
                    subFiles.Add(item);
            }
        }

        internal void RemoveChild(FileTreeItem item)
        {
            lock (this)
            {
                subFiles?.Remove(item);
                mountedFolders.Remove(item);
            }
        }

        internal void AddMountedFolder(FileTreeItem folder)
        {
            lock (this)
            {
                folder.Parent = this;
                mountedFolders.Add(folder);
            }
        }

        public async Task<FileTreeItem> FindSubFileByName(string name)
        {
            var files = await GetSubFiles();
            return files.FirstOrDefault(x => x.DisplayName == name) ?? files.FirstOrDefault(x => string.Equals(x.DisplayName, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Resolves a "/"-separated path below this node; a leading "/" still means this node, so the
        /// root resolves absolute paths. Null when a part is missing.
        /// </summary>
        public async Task<FileTreeItem> FindFileByPath(string path)
        {
            FileTreeItem current = this;
            foreach (var part in (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (part == ".")
                    continue;
                current = await current.FindSubFileByName(part);
                if (current == null)
                    return null;
            }
            return current;
        }

        /// <summary>
        /// The folder that holds (or would hold) the last part of the path.
        /// </summary>
        public async Task<FileTreeItem> FindParentFileByPath(string path)
        {
            var p = (path ?? "").TrimEnd('/');
            var i = p.LastIndexOf('/');
            return await FindFileByPath(i <= 0 ? "/" : p.Substring(0, i));
        }

        #endregion

        #region tree operations

        /// <summary>
        /// Creates a sub folder, or returns the folder of that name if there is one; null when a file
        /// has the name.
        /// </summary>
        public async Task<FileTreeItem> CreateFolder(string name)
        {
            var existing = await FindSubFileByName(name);
            if (existing != null)
                return existing.IsDirectory ? existing : null;
            var folder = await CreateFolderCore(name);
            if (folder != null)
                AddChild(folder);
            return folder;
        }

        protected virtual Task<FileTreeItem> CreateFolderCore(string name) => throw new NotSupportedException("Can't create a folder here");

        /// <summary>
        /// Creates an empty file open for writing under the given open context. An existing file of
        /// that name is truncated when overwrite is true, else null is returned.
        /// </summary>
        public async Task<FileTreeItem> CreateFile(string name, bool overwrite, int openContext)
        {
            var existing = await FindSubFileByName(name);
            if (existing != null)
            {
                if (existing.IsDirectory || !overwrite)
                    return null;
                existing.OpenFile(FileMode.Truncate, FileAccess.ReadWrite, openContext);
                return existing.SetSize(0) ? existing : null;
            }
            var file = await CreateFileCore(name, openContext);
            if (file != null)
                AddChild(file);
            return file;
        }

        protected virtual Task<FileTreeItem> CreateFileCore(string name, int openContext) => throw new NotSupportedException("Can't create a file here");

        /// <summary>
        /// The root and what CloudAPIList put under it (local folders, cloud roots) are not renamed,
        /// moved or deleted through the tree.
        /// </summary>
        bool IsFixed => Parent == null || Parent is RootFileTree;

        public async Task<bool> Rename(string newName)
        {
            if (newName == DisplayName)
                return true;
            if (IsFixed || string.IsNullOrEmpty(newName) || newName.Contains('/') || await Parent.FindSubFileByName(newName) is FileTreeItem other && other != this)
                return false;
            if (!await RenameCore(newName))
                return false;
            SetName(newName);
            return true;
        }

        protected virtual Task<bool> RenameCore(string newName) => Task.FromResult(false);

        public async Task<bool> Delete()
        {
            if (IsFixed || !await DeleteCore(true))
                return false;
            Removed();
            return true;
        }

        protected virtual Task<bool> DeleteCore(bool recycle) => Task.FromResult(false);

        /// <summary>
        /// Drops the node from its folder, with any archive mounted from it.
        /// </summary>
        protected internal void Removed()
        {
            if (MountedFolder is ArchiveFileTree archive)
                archive.Unmount();
            Parent?.RemoveChild(this);
        }

        /// <summary>
        /// Deletes items of this folder (null entries fail); true when all went.
        /// </summary>
        public virtual async Task<bool> DeleteFiles(List<FileTreeItem> items, bool recycle)
        {
            bool ok = true;
            foreach (var item in items)
            {
                if (item == null || item.IsFixed || !await item.DeleteCore(recycle))
                    ok = false;
                else
                    item.Removed();
            }
            return ok;
        }

        /// <summary>
        /// Moves this node into dest (an item of the same name there is replaced when overwrite is
        /// true). Nodes of one kind move in place; across kinds the content is copied and this node
        /// deleted.
        /// </summary>
        public async Task<bool> MoveTo(FileTreeItem dest, bool overwrite, CancellationToken token = default)
        {
            if (dest == null || !dest.IsDirectory || IsFixed)
                return false;
            if (dest == Parent)
                return true;
            for (var d = dest; d != null; d = d.Parent)
                if (d == this)
                    return false;
            var existing = await dest.FindSubFileByName(DisplayName);
            if (existing != null && (!overwrite || !await existing.Delete()))
                return false;
            if (CanMoveInPlace(dest))
            {
                if (!await MoveCore(dest, token))
                    return false;
                Parent.RemoveChild(this);
                dest.AddChild(this);
                return true;
            }
            return await CopyTo(dest, token) && await Delete();
        }

        protected virtual bool CanMoveInPlace(FileTreeItem dest) => false;
        protected virtual Task<bool> MoveCore(FileTreeItem dest, CancellationToken token) => Task.FromResult(false);

        async Task<bool> CopyTo(FileTreeItem dest, CancellationToken token)
        {
            if (IsDirectory)
            {
                var folder = await dest.CreateFolder(DisplayName);
                if (folder == null)
                    return false;
                foreach (var child in await GetSubFiles(token))
                    if (!await child.CopyTo(folder, token))
                        return false;
                return true;
            }
            var file = await dest.CreateFile(DisplayName, true, -1);
            if (file == null)
                return false;
            var buffer = new byte[2097152];
            long pos = 0;
            int read;
            while ((read = await ReadFileAsync(buffer, pos, buffer.Length, -1)) > 0)
            {
                token.ThrowIfCancellationRequested();
                if (file.WriteFile(buffer, pos, read, -1) < 0)
                    return false;
                pos += read;
            }
            file.CloseFile();
            return read == 0;
        }

        public virtual async Task MoveToMe(List<FileTreeItem> items, CancellationToken token)
        {
            foreach (var item in items.Where(x => x != null))
                await item.MoveTo(this, true, token);
        }

        #endregion

        #region file content

        public virtual void OpenFile(FileMode mode, FileAccess access, int context)
        {
        }

        /// <summary>
        /// Reads up to count bytes at offset into buffer[0..]: the number read, 0 at the end, &lt;0 on error.
        /// </summary>
        public virtual int ReadFile(byte[] buffer, long offset, int count)
        {
            return 0;
        }

        public virtual Task<int> ReadFileAsync(byte[] buffer, long offset, int count, int context)
        {
            return Task.FromResult(ReadFile(buffer, offset, count));
        }

        /// <summary>
        /// Writes count bytes of buffer at offset: the number written, &lt;0 on error.
        /// </summary>
        public virtual int WriteFile(byte[] buffer, long offset, int count, int context)
        {
            return -1;
        }

        public virtual bool FlushFile()
        {
            return true;
        }

        public virtual void CloseFile()
        {
        }

        public virtual bool SetSize(long newSize)
        {
            return false;
        }

        /// <summary>
        /// A seekable stream over the file's content; disposing it closes the file.
        /// </summary>
        public Stream OpenFileStream(int context, bool writable)
        {
            OpenFile(FileMode.Open, writable ? FileAccess.ReadWrite : FileAccess.Read, context);
            return new FileTreeItemStream(this, context, writable);
        }

        #endregion

        public virtual Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
        {
            return Parent != null ? Parent.GetSpaceInfo(token) : Task.FromResult(DiskSpaceInfo.OfDrive(Vars.WorkingDirectory));
        }

        public virtual Task<FileDetailProperties> GetFileDetailProperties(CancellationToken token)
        {
            return Task.FromResult<FileDetailProperties>(null);
        }

        /// <summary>
        /// The path of the node's real place in the tree (search results live elsewhere).
        /// </summary>
        public virtual Task<string> GetOriginalPath(CancellationToken token)
        {
            return Task.FromResult(FullPathDisplayName);
        }
    }

    /// <summary>
    /// Stream view of a FileTreeItem for readers that need a Stream (metadata, archives, downloads).
    /// </summary>
    class FileTreeItemStream : Stream
    {
        readonly FileTreeItem item;
        readonly int context;
        readonly bool writable;
        long position;
        bool closed;

        public FileTreeItemStream(FileTreeItem item, int context, bool writable)
        {
            this.item = item;
            this.context = context;
            this.writable = writable;
        }

        public override bool CanRead => true;
        public override bool CanSeek => true;
        public override bool CanWrite => writable;
        public override long Length => item.Size;
        public override long Position { get => position; set => position = value; }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return ReadAsync(buffer, offset, count).GetAwaiter().GetResult();
        }

        public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            var data = offset == 0 ? buffer : new byte[count];
            int read = await item.ReadFileAsync(data, position, count, context);
            if (read < 0)
                throw new IOException("Read failed: " + item.FullPathDisplayName);
            if (data != buffer)
                Buffer.BlockCopy(data, 0, buffer, offset, read);
            position += read;
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            var data = offset == 0 ? buffer : buffer.Skip(offset).Take(count).ToArray();
            if (!writable || item.WriteFile(data, position, count, context) < 0)
                throw new IOException("Write failed: " + item.FullPathDisplayName);
            position += count;
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var target = origin == SeekOrigin.Begin ? offset : origin == SeekOrigin.Current ? position + offset : Length + offset;
            if (target < 0)
                throw new IOException("Seek before the start of " + item.FullPathDisplayName);
            return position = target;
        }

        public override void SetLength(long value)
        {
            if (!writable || !item.SetSize(value))
                throw new IOException("SetLength failed: " + item.FullPathDisplayName);
        }

        public override void Flush()
        {
            item.FlushFile();
        }

        protected override void Dispose(bool disposing)
        {
            if (!closed)
            {
                closed = true;
                item.CloseFile();
            }
            base.Dispose(disposing);
        }
    }
}
