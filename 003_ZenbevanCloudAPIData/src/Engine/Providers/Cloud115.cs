/*
 * Talks to the 115 cloud through a server whose base URL comes from Vars.CloudServerURLs, placing
 * every relative request under its /cloud115/ path. Each request passes through Send, which
 * resolves the path and attaches the UID, CID and SEID cookie held in the cookie field; Call wraps
 * Send for JSON replies with a one-minute limit. The cookie is set by QR login, by a browser
 * cookie export or from saved login data, and every later call depends on it. Listing and search
 * page through results by offset, Node turns server records into tree items, and reads fetch a
 * download URL before asking it for a byte range.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// The 115 cloud. It logs in by QR code or with cookies exported by EditThisCookie, and the
    /// cookie the server issued is what it keeps and sends; items are addressed by the server's ids
    /// (the root folder is "0"). It searches, deletes to the recycle bin or for good, and has the
    /// server download URLs into a folder (offline files). Server: Vars.CloudServerURLs["Cloud115"].
    /// </summary>
    public class Cloud115 : CloudAPIWithQRScan
    {
        /// <summary>
        /// Items asked per page; the offset of each next page is the number already collected.
        /// </summary>
        const int PageSize = 1150;
        /// <summary>
        /// Shared by all instances. Cookie handling is off so only the header added by Send is
        /// sent, and there is no client timeout: Call bounds JSON requests itself, while download
        /// streams run as long as their token allows.
        /// </summary>
        static readonly HttpClient http = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        /// <summary>
        /// Null until a login sets it; GetLoginData returns null while it is.
        /// </summary>
        Cloud115QRLoginCookie cookie;

        public Cloud115()
        {
            RootDirectory.Id = "0";
        }

        public override string Name => "115";
        public override bool SearchEnabled => true;
        public override bool SupportOfflineFileDownload => true;
        public override bool CanPermanentlyDelete => true;

        /// <summary>
        /// Percent-escapes reserved characters so names holding &amp; or = cannot break the query
        /// string.
        /// </summary>
        static string Esc(string value) => Uri.EscapeDataString(value);

        /// <summary>
        /// Sends a request to the server (path relative to its /cloud115/, or a full URL it gave)
        /// with the cookie.
        /// </summary>
        Task<HttpResponseMessage> Send(HttpRequestMessage request, CancellationToken token, HttpCompletionOption option = HttpCompletionOption.ResponseContentRead)
        {
            // The base ends in exactly one slash, so a relative path such as files?cid=0 lands at
            // S/cloud115/files?cid=0; an absolute URI, such as a download URL, resolves to itself.
            request.RequestUri = new Uri(new Uri(Vars.CloudServerURLs["Cloud115"].TrimEnd('/') + "/cloud115/"), request.RequestUri);
            // Requests made before any login go without the header.
            if (cookie != null)
                request.Headers.Add("Cookie", $"UID={cookie.UID}; CID={cookie.CID}; SEID={cookie.SEID}");
            // The option lets downloads return once the headers arrive instead of buffering the
            // body.
            return http.SendAsync(request, option, token);
        }

        /// <summary>
        /// A call answered in JSON; it gives up after a minute.
        /// </summary>
        async Task<T> Call<T>(HttpMethod method, string path, CancellationToken token = default, object body = null)
        {
            // The linked source cancels on either the caller's token or the one-minute limit.
            using var timeout = CancellationTokenSource.CreateLinkedTokenSource(token);
            timeout.CancelAfter(TimeSpan.FromMinutes(1));
            using var request = new HttpRequestMessage(method, new Uri(path, UriKind.Relative));
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            using var response = await Send(request, timeout.Token);
            // The reply is parsed as T whatever the HTTP status; callers test the result with ?.
            // so a null result counts as failure.
            return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync(timeout.Token));
        }

        CloudItem Node(Cloud115FileListInfo info)
        {
            // Times from the server are converted to local time; access and write time both take
            // update_time.
            CloudItem item = info.is_dir ? new CloudDirectory(this, info.file_id, info.file_name) : new CloudFile(this, info.file_id, info.file_name, info.file_size);
            item.CreateTime = info.create_time.ToLocalTime();
            item.AccessTime = item.WriteTime = info.update_time.ToLocalTime();
            return item;
        }

        #region login

        /// <summary>
        /// The serialized cookie is the saved login that RestoreLogin reads back.
        /// </summary>
        protected internal override string GetLoginData() => cookie == null ? null : JsonConvert.SerializeObject(cookie);

        protected internal override Task<bool> RestoreLogin(string loginData)
        {
            // The restored cookie is then checked against the server before the login counts.
            cookie = JsonConvert.DeserializeObject<Cloud115QRLoginCookie>(loginData);
            return LoginWithCookie();
        }

        /// <summary>
        /// Logs in with the cookie held: true when the server knows it.
        /// </summary>
        async Task<bool> LoginWithCookie()
        {
            try
            {
                var info = await Call<Cloud115MyInfo>(HttpMethod.Get, "user/info");
                // state == true also treats a null reply as failure.
                if (info?.state == true)
                {
                    await LoginSucceeded(info.data.user_name);
                    return true;
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is JsonException)
            {
                // Only request, cancellation (including the one-minute limit) and JSON failures
                // are caught and turned into false; anything else propagates.
                logger.Error($"115 login: {ex.Message}");
            }
            return false;
        }

        /// <summary>
        /// Logs in with the cookies of an EditThisCookie export (a JSON list of EditThisCookieItem).
        /// </summary>
        public async Task<bool> Login115EditThisCookie(string cookies)
        {
            try
            {
                // A JSON null gives an empty list rather than an error.
                var items = JsonConvert.DeserializeObject<List<EditThisCookieItem>>(cookies) ?? new List<EditThisCookieItem>();
                // A missing cookie name gives an empty value, so the server check fails instead of
                // an exception being thrown.
                string Value(string name) => items.FirstOrDefault(x => x.name == name)?.value ?? "";
                // Replaces any cookie held before the server has checked the new one.
                cookie = new Cloud115QRLoginCookie { UID = Value("UID"), CID = Value("CID"), SEID = Value("SEID") };
            }
            catch (JsonException)
            {
                // Input that is not valid JSON returns false and leaves the old cookie in place.
                return false;
            }
            return await LoginWithCookie();
        }

        public override async Task<bool> Login()
        {
            bool ok = false;
            try
            {
                var qr = await Call<Cloud115QRTokenResponse>(HttpMethod.Get, "qr/token");
                if (qr?.state == 1)
                {
                    await QRCodeshower.ShowQRCode(qr.data.qrcode);
                    // uid and sign identify this QR session for both the status polls and the
                    // final login.
                    var query = $"uid={Esc(qr.data.uid)}&sign={Esc(qr.data.sign)}";
                    Cloud115QRScanData scan;
                    string state = null;
                    // 0 waiting, 1 scanned; 2 confirmed; below 0 expired or refused.
                    while ((scan = (await Call<Cloud115QRScanResult>(HttpMethod.Get, "qr/status?" + query))?.data) != null)
                    {
                        // The message is shown only when it changes, not on every poll.
                        if (scan.msg != state)
                            await QRCodeshower.ChangeState(state = scan.msg);
                        // Statuses 0 and 1 keep polling every 500 ms; 2 or any negative status
                        // ends the loop, as does a reply without data.
                        if (scan.status != 0 && scan.status != 1)
                            break;
                        await Task.Delay(500);
                    }
                    // scan is null when the loop ended on a reply without data.
                    if (scan?.status == 2)
                    {
                        var login = await Call<Cloud115QRLoginResult>(HttpMethod.Post, "qr/login?" + query);
                        if (login?.state == 1)
                        {
                            // The cookie the server issues here is what Send uses from now on.
                            cookie = login.data.cookie;
                            await LoginSucceeded(login.data.user_name);
                            ok = true;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is HttpRequestException || ex is OperationCanceledException || ex is JsonException)
            {
                logger.Error($"115 QR login: {ex.Message}");
            }
            // Runs on success, failure and caught errors alike, so the QR display always closes
            // with the outcome.
            await QRCodeshower.CloseQRCode(ok);
            return ok;
        }

        #endregion

        #region files

        protected internal override async Task<List<CloudItem>> ListFolder(CloudDirectory folder, CancellationToken token)
        {
            var items = new List<CloudItem>();
            Cloud115FileList page;
            do
            {
                // Offset is the count collected so far. With count 2500: offsets 0, 1150 and 2300,
                // three calls.
                page = await Call<Cloud115FileList>(HttpMethod.Get, $"files?cid={folder.Id}&offset={items.Count}&limit={PageSize}", token);
                // A failed page throws with the server's error, dropping the pages already read.
                if (page?.state != true)
                    throw new IOException(page?.error);
                items.AddRange(page.data.Select(Node));
            }
            while (page.data.Count > 0 && items.Count < page.count);
            return items;
        }

        protected internal override async Task<CloudDirectory> CreateFolder(CloudDirectory parent, string name)
        {
            var result = await Call<Cloud115FileList>(HttpMethod.Post, $"folders?cid={parent.Id}&name={Esc(name)}");
            if (result?.state != true)
                throw new IOException(result?.error);
            // Single requires the reply to hold exactly one record, the new folder.
            return (CloudDirectory)Node(result.data.Single());
        }

        protected internal override async Task<bool> Rename(CloudItem item, string newName)
        {
            return (await Call<Cloud115CommonResponse>(HttpMethod.Post, $"files/rename?file_id={item.Id}&name={Esc(newName)}"))?.state == true;
        }

        protected internal override async Task<bool> Move(List<CloudItem> items, CloudDirectory dest, CancellationToken token)
        {
            // Each id is appended as its own parameter: two items give files/move?cid=D&id=1&id=2.
            return (await Call<Cloud115CommonResponse>(HttpMethod.Post, $"files/move?cid={dest.Id}" + string.Concat(items.Select(x => "&id=" + x.Id)), token))?.state == true;
        }

        protected internal override async Task<bool> Delete(List<CloudItem> items, bool recycle)
        {
            // The bool is written as True or False in the query.
            return (await Call<Cloud115CommonResponse>(HttpMethod.Post, $"files/delete?recycle={recycle}" + string.Concat(items.Select(x => "&id=" + x.Id))))?.state == true;
        }

        /// <summary>
        /// Asks for the file's download URL, then reads the range from it.
        /// </summary>
        protected internal override async Task<Stream> OpenReadStream(CloudFile file, long offset, long length, CancellationToken token)
        {
            var info = await Call<Cloud115FileInfo>(HttpMethod.Get, $"download?file_id={file.Id}", token);
            if (info?.state != true)
                throw new IOException(info?.msg);
            var request = new HttpRequestMessage(HttpMethod.Get, new Uri(info.file_url));
            // Range ends are inclusive: offset 100 and length 50 ask for bytes 100-149.
            request.Headers.Range = new RangeHeaderValue(offset, offset + length - 1);
            // Send leaves the absolute download URL unchanged but still adds the cookie.
            var response = await Send(request, token, HttpCompletionOption.ResponseHeadersRead);
            if (!response.IsSuccessStatusCode)
            {
                // Disposed before throwing; the status code stays readable for the message.
                response.Dispose();
                throw new IOException($"Read {file.FullPathDisplayName}: {(int)response.StatusCode}");
            }
            // The response is not disposed here, so the returned stream stays readable.
            return await response.Content.ReadAsStreamAsync(token);
        }

        /// <summary>
        /// Posts the content as the request body.
        /// </summary>
        protected internal override async Task<CloudFile> Upload(CloudDirectory folder, string fileName, TransferTask task, CancellationToken token)
        {
            // The source stream outlives the response, since using disposes in reverse order.
            using var source = task.OpenSourceStream();
            using var request = new HttpRequestMessage(HttpMethod.Post, new Uri($"upload?cid={folder.Id}&name={Esc(fileName)}", UriKind.Relative)) { Content = new StreamContent(source) };
            using var response = await Send(request, token);
            // The body is read once as text so it can be parsed twice.
            var body = await response.Content.ReadAsStringAsync(token);
            var result = JsonConvert.DeserializeObject<Cloud115UploadFileResponse>(body);
            if (result?.state != true)
                throw new IOException(JsonConvert.DeserializeObject<Cloud115CommonResponse>(body)?.error);
            // file_size arrives as a string; a non-numeric value throws FormatException.
            var file = new CloudFile(this, result.data.file_id, result.data.file_name, long.Parse(result.data.file_size));
            // Create, access and write times all take the upload time.
            file.SetAllTimes(result.data.file_ptime.ToLocalTime());
            return file;
        }

        public override async Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
        {
            var info = await Call<Cloud115MyInfo>(HttpMethod.Get, "user/info", token);
            if (info?.state != true)
                throw new IOException("115: not logged in");
            // Free space is derived: 100 total and 30 used give 70 free.
            return new DiskSpaceInfo { total_size = info.data.size_total, used_size = info.data.size_used, free_size = info.data.size_total - info.data.size_used };
        }

        protected internal override async Task<List<(string folderPath, CloudItem item)>> Search(CloudDirectory folder, string searchFor, CancellationToken token)
        {
            var hits = new List<(string, CloudItem)>();
            Cloud115FileSearchResultList page;
            do
            {
                // Pages the same way as ListFolder, with the escaped search text in q.
                page = await Call<Cloud115FileSearchResultList>(HttpMethod.Get, $"files/search?cid={folder.Id}&q={Esc(searchFor)}&offset={hits.Count}&limit={PageSize}", token);
                if (page?.state != true)
                    throw new IOException(page?.error);
                // Results come as a dictionary; each value carries the path of the folder it sits
                // in.
                hits.AddRange(page.data.Values.Select(x => (x.folder_path, Node(x))));
            }
            while (page.data.Count > 0 && hits.Count < page.count);
            return hits;
        }

        protected internal override bool HasDetailProperties => true;

        /// <summary>
        /// Totals of everything below the item and the path of its folder from the cloud's root.
        /// </summary>
        protected internal override async Task<FileDetailProperties> GetDetailProperties(CloudItem item, CancellationToken token)
        {
            var info = await Call<Cloud115CategoryResult>(HttpMethod.Get, $"category?cid={item.Id}", token);
            // A missing or non-numeric size means the server gave no details, and it throws.
            if (!long.TryParse(info?.size, out var size))
                throw new IOException($"115: no details of {item.FullPathDisplayName}");
            return new FileDetailProperties
            {
                FileName = info.file_name, TotalFileCount = info.count, TotalFolderCount = info.folder_count, TotalSize = size,
                IsShared = info.is_share == "1", IsFaved = info.is_mark == "1",
                OriginalPath = "/" + string.Join("/", info.paths.Select(x => x.file_name))
            };
        }

        #endregion

        #region offline files

        public override async Task<OfflineFileListResult> GetOfflineFileList(int pageNum)
        {
            var info = await Call<Cloud115OfflineInfo>(HttpMethod.Get, $"offline/list?page={pageNum}");
            // Server fields map across one to one; the numeric status is cast to
            // OfflineFileStatus, and info_hash serves as the id.
            return new OfflineFileListResult
            {
                Success = info.state,
                ErrMsg = info.errtype,
                MaxFilesPerPage = info.page_row,
                TotalFiles = info.count,
                QuotaTotal = info.total,
                Quota = info.quota,
                OfflineFiles = info.tasks.Select(x => new OfflineFile { id = x.info_hash, fid = x.file_id, Title = x.name, Size = x.size, progress = x.percentDone, status = (OfflineFileStatus)x.status, url = x.url }).ToList()
            };
        }

        public override async Task ClearOfflineFiles(List<string> ids)
        {
            // Each id is escaped and sent as its own hash parameter.
            var result = await Call<Cloud115CommonResponse>(HttpMethod.Post, "offline/clear?" + string.Join("&", ids.Select(x => "hash=" + Esc(x))));
            if (!result.state)
                throw new IOException(result.error);
        }

        public override async Task<OfflineFileAddResult> AddOfflineFiles(List<string> urls, CloudDirectory dest)
        {
            // The URLs go as a JSON body; a null dest puts the downloads in the root folder.
            var result = await Call<Cloud115AddOfflineResponse>(HttpMethod.Post, $"offline/add?cid={(dest ?? RootDirectory).Id}", body: urls);
            return new OfflineFileAddResult
            {
                Success = result.state,
                ErrMsg = result.error_msg,
                ErrCode = result.errno,
                FilesAdded = result.result?.Select(x => new OfflineFile { id = x.info_hash, Title = x.name, url = x.url, status = OfflineFileStatus.Init }).ToList()
            };
        }

        #endregion
    }
}
