// Stands in for the server of the 189 cloud (天翼云盘) that the engine's Cloud189 client talks to
// (Zenbevan.CloudAPI.Cloud189): user name + password and QR logins, token refresh, listing,
// search, item info, ranged downloads through signed addresses, uploads (create, send, commit with
// an MD5 check), create folder, rename, move, delete (into the account's recycle folder) and space
// info. Users come to exist through POST /cloud189/register (user name, password); a QR login is
// confirmed by POST /cloud189/qr/scan?code=...&user=... as the phone app would (the code is the QR
// content, also written to the log), and a code not scanned in Cloud189:QRCodeSeconds (default
// 120) expires.
// DataFolder/users.json keeps the users (PBKDF2-hashed passwords, refresh tokens); each account
// keeps real files under DataFolder/drives/<user>/files, deleted items under .../recycle, partly
// sent uploads under .../uploads and the ids of its items in .../index.json (the root is 0).
// Answers use the JSON shapes of 003's Cloud189CommonData.cs, Cloud189UploadData.cs and
// Cloud189Data.cs; a refusal is an `error` {code, message}.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace StandInServers
{
    public static class Cloud189Server
    {
        const int TokenSeconds = 1800, UrlSeconds = 600;
        /// <summary>
        /// Every account gets this fixed 10 GiB capacity, for the user call and for the space check
        /// at upload start; the 189 cloud's own server reports each account's own capacity.
        /// </summary>
        const long Capacity = 10L << 30;
        static readonly JsonSerializerOptions AsWritten = new JsonSerializerOptions();
        static readonly byte[] UrlKey = RandomNumberGenerator.GetBytes(32);

        class User
        {
            public string Salt { get; set; }
            public string Hash { get; set; }
            public List<string> RefreshTokens { get; set; } = new List<string>();
        }

        record Credentials(string userName, string password);
        record RefreshRequest(string refreshToken);
        record UploadRequest(string parentFolderId, string fileName, long size, string md5, string lastWrite);
        record Upload(Drive Drive, long ParentId, UploadRequest Request, string PartFile);

        class QRCode
        {
            public DateTime Expires;
            public string User;
        }

        /// <summary>
        /// One account's files, with the ids of its items (paths under Files, "/"-separated; "" is
        /// the root, id 0).
        /// </summary>
        class Drive
        {
            public string Name, Files, Recycle, Uploads, IndexFile;
            public long NextId { get; set; } = 1;
            public Dictionary<long, string> Paths { get; set; } = new Dictionary<long, string> { [0] = "" };
            Dictionary<string, long> ids;

            public static Drive Open(string folder, string name)
            {
                var index = Path.Combine(folder, "index.json");
                var drive = System.IO.File.Exists(index) ? JsonSerializer.Deserialize<Drive>(System.IO.File.ReadAllText(index)) : new Drive();
                (drive.Name, drive.Files, drive.Recycle, drive.Uploads, drive.IndexFile) = (name, Path.Combine(folder, "files"), Path.Combine(folder, "recycle"), Path.Combine(folder, "uploads"), index);
                new[] { drive.Files, drive.Recycle, drive.Uploads }.ToList().ForEach(x => Directory.CreateDirectory(x));
                drive.ids = drive.Paths.ToDictionary(x => x.Value, x => x.Key);
                return drive;
            }

            public void Save() => System.IO.File.WriteAllText(IndexFile, JsonSerializer.Serialize(this));

            public string Full(string rel) => Path.Combine(Files, rel);

            public string Rel(string full) => Path.GetRelativePath(Files, full).Replace('\\', '/') is var r && r == "." ? "" : r;

            /// <summary>
            /// The path of an item that exists, else null.
            /// </summary>
            public string PathOf(long id) => Paths.TryGetValue(id, out var rel) && Path.Exists(Full(rel)) ? rel : null;

            public string FolderOf(long id) => PathOf(id) is string rel && Directory.Exists(Full(rel)) ? rel : null;

            public long IdOf(string rel)
            {
                if (!ids.TryGetValue(rel, out var id))
                {
                    ids[rel] = id = NextId++;
                    Paths[id] = rel;
                    Save();
                }
                return id;
            }

            /// <summary>
            /// The item at from and everything below it now lie at to (null: gone).
            /// </summary>
            public void Relocate(string from, string to)
            {
                foreach (var (rel, id) in ids.Where(x => x.Key == from || x.Key.StartsWith(from + "/")).ToList())
                {
                    ids.Remove(rel);
                    Paths.Remove(id);
                    if (to != null)
                        ids[Paths[id] = to + rel.Substring(from.Length)] = id;
                }
                Save();
            }

            public long Used() => new DirectoryInfo(Files).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length);

            public object FolderEntry(string rel) => new { id = IdOf(rel), parentId = rel == "" ? 0 : IdOf(ParentOf(rel)), name = Path.GetFileName(rel), createDate = Directory.GetCreationTime(Full(rel)), lastOpTime = Directory.GetLastWriteTime(Full(rel)) };

            public object FileEntry(string rel, FileInfo f) => new { id = IdOf(rel), name = f.Name, size = f.Length, createDate = f.CreationTime, lastOpTime = f.LastWriteTime };

            public object FolderInfoOf(string rel) => new { id = IdOf(rel), path = "/" + rel, name = Path.GetFileName(rel), createDate = Directory.GetCreationTime(Full(rel)), lastOpTime = Directory.GetLastWriteTime(Full(rel)) };

            public object FileInfoOf(string rel)
            {
                var f = new FileInfo(Full(rel));
                return new { id = IdOf(rel), parentFolderid = IdOf(ParentOf(rel)).ToString(), path = "/" + rel, name = f.Name, size = f.Length, createDate = f.CreationTime, lastOpTime = f.LastWriteTime };
            }

            /// <summary>
            /// A fileList or searchFileList of the given entries.
            /// </summary>
            public object List(IEnumerable<FileSystemInfo> entries)
            {
                var list = entries.ToList();
                var folders = list.OfType<DirectoryInfo>().Select(x => FolderEntry(Rel(x.FullName))).ToList();
                var files = list.OfType<FileInfo>().Select(x => FileEntry(Rel(x.FullName), x)).ToList();
                return new { count = folders.Count + files.Count, folders, files };
            }
        }

        static string ParentOf(string rel) => rel.Contains('/') ? rel.Substring(0, rel.LastIndexOf('/')) : "";

        static bool BadName(string name) => string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains('\\');

        static IResult Error(int status, string code, string message) => Results.Json(new { code, message }, AsWritten, statusCode: status);

        static IResult Json(object value) => Results.Json(value, AsWritten);

        static string Sign(string user, long id, long expires) => Convert.ToHexString(HMACSHA256.HashData(UrlKey, Encoding.UTF8.GetBytes($"{user}/{id}/{expires}")));

        /// <summary>
        /// POST register, login, refresh, qr, qr/scan; GET qr (the QR state); and with the bearer
        /// access token: GET user, folders/{id}, folders/{id}/list, files/{id}, files/{id}/url,
        /// search; POST folders/{id}/create, items/{id}/rename, move, delete, uploads,
        /// uploads/{id}/commit; PUT uploads/{id}. All under /cloud189; GET download/{user}/{id} is
        /// the signed download address.
        /// </summary>
        public static void Map(WebApplication app, string dataFolder)
        {
            Directory.CreateDirectory(dataFolder);
            var file = Path.Combine(dataFolder, "users.json");
            var users = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, User>>(File.ReadAllText(file)) : new Dictionary<string, User>();
            var drives = new ConcurrentDictionary<string, Drive>();
            var tokens = new ConcurrentDictionary<string, (string user, DateTime expires)>();
            var codes = new ConcurrentDictionary<string, QRCode>();
            var uploads = new ConcurrentDictionary<long, Upload>();
            long nextUpload = 0;
            var qrSeconds = app.Configuration.GetValue("Cloud189:QRCodeSeconds", 120);
            var api = app.MapGroup("/cloud189");

            void Save()
            {
                lock (users)
                    File.WriteAllText(file, JsonSerializer.Serialize(users));
            }

            Drive DriveOf(string user) => drives.GetOrAdd(user, u => Drive.Open(Path.Combine(dataFolder, "drives", u), u));

            IResult Issue(string user)
            {
                var access = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                var refresh = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                tokens[access] = (user, DateTime.UtcNow.AddSeconds(TokenSeconds));
                lock (users)
                    users[user].RefreshTokens.Add(refresh);
                Save();
                return Json(new { accessToken = access, expiresIn = TokenSeconds.ToString(), refreshToken = refresh });
            }

            // Runs an account's call under its drive's lock; 401 without a valid access token.
            IResult Authorized(HttpRequest request, Func<Drive, IResult> call)
            {
                var header = request.Headers.Authorization.ToString();
                if (!header.StartsWith("Bearer ") || !tokens.TryGetValue(header.Substring(7), out var t) || t.expires < DateTime.UtcNow)
                    return Error(401, "InvalidToken", "Not logged in");
                var drive = DriveOf(t.user);
                lock (drive)
                    return call(drive);
            }

            string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}/cloud189";

            api.MapPost("/register", (Credentials c) =>
            {
                if (BadName(c?.userName) || string.IsNullOrEmpty(c.password))
                    return Error(400, "InvalidUserName", "A user name that can name a folder and a password are required");
                lock (users)
                {
                    if (users.ContainsKey(c.userName))
                        return Error(409, "UserExists", "The user exists");
                    var salt = RandomNumberGenerator.GetBytes(16);
                    users[c.userName] = new User { Salt = Convert.ToBase64String(salt), Hash = AccountService.HashOf(c.password, salt) };
                }
                Save();
                return Json(new { });
            });

            api.MapPost("/login", (Credentials c) =>
            {
                User user;
                lock (users)
                    user = users.GetValueOrDefault(c?.userName ?? "");
                if (user == null || !CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(user.Hash), Convert.FromBase64String(AccountService.HashOf(c.password, Convert.FromBase64String(user.Salt)))))
                    return Error(401, "InvalidPassword", "Wrong user name or password");
                return Issue(c.userName);
            });

            api.MapPost("/refresh", (RefreshRequest r) =>
            {
                string user;
                lock (users)
                    user = users.FirstOrDefault(x => x.Value.RefreshTokens.Contains(r?.refreshToken)).Key;
                if (user == null)
                    return Error(401, "InvalidRefreshToken", "The login has ended");
                var access = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                tokens[access] = (user, DateTime.UtcNow.AddSeconds(TokenSeconds));
                return Json(new { accessToken = access, expiresIn = TokenSeconds.ToString(), r.refreshToken });
            });

            api.MapPost("/qr", () =>
            {
                var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
                codes[code] = new QRCode { Expires = DateTime.UtcNow.AddSeconds(qrSeconds) };
                app.Logger.LogInformation("189 login QR code issued: {code}", code);
                return Json(new { qrCode = code });
            });

            api.MapPost("/qr/scan", (string code, string user) =>
            {
                lock (users)
                    if (!users.ContainsKey(user ?? ""))
                        return Error(404, "NoUser", "No such user");
                if (!codes.TryGetValue(code ?? "", out var qr) || qr.Expires < DateTime.UtcNow)
                    return Error(404, "NoCode", "No such QR code, or it has expired");
                qr.User = user;
                return Json(new { });
            });

            api.MapGet("/qr", (string code) =>
            {
                if (!codes.TryGetValue(code ?? "", out var qr) || qr.User == null && qr.Expires < DateTime.UtcNow)
                {
                    codes.TryRemove(code ?? "", out _);
                    return Error(410, "Expired", "The QR code has expired");
                }
                if (qr.User == null)
                    return Error(202, "Waiting", "Waiting for the scan");
                codes.TryRemove(code, out _);
                return Issue(qr.User);
            });

            api.MapGet("/user", (HttpRequest request) => Authorized(request, d =>
            {
                long available = Math.Max(0, Capacity - d.Used());
                return Json(new { loginName = d.Name, capacity = Capacity, available, maxFilesize = available, orderAmount = 0 });
            }));

            api.MapGet("/folders/{id}", (HttpRequest request, long id) => Authorized(request, d =>
                d.FolderOf(id) is string rel ? Json(d.FolderInfoOf(rel)) : Error(404, "FolderNotFound", "No such folder")));

            api.MapGet("/folders/{id}/list", (HttpRequest request, long id) => Authorized(request, d =>
            {
                if (d.FolderOf(id) is not string rel)
                    return Error(404, "FolderNotFound", "No such folder");
                return Json(new { lastRev = Directory.GetLastWriteTimeUtc(d.Full(rel)).Ticks, fileList = d.List(new DirectoryInfo(d.Full(rel)).EnumerateFileSystemInfos()) });
            }));

            api.MapGet("/search", (HttpRequest request, long folderId, string name) => Authorized(request, d =>
            {
                if (d.FolderOf(folderId) is not string rel)
                    return Error(404, "FolderNotFound", "No such folder");
                var hits = new DirectoryInfo(d.Full(rel)).EnumerateFileSystemInfos("*", SearchOption.AllDirectories).Where(x => x.Name.Contains(name ?? "", StringComparison.OrdinalIgnoreCase));
                return Json(d.List(hits));
            }));

            api.MapGet("/files/{id}", (HttpRequest request, long id) => Authorized(request, d =>
                d.PathOf(id) is string rel && File.Exists(d.Full(rel)) ? Json(d.FileInfoOf(rel)) : Error(404, "FileNotFound", "No such file")));

            api.MapGet("/files/{id}/url", (HttpRequest request, long id) => Authorized(request, d =>
            {
                if (d.PathOf(id) is not string rel || !File.Exists(d.Full(rel)))
                    return Error(404, "FileNotFound", "No such file");
                long expires = DateTimeOffset.UtcNow.AddSeconds(UrlSeconds).ToUnixTimeSeconds();
                return Json(new { Value = $"{BaseUrl(request)}/download/{Uri.EscapeDataString(d.Name)}/{id}?expires={expires}&sign={Sign(d.Name, id, expires)}" });
            }));

            api.MapGet("/download/{user}/{id}", (string user, long id, long expires, string sign) =>
            {
                if (expires < DateTimeOffset.UtcNow.ToUnixTimeSeconds() || sign != Sign(user, id, expires))
                    return Error(403, "InvalidSignature", "The download address has expired");
                var d = DriveOf(user);
                string path;
                lock (d)
                    path = d.PathOf(id) is string rel && File.Exists(d.Full(rel)) ? d.Full(rel) : null;
                return path == null ? Error(404, "FileNotFound", "No such file") : Results.File(path, "application/octet-stream", enableRangeProcessing: true);
            });

            api.MapPost("/folders/{id}/create", (HttpRequest request, long id, string name) => Authorized(request, d =>
            {
                if (d.FolderOf(id) is not string rel)
                    return Error(404, "FolderNotFound", "No such folder");
                if (BadName(name))
                    return Error(400, "InvalidName", "Invalid folder name");
                var full = Path.Combine(d.Full(rel), name);
                if (Path.Exists(full))
                    return Error(409, "NameExists", "An item of that name exists");
                Directory.CreateDirectory(full);
                return Json(d.FolderInfoOf(d.Rel(full)));
            }));

            api.MapPost("/items/{id}/rename", (HttpRequest request, long id, string name) => Authorized(request, d =>
            {
                if (id == 0 || d.PathOf(id) is not string rel)
                    return Error(404, "NotFound", "No such item");
                if (BadName(name))
                    return Error(400, "InvalidName", "Invalid name");
                var target = Path.Combine(Path.GetDirectoryName(d.Full(rel)), name);
                if (Path.Exists(target))
                    return Error(409, "NameExists", "An item of that name exists");
                Directory.Move(d.Full(rel), target);
                d.Relocate(rel, d.Rel(target));
                return Json(new { });
            }));

            api.MapPost("/move", (HttpRequest request, long to, List<long> ids) => Authorized(request, d =>
            {
                if (d.FolderOf(to) is not string dest)
                    return Error(404, "FolderNotFound", "No such folder");
                foreach (var id in ids ?? new List<long>())
                {
                    if (id == 0 || d.PathOf(id) is not string rel)
                        return Error(404, "NotFound", "No such item");
                    if (dest == rel || dest.StartsWith(rel + "/"))
                        return Error(400, "MoveIntoItself", "A folder can't go into itself");
                    var target = Path.Combine(d.Full(dest), Path.GetFileName(rel));
                    if (target == d.Full(rel))
                        continue;
                    if (Path.Exists(target))
                        return Error(409, "NameExists", "An item of that name exists");
                    Directory.Move(d.Full(rel), target);
                    d.Relocate(rel, d.Rel(target));
                }
                return Json(new { });
            }));

            api.MapPost("/delete", (HttpRequest request, List<long> ids) => Authorized(request, d =>
            {
                foreach (var id in ids ?? new List<long>())
                {
                    if (id == 0 || d.PathOf(id) is not string rel)
                        return Error(404, "NotFound", "No such item");
                    Directory.Move(d.Full(rel), Path.Combine(d.Recycle, $"{id}-{Path.GetFileName(rel)}"));
                    d.Relocate(rel, null);
                }
                return Json(new { });
            }));

            api.MapPost("/uploads", (HttpRequest request, UploadRequest u) => Authorized(request, d =>
            {
                if (!long.TryParse(u?.parentFolderId, out var parent) || d.FolderOf(parent) == null)
                    return Error(404, "FolderNotFound", "No such folder");
                if (BadName(u.fileName) || u.size < 0 || string.IsNullOrEmpty(u.md5))
                    return Error(400, "InvalidRequest", "A file name, size and MD5 are required");
                if (u.size > Capacity - d.Used())
                    return Error(400, "InsufficientSpace", "Not enough space");
                long id = Interlocked.Increment(ref nextUpload);
                uploads[id] = new Upload(d, parent, u, Path.Combine(d.Uploads, $"{id}.part"));
                var url = $"{BaseUrl(request)}/uploads/{id}";
                // fileDataExists is always 0 here, so the client always has to send the data; the
                // 189 cloud's own server can answer 1 when it already holds data of that MD5, and
                // the data then need not be sent.
                return Json(new { uploadFileId = id, fileUploadUrl = url, fileCommitUrl = url + "/commit", fileDataExists = 0 });
            }));

            // The file's data, the only part of a multipart body; not under the drive's lock.
            api.MapPut("/uploads/{id}", async (HttpContext context, long id) =>
            {
                var check = Authorized(context.Request, d => uploads.TryGetValue(id, out var up) && up.Drive == d ? null : Error(404, "NoUpload", "No such upload"));
                if (check != null)
                    return check;
                var upload = uploads[id];
                context.Features.Get<IHttpMaxRequestBodySizeFeature>().MaxRequestBodySize = null;
                var boundary = HeaderUtilities.RemoveQuotes(MediaTypeHeaderValue.Parse(context.Request.ContentType).Boundary).Value;
                var section = await new MultipartReader(boundary, context.Request.Body).ReadNextSectionAsync();
                if (section == null)
                    return Error(400, "NoData", "The body holds no file");
                using (var part = File.Create(upload.PartFile))
                    await section.Body.CopyToAsync(part);
                var url = $"{BaseUrl(context.Request)}/uploads/{id}";
                return Json(new { uploadFileId = id, size = new FileInfo(upload.PartFile).Length, fileUploadUrl = url, fileCommitUrl = url + "/commit", fileDataExists = 0 });
            });

            api.MapPost("/uploads/{id}/commit", (HttpRequest request, long id) => Authorized(request, d =>
            {
                if (!uploads.TryGetValue(id, out var up) || up.Drive != d)
                    return Error(404, "NoUpload", "No such upload");
                var u = up.Request;
                if (!File.Exists(up.PartFile) || new FileInfo(up.PartFile).Length != u.size)
                    return Error(400, "IncompleteUpload", "The server does not hold the whole file");
                using (var part = File.OpenRead(up.PartFile))
                    if (!Convert.ToHexString(MD5.HashData(part)).Equals(u.md5, StringComparison.OrdinalIgnoreCase))
                        return Error(400, "Md5Mismatch", "The data does not match its MD5");
                if (d.FolderOf(up.ParentId) is not string parent)
                    return Error(404, "FolderNotFound", "No such folder");
                var target = Path.Combine(d.Full(parent), u.fileName);
                if (Directory.Exists(target))
                    return Error(409, "NameExists", "A folder of that name exists");
                File.Move(up.PartFile, target, true);
                if (DateTime.TryParse(u.lastWrite, null, System.Globalization.DateTimeStyles.RoundtripKind, out var written))
                    File.SetLastWriteTimeUtc(target, written.ToUniversalTime());
                uploads.TryRemove(id, out _);
                return Json(d.FileInfoOf(d.Rel(target)));
            }));
        }
    }
}
