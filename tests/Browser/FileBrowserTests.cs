using Bunit;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SharedRazorComponents;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using Xunit;

namespace Tests.Browser;

/// <summary>
/// FileBrowser over a small in-memory tree: listing and sort order, selection, totals,
/// ChangeLocation, drag-and-drop moves and the read-only view of a shared root.
/// </summary>
public class FileBrowserTests : IDisposable
{
    private readonly BunitContext ctx = new();

    public FileBrowserTests()
    {
        ctx.Services.AddLocalization();
        ctx.Services.AddScoped<BrowserService>();
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
    }

    public void Dispose() => ctx.Dispose();

    private static readonly DateTime T0 = new(2024, 1, 1);

    /// <summary>
    /// / holds folder "z" (with photo.jpg) and files b10.txt (10 B, newest), b2.txt (30 B),
    /// a.txt (20 B, oldest).
    /// </summary>
    private static Item Tree(string share = null)
    {
        var root = new Item("/", true, share: share);
        var z = root.Add(new Item("/z", true, time: T0));
        z.Add(new Item("/z/photo.jpg", false, 5, T0));
        root.Add(new Item("/b10.txt", false, 10, T0.AddDays(3)));
        root.Add(new Item("/b2.txt", false, 30, T0.AddDays(2)));
        root.Add(new Item("/a.txt", false, 20, T0.AddDays(1)));
        return root;
    }

    private IRenderedComponent<FileBrowser> Render(Item root) =>
        ctx.Render<FileBrowser>(p => p.Add(x => x.Root, root));

    private static string[] Names(FileBrowser b) => b.orderedSubFiles.Select(x => x.Name).ToArray();

    [Fact]
    public void ListsTheRootFoldersFirstInNaturalOrderAndSortsByTheClickedKey()
    {
        var cut = Render(Tree());
        var browser = cut.Instance;
        Assert.Equal(new[] { "z", "a.txt", "b2.txt", "b10.txt" }, Names(browser));
        Assert.Contains("b10.txt", cut.Markup);
        // The folder tree beside the view shows the root's folder.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".treeview-label"), e => e.TextContent == "z"));
        Assert.Equal(60, browser.TotalSize);
        Assert.Equal(4, browser.TotalItems);

        cut.Find("button[title=Size]").Click();
        Assert.Equal(new[] { "z", "b10.txt", "a.txt", "b2.txt" }, Names(browser));
        cut.Find("button[title=Size]").Click();
        Assert.Equal(new[] { "z", "b2.txt", "a.txt", "b10.txt" }, Names(browser));
        cut.Find("button[title=Time]").Click();
        Assert.Equal(new[] { "z", "a.txt", "b2.txt", "b10.txt" }, Names(browser));
        cut.Find("button[title=Name]").Click();
        cut.Find("button[title=Name]").Click();
        Assert.Equal(new[] { "z", "b10.txt", "b2.txt", "a.txt" }, Names(browser));
    }

    [Fact]
    public void ClickCtrlAndShiftSelectAsInAFileManagerAndTheTotalsFollow()
    {
        var cut = Render(Tree());
        var browser = cut.Instance;
        string[] Selected() => browser.orderedSubFiles.Where(x => x.IsSelected).Select(x => x.Name).ToArray();
        // z, a.txt, b2.txt, b10.txt; a plain click on a file that is not playable selects it.
        cut.Find("[id='ID_a.txt']").Click();
        Assert.Equal(new[] { "a.txt" }, Selected());
        cut.Find("[id='ID_b10.txt']").Click(new MouseEventArgs { ShiftKey = true });
        Assert.Equal(new[] { "a.txt", "b2.txt", "b10.txt" }, Selected());
        Assert.Equal(3, browser.TotalSelected);
        Assert.Equal(60, browser.TotalSelectedSize);
        cut.Find("[id='ID_b2.txt']").Click(new MouseEventArgs { CtrlKey = true });
        Assert.Equal(new[] { "a.txt", "b10.txt" }, Selected());
        // The range runs from the last clicked item; ctrl adds it to the selection.
        cut.Find("[id='ID_z']").Click(new MouseEventArgs { CtrlKey = true, ShiftKey = true });
        Assert.Equal(new[] { "z", "a.txt", "b2.txt", "b10.txt" }, Selected());
        Assert.Equal(4, browser.TotalSelected);
        cut.Find("[id='ID_b2.txt']").Click();
        Assert.Equal(new[] { "b2.txt" }, Selected());
        Assert.Equal(30, browser.TotalSelectedSize);
    }

    [Fact]
    public async Task ChangeLocationOpensTheFolderAndSelectsTheItemAndAFolderClickOpensIt()
    {
        var cut = Render(Tree());
        var browser = cut.Instance;
        await cut.InvokeAsync(() => browser.ChangeLocation("/z", "photo.jpg"));
        Assert.Equal("/z", browser.currentDir.FullPathName);
        Assert.Equal("photo.jpg", browser.lastSelected.Name);
        Assert.True(browser.lastSelected.IsSelected);
        Assert.Equal(1, browser.TotalSelected);

        cut.Find("button .fa-home").ParentElement.Click();
        Assert.Equal("/", browser.currentDir.FullPathName);
        cut.Find("[id='ID_z']").Click();
        Assert.Equal("/z", browser.currentDir.FullPathName);
        Assert.Equal(new[] { "photo.jpg" }, Names(browser));
    }

