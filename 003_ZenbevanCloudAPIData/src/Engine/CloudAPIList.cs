using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// The engine's one list (Vars.APIList): the root of the tree with its local folders and the
    /// logged-in clouds, the service account, the upload queue and the system tasks. The clouds,
    /// the local folders and the account's login are kept in the working directory
    /// (cloudapis.json, localfolders.json, account.json) and come back at Start.
    /// </summary>
    public class CloudAPIList
    {
        static readonly NLog.Logger logger = NLog.LogManager.GetCurrentClassLogger();
        static readonly object fileLock = new object();
        const string CloudAPIsFile = "cloudapis.json", LocalFoldersFile = "localfolders.json", AccountFile = "account.json";

        readonly HttpClient http;
        readonly DateTime started = DateTime.Now;
        readonly List<CloudAPI> apis = new List<CloudAPI>();
        /// <summary>
        /// Kept clouds that did not log back in at start; written back until removed.
        /// </summary>
        readonly List<SavedCloudAPI> notRestored = new List<SavedCloudAPI>();
        string token;

        CloudAPIList(string accountServiceUrl)
        {
            http = new HttpClient { BaseAddress = new Uri(accountServiceUrl.TrimEnd('/') + "/"), Timeout = TimeSpan.FromSeconds(30) };
        }

        /// <summary>
        /// Starts the engine once: sets Vars (WorkingDirectory, Settings, APIList), then brings back
        /// the local folders, the clouds and the service account kept in workingDirectory. The account
        /// service is reached at accountServiceUrl.
        /// </summary>
        public static async Task<CloudAPIList> Start(string workingDirectory, string accountServiceUrl)
        {
            Directory.CreateDirectory(workingDirectory);
            Vars.WorkingDirectory = Path.GetFullPath(workingDirectory);
            Vars.Settings = SystemSettings.Load(Path.Combine(Vars.WorkingDirectory, SystemSettings.FileName));
            var list = new CloudAPIList(accountServiceUrl);
            Vars.APIList = list;
            await list.LoadLocalFolder();
            await list.RestoreCloudAPIs();
            var account = Read<SavedAccount>(AccountFile);
            if (account != null)
            {
                var result = await list.Login(account.UserName, account.Password);
                if (!result.success)
                    list.UserName = account.UserName;
            }
            return list;
        }

        public RootFileTree Root { get; } = new RootFileTree();
        public UploadTaskList UploadTaskList { get; } = new UploadTaskList();
        public SystemTaskList SystemTasks { get; } = new SystemTaskList();
        public TimeSpan UpTime => DateTime.Now - started;

        static string FilePath(string name) => Path.Combine(Vars.WorkingDirectory, name);

        static T Read<T>(string name) where T : class
        {
            var path = FilePath(name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        static void Write(string name, object value)
        {
            lock (fileLock)
                File.WriteAllText(FilePath(name), JsonConvert.SerializeObject(value, Formatting.Indented));
        }

        #region clouds

        class SavedCloudAPI
        {
            public string Type { get; set; }
            public string Name { get; set; }
            public string UserName { get; set; }
            public string LoginData { get; set; }
        }

        public Task<CloudAPI> FindCloudAPI(string cloudName, string userName)
        {
            lock (apis)
                return Task.FromResult(apis.FirstOrDefault(x => x.Name == cloudName && x.UserName == userName));
        }

        /// <summary>
        /// A new, not logged-in cloud of type T; it joins the list when its login succeeds.
        /// </summary>
        public Task<T> CreateCloudAPI<T>() where T : CloudAPI, new()
        {
            return Task.FromResult(new T { List = this });
        }

        /// <summary>
        /// Logs the cloud out, which takes it off the list; false when there is no such cloud.
        /// </summary>
        public async Task<bool> RemoveCloudAPI(string cloudName, string userName)
        {
            var api = await FindCloudAPI(cloudName, userName);
            if (api == null)
            {
                lock (apis)
                    if (notRestored.RemoveAll(x => x.Name == cloudName && x.UserName == userName) == 0)
                        return false;
                SaveCloudAPIs();
                return true;
            }
            await api.Logout();
            return true;
        }

        internal Task Join(CloudAPI api)
        {
            api.List = this;
            CloudAPI old;
            lock (apis)
            {
                old = apis.FirstOrDefault(x => x != api && x.Name == api.Name && x.UserName == api.UserName);
                if (old != null)
                    apis.Remove(old);
                notRestored.RemoveAll(x => x.Name == api.Name && x.UserName == api.UserName);
                if (!apis.Contains(api))
                    apis.Add(api);
            }
            if (old != null)
                Root.RemoveChild(old.RootDirectory);
            Root.AddChild(api.RootDirectory);
            SaveCloudAPIs();
            return Task.CompletedTask;
        }

        internal Task Leave(CloudAPI api)
        {
            lock (apis)
                apis.Remove(api);
            Root.RemoveChild(api.RootDirectory);
            SaveCloudAPIs();
            return Task.CompletedTask;
        }

        void SaveCloudAPIs()
        {
            List<SavedCloudAPI> saved;
            lock (apis)
                saved = apis.Select(x => new SavedCloudAPI { Type = $"{x.GetType().FullName}, {x.GetType().Assembly.GetName().Name}", Name = x.Name, UserName = x.UserName, LoginData = x.GetLoginData() })
                    .Where(x => x.LoginData != null).Concat(notRestored).ToList();
            Write(CloudAPIsFile, saved);
        }

        async Task RestoreCloudAPIs()
        {
            var saved = Read<List<SavedCloudAPI>>(CloudAPIsFile) ?? new List<SavedCloudAPI>();
            await Task.WhenAll(saved.Select(async s =>
            {
                try
                {
                    var api = (CloudAPI)Activator.CreateInstance(Type.GetType(s.Type, true));
                    api.List = this;
                    if (await api.RestoreLogin(s.LoginData))
                        return;
                    logger.Error($"{s.Name} {s.UserName}: login failed");
                }
                catch (Exception ex)
                {
                    logger.Error($"{s.Name} {s.UserName}: {ex.Message}");
                }
                lock (apis)
                    notRestored.Add(s);
            }));
            SaveCloudAPIs();
        }

        #endregion

        #region local folders

        class SavedLocalFolder
        {
            public string Name { get; set; }
            public string Path { get; set; }
        }

        /// <summary>
        /// Adds the disk folder localPath under the root as folderName (default: the folder's own
        /// name); false when it does not exist or the name is taken.
        /// </summary>
        public async Task<bool> AddLocalFolder(string localPath, string folderName = null)
        {
            if (!Directory.Exists(localPath))
                return false;
            folderName = string.IsNullOrEmpty(folderName) ? Path.GetFileName(Path.GetFullPath(localPath).TrimEnd(Path.DirectorySeparatorChar)) : folderName;
            if (string.IsNullOrEmpty(folderName) || folderName.Contains('/') || await Root.FindSubFileByName(folderName) != null)
                return false;
            Root.AddChild(new LocalFileTreeItem(localPath, folderName));
            SaveLocalFolders();
            return true;
        }

        public async Task<bool> RemoveLocalFolder(string folderName)
        {
            if (await Root.FindSubFileByName(folderName) is not LocalFileTreeItem folder)
                return false;
            Root.RemoveChild(folder);
            SaveLocalFolders();
            return true;
        }

        /// <summary>
        /// Adds the kept local folders that are not under the root yet.
        /// </summary>
        public async Task<bool> LoadLocalFolder()
        {
            foreach (var f in Read<List<SavedLocalFolder>>(LocalFoldersFile) ?? new List<SavedLocalFolder>())
                if (await Root.FindSubFileByName(f.Name) == null && Directory.Exists(f.Path))
                    Root.AddChild(new LocalFileTreeItem(f.Path, f.Name));
            return true;
        }

        void SaveLocalFolders()
        {
            var folders = Root.GetSubFiles().GetAwaiter().GetResult().OfType<LocalFileTreeItem>().Select(x => new SavedLocalFolder { Name = x.DisplayName, Path = x.LocalPath });
            Write(LocalFoldersFile, folders);
        }

        #endregion

        #region archives

        /// <summary>
        /// Mounts the archive or disc image file beside it (see ArchiveFileTree) as a system task
        /// and returns the mounted folder; folderName null names it after the file.
        /// </summary>
        public Task<FileTreeItem> MountArchiveToCurrent(FileTreeItem file, string folderName)
        {
            return SystemTasks.Run($"Mount {file.FullPathDisplayName}", async task =>
            {
                FileTreeItem folder = await ArchiveFileTree.Mount(file, folderName, task.Token);
                task.Log($"Mounted at {folder.FullPathDisplayName}");
                return folder;
            });
        }

        /// <summary>
        /// Unmounts the archive mounted from file (or the mounted folder itself): "" when done,
        /// else why not.
        /// </summary>
        public Task<string> UnmountArchive(FileTreeItem file)
        {
            var archive = file as ArchiveFileTree ?? file.MountedFolder as ArchiveFileTree;
            if (archive == null)
                return Task.FromResult($"{file.FullPathDisplayName} is not mounted");
            archive.Unmount();
            return Task.FromResult("");
        }

        #endregion

        #region service account

        class SavedAccount
        {
            public string UserName { get; set; }
            public string Password { get; set; }
        }

        public bool IsLogin { get; private set; }
        public string UserName { get; private set; } = "";
        /// <summary>
        /// The logged-in account's password (compared by the token endpoints and the UI).
        /// </summary>
        public string Password { get; private set; } = "";
        public string LoginErrorMessage { get; private set; } = "";

        async Task<(HttpStatusCode status, string body)> Call(HttpMethod method, string path, object body, string token)
        {
            var request = new HttpRequestMessage(method, path);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            if (token != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            using var response = await http.SendAsync(request);
            return (response.StatusCode, await response.Content.ReadAsStringAsync());
        }

        static CloudFSServiceErrorMessage Error(HttpStatusCode status, string body)
        {
            try
            {
                var e = JsonConvert.DeserializeObject<CloudFSServiceErrorMessage>(body);
                if (e?.error != null)
                    return e;
            }
            catch (JsonException)
            {
            }
            return new CloudFSServiceErrorMessage { error = status.ToString(), error_description = $"Account service answered {(int)status}" };
        }

        /// <summary>
        /// Logs the service account in (a bearer token from the service, then its user info); on
        /// success the login is kept for the next start. errMsg is never null.
        /// </summary>
        public async Task<CloudFSServiceResult> Login(string user, string password)
        {
            var result = new CloudFSServiceResult { errMsg = new CloudFSServiceErrorMessage { error = "", error_description = "" } };
            try
            {
                var (status, body) = await Call(HttpMethod.Post, "account/token", new { UserName = user, Password = password }, null);
                string newToken = null;
                if (status == HttpStatusCode.OK)
                {
                    newToken = JsonConvert.DeserializeObject<CloudFSServiceOauthResult>(body).access_token;
                    (status, body) = await Call(HttpMethod.Get, "account/userinfo", null, newToken);
                }
                if (status != HttpStatusCode.OK)
                    result.errMsg = Error(status, body);
                else
                {
                    UserName = JsonConvert.DeserializeObject<CloudFSServiceUserInfo>(body).UserName;
                    Password = password;
                    token = newToken;
                    IsLogin = result.success = true;
                    Write(AccountFile, new SavedAccount { UserName = UserName, Password = password });
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                result.errMsg = new CloudFSServiceErrorMessage { error = "network_error", error_description = ex.Message };
            }
            LoginErrorMessage = result.errMsg.error_description;
            return result;
        }

        /// <summary>
        /// Logs the service account out and forgets the kept login.
        /// </summary>
        public Task Logout()
        {
            IsLogin = false;
            token = null;
            UserName = Password = LoginErrorMessage = "";
            File.Delete(FilePath(AccountFile));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Registers an account: 0 done, -1 the user exists, -2 refused otherwise (e.g. bad input),
        /// -3 the service could not be reached.
        /// </summary>
        public async Task<int> Register(string email, string password, string userName, string description)
        {
            try
            {
                var (status, _) = await Call(HttpMethod.Post, "account/register", new { UserName = userName, Password = password, EMail = email, Description = description }, null);
                return status == HttpStatusCode.OK ? 0 : status == HttpStatusCode.Conflict ? -1 : -2;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                logger.Error("Register: " + ex.Message);
                return -3;
            }
        }

        /// <summary>
        /// Changes the logged-in account's password; errMsg is "" on success.
        /// </summary>
        public async Task<CloudFSServiceChangePasswordResult> ChangePassword(string oldPassword, string newPassword)
        {
            if (!IsLogin)
                return new CloudFSServiceChangePasswordResult { errMsg = "Not logged in" };
            try
            {
                var (status, body) = await Call(HttpMethod.Post, "account/changepassword", new { OldPassword = oldPassword, NewPassword = newPassword }, token);
                var result = status == HttpStatusCode.OK ? JsonConvert.DeserializeObject<CloudFSServiceChangePasswordResult>(body)
                    : new CloudFSServiceChangePasswordResult { errMsg = Error(status, body).error_description };
                if (result.sucess)
                {
                    Password = newPassword;
                    result.errMsg ??= "";
                    Write(AccountFile, new SavedAccount { UserName = UserName, Password = newPassword });
                }
                return result;
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is TaskCanceledException)
            {
                return new CloudFSServiceChangePasswordResult { errMsg = ex.Message };
            }
        }

        #endregion
    }
}
