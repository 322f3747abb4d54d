using Microsoft.Win32.SafeHandles;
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
    /// A node of a cloud's tree; every operation goes through its CloudAPI.
    /// </summary>
    public abstract class CloudItem : FileTreeItem
    {
        /// <summary>
        /// For a search hit: the path of its folder from the cloud's root.
        /// </summary>
        internal string searchFolder;

        protected CloudItem(CloudAPI api, string id, string name)
        {
            CloudAPI = api;
            Id = id;
            SetName(name);
        }

        public CloudAPI CloudAPI { get; }
        /// <summary>
        /// The provider's id of the item; null for a new file not uploaded yet.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// The item's path from the cloud's root folder ("/" for the root, "/a/b.txt" below it).
        /// </summary>
        public string CloudPath => searchFolder != null ? searchFolder.TrimEnd('/') + "/" + DisplayName
            : this is CloudRootDirectory || Parent is not CloudItem parent ? "/" : parent.CloudPath.TrimEnd('/') + "/" + DisplayName;

        public override bool IsSearchResult => searchFolder != null;

        /// <summary>
        /// A search hit's path is that of the item it found.
        /// </summary>
        public override string FullPathDisplayName => searchFolder != null ? CloudAPI.RootDirectory.FullPathDisplayName.TrimEnd('/') + CloudPath : base.FullPathDisplayName;

        public override bool HasDetailProperties => CloudAPI.HasDetailProperties;

        public override async Task<FileDetailProperties> GetFileDetailProperties(CancellationToken token)
        {
            DetailProperties = await CloudAPI.GetDetailProperties(this, token);
            return DetailProperties;
        }

        public override Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default) => CloudAPI.GetSpaceInfo(token);

        protected internal override void UpdateFrom(FileTreeItem fresh)
        {
            base.UpdateFrom(fresh);
            Id = ((CloudItem)fresh).Id;
        }

        protected override Task<bool> RenameCore(string newName) => Id == null ? Task.FromResult(true) : CloudAPI.Rename(this, newName);

        protected override Task<bool> DeleteCore(bool recycle) => Id == null ? Task.FromResult(true) : CloudAPI.Delete(new List<CloudItem> { this }, recycle);

        protected override bool CanMoveInPlace(FileTreeItem dest) => dest is CloudDirectory d && d.CloudAPI == CloudAPI;

        protected override Task<bool> MoveCore(FileTreeItem dest, CancellationToken token)
            => Id == null ? Task.FromResult(true) : CloudAPI.Move(new List<CloudItem> { this }, (CloudDirectory)dest, token);
    }

    public class CloudDirectory : CloudItem
    {
        readonly Dictionary<string, List<FileTreeItem>> searches = new Dictionary<string, List<FileTreeItem>>();

        public CloudDirectory(CloudAPI api, string id, string name) : base(api, id, name)
        {
            FileType = FileType.Directory;
        }

        protected override bool ListsChildren => true;

        protected override async Task<List<FileTreeItem>> LoadSubFiles(CancellationToken token)
        {
            return (await CloudAPI.ListFolder(this, token)).Cast<FileTreeItem>().ToList();
        }

        protected override async Task<FileTreeItem> CreateFolderCore(string name) => await CloudAPI.CreateFolder(this, name);

        /// <summary>
        /// The new file's content goes to a file in TempFolder; closing it queues its upload.
        /// </summary>
        protected override Task<FileTreeItem> CreateFileCore(string name, int openContext)
        {
            var file = new CloudFile(CloudAPI, null, name, 0);
            file.SetAllTimes(DateTime.Now);
            file.OpenFile(FileMode.CreateNew, FileAccess.ReadWrite, openContext);
            file.SetSize(0);
            return Task.FromResult<FileTreeItem>(file);
        }

        /// <summary>
        /// Deletes the items of this cloud with one provider call.
        /// </summary>
        public override async Task<bool> DeleteFiles(List<FileTreeItem> items, bool recycle)
        {
            var mine = items.OfType<CloudItem>().Where(x => x.CloudAPI == CloudAPI && x.Id != null && x is not CloudRootDirectory).ToList();
            bool ok = await base.DeleteFiles(items.Except(mine).ToList(), recycle);
            if (mine.Count == 0)
                return ok;
            if (!await CloudAPI.Delete(mine, recycle))
                return false;
            mine.ForEach(x => x.Removed());
            return ok;
        }

        /// <summary>
        /// Moves the items of this cloud with one provider call, the others one by one.
        /// </summary>
        public override async Task MoveToMe(List<FileTreeItem> items, CancellationToken token)
        {
            var mine = items.OfType<CloudItem>().Where(x => x.CloudAPI == CloudAPI && x.Id != null && x.Parent != this && x is not CloudRootDirectory).ToList();
            await base.MoveToMe(items.Except(mine).ToList(), token);
            if (mine.Count == 0)
                return;
            if (!await CloudAPI.Move(mine, this, token))
                throw new IOException("Move failed");
            foreach (var item in mine)
            {
                item.Parent?.RemoveChild(item);
                AddChild(item);
            }
        }

        /// <summary>
        /// Items in this folder and below whose name contains searchFor, kept per search text until
        /// forceRefresh.
        /// </summary>
        public async Task<List<FileTreeItem>> GetSearchResult(string searchFor, CancellationToken token, bool forceRefresh)
        {
            lock (searches)
                if (!forceRefresh && searches.TryGetValue(searchFor, out var cached))
                    return cached.ToList();
            var result = new List<FileTreeItem>();
            foreach (var (folderPath, item) in await CloudAPI.Search(this, searchFor, token))
            {
                item.searchFolder = folderPath ?? "/";
                item.Parent = this;
                result.Add(item);
            }
            lock (searches)
                searches[searchFor] = result;
            return result.ToList();
        }

        /// <summary>
        /// Finds or creates each folder of a path below this one and returns the last.
        /// </summary>
        public async Task<CloudDirectory> FindOrCreateFullPathFolder(string path)
        {
            CloudDirectory folder = this;
            foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
                folder = await folder.CreateFolder(part) as CloudDirectory ?? throw new IOException($"Can't make folder {part} in {folder.FullPathDisplayName}");
            return folder;
        }

        /// <summary>
        /// Adds offline downloads of the urls to this folder (a system task); throws when the cloud
        /// refuses.
        /// </summary>
        public async Task AddOfflineFilesToMe(List<string> urls)
        {
            var result = await AddOfflineFilesToMe(string.Join("\n", urls));
            if (!result.Success)
                throw new Exception(result.ErrMsg);
        }

        /// <summary>
        /// Same for urls given one per line.
        /// </summary>
        public async Task<OfflineFileAddResult> AddOfflineFilesToMe(string urlString)
        {
            var urls = urlString.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();
            var list = CloudAPI.List ?? Vars.APIList;
            return await list.SystemTasks.Run($"Offline download to {FullPathDisplayName}", async task =>
            {
                var result = await CloudAPI.AddOfflineFiles(urls, this);
                if (result.Success)
                    task.Log($"{urls.Count} url(s) added");
                else
                    task.Error(result.ErrMsg);
                return result;
            });
        }
    }

    /// <summary>
    /// A cloud's root folder, shown under the root.
    /// </summary>
    public class CloudRootDirectory : CloudDirectory
    {
        public CloudRootDirectory(CloudAPI api) : base(api, null, api.GetType().Name)
        {
        }
    }

    /// <summary>
    /// A cloud file. Reads come through the cloud file reader (ranged reads, buffered); written
    /// content goes to a file in TempFolder until the upload queued when the file is closed ends.
    /// </summary>
    public class CloudFile : CloudItem
    {
        string localPath;
        long localLength;
        bool dirty;
        int openCount;
        SafeFileHandle writeHandle;
        CloudFileReader reader;
        TransferTask uploadTask;

        public CloudFile(CloudAPI api, string id, string name, long length) : base(api, id, name)
        {
            FileType = FileType.File;
            size = length;
        }

        public override long Size => localPath != null ? localLength : size;

        protected internal override bool KeepOnRefresh => localPath != null;

        public override void OpenFile(FileMode mode, FileAccess access, int context)
        {
            lock (this)
                openCount++;
            CloudFSStatusService.Opened(this);
        }

        public override int ReadFile(byte[] buffer, long offset, int count)
        {
            return ReadFileAsync(buffer, offset, count, -1).GetAwaiter().GetResult();
        }

        public override async Task<int> ReadFileAsync(byte[] buffer, long offset, int count, int context)
        {
            CloudFileReader r;
            lock (this)
            {
                if (localPath != null)
                    return LocalFileTreeItem.ReadAt(localPath, buffer, offset, count);
                r = reader ??= new CloudFileReader(this);
            }
            return await r.Read(buffer, offset, count);
        }

        public override int WriteFile(byte[] buffer, long offset, int count, int context)
        {
            try
            {
                lock (this)
                {
                    StartLocalCopy(true);
                    RandomAccess.Write(writeHandle, buffer.AsSpan(0, count), offset);
                    localLength = Math.Max(localLength, offset + count);
                    dirty = true;
                }
                WriteTime = DateTime.Now;
                return count;
            }
            catch (Exception ex)
            {
                logger.Error($"Write {FullPathDisplayName}: {ex.Message}");
                return -1;
            }
        }

        public override bool SetSize(long newSize)
        {
            try
            {
                lock (this)
                {
                    StartLocalCopy(newSize > 0);
                    RandomAccess.SetLength(writeHandle, newSize);
                    localLength = newSize;
                    dirty = true;
                }
                return true;
            }
            catch (Exception ex)
            {
                logger.Error($"SetSize {FullPathDisplayName}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Opens the local copy for writing; a file with content in the cloud is first downloaded
        /// into it when keepContent.
        /// </summary>
        void StartLocalCopy(bool keepContent)
        {
            if (localPath == null)
            {
                var path = Path.Combine(Vars.Settings.GetTempFolder(), Guid.NewGuid().ToString("N") + ".tmp");
                try
                {
                    using var copy = File.Create(path);
                    var remote = keepContent ? new CloudFileReader(this) : null;
                    var buffer = new byte[1048576];
                    int read = 0;
                    for (long pos = 0; remote != null && (read = remote.Read(buffer, pos, buffer.Length).GetAwaiter().GetResult()) > 0; pos += read)
                        copy.Write(buffer, 0, read);
                    if (read < 0)
                        throw new IOException("Download failed");
                }
                catch
                {
                    File.Delete(path);
                    throw;
                }
                localLength = keepContent ? size : 0;
                localPath = path;
                reader = null;
            }
            writeHandle ??= File.OpenHandle(localPath, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
        }

        /// <summary>
        /// When the last opener closes, written content is queued for upload.
        /// </summary>
        public override void CloseFile()
        {
            lock (this)
            {
                openCount = Math.Max(0, openCount - 1);
                if (openCount > 0)
                    return;
                writeHandle?.Dispose();
                writeHandle = null;
                reader = null;
                if (dirty)
                {
                    dirty = false;
                    var list = CloudAPI.List ?? Vars.APIList;
                    uploadTask = list.UploadTaskList.Add(this, localPath);
                }
            }
            CloudFSStatusService.Closed(this);
        }

        /// <summary>
        /// The upload of task ended with the node uploaded: the file now reads from the cloud
        /// unless it was written again meanwhile.
        /// </summary>
        internal void Uploaded(TransferTask task, CloudFile uploaded)
        {
            lock (this)
            {
                UpdateFrom(uploaded);
                if (uploadTask == task && !dirty && writeHandle == null)
                    DropLocalCopy();
            }
        }

        /// <summary>
        /// The upload of task was cancelled: its content is dropped, and a file never uploaded
        /// leaves its folder.
        /// </summary>
        internal void UploadCancelled(TransferTask task)
        {
            lock (this)
            {
                if (uploadTask != task)
                    return;
                DropLocalCopy();
            }
            if (Id == null)
                Parent?.RemoveChild(this);
        }

        void DropLocalCopy()
        {
            uploadTask = null;
            if (localPath != null && writeHandle == null)
            {
                File.Delete(localPath);
                localPath = null;
            }
        }

        protected override async Task<bool> DeleteCore(bool recycle)
        {
            TransferTask pending;
            lock (this)
                pending = uploadTask;
            if (pending != null)
                (CloudAPI.List ?? Vars.APIList).UploadTaskList.Cancel(pending);
            return await base.DeleteCore(recycle);
        }

        /// <summary>
        /// The read state of the file for the download status (open files, buffers, ranged reads).
        /// </summary>
        internal HTTPFileInfo GetDownloadInfo()
        {
            var info = reader?.GetInfo() ?? new HTTPFileInfo { HTTPFileDownloadInfoList = new List<HTTPFileDownloadThreadInfo>() };
            info.FilePath = FullPathDisplayName;
            info.FileLength = Size;
            info.UseCount = openCount;
            return info;
        }

        internal long BufferUsed => reader?.BufferUsed ?? 0;
    }
}
