/*
 * Checks path lookup in both folder trees on real folders under Disk. FolderTree walks
 * SelectableItem folders from the engine root and loads each level's children as it goes.
 * LocalFolderTreeItem walks a LocalFileManager from Dir and also creates and renames folders on
 * disk.
 */
using CloudDriveService.ServerData;
using SharedRazorComponents.Data;
using Tests.Engine;
using Xunit;

namespace Tests.Browser;

/// <summary>
/// The two folder trees' path walking: FolderTree over the browser's items of the engine's local
/// folder "Local", LocalFolderTreeItem over the service's LocalFileManager on the disk.
/// </summary>
public class FolderTreeTests : EngineTest
{
    [Fact]
    public async Task FolderTreeWalksThePathLoadingFoldersInNaturalOrder()
    {
        foreach (var dir in new[] { "10", "2/x", "2/y" })
            Directory.CreateDirectory(Path.Combine(Disk, dir));
        File.WriteAllText(Path.Combine(Disk, "1.txt"), "file");
        var root = new SelectableItem(Root, Root, null);
        var tree = new FolderTree(root);

        // Doubled and trailing slashes are tolerated; the walk loads the folders of /Local in
        // natural order, 2 then 10, and the file 1.txt is not one of them.
        Assert.Equal("/Local/2/y", (await tree.FindFolderTree(null, "/Local//2/y/")).Item.FullPathName);
        var local = tree.Children.Single();
        Assert.Equal(new[] { "2", "10" }, local.Children.Select(x => x.Item.Name));
        Assert.Null(await tree.FindFolderTree(null, "/Local/1.txt"));
        Assert.Null(await tree.FindFolderTree(null, "/Local/3/x"));
        // Passing the root item, or an empty path, yields the tree itself.
        Assert.Same(tree, await tree.FindFolderTree(root, "/Local/2"));
        Assert.Same(tree, await tree.FindFolderTree(null, ""));
    }

    [Fact]
    public void LocalFolderTreeWalksSlashOrBackslashPathsAndCreatesAndRenamesOnTheDisk()
    {
        Directory.CreateDirectory(Path.Combine(Disk, "a", "b"));
        File.WriteAllText(Path.Combine(Disk, "a", "f.txt"), "file");
        var top = new LocalFolderTreeItem(new LocalFileManager(), Dir);

        Assert.Equal(Path.Combine(Disk, "a", "b"), top.FindFolderTree("disk/a/b").FullPath);
        // Backslashes, a leading separator and doubled or trailing separators all lead to the same
        // folder.
        Assert.Equal(Path.Combine(Disk, "a", "b"), top.FindFolderTree("\\disk\\a//b\\").FullPath);
        Assert.Null(top.FindFolderTree("disk/a/f.txt"));
        Assert.Null(top.FindFolderTree("disk/c/b"));

        var a = top.FindFolderTree("disk/a");
        var made = a.CreateFolder("new");
        Assert.True(Directory.Exists(made.FullPath));
        Assert.True(made.Rename("renamed"));
        Assert.Equal(Path.Combine(Disk, "a", "renamed"), made.FullPath);
        Assert.True(Directory.Exists(made.FullPath));
        // Renaming a folder that does not exist returns false.
        Assert.False(new LocalFolderTreeItem(new LocalFileManager(), Path.Combine(Disk, "gone")).Rename("x"));
        Assert.Equal(new[] { "b", "renamed" }, a.LoadChildren().Select(x => x.Name).Order());
    }
}
