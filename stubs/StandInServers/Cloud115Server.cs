// Stands in for the 115 cloud's server behind the engine's Cloud115 provider (not reachable from
// here). Accounts are kept in {folder}/accounts.json, each account's files in
// {folder}/{user_id}/files (deleted items in {folder}/{user_id}/recycle). Items have numeric ids
// (the root folder is 0) that stay the same across rename and move. Answers use the shapes of
// 003's Cloud115* classes.
// Logins: GET qr/token issues a QR code whose content is the scan URL (also logged); the tester
// POSTs to it with &user=NAME as the phone would, which confirms the login (an unknown NAME is
// registered); unscanned codes expire after Cloud115:QRCodeSeconds (default 300).
// POST cookie?user=NAME registers NAME if new and answers a new cookie as an EditThisCookie
// export, for a cookie login by hand. Every other call needs an issued cookie (UID, CID, SEID).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;

namespace StandInServers
{
    public static class Cloud115Server
    {
        const long Quota = 1L << 40;
        const int MaxPage = 1150, OfflineRows = 30;
        static readonly JsonSerializerOptions AsWritten = new JsonSerializerOptions();
        static readonly HttpClient fetcher = new HttpClient();

        class Account
        {
            public long UserId { get; set; }
            public string UserName { get; set; }
            /// <summary>
            /// Issued cookies as "CID|SEID".
            /// </summary>
            public List<string> Cookies { get; set; } = new();
            public long NextId { get; set; } = 1;
            /// <summary>
            /// Item id → its path below the account's files folder.
            /// </summary>
            public Dictionary<long, string> Paths { get; set; } = new();
            public List<OfflineTask> Offline { get; set; } = new();
        }

        class OfflineTask
        {
            public string info_hash { get; set; }
            public string url { get; set; }
            public string name { get; set; }
            public string cid { get; set; }
            public long add_time { get; set; }
            public long last_update { get; set; }
            public long size { get; set; }
            public float percentDone { get; set; }
            /// <summary>
            /// -1 failed, 0 waiting, 1 downloading, 2 done.
            /// </summary>
            public int status { get; set; }
            public string file_id { get; set; } = "";
        }

        class QRCode
        {
            public string Sign;
            public DateTime Expires;
            public string User;
        }

        /// <summary>
        /// An item in the shape of Cloud115FileListInfo.
        /// </summary>
        record Entry(string file_id, string file_name, long file_size, bool is_dir, long create_time, long update_time, string folder_path);

        static string Hex(int bytes) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        static long Unix(DateTime time) => new DateTimeOffset(time.ToUniversalTime()).ToUnixTimeSeconds();
        static bool BadName(string name) => string.IsNullOrEmpty(name) || name == "." || name == ".." || name.IndexOfAny(new[] { '/', '\\' }) >= 0;
        static IResult Json(object value, int status = 200) => Results.Json(value, AsWritten, statusCode: status);
        static IResult Fail(string error, int status = 400) => Json(new { state = false, error, errno = status.ToString() }, status);

        /// <summary>
        /// Everything under /cloud115/.
        /// </summary>
        public static void Map(WebApplication app, string folder)
        {
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "accounts.json");
            var accounts = File.Exists(file) ? JsonSerializer.Deserialize<Dictionary<string, Account>>(File.ReadAllText(file)) : new Dictionary<string, Account>();
            foreach (var task in accounts.Values.SelectMany(x => x.Offline).Where(x => x.status is 0 or 1))
                task.status = -1;
            var gate = new object();
            var codes = new ConcurrentDictionary<string, QRCode>();
            var running = new ConcurrentDictionary<string, CancellationTokenSource>();
            var qrSeconds = app.Configuration.GetValue("Cloud115:QRCodeSeconds", 300);

            void Save()
            {
                lock (gate)
                    File.WriteAllText(file, JsonSerializer.Serialize(accounts));
            }

            Account AccountOf(string user)
            {
                lock (gate)
                {
                    if (!accounts.TryGetValue(user, out var account))
                        accounts[user] = account = new Account { UserId = accounts.Count == 0 ? 1 : accounts.Values.Max(x => x.UserId) + 1, UserName = user };
                    Directory.CreateDirectory(FilesOf(account));
                    return account;
                }
            }

            (string UID, string CID, string SEID) IssueCookie(Account account)
            {
                var (cid, seid) = (Hex(16), Hex(16));
                lock (gate)
                    account.Cookies.Add(cid + "|" + seid);
                Save();
                return (account.UserId.ToString(), cid, seid);
            }

