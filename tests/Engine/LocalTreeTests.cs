/*
 * Tests the local-folder part of the tree, using the disk folder that setup adds as "Local".
 * Folders and files are created, written, read, renamed, moved and deleted through FileTreeItem
 * calls, and each step is checked on the disk. A second test shows that refused operations return
 * null or false and change nothing. A third checks that local folders and a transfer setting
 * survive a restart, and that removing a folder survives one too.
 */
using System.Text;
using Xunit;
using Zenbevan.CloudAPI;

namespace Tests.Engine
{
    public class LocalTreeTests : EngineTest
    {
        [Fact]
        public async Task LocalFolderWorksOnTheDisk()
        {
            var local = await Root.FindFileByPath("/Local");
            Assert.True(local.IsLocal);
            Assert.Equal("/Local", local.FullPathDisplayName);
            // Lookup by path and the root listing return the same object.
            Assert.Same(local, (await Root.GetSubFiles()).Single(x => x.DisplayName == "Local"));

            var folder = await local.CreateFolder("docs");
            Assert.True(Directory.Exists(Path.Combine(Disk, "docs")));
            var file = await WriteFile("/Local/docs", "a.txt", Encoding.UTF8.GetBytes("hello world"));
            Assert.Equal("hello world", File.ReadAllText(Path.Combine(Disk, "docs", "a.txt")));
            Assert.Same(file, await Root.FindFileByPath("/Local/docs/a.txt"));
            Assert.Same(folder, await Root.FindParentFileByPath("/Local/docs/a.txt"));
            var buffer = new byte[20];
            // "hello world" has 11 bytes, so asking for 20 at offset 6 returns 5 ("world"). A read
            // at offset 11, the end, returns 0.
            Assert.Equal(5, await file.ReadFileAsync(buffer, 6, 20, -1));
            Assert.Equal("world", Encoding.UTF8.GetString(buffer, 0, 5));
            Assert.Equal(0, await file.ReadFileAsync(buffer, 11, 20, -1));

            Assert.True(await file.Rename("b.txt"));
            Assert.True(File.Exists(Path.Combine(Disk, "docs", "b.txt")));
            // The display path follows the rename.
            Assert.Equal("/Local/docs/b.txt", file.FullPathDisplayName);

            Assert.True(await file.MoveTo(local, true));
            Assert.True(File.Exists(Path.Combine(Disk, "b.txt")));
            Assert.Same(local, file.Parent);
            Assert.Same(file, await Root.FindFileByPath("/Local/b.txt"));
            // MoveToMe moves into the target folder, the opposite direction from MoveTo, and
            // returns b.txt to docs.
            await folder.MoveToMe(new List<FileTreeItem> { file }, default);
            Assert.True(File.Exists(Path.Combine(Disk, "docs", "b.txt")));

            // Made straight on disk; it appears once the folder is listed with true.
            File.WriteAllText(Path.Combine(Disk, "docs", "outside.txt"), "x");
            var listed = await folder.GetSubFiles(default, true);
            Assert.Contains(file, listed);
            Assert.Contains(listed, x => x.DisplayName == "outside.txt");
            // Deletes the engine-made file and the outside file alike.
            Assert.True(await folder.DeleteFiles(listed, true));
            Assert.Empty(Directory.GetFiles(Path.Combine(Disk, "docs")));
            Assert.True(await folder.Delete());
            Assert.False(Directory.Exists(Path.Combine(Disk, "docs")));
            Assert.Null(await Root.FindFileByPath("/Local/docs"));
        }

        [Fact]
        public async Task RefusedOperationsChangeNothing()
        {
            var local = await Root.FindFileByPath("/Local");
            var folder = await local.CreateFolder("f");
            await WriteFile("/Local", "taken.txt", new byte[] { 1 });
            var file = await WriteFile("/Local", "c.txt", new byte[] { 2 });

            // The name is taken by a file, so no folder is made.
            Assert.Null(await local.CreateFolder("taken.txt"));
            // An existing folder with that name is returned as it is.
            Assert.Same(folder, await local.CreateFolder("f"));
            Assert.Null(await local.CreateFile("f", true, -1));
            Assert.False(await file.Rename("taken.txt"));
            // A folder cannot be moved into its own subfolder.
            Assert.False(await folder.MoveTo(await folder.CreateFolder("inner"), true));
            // The added local folder's own root can be neither deleted nor renamed.
            Assert.False(await local.Delete());
            Assert.False(await local.Rename("other"));
            Assert.True(Directory.Exists(Disk));
            // A path through a missing folder resolves to null.
            Assert.Null(await Root.FindFileByPath("/Local/missing/c.txt"));
            // c.txt still holds its original byte after the refused rename.
            Assert.Equal(2, File.ReadAllBytes(Path.Combine(Disk, "c.txt"))[0]);
        }

        [Fact]
        public async Task LocalFoldersAndSettingsComeBackAfterARestart()
        {
            // The setting is saved and read back into Vars.Settings by the restarted engine.
            Vars.MaxTransferTasks = 7;
            // Adding the same folder again fails, and so does adding a path that does not exist.
            Assert.False(await List.AddLocalFolder(Disk, "Local"));
            Assert.False(await List.AddLocalFolder(Path.Combine(Dir, "none")));
            await Restart();
            Assert.Equal(7, Vars.Settings.MaxTransferTasks);
            Assert.NotNull(await Root.FindFileByPath("/Local"));
            Assert.True(await List.RemoveLocalFolder("Local"));
            await Restart();
            Assert.Null(await Root.FindFileByPath("/Local"));
        }
    }
}
