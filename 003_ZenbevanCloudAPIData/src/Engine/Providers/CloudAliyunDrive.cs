/*
 * Every call goes through the relay server named in Vars.CloudServerURLs, and all of them share
 * one piece of state: login. Refresh fills it, DriveId reads the drive from it, and Post sends its
 * access token. So Login or RestoreLogin must succeed before any other member is used. Post renews
 * a refused access token once. TryPost turns a refusal into a logged default, which is how
 * CreateFolder, Rename and the batch moves and deletes report failure.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// Aliyun Drive. Logs in by a QR code: the confirmed code gives a refresh token (kept for
    /// restarts), which gives the access token of the calls and the drive; a refused access token
    /// is renewed from it once. Uploads go in parts, reads through short-lived download addresses
    /// with ranges, moves and deletes (to the recycle bin) through batch calls.
    /// </summary>
    public class CloudAliyunDrive : CloudAPIWithQRScan
    {
        /// <summary>
        /// Upload splits the content into parts of this size, 10 * 1048576 = 10,485,760 bytes; only
        /// the last part may be shorter.
        /// </summary>
        const long PartSize = 10 * 1048576;
        static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(1);
        /// <summary>
        /// Calls use paths relative to this base address. The absolute download and part-upload
        /// addresses the server hands out override it.
        /// </summary>
        readonly HttpClient http = new HttpClient { BaseAddress = new Uri(Vars.CloudServerURLs[nameof(CloudAliyunDrive)]) };
        /// <summary>
        /// Stays null until Refresh succeeds. DriveId and Post dereference it, so it must be set
        /// first.
        /// </summary>
        CloudAliyunDriveLoginData login;

        public override string Name => "阿里云盘";

        string DriveId => login.Default_drive_id;

        static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        /// <summary>
        /// Shows the QR code, polls it until it is confirmed or expires, then logs in with the
        /// refresh token it gives.
        /// </summary>
        public override async Task<bool> Login()
        {
            bool ok = false;
            try
            {
                var qr = await QRCall<CloudAliyunDriveQRUrl>(HttpMethod.Post, "aliyundrive/qr/generate");
                await QRCodeshower.ShowQRCode(qr.CodeContent);
                // The loop polls only while the code is still NEW. Any other status ends it, and
                // the first query comes one interval after the code is shown.
                for (string state = "NEW"; state == "NEW";)
                {
                    await Task.Delay(PollInterval);
                    // The time and ck from the generate answer identify this code. ck is escaped
                    // because it goes into the query string as is.
                    var status = await QRCall<CloudAliyunDriveQRStatus>(HttpMethod.Get, $"aliyundrive/qr/query?t={qr.Time}&ck={Uri.EscapeDataString(qr.Ck)}");
                    state = status.QrCodeStatus;
                    if (state == "CONFIRMED")
                    {
                        await QRCodeshower.ChangeState("Logging in");
                        // BizExt is itself a JSON string, so it is parsed a second time to reach
                        // the refresh token.
                        ok = await LoginWith(JsonConvert.DeserializeObject<CloudAliyunDrivePdsLoginResult>(status.BizExt).Pds_login_result.refreshToken);
                    }
                    else if (state != "NEW")
                        await QRCodeshower.ChangeState("QR code expired");
                }
            }
            catch (Exception ex)
            {
                // Every failure lands here with ok still false: a refused QR call, a network error
                // or bad JSON. The dialog is therefore always closed below.
                logger.Error($"{Name} QR login: {ex.Message}");
            }
            await QRCodeshower.CloseQRCode(ok);
            return ok;
        }

        async Task<T> QRCall<T>(HttpMethod method, string path) where T : class
        {
            using var response = await http.SendAsync(new HttpRequestMessage(method, path));
            var result = JsonConvert.DeserializeObject<CloudAliyunDriveResult<T>>(await response.Content.ReadAsStringAsync());
            // A missing body, an error flag or empty data all throw, so callers never get null.
            if (result == null || result.HasError || result.content?.data == null)
                throw new IOException($"the server answered {(int)response.StatusCode}");
            return result.content.data;
        }

        /// <summary>
        /// New tokens for refreshToken; false when the server refuses it.
        /// </summary>
        async Task<bool> Refresh(string refreshToken)
        {
            using var response = await http.PostAsync("aliyundrive/token/refresh", Json(new CloudAliyunDriveRefreshTokenRequest { refresh_token = refreshToken }));
            var body = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                logger.Error($"{Name} token refresh: {body}");
                return false;
            }
            // The whole login is replaced, refresh token included, so GetLoginData returns the
            // token from the latest successful refresh.
            login = JsonConvert.DeserializeObject<CloudAliyunDriveLoginData>(body);
            return true;
        }

        async Task<bool> LoginWith(string refreshToken)
        {
            if (!await Refresh(refreshToken))
                return false;
            // The drive's top folder is addressed by the id "root", set once a login has worked.
            RootDirectory.Id = "root";
            await LoginSucceeded(login.User_name);
            return true;
        }

        protected internal override string GetLoginData() => login?.Refresh_token;

        protected internal override Task<bool> RestoreLogin(string loginData) => LoginWith(loginData);

        /// <summary>
        /// Posts body with the access token and reads the answer as T; throws IOException when the
        /// server refuses.
        /// </summary>
        async Task<T> Post<T>(string path, object body, CancellationToken token = default)
        {
            // The first pass runs with renewed false. On a 401 that Refresh clears, continue sends
            // a fresh message carrying the new access token. A second 401 is not renewed again and
            // throws below. The message is rebuilt on each pass because an HttpRequestMessage can
            // be sent only once.
            for (bool renewed = false; ; renewed = true)
            {
                using var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = Json(body) };
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", login.Access_token);
                using var response = await http.SendAsync(request, token);
                var text = await response.Content.ReadAsStringAsync(token);
                if (response.StatusCode == HttpStatusCode.Unauthorized && !renewed && await Refresh(login.Refresh_token))
                    continue;
                if (!response.IsSuccessStatusCode)
                    throw new IOException($"{Name} {path}: {(int)response.StatusCode} {text}");
                return JsonConvert.DeserializeObject<T>(text);
            }
        }

        /// <summary>
        /// Post for the calls that report failure: the answer, or default when refused (logged).
        /// </summary>
        async Task<T> TryPost<T>(string path, object body, CancellationToken token = default)
        {
            // Only IOException and HttpRequestException become default. Cancellation and JSON
            // errors still reach the caller.
            try
            {
                return await Post<T>(path, body, token);
            }
            catch (Exception ex) when (ex is IOException || ex is HttpRequestException)
            {
                logger.Error(ex.Message);
                return default;
            }
        }

        CloudItem ToItem(CloudAliyunDriveFileItem x)
        {
            // Any type other than "folder" is treated as a file.
            CloudItem item = x.type == "folder" ? new CloudDirectory(this, x.file_id, x.name) : new CloudFile(this, x.file_id, x.name, x.size);
            item.CreateTime = DateTime.Parse(x.created_at, CultureInfo.InvariantCulture);
            item.WriteTime = item.AccessTime = DateTime.Parse(x.updated_at, CultureInfo.InvariantCulture);
            return item;
        }

        protected internal override async Task<List<CloudItem>> ListFolder(CloudDirectory folder, CancellationToken token)
        {
            var result = await Post<CloudAliyunDriveListFileResult>("aliyundrive/file/list", new CloudAliyunDriveGetFileRequest { drive_id = DriveId, file_id = folder.Id }, token);
            return result.items.Select(ToItem).ToList();
        }

        protected internal override async Task<CloudDirectory> CreateFolder(CloudDirectory parent, string name)
        {
            var item = await TryPost<CloudAliyunDriveFileItem>("aliyundrive/file/create",
                new CloudAliyunDriveCreateRequest { drive_id = DriveId, parent_file_id = parent.Id, name = name, type = "folder", check_name_mode = "refuse" });
            // check_name_mode "refuse" makes an existing name a refusal, which returns null here.
            return item == null ? null : (CloudDirectory)ToItem(item);
        }

        protected internal override async Task<bool> Rename(CloudItem item, string newName)
        {
            return await TryPost<CloudAliyunDriveFileItem>("aliyundrive/file/update",
                new CloudAliyunDriveRenameRequest { drive_id = DriveId, file_id = item.Id, name = newName, check_name_mode = "refuse" }) != null;
        }

        /// <summary>
        /// One batch call of url for each item; true when all succeeded.
        /// </summary>
        async Task<bool> Batch(List<CloudItem> items, string url, string toParentId, CancellationToken token)
        {
            // The batch holds one sub-request per item, tagged with the item's id. to_drive_id is
            // set only when a destination is given, so a delete sends neither target field.
            var result = await TryPost<CloudAliyunDriveFileBatchDeleteResult>("aliyundrive/batch", new CloudAliyunDriveBatchRequest
            {
                resource = "file",
                requests = items.Select(x => new CloudAliyunFileRequest
                {
                    id = x.Id,
                    method = "POST",
                    url = url,
                    headers = new CloudAliyunFileRequestHeaders { ContentType = "application/json" },
                    body = new CloudAliyunFileRequestBody { drive_id = DriveId, file_id = x.Id, to_drive_id = toParentId == null ? null : DriveId, to_parent_file_id = toParentId }
                }).ToArray()
            }, token);
            // Integer division sorts each status: 204 / 100 = 2 counts as success, 404 / 100 = 4
            // counts as failed.
            var failed = result?.responses.Where(x => x.status / 100 != 2).ToList();
            failed?.ForEach(x => logger.Error($"{Name} {url} {x.id}: {x.status}"));
            // If the batch was refused, result is null, and null == items.Count is false. That
            // ends the check before failed, also null, is read.
            return result?.responses.Count == items.Count && failed.Count == 0;
        }

        protected internal override Task<bool> Move(List<CloudItem> items, CloudDirectory dest, CancellationToken token) => Batch(items, "/file/move", dest.Id, token);

        protected internal override Task<bool> Delete(List<CloudItem> items, bool recycle) => Batch(items, "/recyclebin/trash", null, default);

        protected internal override async Task<Stream> OpenReadStream(CloudFile file, long offset, long length, CancellationToken token)
        {
            // A fresh address is asked for on every open; each one is valid for 900 seconds.
            var url = await Post<CloudAliyunDriveFileDownloadURLResult>("aliyundrive/file/download_url",
                new CloudAliyunDriveFileDownloadURLRequest { drive_id = DriveId, file_id = file.Id, expire_sec = 900 }, token);
            var request = new HttpRequestMessage(HttpMethod.Get, url.url);
            // The range is inclusive at both ends, so offset 100 and length 50 ask for bytes
            // 100-149.
            request.Headers.Range = new RangeHeaderValue(offset, offset + length - 1);
            // ResponseHeadersRead lets the body stream instead of being buffered. On success the
            // response stays open because the returned stream belongs to the caller.
            var response = await http.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token);
            if (!response.IsSuccessStatusCode)
            {
                response.Dispose();
                throw new IOException($"{Name} download of {file.FullPathDisplayName}: {(int)response.StatusCode}");
            }
            return await response.Content.ReadAsStreamAsync(token);
        }

        /// <summary>
        /// Creates the file (replacing one of that name) with its parts, puts each part to its
        /// address and completes the upload.
        /// </summary>
        protected internal override async Task<CloudFile> Upload(CloudDirectory folder, string fileName, TransferTask task, CancellationToken token)
        {
            // This is a ceiling division with at least one part. 25 MiB gives (26,214,400 +
            // 10,485,759) / 10,485,760 = 3 parts, and an empty file gives 1.
            int parts = (int)Math.Max(1, (task.Length + PartSize - 1) / PartSize);
            var upload = await Post<CloudAliyunDriveFileUploadToken>("aliyundrive/file/create", new CloudAliyunDriveCreateRequest
            {
                drive_id = DriveId,
                parent_file_id = folder.Id,
                name = fileName,
                type = "file",
                size = task.Length,
                check_name_mode = "overwrite",
                part_info_list = Enumerable.Range(1, parts).Select(n => new CloudAliyunDriveFilePartInfo { part_number = n }).ToList()
            }, token);
            // One source stream is read in sequence, so the parts are uploaded in the order the
            // server lists them.
            using (var source = task.OpenSourceStream())
                foreach (var part in upload.PartInfoList)
                {
                    // This is the part's share of the length. The third part of 25 MiB is
                    // 26,214,400 - 2 * 10,485,760 = 5,242,880 bytes, and an empty file's only part
                    // is 0 bytes.
                    var data = new byte[Math.Min(PartSize, task.Length - (part.part_number - 1) * PartSize)];
                    // ReadExactlyAsync throws EndOfStreamException if the source is shorter than
                    // task.Length.
                    await source.ReadExactlyAsync(data, token);
                    using var response = await http.PutAsync(part.upload_url, new ByteArrayContent(data), token);
                    if (!response.IsSuccessStatusCode)
                        throw new IOException($"{Name} upload of part {part.part_number}: {(int)response.StatusCode}");
                }
            // The upload is finished with the file and upload ids returned by the create call.
            var item = await Post<CloudAliyunDriveFileItem>("aliyundrive/file/complete",
                new CloudAliyunDriveFileUploadCompleteRequest { drive_id = DriveId, file_id = upload.FileId, upload_id = upload.UploadId }, token);
            return (CloudFile)ToItem(item);
        }

        public override async Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
        {
            var space = (await Post<CloudAliyunDriveUserRightsInfo>("aliyundrive/user/rights", new CloudAliyunDriveEmpty(), token)).Personal_space_info;
            // The free size is derived from the others: total minus used.
            return new DiskSpaceInfo { total_size = space.Total_size, used_size = space.Used_size, free_size = space.Total_size - space.Used_size };
        }
    }
}
