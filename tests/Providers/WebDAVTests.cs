/*
 * Serves a temp folder over WebDAV with rclone on a free loopback port, with user "u" and password
 * "p", and waits until that port accepts connections before the base engine setup runs. The test
 * first checks that a wrong password is refused and that the account is named after the host. It
 * then lists, creates, uploads, renames, moves and deletes through the tree, checking each step
 * against the served folder. After a restart it reads a range and the whole file from a fresh
 * account object, then removes the account.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Tests.Engine;
using Xunit;
using Zenbevan.CloudAPI;

namespace Tests.Providers
{
    /// <summary>
    /// The WebDAV cloud against a real server: rclone serving a temp folder on 127.0.0.1.
    /// </summary>
    public class WebDAVTests : EngineTest
    {
        string DavDir => Path.Combine(Dir, "dav");
        Process rclone;
        string host;

        public override async Task InitializeAsync()
        {
            Directory.CreateDirectory(Path.Combine(DavDir, "sub"));
            File.WriteAllText(Path.Combine(DavDir, "a b.txt"), "hello");
            // Binding port 0 yields a free port number, and the listener is stopped again so that
            // rclone can bind the same port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            host = $"http://127.0.0.1:{port}";
            rclone = Process.Start(new ProcessStartInfo("rclone", new[] { "serve", "webdav", DavDir, "--addr", $"127.0.0.1:{port}", "--user", "u", "--pass", "p" }));
            // Polls up to 100 times at 100 ms, about 10 seconds in all; after the last failed try
            // the loop ends and setup goes on anyway.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using var client = new TcpClient();
                    await client.ConnectAsync(IPAddress.Loopback, port);
                    break;
                }
                catch (SocketException)
                {
                    await Task.Delay(100);
                }
            }
            await base.InitializeAsync();
        }

        public override async Task DisposeAsync()
        {
            rclone.Kill();
            // Waiting for exit lets the rclone process end fully before the base cleanup runs.
            await rclone.WaitForExitAsync();
            await base.DisposeAsync();
        }

        [Fact]
        public async Task LoginListUploadReadRenameMoveDeleteAndComeBack()
        {
            var refused = await List.CreateCloudAPI<CloudWebDAV>();
            Assert.False(await refused.Login(host, "u", "wrong"));
            Assert.False(refused.IsLogin);
            var api = await List.CreateCloudAPI<CloudWebDAV>();
            Assert.True(await api.Login(host.Substring("http://".Length), "u", "p"));
            var rootPath = "/" + api.Name + "-u";
            Assert.Equal(rootPath, "/WebDAV-" + host.Substring("http://".Length).Replace(':', '_') + "-u");
            var root = await Root.FindFileByPath(rootPath);
            Assert.Same(api.RootDirectory, root);

            var listed = await root.GetSubFiles();
            // Sorting makes the check independent of the order the server lists entries in.
            Assert.Equal(new[] { "a b.txt", "sub" }, listed.Select(x => x.DisplayName).Order());
            // "hello" is 5 bytes.
            Assert.Equal(5, listed.Single(x => x.DisplayName == "a b.txt").Size);
            Assert.True(listed.Single(x => x.DisplayName == "sub").IsDirectory);

            var made = await root.CreateFolder("new folder");
            Assert.True(Directory.Exists(Path.Combine(DavDir, "new folder")));
            var data = Enumerable.Range(0, 10000).Select(i => (byte)(i % 251)).ToArray();
            var file = await WriteFile(rootPath + "/new folder", "up load.bin", data);
            // The upload counts as done once the new file has been given an Id.
            await Until(() => ((CloudFile)file).Id != null);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(DavDir, "new folder", "up load.bin")));
            Assert.Equal(data, await ReadAll(file));

            Assert.True(await file.Rename("r.bin"));
            Assert.True(await file.MoveTo(root, true));
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(DavDir, "r.bin")));
            Assert.True(await made.Rename("made"));
            Assert.True(await made.MoveTo(await root.FindSubFileByName("sub"), true));
            Assert.True(Directory.Exists(Path.Combine(DavDir, "sub", "made")));
            // Deleting sub also removes "made", which was moved into it, so r.bin is the only
            // entry left in the folder.
            Assert.True(await root.DeleteFiles(new List<FileTreeItem> { await root.FindSubFileByName("sub"), await root.FindSubFileByName("a b.txt") }, true));
            Assert.Equal(new[] { "r.bin" }, Directory.GetFileSystemEntries(DavDir).Select(Path.GetFileName));

            var space = await root.GetSpaceInfo();
            // The sizes come from the host's disk, so only their consistency is checked.
            Assert.Equal(space.total_size, space.used_size + space.free_size);

            await Restart();
            var again = await List.FindCloudAPI(api.Name, "u");
            Assert.NotSame(api, again);
            // With 4 KB slices, the 100 bytes at offset 5000 lie within the second slice
            // (4096..8191).
            again.httpDownloadParameters.ThreadReadLengthInKB = 4;
            var back = await Root.FindFileByPath(rootPath + "/r.bin");
            var part = new byte[100];
            Assert.Equal(100, await back.ReadFileAsync(part, 5000, 100, -1));
            Assert.Equal(data[5000..5100], part);
            Assert.Equal(data, await ReadAll(back));
            // Removing the account also unmounts its root from the tree.
            Assert.True(await List.RemoveCloudAPI(api.Name, "u"));
            Assert.Null(await Root.FindFileByPath(rootPath));
        }
    }
}
