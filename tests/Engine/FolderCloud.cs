/*
 * A test CloudAPI provider that keeps everything in the disk folder given at login. Each override
 * maps a CloudItem to a disk path by joining Folder with the item's CloudPath, then makes the
 * matching file-system call. GetLoginData and RestoreLogin save and restore "user|folder", so the
 * engine can rebuild the provider after a restart. Public fields let tests steer uploads and read
 * back what happened: a gate to hold them, a flag to fail them, counters of concurrent uploads,
 * and the last offline URL list.
 */
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace Tests.Engine
{
    /// <summary>
    /// A test provider whose cloud is a disk folder; uploads can be held back or made to fail.
    /// </summary>
    public class FolderCloud : CloudAPI
    {
        /// <summary>
        /// Set by Login. Every disk path is built from it.
        /// </summary>
        public string Folder;
        public TaskCompletionSource UploadGate;
        public bool FailUploads;
        /// <summary>
        /// Uploads running now and the highest number seen at once; both change only under
        /// lock(this).
        /// </summary>
        public int Running, MaxRunning;

        public List<string> OfflineUrls;

        public override string Name => "TestCloud";
        public override bool SearchEnabled => true;

        public async Task Login(string folder, string user)
        {
            Folder = folder;
            await LoginSucceeded(user);
        }

        /// <summary>
        /// For user u1 and folder /t/cloud this gives "u1|/t/cloud". RestoreLogin below splits it
        /// back, with piece 0 as the user and piece 1 as the folder.
        /// </summary>
        protected override string GetLoginData() => UserName + "|" + Folder;

        protected override async Task<bool> RestoreLogin(string loginData)
        {
            await Login(loginData.Split('|')[1], loginData.Split('|')[0]);
            return true;
        }

        /// <summary>
        /// The leading '/' is trimmed because Path.Combine drops Folder when its second argument is
        /// rooted. For example, "/music/song.bin" becomes Folder/music/song.bin.
        /// </summary>
        string PathOf(CloudItem item) => Path.Combine(Folder, item.CloudPath.TrimStart('/'));

        protected override Task<List<CloudItem>> ListFolder(CloudDirectory folder, CancellationToken token)
        {
            // Files and subfolders alike are listed; every item gets the id "id", and file sizes
            // come from the disk.
            var items = new DirectoryInfo(PathOf(folder)).EnumerateFileSystemInfos()
                .Select(x => x is FileInfo f ? (CloudItem)new CloudFile(this, "id", f.Name, f.Length) : new CloudDirectory(this, "id", x.Name)).ToList();
            return Task.FromResult(items);
        }

        protected override Task<CloudDirectory> CreateFolder(CloudDirectory parent, string name)
        {
            Directory.CreateDirectory(Path.Combine(PathOf(parent), name));
            return Task.FromResult(new CloudDirectory(this, "id", name));
        }

        protected override Task<bool> Rename(CloudItem item, string newName)
        {
            File.Move(PathOf(item), Path.Combine(Path.GetDirectoryName(PathOf(item)), newName));
            return Task.FromResult(true);
        }

        protected override Task<bool> Move(List<CloudItem> items, CloudDirectory dest, CancellationToken token)
        {
            foreach (var item in items)
                File.Move(PathOf(item), Path.Combine(PathOf(dest), item.DisplayName));
            return Task.FromResult(true);
        }

        protected override Task<bool> Delete(List<CloudItem> items, bool recycle)
        {
            items.ForEach(x => File.Delete(PathOf(x)));
            return Task.FromResult(true);
        }

        protected override Task<Stream> OpenReadStream(CloudFile file, long offset, long length, CancellationToken token)
        {
            var stream = File.OpenRead(PathOf(file));
            stream.Position = offset;
            return Task.FromResult<Stream>(stream);
        }

        protected override async Task<CloudFile> Upload(CloudDirectory folder, string fileName, TransferTask task, CancellationToken token)
        {
            // Counted before waiting at the gate, so an upload held there still counts as running.
            lock (this)
                MaxRunning = Math.Max(MaxRunning, ++Running);
            try
            {
                if (UploadGate != null)
                    await UploadGate.Task.WaitAsync(token);
                // Checked after the gate, so a held upload fails only once it is released.
                if (FailUploads)
                    throw new IOException("upload refused");
                var path = Path.Combine(PathOf(folder), fileName);
                using (var source = task.OpenSourceStream())
                using (var target = File.Create(path))
                    await source.CopyToAsync(target, token);
                return new CloudFile(this, "id", fileName, new FileInfo(path).Length);
            }
            finally
            {
                // Runs on success, failure and cancel alike, so Running always drops back.
                lock (this)
                    Running--;
            }
        }

        protected override Task<List<(string folderPath, CloudItem item)>> Search(CloudDirectory folder, string searchFor, CancellationToken token)
        {
            // For a hit in Folder/sub, the relative path "sub" becomes "/sub". For a hit in Folder
            // itself, the relative path is ".", which trims to "" and gives "/".
            var hits = new DirectoryInfo(PathOf(folder)).EnumerateFiles("*" + searchFor + "*", SearchOption.AllDirectories)
                .Select(f => ("/" + Path.GetRelativePath(Folder, f.DirectoryName).TrimStart('.'), (CloudItem)new CloudFile(this, "id", f.Name, f.Length)));
            return Task.FromResult(hits.ToList());
        }

        public override Task<OfflineFileAddResult> AddOfflineFiles(List<string> urls, CloudDirectory dest)
        {
            OfflineUrls = urls;
            // Success is false only when the list holds "bad"; ErrMsg is always "bad url".
            return Task.FromResult(new OfflineFileAddResult { Success = !urls.Contains("bad"), ErrMsg = "bad url" });
        }

        public override Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
            => Task.FromResult(new DiskSpaceInfo { total_size = 100, used_size = 40, free_size = 60 });
    }
}
