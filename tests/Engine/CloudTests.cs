/*
 * Tests the cloud side of the engine through FolderCloud, a provider whose storage is the "cloud"
 * folder under the test directory, so every upload, rename, move and delete can be checked on
 * disk. Login creates the provider through the engine and logs in, after which its root shows at
 * /TestCloud-u1. Writes to cloud files go into the upload queue and finish in the background, so
 * tests poll task statuses with Until and CountOf. The tests also cover restoring and removing the
 * login across restarts, search, offline URLs, queue limits and pausing, and uploads that keep
 * failing.
 */
using Xunit;
using Zenbevan.CloudAPI;
using Zenbevan.CloudAPI.Data;

namespace Tests.Engine
{
    /// <summary>
    /// The cloud side and the upload queue, through a test provider over a disk folder.
    /// </summary>
    public class CloudTests : EngineTest
    {
        string CloudDir => Path.Combine(Dir, "cloud");
        UploadTaskList Queue => List.UploadTaskList;

        /// <summary>
        /// The cloud folder must exist before login, because listing the root enumerates it. The
        /// root path is checked as absent first, so its presence afterwards is caused by this
        /// login.
        /// </summary>
        async Task<FolderCloud> Login()
        {
            Directory.CreateDirectory(CloudDir);
            var api = await List.CreateCloudAPI<FolderCloud>();
            Assert.Null(await Root.FindFileByPath("/TestCloud-u1"));
            await api.Login(CloudDir, "u1");
            return api;
        }

        /// <summary>
        /// Counts queued tasks in one status; the empty filter matches every task.
        /// </summary>
        int CountOf(TransferStatus status) => Queue.GetTasks("").Count(x => x.Value.Status == status);

        [Fact]
        public async Task CloudJoinsWritesUploadsReadsAndComesBack()
        {
            var api = await Login();
            Assert.Same(api, await List.FindCloudAPI("TestCloud", "u1"));
            var root = await Root.FindFileByPath("/TestCloud-u1");
            Assert.Same(api.RootDirectory, root);
            Assert.Equal("/TestCloud-u1", CloudAPI.GetCloudAPIInfo(api).RootFolderPath);
            // 60 is the fixed free size from FolderCloud.GetSpaceInfo (100 total, 40 used).
            Assert.Equal(60, (await root.GetSpaceInfo()).free_size);

            var folder = await root.CreateFolder("music");
            Assert.True(Directory.Exists(Path.Combine(CloudDir, "music")));
            // With 4 KB reads, the 10000-byte file below is read in three pieces rather than one.
            api.httpDownloadParameters.ThreadReadLengthInKB = 4;
            // 251 is prime, so the pattern does not line up with 4 KB piece boundaries. A piece
            // put at the wrong offset would therefore not compare equal.
            var data = Enumerable.Range(0, 10000).Select(i => (byte)(i % 251)).ToArray();
            var file = await WriteFile("/TestCloud-u1/music", "song.bin", data);
            // The file is read back straight after writing, before the upload is waited for.
            Assert.Equal(data, await ReadAll(file));
            await Until(() => CountOf(TransferStatus.Finish) == 1);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(CloudDir, "music", "song.bin")));
            Assert.Equal(data.Length, Queue.GetTasks("").Single().Value.TransferedBytes);
            // Once the upload is finished, its staged copy in the temp folder is gone.
            Assert.Empty(Directory.GetFiles(Path.Combine(Dir, "work", "Temp")));

            // Listing the folder again returns the same file object, not a new one.
            Assert.Same(file, (await folder.GetSubFiles(default, true)).Single());
            Assert.Equal(data, await ReadAll(file));
            // ReadAll disposes its stream, so no file is left open in the engine.
            Assert.Equal(0, CloudFSStatusService.GetOpenFileCount());

