/*
 * Connects the cloud tree to a WebDAV server. Login normalizes the address, puts a Basic
 * authorization header on a new HttpClient and proves the login with a depth-0 PROPFIND of the
 * root. Each later call turns an item's CloudPath into a URL under that address with UrlOf and
 * goes through Send, which limits it to 30 seconds unless it is marked untimed. Listing and quota
 * read the multistatus reply through PropfindList. Folder creation, move, rename, delete, ranged
 * read and upload use MKCOL, MOVE, DELETE, GET and PUT. Only Login sets http and baseUri, so Login
 * or RestoreLogin must run before any other call.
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
using System.Xml;
using System.Xml.Linq;
using Zenbevan.CloudAPI.Data;

namespace Zenbevan.CloudAPI
{
    /// <summary>
    /// A WebDAV server (RFC 4918) the user names by its address, with basic authentication. An
    /// item's Id is its href as last listed; calls address items by their CloudPath under the
    /// address, which follows renames and moves of their folders.
    /// </summary>
    public class CloudWebDAV : CloudAPI
    {
        /// <summary>
        /// Namespace of the WebDAV elements; every lookup in a multistatus reply goes through it,
        /// so an element in another namespace is never found.
        /// </summary>
        static readonly XNamespace D = "DAV:";
        /// <summary>
        /// HttpMethod has no built-in members for these WebDAV verbs, so they are built once from
        /// their names and shared.
        /// </summary>
        static readonly HttpMethod Propfind = new HttpMethod("PROPFIND"), Mkcol = new HttpMethod("MKCOL"), MoveMethod = new HttpMethod("MOVE");
        /// <summary>
        /// Per-call limit that Send applies through a linked token source; Upload opts out, because
        /// a PUT of a large file can take longer.
        /// </summary>
        static readonly TimeSpan CallTimeout = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Created by Login with an infinite timeout, so Send's CallTimeout and the caller's token
        /// are the only limits on a call.
        /// </summary>
        HttpClient http;
        Uri baseUri;
        /// <summary>
        /// Kept only so that GetLoginData can store it; requests use the header built from it in
        /// Login.
        /// </summary>
        string password;

        /// <summary>
        /// "WebDAV-" and the server's host and port, so that one user name on two servers makes two
        /// accounts.
        /// </summary>
        public override string Name => baseUri == null ? "WebDAV" : "WebDAV-" + baseUri.Authority.Replace(':', '_');

        /// <summary>
        /// Logs in to the WebDAV server at host ("http(s)://host:port/path", the scheme defaults to
        /// http): a PROPFIND of its root must be answered; a refused password fails.
        /// </summary>
        public async Task<bool> Login(string host, string userName, string password, CancellationToken token = default)
        {
            if (!Uri.TryCreate((host.Contains("://") ? host : "http://" + host).TrimEnd('/') + "/", UriKind.Absolute, out baseUri))
                return false;
            this.password = password;
            // HttpClient's own timeout is switched off here; otherwise it would also cut off long
            // uploads that Send starts untimed.
            http = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };
            // The header is the Base64 of "user:password" in UTF-8 and is sent on every request
            // made with this client.
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
            try
            {
                // Only the status matters: PropfindList throws IOException on anything but 207
                // Multi-Status, or XmlException on a bad body, and the list itself is discarded.
                await PropfindList(baseUri, 0, "<d:resourcetype/>", token);
            }
            catch (Exception ex) when (ex is IOException || ex is HttpRequestException || ex is OperationCanceledException || ex is XmlException)
            {
                // Only the exception types caught above end here as a false result; any other
                // exception reaches the caller.
                logger.Error($"{Name} {userName}: login failed: {ex.Message}");
                return false;
            }
            // Reached only after the root answered, so a failed attempt never registers the
            // account.
            await LoginSucceeded(userName);
            return true;
        }

        /// <summary>
        /// WebDAV has no token: the kept login is the address, user name and password.
        /// </summary>
        protected internal override string GetLoginData() => JsonConvert.SerializeObject(new[] { baseUri.ToString(), UserName, password });

        /// <summary>
        /// The array holds address, user name and password, in the order GetLoginData writes them.
        /// The stored address already has a scheme and a trailing slash, so Login's normalization
        /// leaves it unchanged.
        /// </summary>
        protected internal override Task<bool> RestoreLogin(string loginData)
        {
            // No token is used; the saved login is tried again against the server.
            var data = JsonConvert.DeserializeObject<string[]>(loginData);
            return Login(data[0], data[1], data[2]);
        }

        /// <summary>
        /// The address of the item at cloudPath ("/a/b"), with a trailing slash for a folder.
        /// </summary>
        Uri UrlOf(string cloudPath, bool folder)
        {
            // Empty segments are dropped and each remaining one is escaped. For example "/My
            // Docs/a#b" gives "My%20Docs/a%23b", so a name cannot be read as a query or a
            // fragment.
            var relative = string.Join("/", cloudPath.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.EscapeDataString));
            // The root path ("" or "/") yields the base address itself. A folder gets a trailing
            // slash, the form in which WebDAV addresses collections.
            return relative == "" ? baseUri : new Uri(baseUri, relative + (folder ? "/" : ""));
        }

        /// <summary>
        /// Joins with exactly one slash: "/" and "x" give "/x", "/a/" and "x" give "/a/x".
        /// </summary>
        static string ChildPath(string folderPath, string name) => folderPath.TrimEnd('/') + "/" + name;

        /// <summary>
        /// Creates, sends and disposes each request, so callers only describe the request through
        /// setup.
        /// </summary>
        async Task<HttpResponseMessage> Send(HttpMethod method, Uri url, CancellationToken token, Action<HttpRequestMessage> setup = null,
            HttpCompletionOption completion = HttpCompletionOption.ResponseContentRead, bool untimed = false)
        {
            using var request = new HttpRequestMessage(method, url);
            setup?.Invoke(request);
            // The linked source cancels when either the caller's token fires or, for a timed call,
            // CallTimeout passes.
            using var cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            if (!untimed)
                cts.CancelAfter(CallTimeout);
            return await http.SendAsync(request, completion, cts.Token);
        }

        /// <summary>
        /// PROPFIND of url to depth: each answer's address and its found properties.
        /// </summary>
        async Task<List<(Uri href, XElement prop)>> PropfindList(Uri url, int depth, string props, CancellationToken token)
        {
            // Depth 0 asks about url alone; depth 1 also returns its direct children.
            using var response = await Send(Propfind, url, token, r =>
            {
                r.Headers.Add("Depth", depth.ToString());
                // props is inserted as raw XML inside d:prop, so callers pass element markup with
                // the "d" prefix that this body declares.
                r.Content = new StringContent($"<?xml version=\"1.0\" encoding=\"utf-8\"?><d:propfind xmlns:d=\"DAV:\"><d:prop>{props}</d:prop></d:propfind>", Encoding.UTF8, "application/xml");
            });
            // A server that answers with anything else, such as 401 for a wrong password, is
            // turned into an IOException carrying the status.
            if (response.StatusCode != HttpStatusCode.MultiStatus)
                throw new IOException($"PROPFIND {url.AbsolutePath}: {(int)response.StatusCode} {response.ReasonPhrase}");
            var doc = XDocument.Parse(await response.Content.ReadAsStringAsync(token));
            // Each href is resolved against url, because servers may send an absolute path or a
            // full URL.
            return doc.Root.Elements(D + "response").Select(r => (new Uri(url, r.Element(D + "href").Value),
                new XElement(D + "prop", r.Elements(D + "propstat").Where(p => ((string)p.Element(D + "status"))?.Contains(" 200 ") == true).Elements(D + "prop").Elements()))).ToList();
        }

        protected internal override async Task<List<CloudItem>> ListFolder(CloudDirectory folder, CancellationToken token)
        {
            var url = UrlOf(folder.CloudPath, true);
            // The folder's own entry comes back in a depth-1 reply. Both sides are compared
            // unescaped and without a trailing slash, so servers that escape differently still
            // match it.
            var self = Uri.UnescapeDataString(url.AbsolutePath).TrimEnd('/');
            var items = new List<CloudItem>();
            foreach (var (href, prop) in await PropfindList(url, 1, "<d:resourcetype/><d:getcontentlength/><d:getlastmodified/>", token))
            {
                var path = href.AbsolutePath.TrimEnd('/');
                if (Uri.UnescapeDataString(path) == self)
                    continue;
                // The display name is the unescaped last segment, e.g. ".../a%20b/" becomes "a b".
                var name = Uri.UnescapeDataString(path.Split('/')[^1]);
                // A missing or unparsable length (folders send none) leaves the length at 0.
                long.TryParse((string)prop.Element(D + "getcontentlength"), out var length);
                // The Id is the escaped path as the server listed it. A resourcetype with a
                // collection child marks a folder.
                CloudItem item = prop.Element(D + "resourcetype")?.Element(D + "collection") != null
                    ? new CloudDirectory(this, href.AbsolutePath, name) : new CloudFile(this, href.AbsolutePath, name, length);
                // On a missing or unreadable date the item keeps its default times.
                if (DateTime.TryParse((string)prop.Element(D + "getlastmodified"), CultureInfo.InvariantCulture, DateTimeStyles.None, out var time))
                    item.SetAllTimes(time);
                items.Add(item);
            }
            return items;
        }

        protected internal override async Task<CloudDirectory> CreateFolder(CloudDirectory parent, string name)
        {
            var url = UrlOf(ChildPath(parent.CloudPath, name), true);
            // Not cancellable by the caller, but CallTimeout still limits it.
            using var response = await Send(Mkcol, url, default);
            if (!response.IsSuccessStatusCode)
                throw new IOException($"MKCOL {url.AbsolutePath}: {(int)response.StatusCode} {response.ReasonPhrase}");
            // The server sends no properties back, so the Id is the address just used and the time
            // is the local clock.
            var folder = new CloudDirectory(this, url.AbsolutePath, name);
            folder.SetAllTimes(DateTime.Now);
            return folder;
        }

        /// <summary>
        /// MOVE of the item to dest (a path); an item already there is replaced only when overwrite.
        /// </summary>
        async Task<bool> MoveTo(CloudItem item, string dest, bool overwrite, CancellationToken token)
        {
            // Source and Destination both use the folder form when the item is a directory.
            var url = UrlOf(item.CloudPath, item.IsDirectory);
            using var response = await Send(MoveMethod, url, token, r =>
            {
                r.Headers.Add("Destination", UrlOf(dest, item.IsDirectory).AbsoluteUri);
                // "F" makes the server refuse a move onto an existing item instead of replacing
                // it.
                r.Headers.Add("Overwrite", overwrite ? "T" : "F");
            });
            if (!response.IsSuccessStatusCode)
            {
                logger.Error($"MOVE {url.AbsolutePath} to {dest}: {(int)response.StatusCode} {response.ReasonPhrase}");
                // On failure Id keeps its old value and only the log records why.
                return false;
            }
            // Updates Id to the new escaped path, the same form ListFolder produces.
            item.Id = UrlOf(dest, item.IsDirectory).AbsolutePath;
            return true;
        }

        /// <summary>
        /// The parent path is everything before the last slash: "/a/b" renamed to "c" moves to
        /// "/a/c", and "/b" to "/c". Because overwrite is false, an existing "c" makes it fail.
        /// </summary>
        protected internal override Task<bool> Rename(CloudItem item, string newName)
            => MoveTo(item, ChildPath(item.CloudPath[..item.CloudPath.LastIndexOf('/')], newName), false, default);

        /// <summary>
        /// As the tree's MoveToMe, an item of the same name in dest is replaced.
        /// </summary>
        protected internal override async Task<bool> Move(List<CloudItem> items, CloudDirectory dest, CancellationToken token)
        {
            // Moves one at a time and stops at the first failure; items moved before it stay in
            // dest.
            foreach (var item in items)
                if (!await MoveTo(item, ChildPath(dest.CloudPath, item.DisplayName), true, token))
                    return false;
            return true;
        }

        /// <summary>
        /// WebDAV has no recycle bin: DELETE removes the items for good.
        /// </summary>
        protected internal override async Task<bool> Delete(List<CloudItem> items, bool recycle)
        {
            // recycle is ignored. Unlike Move, a failure does not stop the loop, so every item is
            // tried and the result is false if any failed.
            bool ok = true;
            foreach (var item in items)
            {
                var url = UrlOf(item.CloudPath, item.IsDirectory);
                using var response = await Send(HttpMethod.Delete, url, default);
                if (!response.IsSuccessStatusCode)
                {
                    logger.Error($"DELETE {url.AbsolutePath}: {(int)response.StatusCode} {response.ReasonPhrase}");
                    ok = false;
                }
            }
            return ok;
        }

        protected internal override async Task<Stream> OpenReadStream(CloudFile file, long offset, long length, CancellationToken token)
        {
            var url = UrlOf(file.CloudPath, false);
            // The Range is inclusive: offset 100 and length 50 ask for bytes 100–149. Headers-only
            // completion lets the body stream instead of being buffered.
            var response = await Send(HttpMethod.Get, url, token, r => r.Headers.Range = new RangeHeaderValue(offset, offset + length - 1), HttpCompletionOption.ResponseHeadersRead);
            // 206 is the normal answer. A plain 200 means the server ignored Range and sent the
            // whole file, which starts at the right byte only when offset is 0.
            if (response.StatusCode != HttpStatusCode.PartialContent && !(response.StatusCode == HttpStatusCode.OK && offset == 0))
            {
                // Only the failure path disposes the response; on success it stays alive behind
                // the returned stream.
                response.Dispose();
                throw new IOException($"GET {url.AbsolutePath} at {offset}: {(int)response.StatusCode} {response.ReasonPhrase}");
            }
            return await response.Content.ReadAsStreamAsync(token);
        }

        protected internal override async Task<CloudFile> Upload(CloudDirectory folder, string fileName, TransferTask task, CancellationToken token)
        {
            // Sends the whole file in one PUT, untimed, so only the caller's token can cancel it.
            var url = UrlOf(ChildPath(folder.CloudPath, fileName), false);
            using var response = await Send(HttpMethod.Put, url, token, r =>
            {
                r.Content = new StreamContent(task.OpenSourceStream());
                // Setting the length up front avoids chunked transfer encoding, which some WebDAV
                // servers do not accept.
                r.Content.Headers.ContentLength = task.Length;
            }, untimed: true);
            if (!response.IsSuccessStatusCode)
                throw new IOException($"PUT {url.AbsolutePath}: {(int)response.StatusCode} {response.ReasonPhrase}");
            // Id and time are built locally from the address and the clock, as in CreateFolder.
            var file = new CloudFile(this, url.AbsolutePath, fileName, task.Length);
            file.SetAllTimes(DateTime.Now);
            return file;
        }

        /// <summary>
        /// The quota properties of RFC 4331 on the root; a server that has none (rclone's, for a local
        /// folder) gives zeros.
        /// </summary>
        public override async Task<DiskSpaceInfo> GetSpaceInfo(CancellationToken token = default)
        {
            // A depth-0 PROPFIND answers only for the root, so First is its entry.
            var prop = (await PropfindList(baseUri, 0, "<d:quota-available-bytes/><d:quota-used-bytes/>", token)).First().prop;
            // A missing or unparsable quota value leaves 0, so a server without quota reports 0
            // for all three.
            long.TryParse((string)prop.Element(D + "quota-available-bytes"), out var free);
            long.TryParse((string)prop.Element(D + "quota-used-bytes"), out var used);
            // The total is derived: 3,000 used and 7,000 available bytes give 10,000.
            return new DiskSpaceInfo { total_size = used + free, used_size = used, free_size = free };
        }
    }
}
