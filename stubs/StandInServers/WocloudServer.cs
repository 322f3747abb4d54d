// Stands in for the 沃家云盘 (WoCloud) server behind the engine's CloudWocloud client. A user comes
// to exist by the tester's register call, POST /wocloud/register {"data":{"login":..,"password":..}};
// users are kept in DataFolder/wocloud/users.json with the MD5 of their password (the login proof
// is built on it) and their bearer tokens. Each account's files are real files under
// DataFolder/wocloud/<userid>/, their ids in DataFolder/wocloud/<userid>.json (files and folders
// share one count; the root folder is 0). Bodies are the shapes of 003's WoCloudV4.cs and WoCloud.cs
// classes, each wrapped in "data"; a refused login or token answers {error, error_description}
// (401), any other refusal {err_code, err_message}.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace StandInServers
{
    public static class WocloudServer
    {
        const long Quota = 10L << 30;
        const int ChunkSize = 1 << 20;
        static readonly JsonSerializerOptions AsWritten = new JsonSerializerOptions();

        class User
        {
            public long Id { get; set; }
            public string PasswordMD5 { get; set; }
            public Dictionary<string, DateTime> Tokens { get; set; } = new();
        }

        class Node
        {
            public long Parent { get; set; }
            public string Name { get; set; }
            public bool Folder { get; set; }
        }

        class Account
        {
            public long NextId { get; set; } = 1;
            public Dictionary<long, Node> Nodes { get; set; } = new();
            [JsonIgnore] public long UserId;
            [JsonIgnore] public string Folder;
        }

        class Upload
        {
            public long Folder, Size;
            public string Name, MD5, Temp;
        }

        record Data<T>(T data);
        record LoginData(string deviceid, string login, string password, string uuid);
        record NameData(string name, long parentid);
        record IdLists(long dest_folderid, List<long> fileids, List<long> folderids);
        record CreateFileInfo(string name, string filemd5, long size, long folderid);
        record ValidateFileInfo(long fileid, string filemd5, long file_size, long pos, long length, string rmd5);

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        static string MD5Of(string text) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        static IResult Reply(object data) => Results.Json(new { data }, AsWritten);
        static IResult Denied(string error, string description) => Results.Json(new { error, error_description = description }, AsWritten, statusCode: 401);
        static IResult Refused(int status, string code, string message) => Results.Json(new { err_code = code, err_message = message }, AsWritten, statusCode: status);
        static IResult NotFound() => Refused(404, "not_found", "No such file or folder");
        static bool BadName(string name) => string.IsNullOrWhiteSpace(name) || name is "." or ".." || name.IndexOfAny(new[] { '/', '\\' }) >= 0;

        /// <summary>
        /// POST register, login/md5 (a one-time challenge), login; with a bearer token: GET storage,
        /// GET folders/{id} (its sub folders and files), POST folders, PUT folders/{id}/name and
        /// files/{id}/name, POST move, POST delete, POST files (starts an upload), PUT
        /// files/{id}/content?pos= (a chunk), POST files/validate (checks a chunk; the last one puts
        /// the file in place), GET files/{id}/content (ranged); all under /wocloud.
        /// </summary>
        public static void Map(WebApplication app, string dataFolder)
        {
            var uploadFolder = Path.Combine(dataFolder, "uploads");
            Directory.CreateDirectory(uploadFolder);
            var usersFile = Path.Combine(dataFolder, "users.json");
            var users = File.Exists(usersFile) ? JsonSerializer.Deserialize<Dictionary<string, User>>(File.ReadAllText(usersFile)) : new Dictionary<string, User>();
            var accounts = new Dictionary<long, Account>();
            var challenges = new Dictionary<string, (string md5, DateTime expires)>();
            var uploads = new Dictionary<(long user, long id), Upload>();
            var gate = new object();

            void SaveUsers() => File.WriteAllText(usersFile, JsonSerializer.Serialize(users));
            void Save(Account a) => File.WriteAllText(Path.Combine(dataFolder, a.UserId + ".json"), JsonSerializer.Serialize(a));

            Account Authorized(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                var user = header.StartsWith("Bearer ") ? users.Values.FirstOrDefault(u => u.Tokens.TryGetValue(header.Substring(7), out var expires) && expires > DateTime.UtcNow) : null;
                if (user == null)
                    return null;
                if (!accounts.TryGetValue(user.Id, out var account))
                {
                    var file = Path.Combine(dataFolder, user.Id + ".json");
                    account = File.Exists(file) ? JsonSerializer.Deserialize<Account>(File.ReadAllText(file)) : new Account();
                    account.UserId = user.Id;
                    account.Folder = Path.Combine(dataFolder, user.Id.ToString());
                    Directory.CreateDirectory(account.Folder);
                    accounts[user.Id] = account;
                }
                return account;
            }

            // Whether id is an item of the kind asked for (the root folder, 0, has no node).
            bool Exists(Account a, long id, bool folder) => id == 0 ? folder : a.Nodes.TryGetValue(id, out var n) && n.Folder == folder;
            string PathOf(Account a, long id) => id == 0 ? a.Folder : Path.Combine(PathOf(a, a.Nodes[id].Parent), a.Nodes[id].Name);
            KeyValuePair<long, Node> ChildNamed(Account a, long parent, string name) => a.Nodes.FirstOrDefault(x => x.Value.Parent == parent && x.Value.Name == name);
            bool Inside(Account a, long id, long folder)
            {
                for (; folder != 0; folder = a.Nodes[folder].Parent)
                    if (folder == id)
                        return true;
                return false;
            }
            void Forget(Account a, long id)
            {
                foreach (var child in a.Nodes.Where(x => x.Value.Parent == id).Select(x => x.Key).ToList())
                    Forget(a, child);
                a.Nodes.Remove(id);
            }

            object FileOf(Account a, long id, Node node)
            {
                var info = new FileInfo(PathOf(a, id));
                return new
                {
                    id = id.ToString(), pid = node.Parent, true_name = node.Name, object_size = info.Length, storage_size = info.Length, userid = a.UserId,
                    ctime = new DateTimeOffset(info.CreationTimeUtc).ToUnixTimeMilliseconds(), mtime = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds(),
                    lastmod = new DateTimeOffset(info.LastWriteTimeUtc).ToUnixTimeMilliseconds(), cttype = "application/octet-stream", upload_status = "1"
                };
            }

            app.MapPost("/wocloud/register", (Data<LoginData> body) =>
            {
                if (string.IsNullOrWhiteSpace(body?.data?.login) || string.IsNullOrEmpty(body.data.password))
                    return Refused(400, "bad_request", "User name and password are required");
                lock (gate)
                {
                    if (users.ContainsKey(body.data.login))
                        return Refused(409, "exists", "The user exists");
                    users[body.data.login] = new User { Id = users.Count == 0 ? 1 : users.Values.Max(u => u.Id) + 1, PasswordMD5 = MD5Of(body.data.password) };
                    SaveUsers();
                }
                return Reply(new { response_time = Now });
            });

            app.MapPost("/wocloud/login/md5", () =>
            {
                var uuid = Guid.NewGuid().ToString("N");
                var md5 = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));
                lock (gate)
                    challenges[uuid] = (md5, DateTime.UtcNow.AddMinutes(5));
                return Reply(new { response_time = Now, md5, uuid });
            });

            // The password sent is MD5(md5 of the challenge + MD5(password)), in lower-case hex.
            app.MapPost("/wocloud/login", (Data<LoginData> body) =>
            {
                var d = body?.data;
                lock (gate)
                {
                    if (d?.uuid == null || !challenges.Remove(d.uuid, out var challenge) || challenge.expires < DateTime.UtcNow)
                        return Denied("invalid_request", "The login challenge is unknown or expired");
                    if (d.login == null || !users.TryGetValue(d.login, out var user) || d.password == null
                        || !CryptographicOperations.FixedTimeEquals(Encoding.ASCII.GetBytes(MD5Of(challenge.md5 + user.PasswordMD5)), Encoding.ASCII.GetBytes(d.password)))
                        return Denied("invalid_grant", "Wrong user name or password");
                    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                    foreach (var old in user.Tokens.Where(x => x.Value < DateTime.UtcNow).ToList())
                        user.Tokens.Remove(old.Key);
                    user.Tokens[token] = DateTime.UtcNow.AddDays(30);
                    SaveUsers();
                    return Reply(new
                    {
                        response_time = Now, userid = user.Id.ToString(), access_token = token, deviceid = d.deviceid, tenantid = "1", appid = "1",
                        vip = 0, user_type = "personal", file_uploa_size = Quota, roles = Array.Empty<object>()
                    });
                }
            });

            app.MapGet("/wocloud/storage", (HttpRequest request) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    var used = new DirectoryInfo(a.Folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
                    return Reply(new { response_time = Now, storage = new[] { new { tenantid = 1, appid = 1, used_storage = used, free_storage = Quota - used, quota = Quota } } });
                }
            });

            app.MapGet("/wocloud/folders/{id:long}", (HttpRequest request, long id) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    if (!Exists(a, id, true))
                        return NotFound();
                    var children = a.Nodes.Where(x => x.Value.Parent == id).ToList();
                    return Reply(new
                    {
                        response_time = Now,
                        folders = children.Where(x => x.Value.Folder).Select(x => new
                        {
                            id = x.Key, name = x.Value.Name, parentid = id, userid = a.UserId, ftype = "0", leaf = a.Nodes.Values.Count(n => n.Parent == x.Key)
                        }),
                        files = children.Where(x => !x.Value.Folder).Select(x => FileOf(a, x.Key, x.Value))
                    });
                }
            });

            app.MapPost("/wocloud/folders", (HttpRequest request, Data<NameData> body) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    var d = body?.data;
                    if (d == null || BadName(d.name))
                        return Refused(400, "bad_request", "Bad folder name");
                    if (!Exists(a, d.parentid, true))
                        return NotFound();
                    var existing = ChildNamed(a, d.parentid, d.name);
                    if (existing.Value?.Folder == false)
                        return Refused(409, "exists", "A file of that name exists");
                    var id = existing.Key;
                    if (existing.Value == null)
                    {
                        id = a.NextId++;
                        Directory.CreateDirectory(Path.Combine(PathOf(a, d.parentid), d.name));
                        a.Nodes[id] = new Node { Parent = d.parentid, Name = d.name, Folder = true };
                        Save(a);
                    }
                    return Reply(new { response_time = Now, id, tenantid = 1, appid = 1, userid = a.UserId, parentid = d.parentid, name = d.name, ftype = "0", lastmod = Now });
                }
            });

            IResult Rename(HttpRequest request, long id, Data<NameData> body, bool folder)
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    if (id == 0 || !Exists(a, id, folder))
                        return NotFound();
                    var node = a.Nodes[id];
                    if (BadName(body?.data?.name))
                        return Refused(400, "bad_request", "Bad name");
                    if (ChildNamed(a, node.Parent, body.data.name).Value is Node other && other != node)
                        return Refused(409, "exists", "The name is taken");
                    var from = PathOf(a, id);
                    var to = Path.Combine(PathOf(a, node.Parent), body.data.name);
                    if (folder)
                        Directory.Move(from, to);
                    else
                        File.Move(from, to);
                    node.Name = body.data.name;
                    Save(a);
                    return Reply(new { response_time = Now });
                }
            }
            app.MapPut("/wocloud/folders/{id:long}/name", (HttpRequest request, long id, Data<NameData> body) => Rename(request, id, body, true));
            app.MapPut("/wocloud/files/{id:long}/name", (HttpRequest request, long id, Data<NameData> body) => Rename(request, id, body, false));

            // Moves all or none: every item must exist, not clash with a name in the destination
            // and (a folder) not go into itself.
            app.MapPost("/wocloud/move", (HttpRequest request, Data<IdLists> body) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    var d = body?.data;
                    if (d == null || !Exists(a, d.dest_folderid, true))
                        return NotFound();
                    var items = (d.fileids ?? new()).Select(id => (id, folder: false)).Concat((d.folderids ?? new()).Select(id => (id, folder: true))).ToList();
                    if (items.Any(x => x.id == 0 || !Exists(a, x.id, x.folder)))
                        return NotFound();
                    if (items.Any(x => x.folder && Inside(a, x.id, d.dest_folderid)))
                        return Refused(400, "bad_request", "A folder can't go into itself");
                    if (items.Any(x => a.Nodes[x.id].Parent != d.dest_folderid && ChildNamed(a, d.dest_folderid, a.Nodes[x.id].Name).Value != null))
                        return Refused(409, "exists", "The destination has an item of that name");
                    foreach (var (id, folder) in items)
                    {
                        var to = Path.Combine(PathOf(a, d.dest_folderid), a.Nodes[id].Name);
                        if (folder)
                            Directory.Move(PathOf(a, id), to);
                        else
                            File.Move(PathOf(a, id), to);
                        a.Nodes[id].Parent = d.dest_folderid;
                    }
                    Save(a);
                    return Reply(new { response_time = Now });
                }
            });

            app.MapPost("/wocloud/delete", (HttpRequest request, Data<IdLists> body) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    var items = (body?.data?.fileids ?? new()).Select(id => (id, folder: false)).Concat((body?.data?.folderids ?? new()).Select(id => (id, folder: true))).ToList();
                    if (items.Any(x => x.id == 0 || !Exists(a, x.id, x.folder)))
                        return NotFound();
                    foreach (var (id, folder) in items.Where(x => a.Nodes.ContainsKey(x.id)))
                    {
                        if (folder)
                            Directory.Delete(PathOf(a, id), true);
                        else
                            File.Delete(PathOf(a, id));
                        Forget(a, id);
                    }
                    Save(a);
                    return Reply(new { response_time = Now });
                }
            });

            // Starts an upload: the id the file will have, where to start (pos) and the most bytes
            // one chunk may carry (length).
            app.MapPost("/wocloud/files", (HttpRequest request, Data<CreateFileInfo> body) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    var d = body?.data;
                    if (d == null || BadName(d.name) || d.size < 0 || d.filemd5 == null)
                        return Refused(400, "bad_request", "Bad file name, size or MD5");
                    if (!Exists(a, d.folderid, true))
                        return NotFound();
                    if (ChildNamed(a, d.folderid, d.name).Value?.Folder == true)
                        return Refused(409, "exists", "A folder of that name exists");
                    if (d.size > Quota - new DirectoryInfo(a.Folder).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length))
                        return Refused(400, "quota", "Not enough space");
                    var id = a.NextId++;
                    Save(a);
                    var temp = Path.Combine(uploadFolder, $"{a.UserId}-{id}");
                    File.Create(temp).Dispose();
                    uploads[(a.UserId, id)] = new Upload { Folder = d.folderid, Name = d.name, Size = d.size, MD5 = d.filemd5.ToLowerInvariant(), Temp = temp };
                    return Reply(new { response_time = Now, id = id.ToString(), pos = 0, length = ChunkSize, ftype = 0 });
                }
            });

            app.MapPut("/wocloud/files/{id:long}/content", async (HttpRequest request, long id, long pos) =>
            {
                var chunk = new MemoryStream();
                await request.Body.CopyToAsync(chunk);
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    if (!uploads.TryGetValue((a.UserId, id), out var upload))
                        return NotFound();
                    if (pos < 0 || chunk.Length > ChunkSize || pos + chunk.Length > upload.Size)
                        return Refused(400, "bad_request", "The chunk is out of the file");
                    using (var temp = new FileStream(upload.Temp, FileMode.Open, FileAccess.Write))
                    {
                        temp.Position = pos;
                        chunk.WriteTo(temp);
                    }
                    return Reply(new { response_time = Now });
                }
            });

            // Checks the MD5 (rmd5) of the chunk at pos; when it ends the file, checks the whole
            // file's MD5 and puts it in its folder, replacing a file of that name (ftype "1").
            app.MapPost("/wocloud/files/validate", (HttpRequest request, Data<ValidateFileInfo> body) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    var d = body?.data;
                    if (d == null || !uploads.TryGetValue((a.UserId, d.fileid), out var upload))
                        return NotFound();
                    if (d.file_size != upload.Size || d.filemd5?.ToLowerInvariant() != upload.MD5 || d.pos < 0 || d.length < 0 || d.pos + d.length > upload.Size)
                        return Refused(400, "bad_request", "The file or span does not match the upload");
                    using (var temp = File.OpenRead(upload.Temp))
                    {
                        var span = new byte[d.length];
                        temp.Position = d.pos;
                        temp.ReadAtLeast(span, span.Length, false);
                        if (!string.Equals(Convert.ToHexString(MD5.HashData(span)), d.rmd5, StringComparison.OrdinalIgnoreCase))
                            return Refused(400, "md5_mismatch", "The chunk's MD5 differs");
                        if (d.pos + d.length < upload.Size)
                            return Reply(new { response_time = Now, ftype = "0" });
                        temp.Position = 0;
                        if (Convert.ToHexStringLower(MD5.HashData(temp)) != upload.MD5)
                            return Refused(400, "md5_mismatch", "The file's MD5 differs");
                    }
                    uploads.Remove((a.UserId, d.fileid));
                    if (!Exists(a, upload.Folder, true))
                        return NotFound();
                    var existing = ChildNamed(a, upload.Folder, upload.Name);
                    if (existing.Value?.Folder == true)
                        return Refused(409, "exists", "A folder of that name exists");
                    if (existing.Value != null)
                        a.Nodes.Remove(existing.Key);
                    File.Move(upload.Temp, Path.Combine(PathOf(a, upload.Folder), upload.Name), true);
                    a.Nodes[d.fileid] = new Node { Parent = upload.Folder, Name = upload.Name };
                    Save(a);
                    return Reply(new { response_time = Now, ftype = "1" });
                }
            });

            app.MapGet("/wocloud/files/{id:long}/content", (HttpRequest request, long id) =>
            {
                lock (gate)
                {
                    if (Authorized(request) is not Account a)
                        return Denied("invalid_token", "Not logged in");
                    if (id == 0 || !Exists(a, id, false))
                        return NotFound();
                    return Results.File(PathOf(a, id), "application/octet-stream", enableRangeProcessing: true);
                }
            });
        }
    }
}