            string DirOf(Account a) => Path.Combine(folder, a.UserId.ToString());
            string FilesOf(Account a) => Path.Combine(DirOf(a), "files");
            string Full(Account a, string rel) => Path.Combine(FilesOf(a), rel);
            // The path of an id that still exists below files ("" for the root), else null.
            string PathOf(Account a, string id) => id == "0" ? "" : long.TryParse(id, out var n) && a.Paths.TryGetValue(n, out var p) && Path.Exists(Full(a, p)) ? p : null;
            string IdOf(Account a, string rel)
            {
                var known = a.Paths.FirstOrDefault(x => x.Value == rel);
                if (known.Value != null)
                    return known.Key.ToString();
                a.Paths[a.NextId] = rel;
                return a.NextId++.ToString();
            }
            // Ids below a moved, renamed or deleted item follow it (or go, for newPath null).
            void Repath(Account a, string oldPath, string newPath)
            {
                foreach (var (id, p) in a.Paths.ToList())
                    if (p == oldPath || p.StartsWith(oldPath + Path.DirectorySeparatorChar))
                    {
                        if (newPath == null)
                            a.Paths.Remove(id);
                        else
                            a.Paths[id] = newPath + p.Substring(oldPath.Length);
                    }
            }
            Entry EntryOf(Account a, FileSystemInfo f)
            {
                var rel = Path.GetRelativePath(FilesOf(a), f.FullName);
                return new Entry(IdOf(a, rel), f.Name, f is FileInfo fi ? fi.Length : 0, f is DirectoryInfo, Unix(f.CreationTime), Unix(f.LastWriteTime),
                    "/" + Path.GetDirectoryName(rel).Replace(Path.DirectorySeparatorChar, '/'));
            }

            // The phone's and the tester's calls, and the QR login.
            app.MapGet("/cloud115/qr/token", (HttpRequest request) =>
            {
                var (uid, sign) = (Hex(16), Hex(16));
                codes[uid] = new QRCode { Sign = sign, Expires = DateTime.UtcNow.AddSeconds(qrSeconds) };
                var qrcode = $"{request.Scheme}://{request.Host}/cloud115/qr/scan?uid={uid}";
                app.Logger.LogInformation("115 QR code: {qrcode}", qrcode);
                return Json(new { state = 1, code = 0, message = "", data = new { uid, time = Unix(DateTime.Now), sign, qrcode } });
            });

            app.MapGet("/cloud115/qr/status", (string uid, string sign) =>
            {
                if (uid == null || !codes.TryGetValue(uid, out var qr) || qr.Sign != sign)
                    return Json(new { state = 0, code = 404, message = "Unknown QR code" });
                var (status, msg) = qr.User != null ? (2, "Login confirmed") : qr.Expires < DateTime.UtcNow ? (-1, "QR code expired") : (0, "Waiting for the scan");
                return Json(new { state = 1, code = 0, message = "", data = new { msg, status } });
            });

            app.MapPost("/cloud115/qr/scan", (string uid, string user) =>
            {
                if (string.IsNullOrWhiteSpace(user))
                    return Fail("user is required");
                if (uid == null || !codes.TryGetValue(uid, out var qr) || qr.Expires < DateTime.UtcNow || qr.User != null)
                    return Fail("The QR code is unknown, expired or used", 404);
                qr.User = AccountOf(user.Trim()).UserName;
                Save();
                return Json(new { state = true });
            });

            app.MapPost("/cloud115/qr/login", (string uid, string sign) =>
            {
                if (uid == null || !codes.TryGetValue(uid, out var qr) || qr.Sign != sign || qr.User == null || !codes.TryRemove(uid, out _))
                    return Json(new { state = 0 });
                var account = AccountOf(qr.User);
                var (UID, CID, SEID) = IssueCookie(account);
                return Json(new { state = 1, data = new { user_id = account.UserId, user_name = account.UserName, cookie = new { UID, CID, SEID } } });
            });

            app.MapPost("/cloud115/cookie", (HttpRequest request, string user) =>
            {
                if (string.IsNullOrWhiteSpace(user))
                    return Fail("user is required");
                var (UID, CID, SEID) = IssueCookie(AccountOf(user.Trim()));
                return Json(new[] { ("UID", UID), ("CID", CID), ("SEID", SEID) }.Select((c, i) => new
                {
                    domain = request.Host.Host, hostOnly = true, httpOnly = true, name = c.Item1, path = "/", sameSite = "unspecified",
                    secure = false, session = true, storeId = "0", value = c.Item2, id = i + 1
                }));
            });