    [Fact]
    public async Task DroppingTheDraggedSelectionOnAFolderMovesItButNotIntoItself()
    {
        var root = Tree();
        var cut = Render(root);
        var browser = cut.Instance;
        var z = browser.orderedSubFiles[0];
        await cut.InvokeAsync(async () =>
        {
            await browser.FileNameSelected(false, false, browser.orderedSubFiles[1], false);
            await browser.FileNameSelected(true, false, browser.orderedSubFiles[2], false);
            browser.HandleDragStart(new DragEventArgs(), browser.orderedSubFiles[1]);
            await browser.HandleDrop(new DragEventArgs(), z);
        });
        Assert.Equal(new[] { "/a.txt", "/b2.txt" }, ((Item)z).MovedIn);
        Assert.Equal("event.preventDefault()", browser.DragOver(z));

        await cut.InvokeAsync(async () =>
        {
            browser.HandleDragStart(new DragEventArgs(), z);
            await browser.HandleDrop(new DragEventArgs(), z);
        });
        Assert.Equal(2, ((Item)z).MovedIn.Count);
    }

    [Fact]
    public void ASharedRootIsBrowsedReadOnly()
    {
        var cut = Render(Tree(share: "code"));
        Assert.Contains("b10.txt", cut.Markup);
        Assert.Empty(cut.FindAll("button[title='New Folder']"));
        Assert.Empty(cut.FindAll("input[type=file]"));
        Assert.Equal("", cut.Instance.DragOver(cut.Instance.orderedSubFiles[0]));
        Assert.NotEmpty(Render(Tree()).FindAll("button[title='New Folder']"));
    }

    /// <summary>
    /// A file or folder kept in memory; moves into it are recorded by path.
    /// </summary>
    private class Item : SelectableItemBase
    {
        private readonly string path;
        private readonly bool dir;
        private readonly long size;
        private readonly DateTime time;
        private readonly string share;
        private readonly List<Item> children = new();
        private Item root;
        public readonly List<string> MovedIn = new();

        public Item(string path, bool dir, long size = 0, DateTime time = default, string share = null)
        {
            (this.path, this.dir, this.size, this.time, this.share) = (path, dir, size, time, share);
            root = this;
        }

        public Item Add(Item child)
        {
            child.root = root;
            children.Add(child);
            return child;
        }

        private IEnumerable<Item> All => children.SelectMany(c => c.All.Prepend(c));

        public override string Name => path == "/" ? "/" : Path.GetFileName(path);
        public override string FullPathName => path;
        public override long Size => size;
        public override DateTime CreateTime => time;
        public override DateTime WriteTime => time;
        public override DateTime AccessTime => time;
        public override bool HasCloudProperties => false;
        public override CloudProperties DetailProperties => null;
        public override CloudAPI CloudAPI => null;
        public override object UserData => null;
        public override bool CanSearch => false;
        public override bool CanMount => false;
        public override bool CanUnmount => false;
        public override bool CanOfflineDownload => false;
        public override bool CanPermanentlyDelete => false;
        public override bool IsDirectory => dir;
        public override bool CanDirectAccessThumbnailURL => false;
        public override bool IsCloudRoot => false;
        public override bool IsRoot => path == "/";
        public override bool IsCloudDirectory => false;
        public override bool IsCloudItem => false;
        public override bool IsSearchResult => false;
        public override bool IsLocalFolder => false;
        public override void OnIsSelectedChanged() { }
        public override string ShareCode => root.share;
        public override string ThumbnailURL => null;
        public override string PreviewURL => null;
        public override string DownloadFileURL => null;
        public override string PreviewFileURL => null;
        public override string PlayListURL => null;
        public override string MpvplayURL => null;
        public override Task<List<SelectableItemBase>> GetSubFiles(CancellationToken token, bool forceRefresh = false) => Task.FromResult(children.ToList<SelectableItemBase>());
        public override Task<List<SelectableItemBase>> GetSearchResult(CancellationToken token, string searchfor, bool forceRefresh = false) => throw new NotSupportedException();
        public override Task<CloudProperties> GetCloudProperties(CancellationToken token) => Task.FromResult<CloudProperties>(null);
        public override Task<SpaceInfo> GetSpaceInfo(CancellationToken token) => Task.FromResult(new SpaceInfo());
        public override Task Rename(string newName) => throw new NotSupportedException();
        public override Task<string> GetOriginalPath(CancellationToken token) => Task.FromResult(path);
        public override Task<SelectableItemBase> FindFileByPath(string path) => Task.FromResult<SelectableItemBase>(root.All.FirstOrDefault(x => x.path == path));
        public override Task<SelectableItemBase> CreateFolder(string name) => throw new NotSupportedException();
        public override Task<SelectableItemBase> UploadFileStream(string fileName, Stream fileStream) => throw new NotSupportedException();
        public override Task MountFileToCurrent() => throw new NotSupportedException();
        public override Task UnmountArchive() => throw new NotSupportedException();
        public override Task Delete() => throw new NotSupportedException();
        public override Task DeleteChildren(IEnumerable<SelectableItemBase> children, bool recycle) => throw new NotSupportedException();
        public override Task MoveTo(SelectableItemBase dest, CancellationToken token) => throw new NotSupportedException();
        public override Task MoveToMe(IEnumerable<SelectableItemBase> items, CancellationToken token)
        {
            MovedIn.AddRange(items.Select(x => x.FullPathName));
            return Task.CompletedTask;
        }
        public override Task AddOfflineFilesToMe(IEnumerable<string> urls) => throw new NotSupportedException();
        public override Task AddOfflineFilesToMe(string urlString) => throw new NotSupportedException();
        public override Task<Dictionary<string, string>> GetMetaData() => Task.FromResult(new Dictionary<string, string>());
    }
}
