/*
 * Renders FileBrowser with bUnit over the engine's /Local folder, which Tree fills with files
 * written straight to Disk. Each test renders through Render, which waits for the asynchronous
 * listing. It then clicks the markup or calls the component's methods inside InvokeAsync, and
 * checks orderedSubFiles, the totals or the files on disk.
 */
using Bunit;
using CloudDriveService.ServerData;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using SharedRazorComponents;
using SharedRazorComponents.Data;
using SharedRazorComponents.Pages;
using Tests.Engine;
using Xunit;

namespace Tests.Browser;

/// <summary>
/// FileBrowser over the engine's local folder "Local" as the service's items: listing and sort
/// order, selection, totals, ChangeLocation, drag-and-drop moves and the read-only view of a shared
/// root.
/// </summary>
public class FileBrowserTests : EngineTest
{
    private readonly BunitContext ctx = new();

    public FileBrowserTests()
    {
        ctx.Services.AddLocalization();
        ctx.Services.AddScoped<BrowserService>();
        // Loose mode makes JS interop calls that no test sets up return defaults instead of
        // throwing, so the component's script calls don't fail the render.
        ctx.JSInterop.Mode = JSRuntimeMode.Loose;
    }

    public override Task DisposeAsync()
    {
        ctx.Dispose();
        return base.DisposeAsync();
    }

    /// <summary>
    /// A fixed base time: Tree adds 3, 2 and 1 days, so b10.txt is newest and a.txt oldest whenever
    /// the test runs.
    /// </summary>
    private static readonly DateTime T0 = new(2024, 1, 1);

    /// <summary>
    /// The local folder holds folder "z" (with photo.jpg) and files b10.txt (10 B, newest), b2.txt
    /// (30 B), a.txt (20 B, oldest); it is the browser's root.
    /// </summary>
    private async Task<SelectableItem> Tree(string share = null)
    {
        Directory.CreateDirectory(Path.Combine(Disk, "z"));
        File.WriteAllBytes(Path.Combine(Disk, "z", "photo.jpg"), new byte[5]);
        foreach (var (name, size, days) in new[] { ("b10.txt", 10, 3), ("b2.txt", 30, 2), ("a.txt", 20, 1) })
        {
            File.WriteAllBytes(Path.Combine(Disk, name), new byte[size]);
            File.SetLastWriteTime(Path.Combine(Disk, name), T0.AddDays(days));
        }
        var local = await Root.FindFileByPath("/Local");
        // Passing the same folder as both arguments makes /Local the browser's root, so its paths
        // start there: /z is folder z. A non-null share makes the view read-only.
        return new SelectableItem(local, local, share);
    }

    private IRenderedComponent<FileBrowser> Render(SelectableItem root)
    {
        var cut = ctx.Render<FileBrowser>(p => p.Add(x => x.Root, root));
        cut.WaitForState(() => cut.Instance.orderedSubFiles != null);
        return cut;
    }

    private static string[] Names(FileBrowser b) => b.orderedSubFiles.Select(x => x.Name).ToArray();

