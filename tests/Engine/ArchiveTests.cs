/*
 * Tests mounting archive files from the local folder as folders that can be browsed. A zip made
 * with System.IO.Compression and an ISO made with DiscUtils are written straight into the disk
 * folder, found through the engine's tree, mounted with MountArchiveToCurrent, read back and
 * unmounted with UnmountArchive. The last test checks two refusals: a file that is not an archive,
 * and a zip that cannot be parsed. Both failures must be left as completed, non-critical entries
 * in the system task list.
 */
using DiscUtils.Iso9660;
using System.IO.Compression;
using System.Text;
using Xunit;
using Zenbevan.CloudAPI;

namespace Tests.Engine
{
    public class ArchiveTests : EngineTest
    {
        /// <summary>
        /// Byte i is i * 7 cut to 8 bits, so i = 40 gives 280, which wraps to 24. Neighbouring
        /// bytes differ, so a read taken from the wrong offset does not compare equal.
        /// </summary>
        static readonly byte[] Big = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();

        [Fact]
        public async Task ZipMountsBesideTheFileAndUnmounts()
        {
            // The archive is disposed before the engine looks at it, because ZipArchive writes its
            // central directory only on dispose. Without that step the file on disk would not be a
            // readable zip.
            using (var zip = ZipFile.Open(Path.Combine(Disk, "pack.zip"), ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(zip.CreateEntry("top.txt").Open()))
                    w.Write("top");
                // A nested entry path, so the mounted tree has to make the folders sub and dir,
                // which have no entries of their own.
                using (var s = zip.CreateEntry("sub/dir/big.bin").Open())
                    s.Write(Big);
            }
            var file = await Root.FindFileByPath("/Local/pack.zip");

            // The mount is named after the file without its extension, and it is placed beside the
            // file in the same parent.
            var mounted = await List.MountArchiveToCurrent(file, null);
            Assert.IsAssignableFrom<ArchiveFileTree>(mounted);
            Assert.Same(mounted, file.MountedFolder);
            Assert.Equal("/Local/pack", mounted.FullPathDisplayName);
            Assert.Contains(mounted, await file.Parent.GetSubFiles());
            // Mounting an archive that is already mounted returns the existing folder instead of
            // making a second one.
            Assert.Same(mounted, await List.MountArchiveToCurrent(file, null));
            Assert.Equal("top", Encoding.UTF8.GetString(await ReadAll(await Root.FindFileByPath("/Local/pack/top.txt"))));
            var big = await Root.FindFileByPath("/Local/pack/sub/dir/big.bin");
            Assert.Equal(Big.Length, big.Size);
            var buffer = new byte[1000];
            // Reads far into the entry first and then near its start, so the test covers seeking
            // backwards inside a compressed entry.
            Assert.Equal(1000, await big.ReadFileAsync(buffer, 250000, 1000, -1));
            Assert.Equal(Big.Skip(250000).Take(1000), buffer);
            Assert.Equal(1000, await big.ReadFileAsync(buffer, 10, 1000, -1));
            Assert.Equal(Big.Skip(10).Take(1000), buffer);
            Assert.Equal(Big, await ReadAll(big));
            // The mount runs as a system task, and that task's last log message names the mount
            // path.
            Assert.Contains(List.SystemTasks.GetAllTasks(), x => x.IsCompleted && x.LastLog.Message.Contains("/Local/pack"));

            // An empty string means the unmount worked. A second unmount of the same file returns
            // a non-empty message.
            Assert.Equal("", await List.UnmountArchive(file));
            Assert.Null(file.MountedFolder);
            Assert.Null(await Root.FindFileByPath("/Local/pack"));
            Assert.NotEqual("", await List.UnmountArchive(file));
        }

        [Fact]
        public async Task IsoMountsAndReads()
        {
            // Joliet keeps mixed-case names such as "Readme.txt" on the disc. DiscUtils takes a
            // backslash as the folder separator, so "Data" becomes a folder.
            var builder = new CDBuilder { UseJoliet = true };
            builder.AddFile(@"Readme.txt", Encoding.UTF8.GetBytes("disc"));
            builder.AddFile(@"Data\Big.bin", Big);
            using (var iso = File.Create(Path.Combine(Disk, "disc.iso")))
                builder.Build(iso);
            // A real folder named "disc" already sits beside disc.iso, so the mount has to take
            // the next free name, "disc (1)".
            Directory.CreateDirectory(Path.Combine(Disk, "disc"));
            var file = await Root.FindFileByPath("/Local/disc.iso");

            var mounted = await List.MountArchiveToCurrent(file, null);
            Assert.Equal("disc (1)", mounted.DisplayName);
            Assert.Equal(new[] { "Data", "Readme.txt" }, (await mounted.GetSubFiles()).Select(x => x.DisplayName).Order());
            // FindFileByPath on the mounted folder resolves both a bare relative path and a path
            // with a leading slash from the mount root.
            Assert.Equal("disc", Encoding.UTF8.GetString(await ReadAll(await mounted.FindFileByPath("Readme.txt"))));
            Assert.Equal(Big, await ReadAll(await mounted.FindFileByPath("/Data/Big.bin")));
            // Unmounts by passing the mounted folder rather than the archive file; the archive's
            // MountedFolder is cleared just the same.
            Assert.Equal("", await List.UnmountArchive(mounted));
            Assert.Null(file.MountedFolder);
        }

        [Fact]
        public async Task OtherFilesDoNotMount()
        {
            File.WriteAllText(Path.Combine(Disk, "broken.zip"), "not a zip");
            var file = await WriteFile("/Local", "notes.txt", new byte[] { 1 });
            // An unsupported extension throws NotSupportedException, while a .zip that fails to
            // parse throws InvalidDataException.
            await Assert.ThrowsAsync<NotSupportedException>(() => List.MountArchiveToCurrent(file, null));
            await Assert.ThrowsAsync<InvalidDataException>(async () => await List.MountArchiveToCurrent(await Root.FindFileByPath("/Local/broken.zip"), null));
            // The two refused mounts are the only tasks, so after ClearCompleted the task list
            // must be empty.
            Assert.Equal(2, List.SystemTasks.GetAllTasks().Count(x => x.IsCompleted && x.LastError != null));
            Assert.Equal(0, List.SystemTasks.CriticalTaskCount());
            List.SystemTasks.ClearCompleted();
            Assert.Empty(List.SystemTasks.GetAllTasks());
        }
    }
}
