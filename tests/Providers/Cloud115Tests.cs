using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using StandInServers;
using Tests.Api;
using Tests.Engine;
using Xunit;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace Tests.Providers
{
    /// <summary>
    /// The 115 cloud through the engine's tree, against the 115 stand-in started in-process (its QR
    /// codes expire after 2 seconds).
    /// </summary>
    public class Cloud115Tests : EngineTest
    {
        WebApplication server;
        protected string ServerUrl;
        /// <summary>
        /// Stands in for the phone: it scans codes by posting to their content.
        /// </summary>
        protected readonly HttpClient Phone = new HttpClient();
        // The first account the stand-in makes has user id 1.
        string Store => Path.Combine(Dir, "standin", "cloud115", "1");

        public override async Task InitializeAsync()
        {
            // QR codes expire after 2 seconds, so the unscanned-code test finishes quickly.
            server = StandIns.Build(new[] { "--urls", "http://127.0.0.1:0", "--DataFolder", Path.Combine(Dir, "standin"), "--Cloud115:QRCodeSeconds", "2" });
            await server.StartAsync();
            ServerUrl = UrlOf(server);
            // Set before base.InitializeAsync starts the engine.
            Vars.CloudServerURLs["Cloud115"] = ServerUrl;
            await base.InitializeAsync();
        }

        public override async Task DisposeAsync()
        {
            await server.DisposeAsync();
            await base.DisposeAsync();
        }

        /// <summary>
        /// The bound address, read back because the server was started on port 0.
        /// </summary>
        static string UrlOf(WebApplication app) => app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();

        class Shower : IQRCodeShower
        {
            public readonly TaskCompletionSource<string> Content = new TaskCompletionSource<string>();
            public readonly List<string> States = new List<string>();
            public bool? Closed;

            /// <summary>
            /// TrySetResult keeps a second shown code from throwing; only the first is kept.
            /// </summary>
            public Task ShowQRCode(string content) => Task.FromResult(Content.TrySetResult(content));
            public Task ChangeState(string state)
            {
                States.Add(state);
                return Task.CompletedTask;
            }

            public Task CloseQRCode(bool success) => Task.FromResult(Closed = success);
        }

        async Task<Cloud115> LoginByQR(string user)
        {
            var api = await List.CreateCloudAPI<Cloud115>();
            var shower = new Shower();
            api.QRCodeshower = shower;
            // Login runs while the phone scans; it is awaited only after the post.
            var login = api.Login();
            (await Phone.PostAsync(await shower.Content.Task + "&user=" + user, null)).EnsureSuccessStatusCode();
            Assert.True(await login);
            Assert.True(shower.Closed);
            return api;
        }

        /// <summary>
        /// An overload for async conditions, polled every 20 ms up to 250 times (about 5 s). Async
        /// lambdas bind here instead of to the base Until.
        /// </summary>
        static async Task Until(Func<Task<bool>> condition)
        {
            for (int i = 0; i < 250 && !await condition(); i++)
                await Task.Delay(20);
            Assert.True(await condition());
        }

        [Fact]
        public async Task QRLoginJoinsTheTreeAndItsFilesLiveOnTheServer()
        {
            var api = await LoginByQR("ann");
            var root = await Root.FindFileByPath("/115-ann");
            Assert.Same(api.RootDirectory, root);
            var folder = await root.CreateFolder("docs");
            // The server store lays out cloud files under "files".
            Assert.True(Directory.Exists(Path.Combine(Store, "files", "docs")));

            // With 4 KB reads, the 10000-byte file is read in three pieces.
            api.httpDownloadParameters.ThreadReadLengthInKB = 4;
            var data = Enumerable.Range(0, 10000).Select(i => (byte)(i % 251)).ToArray();
            var file = await WriteFile("/115-ann/docs", "a.bin", data);
            await Until(async () => List.UploadTaskList.GetTasks("").Single().Value.Status == TransferStatus.Finish);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Store, "files", "docs", "a.bin")));
            Assert.Equal(data, await ReadAll(file));

            // Added on the server side; it shows up when the folder is listed with true.
            File.WriteAllText(Path.Combine(Store, "files", "docs", "b.txt"), "hi");
            Assert.Equal(new[] { "a.bin", "b.txt" }, (await folder.GetSubFiles(default, true)).Select(x => x.DisplayName).Order());
            Assert.True(await file.Rename("c.bin"));
            Assert.True(await file.MoveTo(root, true));
            Assert.True(File.Exists(Path.Combine(Store, "files", "c.bin")));
            // Ids stay valid when a folder above is renamed.
            Assert.True(await folder.Rename("papers"));
            // b.txt is found and read through the folder's new name.
            Assert.Equal("hi", System.Text.Encoding.UTF8.GetString(await ReadAll(await Root.FindFileByPath("/115-ann/papers/b.txt"))));

            Assert.True(await file.Delete());
            // Recycled entries are named with a prefix before the first '_'; the part after it is
            // the file name.
            Assert.Equal("c.bin", Path.GetFileName(Directory.GetFiles(Path.Combine(Store, "recycle")).Single()).Split('_', 2)[1]);
            Assert.True(await root.DeleteFiles(new List<FileTreeItem> { folder }, false));
            // Deleting the folder empties "files", and the recycle folder still holds exactly one
            // file.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(Store, "files")));
            Assert.Single(Directory.GetFiles(Path.Combine(Store, "recycle")));
            var space = await root.GetSpaceInfo();
            // Total is 1 TiB (1L << 40). Used stays 10000, the size of the recycled c.bin, and
            // free is total minus used.
            Assert.Equal((1L << 40, 10000, (1L << 40) - 10000), (space.total_size, space.used_size, space.free_size));

            await Restart();
            // The login is restored after the restart, and the file area is empty.
            Assert.Empty(await (await Root.FindFileByPath("/115-ann")).GetSubFiles());
            Assert.True(await List.RemoveCloudAPI("115", "ann"));
            Assert.Null(await Root.FindFileByPath("/115-ann"));
        }

        [Fact]
        public async Task UnscannedCodesAndUnknownCookiesFailAnIssuedCookieLogsIn()
        {
            var api = await List.CreateCloudAPI<Cloud115>();
            var shower = new Shower();
            api.QRCodeshower = shower;
            // No scan within 2 seconds, so the login fails, the code is not closed as a success,
            // and the last state is the expiry.
            Assert.False(await api.Login());
            Assert.False(shower.Closed);
            Assert.Equal("QR code expired", shower.States.Last());
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Phone.PostAsync(await shower.Content.Task + "&user=ann", null)).StatusCode);

            var cookies = await (await Phone.PostAsync(ServerUrl + "/cloud115/cookie?user=bob", null)).Content.ReadAsStringAsync();
            var wrong = JsonConvert.DeserializeObject<List<EditThisCookieItem>>(cookies);
            // Appending "0" to SEID turns it into a cookie the server does not know.
            wrong.Single(x => x.name == "SEID").value += "0";
            Assert.False(await api.Login115EditThisCookie(JsonConvert.SerializeObject(wrong)));
            Assert.False(await api.Login115EditThisCookie("not json"));
            // Neither failed cookie login added a root.
            Assert.Null(await Root.FindFileByPath("/115-bob"));
            Assert.True(await api.Login115EditThisCookie(cookies));
            Assert.Same(api.RootDirectory, await Root.FindFileByPath("/115-bob"));
        }

        [Fact]
        public async Task SearchAndOfflineDownloadsFromALoopbackServer()
        {
            var data = new byte[] { 1, 2, 3, 4, 5 };
            // A second loopback server that serves song.bin only, so gone.bin gets 404.
            await using var source = WebApplication.Create(new[] { "--urls", "http://127.0.0.1:0" });
            source.MapGet("/song.bin", () => Results.Bytes(data));
            await source.StartAsync();
            var api = await LoginByQR("ann");
            var root = api.RootDirectory;

            Directory.CreateDirectory(Path.Combine(Store, "files", "a", "b"));
            // The capital S shows the search for "song" ignores case.
            File.WriteAllText(Path.Combine(Store, "files", "a", "b", "x-Song.txt"), "la");
            // The folder path of the hit is built from the store's nested folders a/b.
            var hit = (await root.GetSearchResult("song", default, false)).Single();
            Assert.Equal("/115-ann/a/b/x-Song.txt", await hit.GetOriginalPath(default));
            Assert.Equal("la", System.Text.Encoding.UTF8.GetString(await ReadAll(hit)));

            var dest = (CloudDirectory)await root.CreateFolder("dl");
            await dest.AddOfflineFilesToMe(new List<string> { UrlOf(source) + "/song.bin", UrlOf(source) + "/gone.bin" });
            OfflineFileListResult list = null;
            // Polls until every entry has finished or failed. The lambda keeps the last list for
            // the checks below.
            await Until(async () => (list = await api.GetOfflineFileList(0)).OfflineFiles.All(x => x.status == OfflineFileStatus.Finished || x.status == OfflineFileStatus.Error));
            Assert.Equal(2, list.TotalFiles);
            Assert.Equal((OfflineFileStatus.Finished, 5L), list.OfflineFiles.Where(x => x.Title == "song.bin").Select(x => (x.status, x.Size)).Single());
            Assert.Equal(OfflineFileStatus.Error, list.OfflineFiles.Single(x => x.Title == "gone.bin").status);
            Assert.Equal(data, await ReadAll(await Root.FindFileByPath("/115-ann/dl/song.bin")));
            // Only http and https are accepted, so an ftp URL is refused.
            var refused = await Assert.ThrowsAsync<Exception>(() => dest.AddOfflineFilesToMe(new List<string> { "ftp://127.0.0.1/x" }));
            Assert.Equal("Only http and https URLs can be downloaded", refused.Message);

            // Clearing the offline list removes its entries but keeps the downloaded file.
            await api.ClearOfflineFiles(list.OfflineFiles.Select(x => x.id).ToList());
            Assert.Equal(0, (await api.GetOfflineFileList(0)).TotalFiles);
            Assert.True(File.Exists(Path.Combine(Store, "files", "dl", "song.bin")));
        }

        [Fact]
        public async Task DetailPropertiesTotalEverythingBelowAFolder()
        {
            await LoginByQR("ann");
            Directory.CreateDirectory(Path.Combine(Store, "files", "a", "b", "c"));
            File.WriteAllBytes(Path.Combine(Store, "files", "a", "b", "x.bin"), new byte[300]);
            File.WriteAllBytes(Path.Combine(Store, "files", "a", "b", "c", "y.bin"), new byte[45]);
            // Below a/b lie x.bin (300 bytes), folder c and c/y.bin (45 bytes).
            var folder = await Root.FindFileByPath("/115-ann/a/b");
            Assert.True(folder.HasDetailProperties);
            var p = await folder.GetFileDetailProperties(default);
            // Totals are 2 files, 1 folder and 300 + 45 = 345 bytes; OriginalPath is the parent
            // path, "/a".
            Assert.Equal(("b", 2L, 1L, 345L, "/a"), (p.FileName, p.TotalFileCount, p.TotalFolderCount, p.TotalSize, p.OriginalPath));

            Directory.Delete(Path.Combine(Store, "files", "a"), true);
            // Once the folder is gone on the server, asking for details throws IOException.
            await Assert.ThrowsAsync<IOException>(() => folder.GetFileDetailProperties(default));
        }

        [Fact]
        public async Task RestQRLoginWaitsForTheScanOfTheCodeInTheLog()
        {
            await using var service = new ServiceFactory(Path.Combine(Dir, "service"), ServerUrl);
            var client = await service.LoggedInClient("carl", "pw");
            var qr = new TaskCompletionSource<string>();
            // Catches the service's log line with the code. The prefix "115 login QR code: " is 19
            // characters, so Substring(19) leaves just the code content.
            NLog.LogManager.Configuration.AddRuleForAllLevels(new NLog.Targets.MethodCallTarget("qr", (e, _) =>
            {
                if (e.FormattedMessage.StartsWith("115 login QR code: "))
                    qr.TrySetResult(e.FormattedMessage.Substring(19));
            }));
            // Makes the new rule apply to loggers that already exist.
            NLog.LogManager.ReconfigExistingLoggers();
            // The REST call stays pending until the login ends, so it is started before the scan.
            var login = client.GetStringAsync("api/CloudAPI/LoginCloudWithQRCode?CloudName=Cloud115");
            (await Phone.PostAsync(await qr.Task.WaitAsync(TimeSpan.FromSeconds(10)) + "&user=dan", null)).EnsureSuccessStatusCode();
            var info = JsonConvert.DeserializeObject<CloudAPIInfo>(await login);
            // The login is reported for the scanning user, dan, with root /115-dan.
            Assert.Equal((true, "dan", "/115-dan"), (info.IsLogin, info.UserName, info.RootFolderPath));
        }
    }
}
