using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// The 189 cloud: logs in by user name and password or by a QR code scanned with its phone
    /// app, then works through its server at Vars.CloudServerURLs["Cloud189"]. Logins, account,
    /// listing, search and item replies come in the lower-case shapes of Cloud189CommonData.cs;
    /// uploads and download addresses in the capitalised ones of Cloud189Data.cs. A login is
    /// kept as its refresh token; an access token the server refuses is renewed with it once.
    /// </summary>
    public class Cloud189 : CloudAPIWithQRScan
    {
        const string RootFolderId = "0";
        readonly RestClient client = new RestClient(new RestClientOptions(Vars.CloudServerURLs["Cloud189"]) { Timeout = TimeSpan.FromSeconds(30) });
        AccessToken token;

        public Cloud189()
        {
            RootDirectory.Id = RootFolderId;
        }

        public override string Name => "天翼云盘";
        public override bool SearchEnabled => true;

        #region requests

        static RestRequest Json(string resource, Method method, object body)
            => new RestRequest(resource, method).AddStringBody(JsonConvert.SerializeObject(body), ContentType.Json);

        /// <summary>
        /// The reply as T in Data when the server answered 200, else the refusal in ErrorMsg.
        /// </summary>
        static Cloud189ExecuteResult Read<T>(RestResponse response)
        {
            var result = new Cloud189ExecuteResult { response = response, StatusCode = response.StatusCode };
            try
            {
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    result.Data = JsonConvert.DeserializeObject<T>(response.Content ?? "");
                    return result;
                }
                result.ErrorMsg = JsonConvert.DeserializeObject<error>(response.Content ?? "");
            }
            catch (JsonException)
            {
            }
            result.ErrorMsg ??= new error { code = ((int)response.StatusCode).ToString(), message = response.ErrorMessage ?? $"{response.ResponseUri} answered {(int)response.StatusCode}" };
            return result;
        }

        /// <summary>
        /// Sends the request as the account; when the server refuses the access token it is renewed
        /// and the request sent again.
        /// </summary>
        async Task<Cloud189ExecuteResult> Execute<T>(RestRequest request, CancellationToken ct = default)
        {
            var used = token;
            if (used != null)
                request.AddOrUpdateHeader("Authorization", "Bearer " + used.accessToken);
            var response = await client.ExecuteAsync(request, ct);
            if (response.StatusCode == HttpStatusCode.Unauthorized && used != null && await Refresh(used.refreshToken))
            {
                request.AddOrUpdateHeader("Authorization", "Bearer " + token.accessToken);
                response = await client.ExecuteAsync(request, ct);
            }
            return Read<T>(response);
        }

        /// <summary>
        /// The reply as T; a refusal throws.
        /// </summary>
        async Task<T> Call<T>(RestRequest request, CancellationToken ct = default)
        {
            var result = await Execute<T>(request, ct);
            return result.ErrorMsg == null ? (T)result.Data : throw new IOException(result.ErrorMsg.message);
        }

        /// <summary>
        /// True when the server did it; a refusal is logged.
        /// </summary>
        async Task<bool> Done(RestRequest request, CancellationToken ct = default)
        {
            var error = (await Execute<object>(request, ct)).ErrorMsg;
            if (error != null)
                logger.Error($"{Name} {request.Resource}: {error.message}");
            return error == null;
        }

        #endregion

        #region login

        async Task<bool> Refresh(string refreshToken)
        {
            var result = Read<AccessToken>(await client.ExecuteAsync(Json("cloud189/refresh", Method.Post, new { refreshToken })));
            if (result.ErrorMsg != null)
                return false;
            token = (AccessToken)result.Data;
            return true;
        }

        /// <summary>
        /// Takes the new token and joins the list as its account.
        /// </summary>
        async Task<bool> Joined(AccessToken newToken)
        {
            token = newToken;
            var result = await Execute<user>(new RestRequest("cloud189/user"));
            if (result.ErrorMsg != null)
                return false;
            await LoginSucceeded(((user)result.Data).loginName);
            return true;
        }

        /// <summary>
        /// Logs in by user name and password; false when the server refuses them.
        /// </summary>
        public async Task<bool> Login(string userName, string password)
        {
            var result = Read<AccessToken>(await client.ExecuteAsync(Json("cloud189/login", Method.Post, new { userName, password })));
            if (result.ErrorMsg != null)
            {
                logger.Info($"{Name} {userName}: {result.ErrorMsg.message}");
                return false;
            }
            return await Joined((AccessToken)result.Data);
        }

        /// <summary>
        /// Shows the QR code the server issues and asks each second whether the phone app has
        /// confirmed it, until it has or the code expired.
        /// </summary>
        public override async Task<bool> Login()
        {
            bool ok = false;
            try
            {
                var code = (await Call<Dictionary<string, string>>(new RestRequest("cloud189/qr", Method.Post)))["qrCode"];
                await QRCodeshower.ShowQRCode(code);
                Cloud189ExecuteResult state;
                do
                {
                    await Task.Delay(1000);
                    state = await Execute<AccessToken>(new RestRequest("cloud189/qr").AddQueryParameter("code", code));
                }
                while (state.StatusCode == HttpStatusCode.Accepted);
                ok = state.ErrorMsg == null && await Joined((AccessToken)state.Data);
                if (!ok)
                    await QRCodeshower.ChangeState(state.ErrorMsg?.message ?? "Login failed");
            }
            catch (IOException ex)
            {
                await QRCodeshower.ChangeState(ex.Message);
            }
            finally
            {
                await QRCodeshower.CloseQRCode(ok);
            }
            return ok;
        }

        protected internal override string GetLoginData() => token?.refreshToken;

        protected internal override async Task<bool> RestoreLogin(string loginData) => await Refresh(loginData) && await Joined(token);

        #endregion

        #region nodes

        static T Timed<T>(T item, DateTime created, DateTime modified) where T : CloudItem
        {
            item.CreateTime = created;
            item.AccessTime = item.WriteTime = modified;
            return item;
        }

        CloudItem Node(folder f) => Timed(new CloudDirectory(this, f.id.ToString(), f.name), f.createDate, f.lastOpTime);

        CloudItem Node(@file f) => Timed(new CloudFile(this, f.id.ToString(), f.name, f.size), f.createDate, f.lastOpTime);

        static string FolderOf(string path) => path.Substring(0, path.LastIndexOf('/')) is var p && p.Length > 0 ? p : "/";

        #endregion

        protected internal override async Task<List<CloudItem>> ListFolder(CloudDirectory folder, CancellationToken token)
        {
            var list = (await Call<listFiles>(new RestRequest($"cloud189/folders/{folder.Id}/list"), token)).fileList;
            return list.folders.Select(Node).Concat(list.files.Select(Node)).ToList();
        }

        protected internal override async Task<CloudDirectory> CreateFolder(CloudDirectory parent, string name)
        {
            var f = await Call<Cloud189FolderInfo>(new RestRequest($"cloud189/folders/{parent.Id}/create", Method.Post).AddQueryParameter("name", name));
            return Timed(new CloudDirectory(this, f.id.ToString(), f.name), f.createDate, f.lastOpTime);
        }

        protected internal override Task<bool> Rename(CloudItem item, string newName)
            => Done(new RestRequest($"cloud189/items/{item.Id}/rename", Method.Post).AddQueryParameter("name", newName));

        protected internal override Task<bool> Move(List<CloudItem> items, CloudDirectory dest, CancellationToken token)
            => Done(Json("cloud189/move", Method.Post, items.Select(x => long.Parse(x.Id))).AddQueryParameter("to", dest.Id), token);

        protected internal override Task<bool> Delete(List<CloudItem> items, bool recycle)
            => Done(Json("cloud189/delete", Method.Post, items.Select(x => long.Parse(x.Id))));

        /// <summary>
        /// Asks for the file's download address, then reads the range from it.
        /// </summary>
        protected internal override async Task<Stream> OpenReadStream(CloudFile file, long offset, long length, CancellationToken token)
        {
            var url = await Call<FileDownloadUrl>(new RestRequest($"cloud189/files/{file.Id}/url"), token);
            var request = new RestRequest(url.Value).AddHeader("Range", $"bytes={offset}-{offset + length - 1}");
            return await client.DownloadStreamAsync(request, token) ?? throw new IOException($"{file.DisplayName} can't be read");
        }

        /// <summary>
        /// Hashes the content, creates the upload, sends the data, checks the server holds all of it
        /// and commits it into the folder.
        /// </summary>
        protected internal override async Task<CloudFile> Upload(CloudDirectory folder, string fileName, TransferTask task, CancellationToken token)
        {
            string md5;
            using (var source = task.OpenSourceStream())
                md5 = Convert.ToHexString(await MD5.HashDataAsync(source, token));
            var created = await Call<CreateUploadFileResult>(Json("cloud189/uploads", Method.Post, new CreateUploadFileRequest
            {
                parentFolderId = folder.Id,
                fileName = fileName,
                size = task.Length,
                md5 = md5,
                lastWrite = task.sourceFile.WriteTime.ToUniversalTime().ToString("o")
            }), token);
            var send = new RestRequest(created.fileUploadUrl, Method.Put) { Timeout = Timeout.InfiniteTimeSpan }.AddFile("file", task.OpenSourceStream, fileName);
            var status = await Call<GetUploadFileStatusResult>(send, token);
            if (status.size != task.Length)
                throw new IOException($"The server holds {status.size} of {task.Length} bytes");
            var f = await Call<Cloud189FileInfo>(new RestRequest(created.fileCommitUrl, Method.Post), token);
            return Timed(new CloudFile(this, f.id.ToString(), f.name, f.size), f.createDate, f.lastOpTime);
        }

        public override async Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
        {
            var u = await Call<user>(new RestRequest("cloud189/user"), token);
            return new DiskSpaceInfo { total_size = u.capacity, free_size = u.available, used_size = u.capacity - u.available };
        }

        /// <summary>
        /// The server finds the items; the folder of each comes from its path in the item's info.
        /// </summary>
        protected internal override async Task<List<(string folderPath, CloudItem item)>> Search(CloudDirectory folder, string searchFor, CancellationToken token)
        {
            var found = await Call<searchFileList>(new RestRequest("cloud189/search").AddQueryParameter("folderId", folder.Id).AddQueryParameter("name", searchFor), token);
            var hits = new List<(string, CloudItem)>();
            foreach (var f in found.folders)
                hits.Add((FolderOf((await Call<Cloud189FolderInfo>(new RestRequest($"cloud189/folders/{f.id}"), token)).path), Node(f)));
            foreach (var f in found.files)
                hits.Add((FolderOf((await Call<Cloud189FileInfo>(new RestRequest($"cloud189/files/{f.id}"), token)).path), Node(f)));
            return hits;
        }
    }
}
