using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;
using System.Net.Http.Json;
using Tests.Engine;
using Xunit;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace Tests.Providers
{
    /// <summary>
    /// The 189 cloud through the engine's tree, against its stand-in started in-process with the
    /// user "ann" registered (its QR codes expire after 3 seconds).
    /// </summary>
    public class Cloud189Tests : EngineTest
    {
        WebApplication server;
        HttpClient http;
        string Files => Path.Combine(Dir, "standin", "cloud189", "drives", "ann", "files");

        async Task<string> StartServer(string url)
        {
            // A 3-second QR lifetime lets the unscanned code in the QR test expire quickly, while
            // the 1.5-second wait before scanning stays inside it.
            server = StandIns.Build(new[] { "--urls", url, "--DataFolder", Path.Combine(Dir, "standin"), "--Cloud189:QRCodeSeconds", "3" });
            await server.StartAsync();
            // With port 0 the OS picks the port, so the bound address is read back from the server
            // features for the client and for a later restart on the same URL.
            return server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        public override async Task InitializeAsync()
        {
            var url = await StartServer("http://127.0.0.1:0");
            // The engine URL and the registered user are both in place before base.InitializeAsync
            // runs.
            Vars.CloudServerURLs["Cloud189"] = url;
            http = new HttpClient { BaseAddress = new Uri(url) };
            (await http.PostAsJsonAsync("cloud189/register", new { userName = "ann", password = "pw" })).EnsureSuccessStatusCode();
            await base.InitializeAsync();
        }

        public override async Task DisposeAsync()
        {
            await server.DisposeAsync();
            await base.DisposeAsync();
        }

        [Fact]
        public async Task PasswordLoginThenListUploadReadRenameMoveSearchDeleteSpaceAndRestore()
        {
            // The drive's root folder shows up in the tree only after a successful login, as the
            // null check after the wrong password shows.
            var api = await List.CreateCloudAPI<Cloud189>();
            Assert.False(await api.Login("ann", "wrong"));
            Assert.Null(await Root.FindFileByPath("/天翼云盘-ann"));
            Assert.True(await api.Login("ann", "pw"));
            var root = await Root.FindFileByPath("/天翼云盘-ann");
            Directory.CreateDirectory(Path.Combine(Files, "old"));
            File.WriteAllText(Path.Combine(Files, "old", "a.txt"), "abc");
            Assert.Equal("old", (await root.GetSubFiles()).Single().DisplayName);

            var music = await root.CreateFolder("music");
            Assert.True(Directory.Exists(Path.Combine(Files, "music")));
            // With 4 KB read slices, the 10000-byte file is fetched in three pieces (4096 + 4096 +
            // 1808 bytes).
            api.httpDownloadParameters.ThreadReadLengthInKB = 4;
            // The bytes cycle through 0..250, so a misplaced or repeated slice changes the
            // content.
            var data = Enumerable.Range(0, 10000).Select(i => (byte)(i % 251)).ToArray();
            var file = await WriteFile("/天翼云盘-ann/music", "song.bin", data);
            // The upload runs as a background task, so the disk is only checked once that task
            // reports Finish.
            await Until(() => List.UploadTaskList.GetTasks("").Single().Value.Status == TransferStatus.Finish);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Files, "music", "song.bin")));
            // A forced reload must hand back the very item that WriteFile returned, not a new
            // object.
            Assert.Same(file, (await music.GetSubFiles(default, true)).Single());
            Assert.Equal(data, await ReadAll(file));

            Assert.True(await file.Rename("s.bin"));
            Assert.True(await file.MoveTo(root, true));
            Assert.True(await (await root.FindSubFileByName("old")).MoveTo(music, true));
            Assert.Equal(data, await ReadAll(await Root.FindFileByPath("/天翼云盘-ann/s.bin")));
            Assert.Equal("abc", File.ReadAllText(Path.Combine(Files, "music", "old", "a.txt")));
            // The lower-case file a.txt is found with the query "A.T", and its original path is
            // the one after "old" was moved into music.
            var hit = (await ((CloudDirectory)root).GetSearchResult("A.T", default, false)).Single();
            Assert.Equal("/天翼云盘-ann/music/old/a.txt", await hit.GetOriginalPath(default));
            Assert.Equal("abc", System.Text.Encoding.UTF8.GetString(await ReadAll(hit)));

            // Deleting music takes old/a.txt with it, so the used space left is only s.bin's 10000
            // bytes.
            Assert.True(await music.Delete());
            Assert.False(Directory.Exists(Path.Combine(Files, "music")));
            var space = await root.GetSpaceInfo();
            // The quota is 10 GiB (10L << 30 bytes).
            Assert.Equal((10L << 30, 10000L), (space.total_size, space.used_size));
            Assert.Equal(space.total_size - 10000, space.free_size);

            await Restart();
            Assert.Equal(data, await ReadAll(await Root.FindFileByPath("/天翼云盘-ann/s.bin")));
        }

        class Phone : IQRCodeShower
        {
            /// <summary>
            /// SetResult may only be called once, so each login attempt below gets a fresh Phone.
            /// </summary>
            public TaskCompletionSource<string> Code = new TaskCompletionSource<string>();
            /// <summary>
            /// Stays null until CloseQRCode is called, then holds whether the login succeeded.
            /// </summary>
            public bool? Closed;
            public Task ShowQRCode(string content) { Code.SetResult(content); return Task.CompletedTask; }
            public Task ChangeState(string state) => Task.CompletedTask;
            public Task CloseQRCode(bool success) { Closed = success; return Task.CompletedTask; }
        }

        [Fact]
        public async Task QRLoginWaitsForTheScanFailsWhenTheCodeExpiresAndRenewsARefusedAccessToken()
        {
            var api = await List.CreateCloudAPI<Cloud189>();
            var phone = new Phone();
            api.QRCodeshower = phone;
            // Nobody scans, so the code expires after 3 seconds and Login returns false after
            // closing the code with false.
            Assert.False(await api.Login());
            Assert.False(phone.Closed);
            Assert.Null(await Root.FindFileByPath("/天翼云盘-ann"));

            phone = new Phone();
            api.QRCodeshower = phone;
            var login = api.Login();
            var code = await phone.Code.Task;
            // 1.5 seconds is under the 3-second expiry, so the login must still be waiting for the
            // scan.
            await Task.Delay(1500);
            Assert.False(login.IsCompleted);
            (await http.PostAsync($"cloud189/qr/scan?code={code}&user=ann", null)).EnsureSuccessStatusCode();
            Assert.True(await login);
            Assert.True(phone.Closed);
            var root = await Root.FindFileByPath("/天翼云盘-ann");
            Assert.NotNull(root);

            // A restarted server knows no access token, only the kept refresh token.
            var url = http.BaseAddress.ToString();
            await server.DisposeAsync();
            // Reusing the old URL keeps the engine's stored address valid, and the data folder is
            // unchanged, so ann's files survive the restart.
            await StartServer(url);
            File.WriteAllText(Path.Combine(Files, "new.txt"), "x");
            // The forced reload only lists new.txt if the client renews its access token with the
            // kept refresh token.
            Assert.Equal("new.txt", (await root.GetSubFiles(default, true)).Single().DisplayName);
        }
    }
}