            // A 3-byte write in place at offset 5000 makes a second upload. The local array is
            // patched the same way so the two can be compared.
            file.OpenFile(FileMode.Open, FileAccess.ReadWrite, -1);
            Assert.Equal(1, CloudFSStatusService.GetOpenFileCount());
            Assert.Equal(3, file.WriteFile(new byte[] { 9, 9, 9 }, 5000, 3, -1));
            file.CloseFile();
            data[5000] = data[5001] = data[5002] = 9;
            await Until(() => CountOf(TransferStatus.Finish) == 2);
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(CloudDir, "music", "song.bin")));
            Assert.True(await file.Rename("s.bin"));
            Assert.True(await file.MoveTo(root, true));
            Assert.True(File.Exists(Path.Combine(CloudDir, "s.bin")));
            var local = await WriteFile("/Local", "from-disk.txt", new byte[] { 7, 7 });
            // Moving a local file into a cloud folder removes it from the disk folder and queues a
            // third upload.
            Assert.True(await local.MoveTo(folder, true));
            Assert.False(File.Exists(Path.Combine(Disk, "from-disk.txt")));
            await Until(() => CountOf(TransferStatus.Finish) == 3);
            Assert.True(File.Exists(Path.Combine(CloudDir, "music", "from-disk.txt")));

            // The new engine restores the provider from its saved login data as a new instance,
            // and the renamed file is still readable.
            await Restart();
            var again = await List.FindCloudAPI("TestCloud", "u1");
            Assert.NotSame(api, again);
            Assert.Equal(data, await ReadAll(await Root.FindFileByPath("/TestCloud-u1/s.bin")));
            Assert.True(await List.RemoveCloudAPI("TestCloud", "u1"));
            Assert.Null(await Root.FindFileByPath("/TestCloud-u1"));
            // After removal, a further restart must not bring the provider back.
            await Restart();
            Assert.Null(await List.FindCloudAPI("TestCloud", "u1"));
        }

        [Fact]
        public async Task SearchHitsShowWhereTheyAreAndOfflineUrlsGoToTheCloud()
        {
            var api = await Login();
            Directory.CreateDirectory(Path.Combine(CloudDir, "sub"));
            // Written straight into the cloud folder, so only the provider's Search can find it.
            File.WriteAllText(Path.Combine(CloudDir, "sub", "x-song.txt"), "la");
            var root = (CloudDirectory)api.RootDirectory;
            var hit = (await root.GetSearchResult("song", default, false)).Single();
            Assert.True(hit.IsSearchResult);
            // The hit carries its real location in the tree, built from the folder path that
            // Search returns.
            Assert.Equal("/TestCloud-u1/sub/x-song.txt", await hit.GetOriginalPath(default));
            Assert.Equal("la", System.Text.Encoding.UTF8.GetString(await ReadAll(hit)));
            File.WriteAllText(Path.Combine(CloudDir, "song2.txt"), "");
            // After song2.txt appears, a search with false as the last argument still gives one
            // hit, while true finds both.
            Assert.Single(await root.GetSearchResult("song", default, false));
            Assert.Equal(2, (await root.GetSearchResult("song", default, true)).Count);

            // The string form is split into lines, and blank lines and surrounding spaces are
            // dropped, leaving exactly two URLs.
            var added = await root.AddOfflineFilesToMe("http://a.example/1\r\n\r\n  http://a.example/2 ");
            Assert.True(added.Success);
            Assert.Equal(new[] { "http://a.example/1", "http://a.example/2" }, api.OfflineUrls);
            // FolderCloud reports failure when a URL is "bad", and the engine throws with the
            // provider's ErrMsg.
            var refused = await Assert.ThrowsAsync<Exception>(() => root.AddOfflineFilesToMe(new List<string> { "bad" }));
            Assert.Equal("bad url", refused.Message);
            // Each offline request, including the refused one, is recorded as a system task named
            // after the destination.
            Assert.Equal(2, List.SystemTasks.GetAllTasks().Count(x => x.Title == "Offline download to /TestCloud-u1"));
        }

        [Fact]
        public async Task QueueKeepsItsLimitPausesResumesCancelsAndClears()
        {
            var api = await Login();
            // The gate holds every upload until SetResult. RunContinuationsAsynchronously keeps
            // the waiting uploads from running inline on the test's thread when it opens.
            api.UploadGate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            // With a limit of 2 and three files, two uploads transfer and one waits in the queue.
            Vars.MaxTransferTasks = 2;
            foreach (var name in new[] { "a.bin", "b.bin", "c.bin" })
                await WriteFile("/TestCloud-u1", name, new byte[] { 1, 2, 3 });
            await Until(() => CountOf(TransferStatus.Transfer) == 2);
            Assert.Equal(1, CountOf(TransferStatus.InQueue));
            // All three unfinished tasks, queued or transferring, count as critical.
            Assert.Equal(3, Queue.CriticalTaskCount);
            // Page 1 with a page size of 2 holds only the third task, c.bin, which shows pages
            // count from zero.
            var (total, filtered, page) = Queue.GetTasks(1, 2, "");
            Assert.Equal((3, 3), (total, filtered));
            Assert.Equal("/TestCloud-u1/c.bin", page.Single().Value.sourceFile.FullPathDisplayName);
            // The filter matches "b.bin" regardless of case.
            Assert.Single(Queue.GetTasks("B.BIN"));

            Queue.PauseAllTasks();
            Assert.Equal(3, CountOf(TransferStatus.Pause));
            Queue.ResumeAllTasks();
            // After resuming, the limit holds again: two uploads are inside FolderCloud and one is
            // queued.
            await Until(() => api.Running == 2 && CountOf(TransferStatus.InQueue) == 1);

            var c = await Root.FindFileByPath("/TestCloud-u1/c.bin");
            // Deleting a file whose upload has not started cancels its task.
            Assert.True(await c.Delete());
            Assert.Equal(1, CountOf(TransferStatus.Cancel));
            api.UploadGate.SetResult();
            await Until(() => CountOf(TransferStatus.Finish) == 2);
            // The peak count in FolderCloud shows the limit of 2 was never exceeded.
            Assert.Equal(2, api.MaxRunning);
            Assert.Equal(new[] { "a.bin", "b.bin" }, Directory.GetFiles(CloudDir).Select(Path.GetFileName).Order());
            Queue.ClearFinishedTasks();
            // The count reaches 0, so the cancelled task is cleared along with the two finished
            // ones.
            Assert.Equal(0, Queue.Count);

            api.UploadGate = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            await WriteFile("/TestCloud-u1", "d.bin", new byte[] { 4 });
            await Until(() => CountOf(TransferStatus.Transfer) == 1);
            // Cancelling a running upload removes the file from the tree and its staged copy from
            // the temp folder.
            Queue.CancelAllTasks();
            Assert.Equal(1, CountOf(TransferStatus.Cancel));
            Assert.Equal(0, Queue.CriticalTaskCount);
            Assert.Null(await Root.FindFileByPath("/TestCloud-u1/d.bin"));
            Assert.Empty(Directory.GetFiles(Path.Combine(Dir, "work", "Temp")));
        }

        [Fact]
        public async Task FailedUploadsRetryThenStayFatalUntilCleared()
        {
            var api = await Login();
            // Every upload now throws "upload refused". The test expects the task to end as
            // FatalError carrying that message.
            api.FailUploads = true;
            var file = await WriteFile("/TestCloud-u1", "e.bin", new byte[] { 5 });
            // The size is right at once, before the upload has failed.
            Assert.Equal(1, file.Size);
            await Until(() => CountOf(TransferStatus.FatalError) == 1);
            Assert.Equal("upload refused", Queue.GetTasks("").Single().Value.ErrorMessage);
            Assert.Equal(0, Queue.CriticalTaskCount);
            // Clearing the fatal task also drops the file from the tree and its staged copy from
            // the temp folder.
            Queue.ClearFatalTasks();
            Assert.Equal(0, Queue.Count);
            Assert.Null(await Root.FindFileByPath("/TestCloud-u1/e.bin"));
            Assert.Empty(Directory.GetFiles(Path.Combine(Dir, "work", "Temp")));
        }
    }
}
