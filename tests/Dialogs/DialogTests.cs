/*
 * Exercises the data and pages behind the top menu's dialogs. The share, mount and settings tests
 * write through one manager and read back through a fresh one, or after Restart, to see what was
 * stored; the page tests render with bUnit and read the markup. The update test serves an update
 * folder from a StandIns server on a free port and points CloudFSUpdateClient's static URLs at it.
 * The upload tests give a FolderCloud an UploadGate that is never completed, then list, filter,
 * pause and cancel the queued tasks.
 */
using Bunit;
using CloudDriveService;
using CloudDriveService.Pages;
using CloudDriveService.ServerData;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using StandInServers;
using Tests.Engine;
using Xunit;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;
using SharedInfo = SharedRazorComponents.Data.SharedInfo;

namespace Tests.Dialogs
{
    /// <summary>
    /// What the top menu's dialogs run on: shares and the share view, mount points, settings,
    /// the update check and the upload manager.
    /// </summary>
    public class DialogTests : EngineTest
    {
        [Fact]
        public async Task SharesAreKeptByCodeAndTheShareViewShowsOnlyAKnownCode()
        {
            await WriteFile("/Local", "a.txt", new byte[] { 1 });
            var shares = new ShareInfoManager();
            shares.AddShare(new SharedInfo() { Code = "c1", OriginalPaths = new() { "/Local/a.txt" } });
            shares.AddShare(new SharedInfo() { Code = "c2", OriginalPaths = new() { "/Local" } });
            // Adding c1 again replaces the first entry: the fresh manager below sees c1 once, with
            // both paths, listed after c2.
            shares.AddShare(new SharedInfo() { Code = "c1", OriginalPaths = new() { "/Local/a.txt", "/Local/gone.txt" } });
            // A new ShareInfoManager sees these shares, and a delete made through it shows in the
            // first manager, so both read the same store.
            var kept = new ShareInfoManager();
            Assert.Equal(new[] { "c2", "c1" }, kept.GetAllShares().Select(x => x.Code));
            Assert.Equal(2, kept.FindByCode("c1").OriginalPaths.Count);
            Assert.Null(kept.FindByCode("nope"));
            kept.DeleteShare("c2");
            Assert.Single(shares.GetAllShares());

            using var ctx = new BunitContext();
            ctx.Services.AddLocalization();
            string View(string code)
            {
                // ShareView takes the code from the query string, so each render follows a
                // navigation.
                ctx.Services.GetRequiredService<NavigationManager>().NavigateTo("/shareview?code=" + code);
                return ctx.Render<ShareView>().Markup;
            }
            Assert.Contains("a.txt", View("c1"));
            // A shared path that no longer exists is left out of the view.
            Assert.DoesNotContain("gone.txt", View("c1"));
            // c2 was deleted above, so its view shows the empty message.
            Assert.Contains("Nothing is shared", View("c2"));
        }

        [Fact]
        public async Task MountPointsAreKeptWhileTheMountFailsWithItsReason()
        {
            var mounts = new MountData();
            var info = new SharedRazorComponents.Data.MountInfo() { Name = "m", MountPoint = Path.Combine(Dir, "m"), RootPath = "/Local" };
            // The add returns false and sets MountFailedReason, yet the entry is kept:
            // GetMountInfos below holds exactly one.
            Assert.False(await mounts.AddMountInfo(info));
            Assert.False(string.IsNullOrEmpty(info.MountFailedReason));
            // A second entry for the same mount point is refused and not kept.
            Assert.False(await mounts.AddMountInfo(new SharedRazorComponents.Data.MountInfo() { MountPoint = info.MountPoint }));
            var (key, kept) = mounts.GetMountInfos().Single();
            kept.ReadOnly = true;
            Assert.True(await mounts.UpdateMountInfo(key, kept, false));

            // After Start, a new MountData reads the entry back with the ReadOnly change and the
            // root path, and not mounted.
            CloudDriveManager.Start();
            kept = new MountData().GetMountInfos()[key];
            Assert.True(kept.ReadOnly);
            Assert.Equal("/Local", kept.RootPath);
            Assert.False(kept.IsMounted);
            Assert.True(mounts.RemoveMountInfo(kept));
            // The removal, too, holds after Start.
            CloudDriveManager.Start();
            Assert.Empty(mounts.GetMountInfos());
        }

