using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// One logged-in cloud account. Each provider subclasses it and implements the abstract calls
    /// below; the tree (CloudDirectory, CloudFile under RootDirectory), the read buffers and the
    /// upload queue are built on them. A provider made by CloudAPIList.CreateCloudAPI joins the
    /// list (its RootDirectory shows under the root, and it is kept for the next start) when it
    /// calls LoginSucceeded.
    /// </summary>
    public abstract class CloudAPI
    {
        protected static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();

        protected CloudAPI()
        {
            RootDirectory = new CloudRootDirectory(this);
        }

        /// <summary>
        /// The list this cloud belongs to (set by CloudAPIList).
        /// </summary>
        internal CloudAPIList List { get; set; }

        /// <summary>
        /// The cloud's name as the UI knows it: "115", "天翼云盘", "阿里云盘", "沃家云盘" or a name
        /// starting with "WebDAV". Fixed for the class (it may use fields set before login).
        /// </summary>
        public abstract string Name { get; }
        /// <summary>
        /// The account's name on the cloud; set by LoginSucceeded.
        /// </summary>
        public string UserName { get; private set; }
        public bool IsLogin { get; private set; }
        public virtual bool SearchEnabled => false;
        public virtual bool SupportOfflineFileDownload => false;
        /// <summary>
        /// True when Delete(items, recycle: false) deletes for good instead of to the recycle bin.
        /// </summary>
        public virtual bool CanPermanentlyDelete => false;
        /// <summary>
        /// This cloud's download tunables, seeded from the settings of its Name.
        /// </summary>
        public HTTPDownloadParameters httpDownloadParameters { get; set; } = Vars.Settings.DownloadParametersFor(null);
        /// <summary>
        /// The cloud's root folder; shown under the root as "Name-UserName". A provider sets its Id if
        /// its calls need one.
        /// </summary>
        public CloudRootDirectory RootDirectory { get; }

        /// <summary>
        /// Marks the login done and joins the list (replacing an entry of the same name and user);
        /// a provider calls it when a login (new or restored) succeeds.
        /// </summary>
        protected async Task LoginSucceeded(string userName)
        {
            UserName = userName;
            IsLogin = true;
            httpDownloadParameters = Vars.Settings.DownloadParametersFor(Name);
            RootDirectory.SetName($"{Name}-{userName}".Replace('/', '_').Replace('\\', '_'));
            await (List ?? Vars.APIList).Join(this);
        }

        /// <summary>
        /// Leaves the list and forgets the kept login. A provider may override it to end its session
        /// on the server too, then call the base.
        /// </summary>
        public virtual async Task Logout()
        {
            IsLogin = false;
            if ((List ?? Vars.APIList) is CloudAPIList list)
                await list.Leave(this);
        }

        public static CloudAPIInfo GetCloudAPIInfo(CloudAPI api)
        {
            return new CloudAPIInfo
            {
                IsLogin = api.IsLogin,
                CloudTypeName = api.GetType().Name,
                CloudName = api.Name,
                UserName = api.UserName,
                RootFolderPath = api.IsLogin ? api.RootDirectory.FullPathDisplayName : null
            };
        }

        #region what a provider implements

        /// <summary>
        /// What the provider needs to log in again after a restart (a token, cookies...), as a
        /// string of its own format, kept in cloudapis.json. Null: the account is not kept.
        /// </summary>
        protected internal virtual string GetLoginData() => null;

        /// <summary>
        /// Logs in again with what GetLoginData returned before; on success it calls LoginSucceeded
        /// and returns true.
        /// </summary>
        protected internal virtual Task<bool> RestoreLogin(string loginData) => Task.FromResult(false);

        /// <summary>
        /// Lists the folder: a new CloudDirectory or CloudFile for each child (with Id, size and
        /// times). The tree keeps the node it already has for a name, so fresh ones can be thrown away.
        /// </summary>
        protected internal abstract Task<List<CloudItem>> ListFolder(CloudDirectory folder, CancellationToken token);

        /// <summary>
        /// Creates a sub folder of parent and returns its node.
        /// </summary>
        protected internal abstract Task<CloudDirectory> CreateFolder(CloudDirectory parent, string name);

        /// <summary>
        /// Renames the item on the cloud (its Id stays valid or the provider updates it); true on success.
        /// </summary>
        protected internal abstract Task<bool> Rename(CloudItem item, string newName);

        /// <summary>
        /// Moves the items (all of this cloud) into dest; true when all moved.
        /// </summary>
        protected internal abstract Task<bool> Move(List<CloudItem> items, CloudDirectory dest, CancellationToken token);

        /// <summary>
        /// Deletes the items (to the recycle bin when recycle is true or CanPermanentlyDelete is
        /// false); true when all went.
        /// </summary>
        protected internal abstract Task<bool> Delete(List<CloudItem> items, bool recycle);

        /// <summary>
        /// A stream of the file's bytes from offset, at most length of them (a ranged download).
        /// The caller disposes it.
        /// </summary>
        protected internal abstract Task<Stream> OpenReadStream(CloudFile file, long offset, long length, CancellationToken token);

        /// <summary>
        /// Uploads task.OpenSourceStream() (task.Length bytes) as fileName into folder, replacing a
        /// file of that name, and returns the uploaded file's node. Progress shows when the provider
        /// reads the stream; it stops when token is cancelled.
        /// </summary>
        protected internal abstract Task<CloudFile> Upload(CloudDirectory folder, string fileName, TransferTask task, CancellationToken token);

        /// <summary>
        /// The account's total, used and free space.
        /// </summary>
        public abstract Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default);

        /// <summary>
        /// Finds items whose name contains searchFor in folder and below: each hit is a new node with
        /// the path of its folder from the cloud's root ("/a/b"). Needs SearchEnabled.
        /// </summary>
        protected internal virtual Task<List<(string folderPath, CloudItem item)>> Search(CloudDirectory folder, string searchFor, CancellationToken token)
            => throw new NotSupportedException(Name + " can't search");

        /// <summary>
        /// Details of an item for the properties panel; null when the cloud has none. A provider
        /// that has them overrides HasDetailProperties too.
        /// </summary>
        protected internal virtual Task<FileDetailProperties> GetDetailProperties(CloudItem item, CancellationToken token)
            => Task.FromResult<FileDetailProperties>(null);
        protected internal virtual bool HasDetailProperties => false;

        /// <summary>
        /// A page (from 0) of the offline download tasks. Needs SupportOfflineFileDownload.
        /// </summary>
        public virtual Task<OfflineFileListResult> GetOfflineFileList(int pageNum) => throw new NotSupportedException(Name + " has no offline download");

        public virtual Task ClearOfflineFiles(List<string> ids) => throw new NotSupportedException(Name + " has no offline download");

        /// <summary>
        /// Asks the cloud to download the urls into dest (its default folder when null).
        /// </summary>
        public virtual Task<OfflineFileAddResult> AddOfflineFiles(List<string> urls, CloudDirectory dest) => throw new NotSupportedException(Name + " has no offline download");

        #endregion
    }

    /// <summary>
    /// Shows a login QR code to the person logging in (a dialog, or the log).
    /// </summary>
    public interface IQRCodeShower
    {
        /// <summary>
        /// Shows content (a URL or token the phone app scans) as a QR code.
        /// </summary>
        Task ShowQRCode(string content);
        Task ChangeState(string state);
        Task CloseQRCode(bool success);
    }

    /// <summary>
    /// A cloud that logs in by a QR code scanned with its phone app.
    /// </summary>
    public abstract class CloudAPIWithQRScan : CloudAPI
    {
        public IQRCodeShower QRCodeshower { get; set; }

        /// <summary>
        /// Gets a QR code, shows it with QRCodeshower, waits for the scan and, when confirmed, calls
        /// LoginSucceeded; closes the shower and returns the outcome.
        /// </summary>
        public abstract Task<bool> Login();
    }

    /// <summary>
    /// A QR shower with no window: writes the QR content and its state to the log, for a login
    /// started through the REST API.
    /// </summary>
    public class QRCodeShowerWS : IQRCodeShower
    {
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        readonly CloudAPIWithQRScan api;

        public QRCodeShowerWS(CloudAPIWithQRScan api)
        {
            this.api = api;
        }

        public Task ShowQRCode(string content)
        {
            logger.Info($"{api.Name} login QR code: {content}");
            return Task.CompletedTask;
        }

        public Task ChangeState(string state)
        {
            logger.Info($"{api.Name} login: {state}");
            return Task.CompletedTask;
        }

        public Task CloseQRCode(bool success)
        {
            logger.Info($"{api.Name} login {(success ? "succeeded" : "failed")}");
            return Task.CompletedTask;
        }
    }
}
