using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;
using Tests.Engine;
using Xunit;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace Tests.Providers
{
    /// <summary>
    /// The Aliyun Drive client against its stand-in (QR codes expire after a second here), through
    /// the engine's tree.
    /// </summary>
    public class AliyunDriveTests : EngineTest
    {
        WebApplication server;
        /// <summary>
        /// Null before the first start, which then binds any free port. It is kept afterwards, so a
        /// restarted server comes back on the same address.
        /// </summary>
        string url;

        class Shower : IQRCodeShower
        {
            /// <summary>
            /// Completes when the client shows a code. SetResult throws if a code is shown a second
            /// time.
            /// </summary>
            public readonly TaskCompletionSource<string> Content = new TaskCompletionSource<string>();
            public readonly List<string> States = new List<string>();
            public bool? Success;
            public Task ShowQRCode(string content) { Content.SetResult(content); return Task.CompletedTask; }
            public Task ChangeState(string state) { States.Add(state); return Task.CompletedTask; }
            public Task CloseQRCode(bool success) { Success = success; return Task.CompletedTask; }
        }

        async Task StartServer()
        {
            server = StandIns.Build(new[] { "--urls", url ?? "http://127.0.0.1:0", "--DataFolder", Path.Combine(Dir, "standin"), "--AliyunDrive:QRExpirySeconds", "1" });
            await server.StartAsync();
            // The actual bound address is read back, since port 0 was requested.
            url = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
        }

        public override async Task InitializeAsync()
        {
            await StartServer();
            // Must be set before base.InitializeAsync, which starts the engine that reads it.
            Vars.CloudServerURLs["CloudAliyunDrive"] = url + "/";
            await base.InitializeAsync();
        }

        public override async Task DisposeAsync()
        {
            await server.DisposeAsync();
            await base.DisposeAsync();
        }

        async Task<(CloudAliyunDrive api, Shower shower, Task<bool> login)> StartLogin()
        {
            var api = await List.CreateCloudAPI<CloudAliyunDrive>();
            var shower = new Shower();
            api.QRCodeshower = shower;
            // Login is started but not awaited, so the test can scan the code while it waits.
            return (api, shower, api.Login());
        }

        static Task<HttpResponseMessage> Scan(string content, string user) => new HttpClient().PostAsync(content + "&user=" + user, null);

        [Fact]
        public async Task ScannedLoginBrowsesUploadsReadsRenamesMovesDeletesAndComesBack()
        {
            var (api, shower, login) = await StartLogin();
            Assert.True((await Scan(await shower.Content.Task, "ann")).IsSuccessStatusCode);
            Assert.True(await login);
            Assert.True(shower.Success);
            // The root is named after the provider and the user.
            var root = await Root.FindFileByPath("/阿里云盘-ann");
            Assert.Same(api.RootDirectory, root);
            Assert.Empty(await root.GetSubFiles());

            var music = await root.CreateFolder("music");
            var data = new byte[10 * 1048576 + 5000];
            // A fixed seed makes the data the same on every run.
            new Random(1).NextBytes(data);
            var file = await WriteFile("/阿里云盘-ann/music", "song.bin", data);
            await Until(() => List.UploadTaskList.GetTasks("").Single().Value.Status == TransferStatus.Finish);
            Assert.NotNull(((CloudFile)file).Id);
            Assert.Same(file, (await music.GetSubFiles(default, true)).Single());
            Assert.Equal(data, await ReadAll(file));
            // The file is the account's only content, so the used space equals its size.
            Assert.Equal(data.Length, (await root.GetSpaceInfo()).used_size);

            Assert.True(await file.Rename("s.bin"));
            Assert.True(await file.MoveTo(root, true));
            Assert.True(await music.Delete());
            Assert.Equal(new[] { "s.bin" }, (await root.GetSubFiles(default, true)).Select(x => x.DisplayName));

            // The restarted server forgot its access tokens: the client renews its own.
            await server.DisposeAsync();
            // Comes back on the same url with no access tokens, and the call still succeeds.
            await StartServer();
            Assert.Equal(data.Length, (await root.GetSpaceInfo()).used_size);
            // The engine restart rebuilds the provider from saved login data, as a new instance.
            await Restart();
            Assert.NotSame(api, await List.FindCloudAPI("阿里云盘", "ann"));
            Assert.Equal(data, await ReadAll(await Root.FindFileByPath("/阿里云盘-ann/s.bin")));
        }

        [Fact]
        public async Task ACodeNeverScannedExpiresAndTheLoginFails()
        {
            var (_, shower, login) = await StartLogin();
            var content = await shower.Content.Task;
            // With no scan within one second, the login fails and reports only the expiry state.
            Assert.False(await login);
            Assert.False(shower.Success);
            Assert.Equal(new[] { "QR code expired" }, shower.States);
            // Scanning an expired code is refused with 404.
            Assert.Equal(System.Net.HttpStatusCode.NotFound, (await Scan(content, "bob")).StatusCode);
            // No cloud root was added; only the local folder is left.
            Assert.Equal(new[] { "Local" }, (await Root.GetSubFiles(default, true)).Select(x => x.DisplayName));
        }
    }
}