        [Fact]
        public async Task MountDialogsListTheKeptMountPointsWhenOpened()
        {
            var mounts = new MountData();
            await mounts.AddMountInfo(new SharedRazorComponents.Data.MountInfo() { Name = "m", MountPoint = Path.Combine(Dir, "m"), RootPath = "/Local" });
            var local = await new SelectableItem(Root, Root, null).FindFileByPath("/Local");
            using var ctx = new BunitContext();
            ctx.Services.AddLocalization();
            Assert.Contains(Path.Combine(Dir, "m"), ctx.Render<MountManager>(p => p.Add(x => x.MountDataManager, mounts)).Markup);
            Assert.Contains(Path.Combine(Dir, "m"), ctx.Render<AddMountPoint>(p => p.Add(x => x.MountDataManager, mounts).Add(x => x.CurrentDir, local)).Markup);
        }

        [Fact]
        public async Task SettingsChangedThroughServerDataAreKeptAcrossARestart()
        {
            var settings = new ServerSystemData();
            settings.MaxTransferTasks = 7;
            settings.UpdateChannel = "Beta";
            settings.Cloud115ThreadReadLengthInKB = 512;
            // A new ServerSystemData reads the values back after Restart, so the setters must
            // store them.
            await Restart();
            settings = new ServerSystemData();
            Assert.Equal(7, settings.MaxTransferTasks);
            Assert.Equal("Beta", settings.UpdateChannel);
            Assert.Equal(512, settings.Cloud115ThreadReadLengthInKB);
        }

        [Fact]
        public async Task UpdateCheckFindsANewerVersionOnlyAndReportsAnUnreachableServer()
        {
            var standins = Path.Combine(Dir, "standin");
            var release = Path.Combine(standins, "updates", "CloudDriveService", "Linux", "Release");
            Directory.CreateDirectory(Path.Combine(release, "1.0.1"));
            File.WriteAllText(Path.Combine(release, "1.0.1", "readme.txt"), "notes");
            File.WriteAllText(Path.Combine(release, "1.0.1", "new.bin"), "payload");
            File.WriteAllText(Path.Combine(release, "1.0.1", "setup.exe"), "exe");
            // Port 0 lets the OS choose a free port; the real address is read from the server's
            // address feature below.
            var server = StandIns.Build(new[] { "--urls", "http://127.0.0.1:0", "--DataFolder", standins });
            // An HTML page, used at the end as an update address whose answer is not a version
            // list.
            server.MapGet("/page/{**path}", () => Results.Content("<html></html>", "text/html"));
            await server.StartAsync();
            var url = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First();
            CloudFSUpdateClient.BaseURL = url + "/api/Versions/";
            CloudFSUpdateClient.DownloadServers = new[] { url + "/updates" };
            // Each client reports the given version as the current one and downloads into
            // UpdateFiles.
            CloudFSUpdateClient Client(string version) => new("CloudDriveService", "Linux", UpdateChannel.Release, "test", new Version(version), Path.Combine(Dir, "UpdateFiles"), 1000);

            await Client("1.0.0").GetVersionList();
            // Listing the versions already downloads setup.exe into UpdateFiles.
            Assert.Equal("exe", File.ReadAllText(Path.Combine(Dir, "UpdateFiles", "setup.exe")));
            var found = await Client("1.0.0").GetUpdate();
            // From 1.0.0, folder 1.0.1 is newer: its readme.txt becomes the description and
            // new.bin is downloaded.
            Assert.True(found.UpdateSuccess && found.HasUpdate && !found.ForceUpdate);
            Assert.Equal(new Version("1.0.1"), found.NewVersion);
            Assert.Equal("notes", found.Description);
            Assert.Equal("payload", File.ReadAllText(Path.Combine(Dir, "UpdateFiles", "new.bin")));
            // At 1.0.1 the check succeeds but finds nothing newer.
            var none = await Client("1.0.1").GetUpdate();
            Assert.True(none.UpdateSuccess);
            Assert.False(none.HasUpdate);
            // The service's updater (appsettings.json) installs each update; the next one with a same-named file must bring its own.
            var service = new ConfigurationBuilder().AddJsonFile(Path.Combine(AppContext.BaseDirectory, "..", "..", "..", "..", "002_CloudDriveService", "src", "appsettings.json")).Build();
            var exec = Directory.CreateDirectory(Path.Combine(Dir, "exec")).FullName;
            Task Install() => SystemCommands.ExecuteAsync(service["UpdateCommand"], service["UpdateParameters"].Replace("$UPDATEFILEDIR", Path.Combine(Dir, "UpdateFiles")).Replace("$EXECDIR", exec));
            await Install();
            Directory.CreateDirectory(Path.Combine(release, "1.0.2"));
            File.WriteAllText(Path.Combine(release, "1.0.2", "new.bin"), "payload 2");
            Assert.True((await Client("1.0.1").GetUpdate()).HasUpdate);
            await Install();
            // After the second install, the executable folder holds the new.bin from 1.0.2.
            Assert.Equal("payload 2", File.ReadAllText(Path.Combine(exec, "new.bin")));
            Directory.CreateDirectory(Path.Combine(release, "1.02"));
            // A version folder named 1.02 beside the others makes the check fail rather than pick
            // it.
            Assert.False((await Client("1.0.1").GetUpdate()).UpdateSuccess);
            CloudFSUpdateClient.BaseURL = url + "/page/";
            Assert.False((await Client("1.0.0").GetUpdate()).UpdateSuccess);

            await server.DisposeAsync();
            // With the server gone, the update check fails and the version list is null.
            Assert.False((await Client("1.0.0").GetUpdate()).UpdateSuccess);
            Assert.Null(await Client("1.0.0").GetVersionList());
        }

