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
    /// The WoCloud client through the engine's tree, against its stand-in started in-process.
    /// </summary>
    public class WocloudTests : EngineTest
    {
        WebApplication server;
        string Account => Path.Combine(Dir, "standin", "wocloud", "1");

        public override async Task InitializeAsync()
        {
            server = StandIns.Build(new[] { "--urls", "http://127.0.0.1:0", "--DataFolder", Path.Combine(Dir, "standin") });
            await server.StartAsync();
            // The trailing slash lets relative paths such as "wocloud/register" be appended
            // directly.
            Vars.CloudServerURLs[nameof(CloudWocloud)] = server.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First() + "/";
            await base.InitializeAsync();
            using var http = new HttpClient();
            var registered = await http.PostAsJsonAsync(Vars.CloudServerURLs[nameof(CloudWocloud)] + "wocloud/register", new { data = new { login = "ann", password = "pw" } });
            Assert.True(registered.IsSuccessStatusCode);
        }

        public override async Task DisposeAsync()
        {
            await server.DisposeAsync();
            await base.DisposeAsync();
        }

        /// <summary>
        /// Finished tasks stay in the list, so the awaited count builds up over the test: 2 after
        /// the first two uploads, 3 after the overwrite.
        /// </summary>
        Task Uploaded(int count) => Until(() => List.UploadTaskList.GetTasks("").Count(x => x.Value.Status == TransferStatus.Finish) == count);

        [Fact]
        public async Task LogsInUploadsInChunksReadsRenamesMovesDeletesAndComesBack()
        {
            // The failed login must not mount a root, and the next line checks that.
            Assert.False(await (await List.CreateCloudAPI<CloudWocloud>()).Login("ann", "wrong"));
            Assert.Null(await Root.FindFileByPath("/沃家云盘-ann"));
            Assert.True(await (await List.CreateCloudAPI<CloudWocloud>()).Login("ann", "pw"));
            var root = await Root.FindFileByPath("/沃家云盘-ann");
            // A fresh account has its whole 10 GiB free.
            Assert.Equal(10L << 30, (await root.GetSpaceInfo()).free_size);

            var music = await root.CreateFolder("music");
            Assert.True(Directory.Exists(Path.Combine(Account, "music")));
            var data = Enumerable.Range(0, 1500000).Select(i => (byte)(i % 251)).ToArray();
            await WriteFile("/沃家云盘-ann/music", "song.bin", data);
            await WriteFile("/沃家云盘-ann", "note.txt", new byte[] { 1 });
            await Uploaded(2);
            // Writing note.txt again replaces its content, which adds a third finished upload
            // task.
            await WriteFile("/沃家云盘-ann", "note.txt", new byte[] { 2, 2 });
            await Uploaded(3);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(Account, "music", "song.bin")));
            Assert.Equal(new byte[] { 2, 2 }, File.ReadAllBytes(Path.Combine(Account, "note.txt")));
            var space = await root.GetSpaceInfo();
            // Used space is 1500000 + 2 = 1500002 bytes, so the first one-byte note.txt no longer
            // counts after the overwrite.
            Assert.Equal((data.Length + 2L, (10L << 30) - data.Length - 2), (space.used_size, space.free_size));

            await Restart();
            root = await Root.FindFileByPath("/沃家云盘-ann");
            Assert.Equal(new[] { "music", "note.txt" }, (await root.GetSubFiles(default, true)).Select(x => x.DisplayName).Order());
            (await List.FindCloudAPI("沃家云盘", "ann")).httpDownloadParameters.ThreadReadLengthInKB = 64;
            music = await Root.FindFileByPath("/沃家云盘-ann/music");
            var song = await Root.FindFileByPath("/沃家云盘-ann/music/song.bin");
            Assert.Equal(data.Length, song.Size);
            Assert.Equal(data, await ReadAll(song));

            Assert.True(await song.Rename("s.bin"));
            Assert.True(await song.MoveTo(root, false));
            Assert.True(File.Exists(Path.Combine(Account, "s.bin")));
            Assert.True(await (await Root.FindFileByPath("/沃家云盘-ann/note.txt")).MoveTo(music, false));
            Assert.True(await music.Rename("songs"));
            Assert.True(File.Exists(Path.Combine(Account, "songs", "note.txt")));
            Assert.Equal(new byte[] { 2, 2 }, await ReadAll(await Root.FindFileByPath("/沃家云盘-ann/songs/note.txt")));
            // The song now sits at the root as s.bin and music has become "songs", so deleting
            // both empties the account.
            Assert.True(await root.DeleteFiles(new List<FileTreeItem> { song, music }, true));
            Assert.Empty(Directory.GetFileSystemEntries(Account));
            Assert.Empty(await root.GetSubFiles(default, true));
        }
    }
}