            // The account's calls: each needs an issued cookie.
            var api = app.MapGroup("/cloud115").AddEndpointFilter(async (context, next) =>
            {
                var cookies = context.HttpContext.Request.Cookies;
                Account account;
                lock (gate)
                    account = accounts.Values.FirstOrDefault(x => x.UserId.ToString() == cookies["UID"] && x.Cookies.Contains(cookies["CID"] + "|" + cookies["SEID"]));
                if (account == null)
                    return Fail("Not logged in", 401);
                context.HttpContext.Items[nameof(Account)] = account;
                return await next(context);
            });
            Account Me(HttpContext context) => (Account)context.Items[nameof(Account)];

            api.MapGet("/user/info", (HttpContext context) =>
            {
                var a = Me(context);
                var used = new DirectoryInfo(DirOf(a)).EnumerateFiles("*", SearchOption.AllDirectories).Sum(x => x.Length);
                return Json(new { state = true, data = new { user_name = a.UserName, user_id = a.UserId.ToString(), size_total = Quota, size_used = used } });
            });

            api.MapGet("/files", (HttpContext context, string cid, int offset, int limit) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var rel = PathOf(a, cid);
                    if (rel == null || !Directory.Exists(Full(a, rel)))
                        return Fail("No such folder", 404);
                    var all = new DirectoryInfo(Full(a, rel)).GetFileSystemInfos().OrderBy(x => x.Name, StringComparer.Ordinal).ToList();
                    limit = Math.Clamp(limit, 1, MaxPage);
                    var data = all.Skip(offset).Take(limit).Select(x => EntryOf(a, x)).ToList();
                    Save();
                    return Json(new { data, count = all.Count, page_size = limit, offset, state = true, error = "" });
                }
            });

            api.MapGet("/files/search", (HttpContext context, string cid, string q, int offset, int limit) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var rel = PathOf(a, cid);
                    if (rel == null || string.IsNullOrEmpty(q))
                        return Fail("No such folder or nothing to search for");
                    var all = new DirectoryInfo(Full(a, rel)).EnumerateFileSystemInfos("*", SearchOption.AllDirectories)
                        .Where(x => x.Name.Contains(q, StringComparison.OrdinalIgnoreCase)).OrderBy(x => x.FullName, StringComparer.Ordinal).ToList();
                    limit = Math.Clamp(limit, 1, MaxPage);
                    var data = all.Skip(offset).Take(limit).Select(x => EntryOf(a, x)).ToDictionary(x => x.file_id);
                    Save();
                    return Json(new { data, count = all.Count, page_size = limit, offset, state = true, error = "" });
                }
            });

            // Totals of everything below an item (a file counts itself) and the folders above it.
            api.MapGet("/category", (HttpContext context, string cid) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var rel = PathOf(a, cid);
                    if (rel == null)
                        return Fail("No such item", 404);
                    var full = Full(a, rel);
                    var below = Directory.Exists(full) ? new DirectoryInfo(full).GetFileSystemInfos("*", SearchOption.AllDirectories) : new FileSystemInfo[] { new FileInfo(full) };
                    var paths = new List<object>();
                    for (var p = Path.GetDirectoryName(rel); !string.IsNullOrEmpty(p); p = Path.GetDirectoryName(p))
                        paths.Insert(0, new { file_id = long.Parse(IdOf(a, p)), file_name = Path.GetFileName(p) });
                    Save();
                    var files = below.OfType<FileInfo>().ToList();
                    return Json(new { count = files.Count, size = files.Sum(x => x.Length).ToString(), folder_count = below.Count(x => x is DirectoryInfo), is_share = "0", is_mark = "0", file_name = Path.GetFileName(rel), paths });
                }
            });

            api.MapPost("/folders", (HttpContext context, string cid, string name) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var rel = PathOf(a, cid);
                    if (rel == null || BadName(name) || File.Exists(Full(a, Path.Combine(rel, name))))
                        return Fail("No such folder, a bad name, or a file has it");
                    var made = Directory.CreateDirectory(Full(a, Path.Combine(rel, name)));
                    var data = new[] { EntryOf(a, made) };
                    Save();
                    return Json(new { data, count = 1, state = true, error = "" });
                }
            });

            api.MapPost("/files/rename", (HttpContext context, string file_id, string name) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var rel = PathOf(a, file_id);
                    if (string.IsNullOrEmpty(rel) || BadName(name))
                        return Fail("No such item or a bad name");
                    var target = Path.Combine(Path.GetDirectoryName(rel), name);
                    if (Path.Exists(Full(a, target)))
                        return Fail("The name is taken");
                    Directory.Move(Full(a, rel), Full(a, target));
                    Repath(a, rel, target);
                    Save();
                    return Json(new { state = true });
                }
            });

            api.MapPost("/files/move", (HttpContext context, string cid, [Microsoft.AspNetCore.Mvc.FromQuery] string[] id) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var dest = PathOf(a, cid);
                    if (dest == null || !Directory.Exists(Full(a, dest)))
                        return Fail("No such folder", 404);
                    foreach (var one in id)
                    {
                        var rel = PathOf(a, one);
                        var target = rel == null ? null : Path.Combine(dest, Path.GetFileName(rel));
                        if (string.IsNullOrEmpty(rel) || (dest + Path.DirectorySeparatorChar).StartsWith(rel + Path.DirectorySeparatorChar) || Path.Exists(Full(a, target)))
                            return Fail($"Can't move {one} there");
                        Directory.Move(Full(a, rel), Full(a, target));
                        Repath(a, rel, target);
                    }
                    Save();
                    return Json(new { state = true });
                }
            });

            api.MapPost("/files/delete", (HttpContext context, [Microsoft.AspNetCore.Mvc.FromQuery] string[] id, bool recycle) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    foreach (var one in id)
                    {
                        var rel = PathOf(a, one);
                        if (string.IsNullOrEmpty(rel))
                            return Fail($"No such item {one}", 404);
                        var full = Full(a, rel);
                        if (recycle)
                            Directory.Move(full, Path.Combine(Directory.CreateDirectory(Path.Combine(DirOf(a), "recycle")).FullName, one + "_" + Path.GetFileName(rel)));
                        else if (Directory.Exists(full))
                            Directory.Delete(full, true);
                        else
                            File.Delete(full);
                        Repath(a, rel, null);
                    }
                    Save();
                    return Json(new { state = true });
                }
            });

            // The body is the file's content; a file of that name is replaced and keeps its id.
            api.MapPost("/upload", async (HttpContext context, string cid, string name) =>
            {
                var a = Me(context);
                if (BadName(name))
                    return Fail("Bad name");
                var temp = Path.Combine(DirOf(a), "upload-" + Hex(8) + ".tmp");
                try
                {
                    using (var target = File.Create(temp))
                        await context.Request.Body.CopyToAsync(target, context.RequestAborted);
                    lock (gate)
                    {
                        var rel = PathOf(a, cid);
                        if (rel == null || Directory.Exists(Full(a, Path.Combine(rel, name))))
                            return Fail("No such folder, or a folder has that name");
                        var path = Full(a, Path.Combine(rel, name));
                        File.Move(temp, path, true);
                        var e = EntryOf(a, new FileInfo(path));
                        Save();
                        return Json(new { state = true, data = new { cid = long.Parse(cid), file_name = name, file_ptime = e.update_time, file_status = 1, e.file_id, file_size = e.file_size.ToString() } });
                    }
                }
                finally
                {
                    File.Delete(temp);
                }
            });

            api.MapGet("/download", (HttpContext context, HttpRequest request, string file_id) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var rel = PathOf(a, file_id);
                    if (string.IsNullOrEmpty(rel) || !File.Exists(Full(a, rel)))
                        return Json(new { state = false, msg = "No such file" }, 404);
                    var file_url = $"{request.Scheme}://{request.Host}/cloud115/content/{file_id}";
                    return Json(new { state = true, msg = "", file_name = Path.GetFileName(rel), file_size = new FileInfo(Full(a, rel)).Length, file_id, file_url });
                }
            });

            api.MapGet("/content/{id}", (HttpContext context, string id) =>
            {
                var a = Me(context);
                string rel;
                lock (gate)
                    rel = PathOf(a, id);
                return string.IsNullOrEmpty(rel) || !File.Exists(Full(a, rel)) ? Results.NotFound() : Results.File(Full(a, rel), "application/octet-stream", enableRangeProcessing: true);
            });

            // Offline downloads: the server fetches each URL into the folder cid.
            async Task Fetch(Account a, OfflineTask task, CancellationToken token)
            {
                var temp = Path.Combine(DirOf(a), task.info_hash + ".part");
                try
                {
                    using (var response = await fetcher.GetAsync(task.url, HttpCompletionOption.ResponseHeadersRead, token))
                    {
                        response.EnsureSuccessStatusCode();
                        task.size = response.Content.Headers.ContentLength ?? 0;
                        task.status = 1;
                        using var source = await response.Content.ReadAsStreamAsync(token);
                        using var target = File.Create(temp);
                        var buffer = new byte[81920];
                        long done = 0;
                        for (int n; (n = await source.ReadAsync(buffer, token)) > 0;)
                        {
                            await target.WriteAsync(buffer.AsMemory(0, n), token);
                            done += n;
                            task.percentDone = task.size > 0 ? 100f * done / task.size : 0;
                            task.last_update = Unix(DateTime.Now);
                        }
                        task.size = done;
                    }
                    lock (gate)
                    {
                        var dest = PathOf(a, task.cid) ?? throw new IOException("The folder is gone");
                        var path = Full(a, Path.Combine(dest, task.name));
                        File.Move(temp, path, true);
                        task.file_id = EntryOf(a, new FileInfo(path)).file_id;
                        task.percentDone = 100;
                        task.status = 2;
                    }
                }
                catch (Exception ex)
                {
                    app.Logger.LogInformation("115 offline {url}: {error}", task.url, ex.Message);
                    task.status = -1;
                }
                File.Delete(temp);
                running.TryRemove(task.info_hash, out _);
                Save();
            }

            api.MapPost("/offline/add", (HttpContext context, string cid, [Microsoft.AspNetCore.Mvc.FromBody] string[] urls) =>
            {
                var a = Me(context);
                // Only absolute http and https URLs are accepted here, and one bad URL rejects the
                // whole batch; the 115 service's offline download also takes magnet links.
                var uris = (urls ?? Array.Empty<string>()).Select(x => Uri.TryCreate(x, UriKind.Absolute, out var u) && (u.Scheme == "http" || u.Scheme == "https") ? u : null).ToList();
                if (uris.Count == 0 || uris.Contains(null))
                    return Json(new { state = false, error_msg = "Only http and https URLs can be downloaded", errno = 400 });
                var added = new List<(OfflineTask task, CancellationToken token)>();
                lock (gate)
                {
                    if (PathOf(a, cid ?? "0") is not string rel || !Directory.Exists(Full(a, rel)))
                        return Json(new { state = false, error_msg = "No such folder", errno = 404 });
                    foreach (var uri in uris)
                    {
                        var name = Uri.UnescapeDataString(uri.Segments.Last()).Trim('/');
                        var task = new OfflineTask { info_hash = Hex(20), url = uri.ToString(), name = BadName(name) ? uri.Host : name, cid = cid ?? "0", add_time = Unix(DateTime.Now) };
                        a.Offline.Add(task);
                        running[task.info_hash] = new CancellationTokenSource();
                        added.Add((task, running[task.info_hash].Token));
                    }
                }
                Save();
                foreach (var (task, token) in added)
                    _ = Task.Run(() => Fetch(a, task, token));
                return Json(new { state = true, error_msg = "", errno = 0, result = added.Select(x => new { x.task.info_hash, x.task.name, x.task.url }) });
            });

            api.MapGet("/offline/list", (HttpContext context, int page) =>
            {
                var a = Me(context);
                lock (gate)
                {
                    var all = a.Offline.OrderByDescending(x => x.add_time).ToList();
                    var tasks = all.Skip(page * OfflineRows).Take(OfflineRows)
                        .Select(x => new { x.info_hash, x.add_time, x.percentDone, x.size, x.name, x.last_update, x.file_id, x.status, x.url });
                    return Json(new { page, page_count = (all.Count + OfflineRows - 1) / OfflineRows, page_row = OfflineRows, count = all.Count, tasks, state = true });
                }
            });

            // Takes the tasks off the list; running ones stop, downloaded files stay.
            api.MapPost("/offline/clear", (HttpContext context, [Microsoft.AspNetCore.Mvc.FromQuery] string[] hash) =>
            {
                var a = Me(context);
                lock (gate)
                    a.Offline.RemoveAll(x => hash.Contains(x.info_hash));
                foreach (var one in hash)
                    if (running.TryRemove(one, out var cts))
                        cts.Cancel();
                Save();
                return Json(new { state = true });
            });
        }
    }
}