        [Fact]
        public async Task UploadManagerPagesFiltersPausesAndCancels()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "cloud"));
            var api = await List.CreateCloudAPI<FolderCloud>();
            await api.Login(Path.Combine(Dir, "cloud"), "u1");
            // The gate is never completed here, so the five writes stay as upload tasks.
            api.UploadGate = new TaskCompletionSource();
            foreach (var name in new[] { "a1", "a2", "a3", "b1", "b2" })
                await WriteFile("/TestCloud-u1", name, new byte[] { 1, 2 });
            var manager = new CloudDriveFileUploadManager();

            // Of 5 tasks, 3 match a; the requested page holds only a3, the last of them.
            var (total, filtered, page) = manager.GetUploadTasks(2, 1, "a");
            Assert.Equal((5, 3), (total, filtered));
            Assert.Equal("/TestCloud-u1/a3", page.Single().FullPathName);
            Assert.Equal(2, manager.GetUploadTasks("b").Count);
            manager.PauseAllTasks();
            Assert.All(manager.GetUploadTasks(""), t => Assert.Equal("Pause", t.Status));
            // Cancelled tasks count as finished, so clearing them leaves none.
            manager.CancelAllTasks();
            manager.ClearFinishedTasks();
            Assert.Equal(0, manager.Count);
        }

        [Fact]
        public async Task UploadListFiltersAsTypedAndShowsARefreshFromAnotherThread()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "cloud"));
            var api = await List.CreateCloudAPI<FolderCloud>();
            await api.Login(Path.Combine(Dir, "cloud"), "u1");
            api.UploadGate = new TaskCompletionSource();
            foreach (var name in new[] { "a1", "b1", "b2" })
                await WriteFile("/TestCloud-u1", name, new byte[] { 1 });
            using var ctx = new BunitContext();
            ctx.Services.AddLocalization();
            // With no manager the first load fails, and the page still renders.
            Assert.Empty(ctx.Render<UploadStatus>().FindAll("tbody tr"));

            var cut = ctx.Render<UploadStatus>(p => p.Add(x => x.UploadManager, new CloudDriveFileUploadManager()));
            // Typing b filters the table at once to b1 and b2.
            cut.Find("input[placeholder=Filter]").Input("b");
            Assert.Equal(2, cut.FindAll("tbody tr").Count);
            await WriteFile("/TestCloud-u1", "b3", new byte[] { 1 });
            // Refresh is called off the renderer's thread, and the new b3 task still shows in the
            // table.
            await Task.Run(() => cut.Instance.Refresh());
            Assert.Equal(3, cut.FindAll("tbody tr").Count);
            // A new manager sees the same tasks, so this cancels the gated uploads before the test
            // ends.
            new CloudDriveFileUploadManager().CancelAllTasks();
        }
    }
}
