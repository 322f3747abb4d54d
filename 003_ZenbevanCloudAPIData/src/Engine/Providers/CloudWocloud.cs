/*
 * Connects the cloud tree to the 沃家云盘 JSON API through one HttpClient whose base address comes
 * from Vars.CloudServerURLs. Request adds the bearer token once Login or RestoreLogin has set it,
 * and Send turns a refused reply into an IOException, so those two must run first. Items are
 * addressed by server ids: ListFolder builds them from the folder listing, and rename, move and
 * delete send those ids back, with the last two split into file and folder lists. Upload hashes
 * the source, creates the file, then puts and validates chunks starting where the server says.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// 沃家云盘 (WoCloud). Logs in by user name and password: the server hands out a one-time
    /// challenge (WocloudMD5DataV4) and the password goes as MD5(md5 + MD5(password)); the bearer
    /// token it issues is what is kept for the next start. Every body is wrapped in "data"; folder
    /// ids are numbers (the root folder is 0), file ids numeric strings. Uploads go in chunks, each
    /// checked by its MD5; the last check puts the file in place.
    /// </summary>
    public class CloudWocloud : CloudAPI
    {
        /// <summary>
        /// Every path below is relative to this base address; the same client serves all calls of
        /// this account.
        /// </summary>
        readonly HttpClient http = new HttpClient { BaseAddress = new Uri(Vars.CloudServerURLs[nameof(CloudWocloud)]) };
        /// <summary>
        /// Sent as deviceid at login; a new random value is made for each instance.
        /// </summary>
        readonly string deviceId = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Null until a login. While it is null Request sends no Authorization header, which is how
        /// the challenge request goes out.
        /// </summary>
        string accessToken;

        public CloudWocloud()
        {
            // The server's root folder is 0; CreateFolder and Move parse Ids as numbers, so the
            // root needs a numeric Id.
            RootDirectory.Id = "0";
        }

        public override string Name => "沃家云盘";

        /// <summary>
        /// Lowercase hex, the form both the password hash and the chunk checks use.
        /// </summary>
        static string MD5Of(ReadOnlySpan<byte> data) => Convert.ToHexStringLower(MD5.HashData(data));

        /// <summary>
        /// Server times are Unix milliseconds; they are converted to the local time zone.
        /// </summary>
        static DateTime TimeOf(long milliseconds) => DateTimeOffset.FromUnixTimeMilliseconds(milliseconds).LocalDateTime;

        HttpRequestMessage Request(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path);
            if (accessToken != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            return request;
        }

        /// <summary>
        /// Sends the request and reads the reply as T; a refusal throws an IOException with the
        /// server's message.
        /// </summary>
        async Task<T> Send<T>(HttpRequestMessage request, CancellationToken token = default)
        {
            // Send owns the request and disposes it with the response, even when it throws.
            using (request)
            using (var response = await http.SendAsync(request, token))
            {
                var text = await response.Content.ReadAsStringAsync(token);
                if (!response.IsSuccessStatusCode)
                    throw new IOException($"{Name}: {JsonConvert.DeserializeObject<WocloudGenericError>(text)?.err_message ?? JsonConvert.DeserializeObject<WocloudErrorMessage>(text)?.error_description ?? response.ReasonPhrase}");
                // Callers that only need success pass object as T and ignore the result.
                return JsonConvert.DeserializeObject<T>(text);
            }
        }

        /// <summary>
        /// Builds the request with Request, so the token and JSON body are added in one place.
        /// </summary>
        Task<T> Send<T>(HttpMethod method, string path, object body = null, CancellationToken token = default) => Send<T>(Request(method, path, body), token);

        /// <summary>
        /// Logs in; false when the server refuses or can't be reached.
        /// </summary>
        public async Task<bool> Login(string userName, string password)
        {
            try
            {
                // Asks for a one-time challenge; its md5 and uuid belong to this login attempt
                // only.
                var challenge = (await Send<WocloudMD5ResponseV4>(HttpMethod.Post, "wocloud/login/md5")).data;
                var login = new WocloudLoginDataV4
                {
                    deviceid = deviceId,
                    login = userName,
                    password = MD5Of(Encoding.UTF8.GetBytes(challenge.md5 + MD5Of(Encoding.UTF8.GetBytes(password)))),
                    uuid = challenge.uuid
                };
                // Once stored, the token makes every later Request carry a bearer header.
                accessToken = (await Send<WocloudLoginResponseV4>(HttpMethod.Post, "wocloud/login", new WocloudLoginRequestV4 { data = login })).data.access_token;
            }
            catch (Exception ex) when (ex is IOException || ex is HttpRequestException)
            {
                logger.Warn($"{Name} {userName}: {ex.Message}");
                return false;
            }
            await LoginSucceeded(userName);
            return true;
        }

        /// <summary>
        /// Only the user name and token are saved, one per line; the password is not kept.
        /// </summary>
        protected internal override string GetLoginData() => UserName + "\n" + accessToken;

        protected internal override async Task<bool> RestoreLogin(string loginData)
        {
            var parts = loginData.Split('\n');
            // The saved token is installed first, so the check below runs with it.
            accessToken = parts[1];
            try
            {
                // A quota request is used only to prove that the token is still accepted.
                await GetSpaceInfo();
            }
            catch (IOException ex)
            {
                logger.Warn($"{Name} {parts[0]}: {ex.Message}");
                return false;
            }
            await LoginSucceeded(parts[0]);
            return true;
        }

        CloudFile FileOf(WocloudFileV4 f)
        {
            var file = new CloudFile(this, f.id, f.true_name, f.object_size);
            // The modified time is applied to all times first, then creation is set to ctime; the
            // other order would lose ctime.
            file.SetAllTimes(TimeOf(f.mtime));
            file.CreateTime = TimeOf(f.ctime);
            return file;
        }

        protected internal override async Task<List<CloudItem>> ListFolder(CloudDirectory folder, CancellationToken token)
        {
            // Lists one folder by its numeric id; folders come before files in the result.
            var result = (await Send<WocloudFilesAndFoldersResponse>(HttpMethod.Get, "wocloud/folders/" + folder.Id, null, token)).data;
            // A null list in the reply counts as empty.
            return (result.folders ?? new List<WocloudFolder>()).Select(x => (CloudItem)new CloudDirectory(this, x.id.ToString(), x.name))
                .Concat((result.files ?? new List<WocloudFileV4>()).Select(FileOf)).ToList();
        }

        protected internal override async Task<CloudDirectory> CreateFolder(CloudDirectory parent, string name)
        {
            // The parent's Id is parsed as a number, as the root's "0" is.
            var request = new WocloudCreateFolderRequest { data = new WocloudCreateFolderData { name = name, parentid = long.Parse(parent.Id), ftype = "0" } };
            var created = (await Send<WocloudCreateFolderResponseV4>(HttpMethod.Post, "wocloud/folders", request)).data;
            // Id and name are taken from the server's reply.
            return new CloudDirectory(this, created.id.ToString(), created.name);
        }

        /// <summary>
        /// Runs a call whose reply carries nothing more; false (logged) when it is refused.
        /// </summary>
        async Task<bool> Try(HttpMethod method, string path, object body, CancellationToken token = default)
        {
            // Only IOException, a refusal, is turned into false; other exceptions propagate.
            try
            {
                await Send<object>(method, path, body, token);
                return true;
            }
            catch (IOException ex)
            {
                logger.Warn(ex.Message);
                return false;
            }
        }

        protected internal override Task<bool> Rename(CloudItem item, string newName)
            => Try(HttpMethod.Put, $"wocloud/{(item is CloudDirectory ? "folders" : "files")}/{item.Id}/name", new WocloudFolderRenameRequest { data = new WocloudFolderRenameInfo { name = newName } });

        /// <summary>
        /// Keeps the folders or the files of items and parses their ids. For example, a folder "5"
        /// and a file "12" give [5] for folders and [12] for files.
        /// </summary>
        static List<long> IdsOf(List<CloudItem> items, bool folders) => items.Where(x => x is CloudDirectory == folders).Select(x => long.Parse(x.Id)).ToList();

        protected internal override Task<bool> Move(List<CloudItem> items, CloudDirectory dest, CancellationToken token)
            => Try(HttpMethod.Post, "wocloud/move", new WocloudFileFolderRemoveCopyRequest
            {
                data = new WocloudFileFolderRemoveCopyInfo { dest_folderid = long.Parse(dest.Id), fileids = IdsOf(items, false), folderids = IdsOf(items, true) }
            }, token);

        protected internal override Task<bool> Delete(List<CloudItem> items, bool recycle)
            => Try(HttpMethod.Post, "wocloud/delete", new WocloudFileAndFolderIDListData { data = new WocloudFileAndFolderIDList { fileids = IdsOf(items, false), folderids = IdsOf(items, true) } });

        protected internal override async Task<Stream> OpenReadStream(CloudFile file, long offset, long length, CancellationToken token)
        {
            var request = Request(HttpMethod.Get, $"wocloud/files/{file.Id}/content");
            // Inclusive range, e.g. offset 0 and length 1,000 ask for bytes 0–999.
            request.Headers.Range = new RangeHeaderValue(offset, offset + length - 1);
            // Unlike Send, any success status is accepted and the body is streamed, not read into
            // memory.
            var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
            if (!response.IsSuccessStatusCode)
            {
                // The response is disposed only on failure; on success it stays alive behind the
                // returned stream.
                response.Dispose();
                throw new IOException($"{Name}: reading {file.DisplayName} failed: {response.StatusCode}");
            }
            return await response.Content.ReadAsStreamAsync(token);
        }

        protected internal override async Task<CloudFile> Upload(CloudDirectory folder, string fileName, TransferTask task, CancellationToken token)
        {
            string md5;
            // A first pass over the source computes the whole file's MD5, which the create request
            // needs.
            using (var source = task.OpenSourceStream())
                md5 = Convert.ToHexStringLower(await MD5.HashDataAsync(source, token));
            var start = new WocloudCreateFileInfo { name = fileName, filemd5 = md5, content_type = "application/octet-stream", size = task.Length, folderid = long.Parse(folder.Id), encrypt = "0" };
            // The reply gives the new file's id, the position to start sending from and the chunk
            // length to use.
            var created = (await Send<WocloudCreateFileResponse>(HttpMethod.Post, "wocloud/files", new WocloudCreateFileRequest { data = start }, token)).data;
            // Every chunk is read into this one buffer, sized by the server.
            var chunk = new byte[created.length];
            WocloudValidateFileResult checkedChunk;
            using (var source = task.OpenSourceStream())
            {
                // Jumps to the server's start position, so the source stream must be seekable.
                long pos = source.Position = created.pos;
                int n;
                do
                {
                    // Fills the buffer unless the stream ends first; n is then shorter, or 0 at
                    // the end.
                    n = await source.ReadAtLeastAsync(chunk, chunk.Length, false, token);
                    // The position goes in the query string, so each chunk says where it belongs.
                    var put = Request(HttpMethod.Put, $"wocloud/files/{created.id}/content?pos={pos}");
                    put.Content = new ByteArrayContent(chunk, 0, n);
                    await Send<object>(put, token);
                    // Each check sends the chunk's own MD5 with the whole file's MD5, size,
                    // position and length.
                    var check = new WocloudValidateFileInfo { fileid = long.Parse(created.id), filemd5 = md5, file_size = task.Length, pos = pos, length = n, rmd5 = MD5Of(chunk.AsSpan(0, n)) };
                    checkedChunk = (await Send<WocloudValidateFileResponse>(HttpMethod.Post, "wocloud/files/validate", new WocloudValidateFileRequest { data = check }, token)).data;
                    // Example: a 10 MB file in 4 MB chunks from position 0 sends chunks at 0, 4 MB
                    // and 8 MB (2 MB), then stops at 10 MB.
                    pos += n;
                } while (n > 0 && pos < task.Length);
            }
            // Only the last validation reply counts; per the class summary that check places the
            // file. Anything but "1" means it is incomplete.
            if (checkedChunk.ftype != "1")
                throw new IOException($"{Name}: {fileName} is not complete on the cloud");
            // The id comes from the create reply; size and time come from local data.
            var file = new CloudFile(this, created.id, fileName, task.Length);
            file.SetAllTimes(DateTime.Now);
            return file;
        }

        public override async Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
        {
            // The reply holds a list of storage entries.
            var storage = (await Send<WocloudStorageResponse>(HttpMethod.Get, "wocloud/storage", null, token)).data.storage;
            // All entries are summed; two with quotas of 10 and 20 give a total of 30.
            return new DiskSpaceInfo { total_size = storage.Sum(x => x.quota), used_size = storage.Sum(x => x.used_storage), free_size = storage.Sum(x => x.free_storage) };
        }
    }
}