    [Fact]
    public async Task ListsTheRootFoldersFirstInNaturalOrderAndSortsByTheClickedKey()
    {
        var cut = Render(await Tree());
        var browser = cut.Instance;
        // Folders come first, and the files sort naturally, so b2.txt comes before b10.txt because
        // 2 is less than 10.
        Assert.Equal(new[] { "z", "a.txt", "b2.txt", "b10.txt" }, Names(browser));
        Assert.Contains("b10.txt", cut.Markup);
        // The folder tree beside the view shows the root's folder.
        cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".treeview-label"), e => e.TextContent == "z"));
        // 60 is 20 + 30 + 10 from the three files; folder z and its 5-byte photo.jpg add nothing,
        // while TotalItems does count z.
        Assert.Equal(60, browser.TotalSize);
        Assert.Equal(4, browser.TotalItems);

        // Sizes are 10, 20 and 30, so the first click sorts b10.txt, a.txt, b2.txt ascending and
        // the second click reverses that, with z first both times.
        cut.Find("button[title=Size]").Click();
        Assert.Equal(new[] { "z", "b10.txt", "a.txt", "b2.txt" }, Names(browser));
        cut.Find("button[title=Size]").Click();
        Assert.Equal(new[] { "z", "b2.txt", "a.txt", "b10.txt" }, Names(browser));
        // Time ascends from the oldest: a.txt (+1 day), b2.txt (+2), b10.txt (+3).
        cut.Find("button[title=Time]").Click();
        Assert.Equal(new[] { "z", "a.txt", "b2.txt", "b10.txt" }, Names(browser));
        // Two clicks on Name, the first ascending, leave the natural name order reversed.
        cut.Find("button[title=Name]").Click();
        cut.Find("button[title=Name]").Click();
        Assert.Equal(new[] { "z", "b10.txt", "b2.txt", "a.txt" }, Names(browser));
    }

    [Fact]
    public async Task ANameSortsBeforeItselfWithDigitsOrLettersAfter()
    {
        foreach (var name in new[] { "ab", "a1", "a" })
            File.WriteAllBytes(Path.Combine(Disk, name), new byte[1]);
        var local = await Root.FindFileByPath("/Local");
        // Natural order puts the bare prefix a first, then a1 before ab, because digits sort ahead
        // of letters.
        Assert.Equal(new[] { "a", "a1", "ab" }, Names(Render(new SelectableItem(local, local, null)).Instance));
    }

    [Fact]
    public async Task ClickCtrlAndShiftSelectAsInAFileManagerAndTheTotalsFollow()
    {
        var cut = Render(await Tree());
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
        // A plain click replaces the whole selection with the one item; the selected size becomes
        // b2.txt's 30 bytes.
        cut.Find("[id='ID_b2.txt']").Click();
        Assert.Equal(new[] { "b2.txt" }, Selected());
        Assert.Equal(30, browser.TotalSelectedSize);
    }

    [Fact]
    public async Task ChangeLocationOpensTheFolderAndSelectsTheItemAndAFolderClickOpensIt()
    {
        var cut = Render(await Tree());
        var browser = cut.Instance;
        // Called through InvokeAsync so the renders it causes run on the renderer's dispatcher; it
        // opens /z and selects photo.jpg there.
        await cut.InvokeAsync(() => browser.ChangeLocation("/z", "photo.jpg"));
        Assert.Equal("/z", browser.currentDir.FullPathName);
        Assert.Equal("photo.jpg", browser.lastSelected.Name);
        Assert.True(browser.lastSelected.IsSelected);
        Assert.Equal(1, browser.TotalSelected);

        cut.Find("button .fa-home").ParentElement.Click();
        cut.WaitForAssertion(() => Assert.Equal("/", browser.currentDir.FullPathName));
        cut.WaitForElement("[id='ID_z']").Click();
        cut.WaitForAssertion(() => Assert.Equal(new[] { "photo.jpg" }, Names(browser)));
        Assert.Equal("/z", browser.currentDir.FullPathName);
    }

    [Fact]
    public async Task DroppingTheDraggedSelectionOnAFolderMovesItButNotIntoItself()
    {
        var cut = Render(await Tree());
        var browser = cut.Instance;
        var z = browser.orderedSubFiles[0];
        await cut.InvokeAsync(async () =>
        {
            // The first call selects a.txt alone, and the second, with its first flag set, adds
            // b2.txt; dragging a.txt then carries the whole selection.
            await browser.FileNameSelected(false, false, browser.orderedSubFiles[1], false);
            await browser.FileNameSelected(true, false, browser.orderedSubFiles[2], false);
            browser.HandleDragStart(new DragEventArgs(), browser.orderedSubFiles[1]);
            await browser.HandleDrop(new DragEventArgs(), z);
        });
        // Both files now sit in z beside photo.jpg on disk, and the listing is reloaded to show
        // only z and b10.txt.
        Assert.Equal(new[] { "a.txt", "b2.txt", "photo.jpg" }, Directory.GetFiles(Path.Combine(Disk, "z")).Select(Path.GetFileName).Order());
        Assert.Equal(new[] { "z", "b10.txt" }, Names(browser));
        // A folder in a writable root accepts drops, so DragOver returns the script that lets the
        // drop happen.
        Assert.Equal("event.preventDefault()", browser.DragOver(z));

        await cut.InvokeAsync(async () =>
        {
            // Dropping z on itself is refused: z is still on disk and the listing is unchanged.
            browser.HandleDragStart(new DragEventArgs(), z);
            await browser.HandleDrop(new DragEventArgs(), z);
        });
        Assert.True(Directory.Exists(Path.Combine(Disk, "z")));
        Assert.Equal(new[] { "z", "b10.txt" }, Names(browser));
    }

    [Fact]
    public async Task ASharedRootIsBrowsedReadOnly()
    {
        var cut = Render(await Tree(share: "code"));
        Assert.Contains("b10.txt", cut.Markup);
        // A share hides the New Folder button and the upload input, and DragOver returns an empty
        // string, so nothing can be dropped; the unshared render below shows the button.
        Assert.Empty(cut.FindAll("button[title='New Folder']"));
        Assert.Empty(cut.FindAll("input[type=file]"));
        Assert.Equal("", cut.Instance.DragOver(cut.Instance.orderedSubFiles[0]));
        Assert.NotEmpty(Render(await Tree()).FindAll("button[title='New Folder']"));
    }
}
