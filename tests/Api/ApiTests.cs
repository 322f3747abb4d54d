using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using CloudDriveSrv.Protos;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Blazored.LocalStorage;
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using StandInServers;
using Xunit;
using Zenbevan.CloudAPI;

namespace Tests.Api
{
    /// <summary>
    /// The service hosted in-process (Program.Build, so the engine starts from configuration) against
    /// the account stand-in, with the disk folder "disk" added as local folder "Local" and the
    /// account ann logged in; Token is a gRPC token for her.
    /// </summary>
    public class ApiFixture : IAsyncLifetime
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "apitest-" + Guid.NewGuid().ToString("N"));
        public string Disk => Path.Combine(Dir, "disk");
        WebApplication standIns;
        public ServiceFactory Factory;
        public HttpClient Http;
        public CloudDriveFileSrv.CloudDriveFileSrvClient Grpc;
        public Metadata Token;

        public async Task InitializeAsync()
        {
            Directory.CreateDirectory(Disk);
            // Port 0 lets the operating system pick a free port; the next lines read back the
            // address actually bound.
            standIns = StandIns.Build(new[] { "--urls", "http://127.0.0.1:0", "--DataFolder", Path.Combine(Dir, "standin") });
            await standIns.StartAsync();
            // The server addresses feature holds the real address only after StartAsync, which is
            // why this line follows it.
            var standInUrl = standIns.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            Factory = new ServiceFactory(Path.Combine(Dir, "work"), standInUrl);
            Http = Factory.CreateClient();
            // The channel sends calls through the test server's own handler instead of a socket,
            // so gRPC stays in-process at the test server's base address.
            Grpc = new CloudDriveFileSrv.CloudDriveFileSrvClient(GrpcChannel.ForAddress(Factory.Server.BaseAddress, new GrpcChannelOptions { HttpHandler = Factory.Server.CreateHandler() }));
            // These steps run in order: add the local folder, register (0 means success here),
            // then log in. GetToken only works once an account is logged in; the first test shows
            // a 503 after Logout.
            Assert.True(await Vars.APIList.AddLocalFolder(Disk, "Local"));
            Assert.Equal(0, await Vars.APIList.Register("ann@example.org", "pw1", "ann@example.org", ""));
            Assert.True((await Vars.APIList.Login("ann@example.org", "pw1")).success);
            // Built once; the tests pass it as call metadata on each gRPC call that needs ann.
            Token = new Metadata { { "authorization", "Bearer " + (await Grpc.GetTokenAsync(new GetTokenRequest { UserName = "ann@example.org", Password = "pw1" })).Token } };
        }

        public async Task DisposeAsync()
        {
            await Factory.DisposeAsync();
            await standIns.DisposeAsync();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// The REST account API and the gRPC file service, end to end with JWT. The engine is static, so
    /// these run in the engine tests' collection.
    /// </summary>
    [Collection("Engine")]
    public class ApiTests : IClassFixture<ApiFixture>
    {
        readonly ApiFixture f;
        HttpClient Http => f.Http;
        CloudDriveFileSrv.CloudDriveFileSrvClient Grpc => f.Grpc;

        public ApiTests(ApiFixture fixture)
        {
            f = fixture;
        }

        Task<HttpResponseMessage> Get(string url, string token = null) => Send(HttpMethod.Get, url, null, token);

        /// <summary>
        /// Posts form fields (written as in a query string) in the body, as a form does.
        /// </summary>
        Task<HttpResponseMessage> Post(string action, string form, string token = null) => Send(HttpMethod.Post, action, form, token);

        Task<HttpResponseMessage> Send(HttpMethod method, string url, string form, string token)
        {
            // Each request goes to the client's base address under api/CloudFSService. A query
            // string in url stays in the URL and is not moved into the body.
            var request = new HttpRequestMessage(method, "api/CloudFSService/" + url);
            if (form != null)
                request.Content = new StringContent(form, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
            if (token != null)
                request.Headers.Authorization = new("Bearer", token);
            return Http.SendAsync(request);
        }

        /// <summary>
        /// Checks for 200 before parsing, so an error status fails here and not later as a JSON
        /// error.
        /// </summary>
        async Task<JsonElement> Json(Task<HttpResponseMessage> sent)
        {
            var response = await sent;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadFromJsonAsync<JsonElement>();
        }

        [Fact]
        public async Task TokensAreGivenToTheLoggedInAccountOnlyAndOpenTheApis()
        {
            // With the engine logged out, REST GetToken answers 503, gRPC answers Unauthenticated,
            // and ChangePassword without a token answers 401.
            await Vars.APIList.Logout();
            Assert.Equal(HttpStatusCode.ServiceUnavailable, (await Post("GetToken", "username=&password=")).StatusCode);
            var refused = await Assert.ThrowsAsync<RpcException>(() => Grpc.GetSystemInfoAsync(new Empty()).ResponseAsync);
            Assert.Equal(StatusCode.Unauthenticated, refused.StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await Post("ChangePassword", "OldPassword=a&NewPassword=b")).StatusCode);

            Assert.Equal(HttpStatusCode.OK, (await Post("Register", "Email=bob@example.org&Password=pw1&Description=d")).StatusCode);
            // A second Register for the same Email, here without Description, answers 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await Post("Register", "Email=bob@example.org&Password=pw1")).StatusCode);
            // A wrong password still answers 200; only isLogin tells the outcome.
            Assert.False((await Json(Post("Login", "UserName=bob@example.org&Password=bad"))).GetProperty("isLogin").GetBoolean());
            Assert.True((await Json(Post("Login", "UserName=bob@example.org&Password=pw1"))).GetProperty("isLogin").GetBoolean());
            Assert.Equal("bob@example.org", (await Json(Get("GetLoginStatus"))).GetProperty("userName").GetString());
            // A wrong password for the logged-in account gives 403 instead of a token.
            Assert.Equal(HttpStatusCode.Forbidden, (await Post("GetToken", "username=bob@example.org&password=bad")).StatusCode);
            var token = (await Json(Post("GetToken", "username=bob@example.org&password=pw1"))).GetProperty("token").GetString();

            // ChangePassword needs the REST token; the reply's flag is read under the name
            // "sucess".
            var changed = await Json(Post("ChangePassword", "OldPassword=pw1&NewPassword=pw2", token));
            Assert.True(changed.GetProperty("sucess").GetBoolean());
            // After the change the old password gets a reply with Success false, not an
            // RpcException.
            Assert.False((await Grpc.GetTokenAsync(new GetTokenRequest { UserName = "bob@example.org", Password = "pw1" })).Success);
            var grpcToken = await Grpc.GetTokenAsync(new GetTokenRequest { UserName = "bob@example.org", Password = "pw2" });
            var auth = new Metadata { { "authorization", "Bearer " + grpcToken.Token } };
            var info = await Grpc.GetSystemInfoAsync(new Empty(), auth);
            Assert.Equal((true, "bob@example.org"), (info.IsLogin, info.UserName));
            var runtime = await Grpc.GetRuntimeInfoAsync(new Empty(), auth);
            // The runtime version must begin with the engine assembly's product version followed
            // by " (Build".
            Assert.StartsWith(System.Diagnostics.FileVersionInfo.GetVersionInfo(typeof(Vars).Assembly.Location).ProductVersion + " (Build", runtime.CloudAPIVersion);

            // Logout takes the token; the next GetLoginStatus, sent without one, then shows
            // isLogin false.
            Assert.Equal(HttpStatusCode.OK, (await Get("Logout", token)).StatusCode);
            Assert.False((await Json(Get("GetLoginStatus"))).GetProperty("isLogin").GetBoolean());
            // Ann is logged back in because the fixture's Token and the other tests expect the
            // engine to be logged in as her.
            Assert.True((await Vars.APIList.Login("ann@example.org", "pw1")).success);
        }

        [Fact]
        public async Task PasswordsInTheUrlGiveNoToken()
        {
            // A GET with credentials in the query returns something other than JSON, so no token.
            Assert.NotEqual("application/json", (await Get("GetToken?username=ann@example.org&password=pw1")).Content.Headers.ContentType.MediaType);
            // With the credentials only in the query and an empty body, GetToken answers 403, as
            // it does for a wrong password.
            Assert.Equal(HttpStatusCode.Forbidden, (await Post("GetToken?username=ann@example.org&password=pw1", "")).StatusCode);
        }

        [Fact]
        public async Task InvalidParametersReachTheCallerAsAnErrorWithTheMessage()
        {
            var token = (await Json(Post("GetToken", "username=ann@example.org&password=pw1"))).GetProperty("token").GetString();
            // Both requests lack or blank out a required field; the array initializer awaits them
            // in order. Each must answer 500 with the body exactly "Invalid parameter".
            foreach (var response in new[] { await Post("Register", "Email=&Password=x"), await Post("ChangePassword", "OldPassword=pw1", token) })
            {
                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                Assert.Equal("Invalid parameter", await response.Content.ReadAsStringAsync());
            }
        }

        async Task<List<int>> ListBatches(string path)
        {
            // ForceRefresh makes the engine reread the folder, so files just written to disk
            // appear; the list gets one count per streamed reply, in order.
            using var call = Grpc.GetSubFiles(new ListSubFileRequest { Path = path, ForceRefresh = true }, f.Token);
            var sizes = new List<int>();
            await foreach (var reply in call.ResponseStream.ReadAllAsync())
                sizes.Add(reply.SubFiles.Count);
            return sizes;
        }

        [Fact]
        public async Task SubFilesComeInBatchesOf1000AndAlwaysEndWithAFinalReply()
        {
            // 2000 files give two full batches of 1000 and then a final empty reply: 1000, 1000,
            // 0.
            var many = Directory.CreateDirectory(Path.Combine(f.Disk, "many")).FullName;
            for (int i = 0; i < 2000; i++)
                File.WriteAllText(Path.Combine(many, $"{i}.txt"), "");
            // Listing /Local first lets the engine know the "many" folder before it is listed by
            // path.
            await ListBatches("/Local");
            Assert.Equal(new[] { 1000, 1000, 0 }, await ListBatches("/Local/many"));
            // One more file makes 2001, so the final reply carries the one left over: 1000, 1000,
            // 1.
            File.WriteAllText(Path.Combine(many, "one-more.txt"), "");
            Assert.Equal(new[] { 1000, 1000, 1 }, await ListBatches("/Local/many"));
            // Listing a file path streams no replies at all.
            Assert.Empty(await ListBatches("/Local/many/0.txt"));
        }

        [Fact]
        public async Task AStreamWritesAFileInChunksThatReadsBackByItsDownloadUrl()
        {
            // 10000 bytes whose values wrap through 0 to 255 because of the byte cast.
            var content = Enumerable.Range(0, 10000).Select(i => (byte)i).ToArray();
            using var call = Grpc.WriteToFileStream(f.Token);
            // Chunks start at 0, 4000 and 8000 with lengths 4000, 4000 and 2000. Only the first
            // sets CreateFile, and only the last sets CloseFile, since 8000 + 2000 equals 10000.
            for (int pos = 0; pos < content.Length; pos += 4000)
            {
                int length = Math.Min(4000, content.Length - pos);
                await call.RequestStream.WriteAsync(new WriteFileRequest { Path = "/Local/data.bin", CreateFile = pos == 0, StartPos = pos, Length = length, Buffer = ByteString.CopyFrom(content, pos, length), CloseFile = pos + length == content.Length });
            }
            // Completing the request stream lets the server send the single reply awaited next.
            await call.RequestStream.CompleteAsync();
            var result = await call;
            Assert.True(result.Success, result.ErrorMessage);
            Assert.Equal(content.Length, result.BytesWritten);
            Assert.Equal(content, File.ReadAllBytes(Path.Combine(f.Disk, "data.bin")));
            // The download URL is compared verbatim, then fetched through the same client to check
            // its bytes.
            Assert.Equal("http://localhost/static/http/localhost/False/%2FLocal%2Fdata.bin", result.TheFile.DownloadFileUrl);
            Assert.Equal(content, await Http.GetByteArrayAsync(result.TheFile.DownloadFileUrl));
        }

        [Fact]
        public async Task FilesAreMovedAndDeletedOnTheLocalFolder()
        {
            Directory.CreateDirectory(Path.Combine(f.Disk, "to"));
            foreach (var name in new[] { "a.txt", "b.txt" })
                File.WriteAllText(Path.Combine(f.Disk, name), name);
            // The listing makes the engine aware of the files just created on disk.
            await ListBatches("/Local");
            // Both files move in one request; the checks below look at the disk for the copy in
            // "to" and for the source being gone.
            var moved = await Grpc.MoveFileAsync(new MoveFileRequest { DestPath = "/Local/to", TheFilePaths = { "/Local/a.txt", "/Local/b.txt" } }, f.Token);
            Assert.True(moved.Success);
            Assert.Equal("a.txt", File.ReadAllText(Path.Combine(f.Disk, "to", "a.txt")));
            Assert.False(File.Exists(Path.Combine(f.Disk, "b.txt")));
            // A destination that is a file is refused with this exact message.
            var notAFolder = await Grpc.MoveFileAsync(new MoveFileRequest { DestPath = "/Local/to/a.txt", TheFilePaths = { "/Local/to/b.txt" } }, f.Token);
            Assert.Equal((false, "Dest folder not found or not a folder"), (notAFolder.Success, notAFolder.ErrorMessage));

            var deleted = await Grpc.DeleteFilesAsync(new MultiFileRequest { Path = { "/Local/to/a.txt", "/Local/to/b.txt" } }, f.Token);
            Assert.True(deleted.Success);
            Assert.Empty(Directory.GetFiles(Path.Combine(f.Disk, "to")));
            // An empty path list reports Success false.
            Assert.False((await Grpc.DeleteFilesAsync(new MultiFileRequest(), f.Token)).Success);
        }

        [Fact]
        public async Task CloudApiSetsNumericVarsOnlyAndPagesTheUploadTasks()
        {
            var token = (await Json(Post("GetToken", "username=ann@example.org&password=pw1"))).GetProperty("token").GetString();
            // This default header applies to the shared client, so it is cleared at the end of the
            // test.
            Http.DefaultRequestHeaders.Authorization = new("Bearer", token);
            // Posts a JSON body with PropertyName and Value to the named CloudAPI action.
            async Task<HttpResponseMessage> Set(string action, string name, object value) =>
                await Http.PostAsJsonAsync("api/CloudAPI/" + action, new { PropertyName = name, Value = value });
            Assert.Equal(HttpStatusCode.OK, (await Set("SetVars", "MaxTransferTasks", 1)).StatusCode);
            Assert.Equal(1, (await Http.GetFromJsonAsync<JsonElement>("api/CloudAPI/GetVars?PropertyName=MaxTransferTasks")).GetProperty("value").GetInt64());
            // A string value for ProductName is refused with 500 and "Invalid parameter", while
            // the numeric MaxTransferTasks above is accepted.
            var refused = await Set("SetVars", "ProductName", "x");
            Assert.Equal((HttpStatusCode.InternalServerError, "Invalid parameter"), (refused.StatusCode, await refused.Content.ReadAsStringAsync()));

            Directory.CreateDirectory(Path.Combine(f.Dir, "cloud"));
            var api = await Vars.APIList.CreateCloudAPI<Tests.Engine.FolderCloud>();
            await api.Login(Path.Combine(f.Dir, "cloud"), "u1");
            // Set before the files are written; the paging checks below still find all three
            // uploads in the task list.
            api.UploadGate = new TaskCompletionSource();
            // The engine names the cloud's folder after the cloud and the user: TestCloud and u1.
            var folder = await Vars.APIList.Root.FindFileByPath("/TestCloud-u1");
            foreach (var name in new[] { "a", "b", "c" })
            {
                var file = await folder.CreateFile(name, true, -1);
                file.WriteFile(new byte[] { 1 }, 0, 1, -1);
                file.CloseFile();
            }
            // Three tasks with PageSize 2 and PageNum 1 return totalCount 3 and a page holding
            // only c. That means pages count from 0, so page 1 starts at the third task.
            var page = await Http.GetFromJsonAsync<JsonElement>("api/CloudAPI/GetUploadTasks?PageNum=1&PageSize=2");
            Assert.Equal(3, page.GetProperty("totalCount").GetInt32());
            Assert.Equal("/TestCloud-u1/c", page.GetProperty("uploadTasks").EnumerateArray().Single().GetProperty("fullPathDisplayName").GetString());
            // Without paging parameters, all three tasks come back.
            Assert.Equal(3, (await Http.GetFromJsonAsync<JsonElement>("api/CloudAPI/GetUploadTasks")).GetProperty("uploadTasks").GetArrayLength());

            const string cloud = "api/CloudAPI/{0}?CloudName=TestCloud&UserName=u1";
            // The cloud-specific setter takes the cloud and user in the query; the fractional 2.5
            // reaches the api's httpDownloadParameters unchanged.
            Assert.Equal(HttpStatusCode.OK, (await Set("SetCloudDownloadVars?CloudName=TestCloud&UserName=u1", "ReadTimeoutInSeconds", 2.5)).StatusCode);
            Assert.Equal(2.5, api.httpDownloadParameters.ReadTimeoutInSeconds);
            Assert.Equal(60, (await Http.GetFromJsonAsync<JsonElement>(string.Format(cloud, "GetSpaceInfo"))).GetProperty("freeSpace").GetInt64());
            // Pending uploads are cancelled before the cloud is logged out.
            Vars.APIList.UploadTaskList.CancelAllTasks();
            Assert.True(await Http.GetFromJsonAsync<bool>(string.Format(cloud, "Logout")));
            // A second Logout finds no cloud api and answers 500 with "Can't find cloudapi".
            var gone = await Http.GetAsync(string.Format(cloud, "Logout"));
            Assert.Equal((HttpStatusCode.InternalServerError, "Can't find cloudapi"), (gone.StatusCode, await gone.Content.ReadAsStringAsync()));
            Http.DefaultRequestHeaders.Authorization = null;
        }

        /// <summary>
        /// A browser's local storage, as Blazored.LocalStorage reaches it.
        /// </summary>
        class BrowserStorage : Microsoft.JSInterop.IJSRuntime
        {
            /// <summary>
            /// Plays the role of one browser's localStorage; two instances behave as two separate
            /// browsers.
            /// </summary>
            readonly Dictionary<string, string> items = new();

            public ValueTask<T> InvokeAsync<T>(string identifier, object[] args) => InvokeAsync<T>(identifier, default, args);

            /// <summary>
            /// getItem returns the stored string or null, and setItem stores args[1]. Every other
            /// identifier removes the key; all of them read the key from args[0].
            /// </summary>
            public ValueTask<T> InvokeAsync<T>(string identifier, CancellationToken token, object[] args)
            {
                var key = (string)args[0];
                if (identifier == "localStorage.getItem")
                    return new((T)(object)items.GetValueOrDefault(key));
                if (identifier == "localStorage.setItem")
                    items[key] = (string)args[1];
                else
                    items.Remove(key);
                return new(default(T));
            }

            /// <summary>
            /// Each call builds a new provider over this storage, like a page reload, so only what
            /// was saved to storage carries over.
            /// </summary>
            public CloudDriveService.Areas.Identity.CloudFSAuthenticationStateProvider Page() => new(new ServiceCollection()
                .AddSingleton<Microsoft.JSInterop.IJSRuntime>(this).AddBlazoredLocalStorage().BuildServiceProvider().GetRequiredService<Blazored.LocalStorage.ILocalStorageService>());
        }

        [Fact]
        public async Task PageSignInsLastThroughAReloadUntilRemovedAndAllEndTogether()
        {
            var (a, b) = (new BrowserStorage(), new BrowserStorage());
            // Reads the user through a freshly built page, so the answer depends only on what the
            // browser's storage holds.
            async Task<string> User(BrowserStorage browser) => (await browser.Page().GetAuthenticationStateAsync()).User.Identity.Name;
            var pageA = a.Page();
            await pageA.AddUserAuthentication("ann@example.org");
            Assert.Equal("ann@example.org", (await pageA.GetAuthenticationStateAsync()).User.Identity.Name);
            Assert.Equal("ann@example.org", await User(a));
            // A sign-in in browser a is not seen by browser b.
            Assert.Null(await User(b));

            var pageB = b.Page();
            await pageB.AddUserAuthentication("ann@example.org");
            // Removing the sign-in on page A leaves B's sign-in in place.
            await pageA.RemoveUserAuthentication();
            Assert.Null(await User(a));
            Assert.Equal("ann@example.org", await User(b));

            await pageA.AddUserAuthentication("ann@example.org");
            bool told = false;
            pageB.AuthenticationStateChanged += _ => told = true;
            // Removing all sign-ins from page A also clears browser B and raises B's
            // AuthenticationStateChanged.
            await pageA.RemoveAllUserAuthentication(true);
            Assert.True(told);
            Assert.Null(await User(a));
            Assert.Null(await User(b));
        }
    }
}
