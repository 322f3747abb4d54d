// Stands in for the Aliyun Drive (阿里云盘) cloud behind the engine's CloudAliyunDrive client: QR
// login, tokens, listing, folders, uploads in parts, ranged downloads, rename, move, delete to a
// recycle bin and space info, under /aliyundrive. Answers use the JSON shapes of 003's
// CloudAliyunDrive* classes (CloudAliyunDrive.cs, CloudAliyunDataDefine.cs).
// QR login: the client gets a code whose QR content is this server's scan address (also written
// to the log); the phone's part is `POST <content>&user=NAME`, which registers NAME on its first
// scan and confirms the code. A code not scanned within AliyunDrive:QRExpirySeconds (default 120)
// expires. Data, in DataFolder/aliyundrive: users.json (users, refresh tokens) and a folder per
// user: files/ (the drive as real files), index.json (each file id's parent and name), uploads/
// (parts) and recyclebin/ (deleted items). Access tokens, codes and download addresses live in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace StandInServers
{
    public static class AliyunDriveServer
    {
        const int ExpiresIn = 7200;
        const string Root = "root";
        static readonly JsonSerializerOptions AsWritten = new JsonSerializerOptions();

        class User
        {
            public string UserId { get; set; }
            public string DriveId { get; set; }
            public long TotalSize { get; set; }
            public List<string> RefreshTokens { get; set; } = new List<string>();
        }

        class Entry
        {
            public string Parent { get; set; }
            public string Name { get; set; }
            public bool Folder { get; set; }
            public DateTime Created { get; set; }
            public DateTime Updated { get; set; }
        }

        class Drive
        {
            public User User;
            public string Folder;
            public Dictionary<string, Entry> Index;
        }

        class Code
        {
            public long T;
            public DateTime Issued;
            public string User;
        }

        class Upload
        {
            public Drive Drive;
            public string Parent, Name, FileId;
            public long Size;
            public List<int> Parts;
            public string PartPath(string uploadId, int part) => Path.Combine(Drive.Folder, "uploads", $"{uploadId}.{part}");
        }

        record RefreshRequest(string refresh_token);
        record FileRequest(string drive_id, string file_id, string name, string upload_id, long expire_sec);
        record PartInfo(int part_number);
        record CreateRequest(string drive_id, string parent_file_id, string name, string type, string check_name_mode, long? size, List<PartInfo> part_info_list);
        record BatchBody(string drive_id, string file_id, string to_drive_id, string to_parent_file_id);
        record BatchItem(string id, string method, string url, BatchBody body);
        record BatchRequest(string resource, List<BatchItem> requests);

        static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        static IResult Json(object value) => Results.Json(value, AsWritten);

        static IResult Error(int status, string code, string message) => Results.Json(new { code, message }, AsWritten, statusCode: status);

        static IResult NotFound() => Error(404, "NotFound.File", "No such file or folder");

        static IResult Wrapped(object data) => Json(new { content = new { data }, hasError = false });

        static bool ValidName(string name) => !string.IsNullOrEmpty(name) && name != "." && name != ".." && name.IndexOfAny(new[] { '/', '\\', '\0' }) < 0;

        static string PathOf(Drive d, string id) => id == Root ? Path.Combine(d.Folder, "files") : Path.Combine(PathOf(d, d.Index[id].Parent), d.Index[id].Name);

        static bool IsFolder(Drive d, string id) => id == Root || id != null && d.Index.TryGetValue(id, out var e) && e.Folder;

        static bool IsFile(Drive d, string id) => id != null && d.Index.TryGetValue(id, out var e) && !e.Folder;

        static string ChildOf(Drive d, string parent, string name) => d.Index.FirstOrDefault(x => x.Value.Parent == parent && x.Value.Name == name).Key;

        static long Used(Drive d) => new DirectoryInfo(PathOf(d, Root)).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);

        static void MoveOnDisk(string from, string to)
        {
            if (Directory.Exists(from))
                Directory.Move(from, to);
            else
                File.Move(from, to);
        }

        static void Forget(Drive d, string id)
        {
            foreach (var child in d.Index.Where(x => x.Value.Parent == id).Select(x => x.Key).ToList())
                Forget(d, child);
            d.Index.Remove(id);
        }

        static object Item(Drive d, string id)
        {
            var e = d.Index[id];
            return new
            {
                drive_id = d.User.DriveId,
                file_id = id,
                parent_file_id = e.Parent,
                name = e.Name,
                type = e.Folder ? "folder" : "file",
                created_at = e.Created.ToString("o"),
                updated_at = e.Updated.ToString("o"),
                size = e.Folder ? 0 : new FileInfo(PathOf(d, id)).Length
            };
        }

        /// <summary>
        /// QR: POST qr/generate, GET qr/query?t=&amp;ck=, POST qr/scan?code=&amp;user=. Tokens: POST
        /// token/refresh. With a bearer token: POST user/rights, file/list, file/create,
        /// file/complete, file/download_url, file/update (rename), batch (/file/move,
        /// /recyclebin/trash). Without one (the address is the key): PUT upload/{id}/{part},
        /// GET download/{key} (ranges).
        /// </summary>
        public static void Map(WebApplication app, string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var expiry = TimeSpan.FromSeconds(app.Configuration.GetValue("AliyunDrive:QRExpirySeconds", 120));
            var usersFile = Path.Combine(dataFolder, "users.json");
            var users = File.Exists(usersFile) ? JsonSerializer.Deserialize<Dictionary<string, User>>(File.ReadAllText(usersFile)) : new Dictionary<string, User>();
            var drives = new Dictionary<string, Drive>();
            var codes = new ConcurrentDictionary<string, Code>();
            var tokens = new ConcurrentDictionary<string, (string user, DateTime expires)>();
            var uploads = new ConcurrentDictionary<string, Upload>();
            var downloads = new ConcurrentDictionary<string, (Drive drive, string fileId, DateTime expires)>();

            void SaveUsers() => File.WriteAllText(usersFile, JsonSerializer.Serialize(users));

            void SaveIndex(Drive d) => File.WriteAllText(Path.Combine(d.Folder, "index.json"), JsonSerializer.Serialize(d.Index));

            Drive DriveOf(string userName)
            {
                if (drives.TryGetValue(userName, out var d))
                    return d;
                var user = users[userName];
                var folder = Path.Combine(dataFolder, user.UserId);
                var index = Path.Combine(folder, "index.json");
                Directory.CreateDirectory(Path.Combine(folder, "files"));
                Directory.CreateDirectory(Path.Combine(folder, "uploads"));
                return drives[userName] = new Drive
                {
                    User = user,
                    Folder = folder,
                    Index = File.Exists(index) ? JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(index)) : new Dictionary<string, Entry>()
                };
            }

            // Runs action on the drive of the request's bearer token, all calls one at a time.
            IResult Call(HttpRequest request, string driveId, Func<Drive, IResult> action)
            {
                var header = request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7), out var t) || t.expires < DateTime.UtcNow)
                    return Error(401, "AccessTokenInvalid", "The access token is invalid or expired");
                lock (users)
                {
                    var drive = DriveOf(t.user);
                    return driveId != null && driveId != drive.User.DriveId ? Error(404, "NotFound.Drive", "No such drive") : action(drive);
                }
            }

            string UrlOf(HttpRequest request, string path) => $"{request.Scheme}://{request.Host}/aliyundrive/{path}";

            app.MapPost("/aliyundrive/qr/generate", (HttpRequest request) =>
            {
                var ck = Hex(16);
                var code = new Code { T = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), Issued = DateTime.UtcNow };
                codes[ck] = code;
                var content = UrlOf(request, "qr/scan?code=" + ck);
                app.Logger.LogInformation("Aliyun Drive QR code: {content} (the phone's scan: POST it with &user=NAME)", content);
                return Wrapped(new { t = code.T, codeContent = content, ck });
            });

            app.MapGet("/aliyundrive/qr/query", (long t, string ck) =>
            {
                if (!codes.TryGetValue(ck ?? "", out var code) || code.T != t)
                    return Results.Json(new { content = (object)null, hasError = true }, AsWritten, statusCode: 404);
                string status = "NEW", bizExt = null;
                lock (users)
                {
                    // A scanned code turns straight to CONFIRMED, whereas the real service reports
                    // SCANED after the scan and CONFIRMED only once the phone approves.
                    if (code.User != null)
                    {
                        var refreshToken = Hex(32);
                        users[code.User].RefreshTokens.Add(refreshToken);
                        SaveUsers();
                        var accessToken = Hex(32);
                        tokens[accessToken] = (code.User, DateTime.UtcNow.AddSeconds(ExpiresIn));
                        // This is plain JSON, whereas the real service sends bizExt
                        // Base64-encoded.
                        bizExt = JsonSerializer.Serialize(new { pds_login_result = new { accessToken, refreshToken } });
                        status = "CONFIRMED";
                    }
                    else if (DateTime.UtcNow - code.Issued > expiry)
                        status = "EXPIRED";
                    if (status != "NEW")
                        codes.TryRemove(ck, out _);
                }
                return Wrapped(new { qrCodeStatus = status, bizExt });
            });

            app.MapPost("/aliyundrive/qr/scan", (string code, string user) =>
            {
                if (string.IsNullOrWhiteSpace(user))
                    return Error(400, "InvalidParameter.User", "Give the user who scans");
                lock (users)
                {
                    if (!codes.TryGetValue(code ?? "", out var c) || c.User != null || DateTime.UtcNow - c.Issued > expiry)
                        return Error(404, "QRCodeExpired", "The code is unknown, used or expired");
                    if (!users.ContainsKey(user))
                    {
                        users[user] = new User { UserId = Hex(8), DriveId = Hex(4), TotalSize = 100L << 30 };
                        SaveUsers();
                    }
                    c.User = user;
                }
                return Json(new { });
            });

            app.MapPost("/aliyundrive/token/refresh", (RefreshRequest r) =>
            {
                lock (users)
                {
                    var (name, user) = users.FirstOrDefault(x => x.Value.RefreshTokens.Contains(r?.refresh_token));
                    if (user == null)
                        return Error(400, "InvalidParameter.RefreshToken", "The refresh token is invalid");
                    var accessToken = Hex(32);
                    tokens[accessToken] = (name, DateTime.UtcNow.AddSeconds(ExpiresIn));
                    // Hands back the same refresh token, whereas the real service issues a new one
                    // on each refresh.
                    return Json(new
                    {
                        access_token = accessToken,
                        refresh_token = r.refresh_token,
                        token_type = "Bearer",
                        expires_in = ExpiresIn,
                        user_id = user.UserId,
                        user_name = name,
                        nick_name = name,
                        default_drive_id = user.DriveId
                    });
                }
            });

            app.MapPost("/aliyundrive/user/rights", (HttpRequest request) => Call(request, null, d =>
                Json(new { personal_space_info = new { used_size = Used(d), total_size = d.User.TotalSize } })));

            // Returns every child at once with an empty next_marker, whereas the real service
            // pages the listing by limit and marker.
            app.MapPost("/aliyundrive/file/list", (HttpRequest request, FileRequest f) => Call(request, f?.drive_id, d =>
                !IsFolder(d, f.file_id) ? NotFound()
                    : Json(new { items = d.Index.Where(x => x.Value.Parent == f.file_id).Select(x => Item(d, x.Key)).ToList(), next_marker = "" })));

            app.MapPost("/aliyundrive/file/create", (HttpRequest request, CreateRequest c) => Call(request, c?.drive_id, d =>
            {
                if (!IsFolder(d, c.parent_file_id))
                    return NotFound();
                if (!ValidName(c.name))
                    return Error(400, "InvalidParameter.Name", "The name is not valid");
                var existing = ChildOf(d, c.parent_file_id, c.name);
                // Only "overwrite" replaces an existing file. The real service also accepts
                // "auto_rename", which picks a free name, while here that mode gets 409.
                if (existing != null && (c.type == "folder" || d.Index[existing].Folder || c.check_name_mode != "overwrite"))
                    return Error(409, "AlreadyExist.File", "The name is taken");
                var id = Hex(12);
                if (c.type == "folder")
                {
                    d.Index[id] = new Entry { Parent = c.parent_file_id, Name = c.name, Folder = true, Created = DateTime.UtcNow, Updated = DateTime.UtcNow };
                    Directory.CreateDirectory(PathOf(d, id));
                    SaveIndex(d);
                    return Json(Item(d, id));
                }
                // There is no rapid upload: content hash and proof fields are not read, so every
                // file is sent in full. The real service can skip the upload when the hash matches
                // content it already holds.
                if (c.part_info_list == null || c.part_info_list.Count == 0 || c.size is not long size || size < 0)
                    return Error(400, "InvalidParameter.Upload", "Give the size and the parts");
                if (Used(d) + size > d.User.TotalSize)
                    return Error(400, "QuotaExhausted.Drive", "Not enough space");
                var uploadId = Hex(16);
                var parts = c.part_info_list.Select(p => p.part_number).Distinct().Order().ToList();
                uploads[uploadId] = new Upload { Drive = d, Parent = c.parent_file_id, Name = c.name, FileId = id, Size = size, Parts = parts };
                return Json(new
                {
                    uploadId,
                    fileId = id,
                    partInfoList = parts.Select(n => new { part_number = n, upload_url = UrlOf(request, $"upload/{uploadId}/{n}") })
                });
            }));

            app.MapPut("/aliyundrive/upload/{uploadId}/{part:int}", async (string uploadId, int part, HttpRequest request) =>
            {
                if (!uploads.TryGetValue(uploadId, out var u) || !u.Parts.Contains(part))
                    return Error(404, "NotFound.UploadId", "No such upload part");
                using (var file = File.Create(u.PartPath(uploadId, part)))
                    await request.Body.CopyToAsync(file);
                return Results.Ok();
            });

            app.MapPost("/aliyundrive/file/complete", (HttpRequest request, FileRequest f) => Call(request, f?.drive_id, d =>
            {
                if (!uploads.TryGetValue(f.upload_id ?? "", out var u) || u.Drive != d || u.FileId != f.file_id)
                    return Error(404, "NotFound.UploadId", "No such upload");
                if (u.Parts.Any(n => !File.Exists(u.PartPath(f.upload_id, n))) || u.Parts.Sum(n => new FileInfo(u.PartPath(f.upload_id, n)).Length) != u.Size)
                    return Error(400, "PartNotComplete", "The parts are missing or do not add up to the size");
                if (!IsFolder(d, u.Parent))
                    return NotFound();
                var existing = ChildOf(d, u.Parent, u.Name);
                if (existing != null && d.Index[existing].Folder)
                    return Error(409, "AlreadyExist.File", "The name is a folder");
                var temp = Path.Combine(d.Folder, "uploads", f.upload_id);
                using (var target = File.Create(temp))
                    foreach (var n in u.Parts)
                        using (var source = File.OpenRead(u.PartPath(f.upload_id, n)))
                            source.CopyTo(target);
                if (existing != null)
                    d.Index.Remove(existing);
                d.Index[u.FileId] = new Entry { Parent = u.Parent, Name = u.Name, Created = DateTime.UtcNow, Updated = DateTime.UtcNow };
                File.Move(temp, PathOf(d, u.FileId), true);
                SaveIndex(d);
                uploads.TryRemove(f.upload_id, out _);
                u.Parts.ForEach(n => File.Delete(u.PartPath(f.upload_id, n)));
                return Json(Item(d, u.FileId));
            }));

            app.MapPost("/aliyundrive/file/download_url", (HttpRequest request, FileRequest f) => Call(request, f?.drive_id, d =>
            {
                if (!IsFile(d, f.file_id))
                    return NotFound();
                var expires = DateTime.UtcNow.AddSeconds(f.expire_sec > 0 ? f.expire_sec : 900);
                foreach (var old in downloads.Where(x => x.Value.expires < DateTime.UtcNow))
                    downloads.TryRemove(old.Key, out _);
                var key = Hex(16);
                downloads[key] = (d, f.file_id, expires);
                return Json(new { method = "GET", url = UrlOf(request, "download/" + key), expiration = expires.ToString("o"), size = new FileInfo(PathOf(d, f.file_id)).Length });
            }));

            app.MapGet("/aliyundrive/download/{key}", (string key) =>
            {
                string path = null;
                lock (users)
                    if (downloads.TryGetValue(key, out var x) && x.expires > DateTime.UtcNow && IsFile(x.drive, x.fileId))
                        path = PathOf(x.drive, x.fileId);
                return path == null ? Error(403, "AccessDenied", "The address is unknown or expired") : Results.File(path, "application/octet-stream", enableRangeProcessing: true);
            });

            app.MapPost("/aliyundrive/file/update", (HttpRequest request, FileRequest f) => Call(request, f?.drive_id, d =>
            {
                if (f.file_id == null || !d.Index.TryGetValue(f.file_id, out var e))
                    return NotFound();
                if (!ValidName(f.name))
                    return Error(400, "InvalidParameter.Name", "The name is not valid");
                if (ChildOf(d, e.Parent, f.name) is string other && other != f.file_id)
                    return Error(409, "AlreadyExist.File", "The name is taken");
                var from = PathOf(d, f.file_id);
                e.Name = f.name;
                e.Updated = DateTime.UtcNow;
                MoveOnDisk(from, PathOf(d, f.file_id));
                SaveIndex(d);
                return Json(Item(d, f.file_id));
            }));

            // One sub-request of a batch: its HTTP status.
            int Run(Drive d, BatchItem r)
            {
                var body = r?.body;
                if (body?.drive_id != d.User.DriveId || body.file_id == null || !d.Index.TryGetValue(body.file_id, out var e))
                    return 404;
                var id = body.file_id;
                switch (r.url)
                {
                    case "/file/move":
                        var to = body.to_parent_file_id;
                        if (body.to_drive_id != d.User.DriveId || !IsFolder(d, to))
                            return 404;
                        for (var p = to; p != Root; p = d.Index[p].Parent)
                            if (p == id)
                                return 400;
                        if (ChildOf(d, to, e.Name) != null)
                            return 409;
                        var from = PathOf(d, id);
                        e.Parent = to;
                        MoveOnDisk(from, PathOf(d, id));
                        return 200;
                    case "/recyclebin/trash":
                        var bin = Path.Combine(d.Folder, "recyclebin", id);
                        Directory.CreateDirectory(bin);
                        MoveOnDisk(PathOf(d, id), Path.Combine(bin, e.Name));
                        Forget(d, id);
                        return 204;
                    default:
                        return 400;
                }
            }

            app.MapPost("/aliyundrive/batch", (HttpRequest request, BatchRequest b) => Call(request, null, d =>
            {
                var responses = (b?.requests ?? new List<BatchItem>()).Select(r => new { r?.id, status = Run(d, r) }).ToList();
                SaveIndex(d);
                return Json(new { responses });
            }));
        }
    }
}
