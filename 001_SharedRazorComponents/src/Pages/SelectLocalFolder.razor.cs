/*
 * Shows a local folder tree in a modal and returns the folder the user picks. The embedded
 * LocalFolderTree reports each selection through SelectedTreeItemChanged, which stores it in
 * selected. The Create and Select buttons stay disabled until selected is set. Select closes the
 * modal with the chosen item. Create adds a uniquely named child folder, selects it in the tree
 * and, after a short wait, focuses its element with its text selected. The rename handlers are
 * public, and the tree receives this component through its SelectLocalFolder attribute; they write
 * the edited text to the item and end edit mode.
 */
using Blazored.FluentValidation;
using Blazored.Modal;
using Blazored.Modal.Services;
using FluentValidation;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json;
using System.Diagnostics.CodeAnalysis;
using SharedRazorComponents.Data;
using Microsoft.Extensions.Localization;

namespace SharedRazorComponents.Pages;
public class SelectLocalFolder : ComponentBase
{
    [CascadingParameter] BlazoredModalInstance? modal { get; set; }
    [Parameter] public LocalFolderTreeItem Root { get; set; }
    [Parameter] public string? DefaultSelectPath { get; set; }
    /// <summary>
    /// Lists under the root, beside its folders, the drive letters that are free to mount on.
    /// </summary>
    [Parameter] public bool LoadUnavailableDriveLetters { get; set; }
    /// <summary>
    /// The name of the new folder that the choice will get under it (a mount point's name); shown
    /// with the chosen path. A drive letter takes no such folder.
    /// </summary>
    [Parameter] public string? NoChildName { get; set; }
    [Parameter] public bool ShowCreateButton { get; set; } = true;

    [Inject]
    private BrowserService browserService { get; set; }

    [Inject]
    private IStringLocalizer<SelectLocalFolder> L {get;set;}


    /// <summary>
    /// Last node reported by the tree, or the folder just created; null until the first selection,
    /// which keeps both buttons disabled and the path label hidden.
    /// </summary>
    private LocalFolderTreeItem selected;
    /// <summary>
    /// Captured reference to the rendered tree; OnCreateClicked uses it to select the new node and
    /// to look up that node's element.
    /// </summary>
    private LocalFolderTree theTree;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "height: 600px; width: 400px;");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "height: 550px; width: 100%; display: inline-block");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "treeview-standalone");
        builder.OpenComponent<LocalFolderTree>(6);
        builder.AddAttribute(7, "SelectedItemChanged", EventCallback.Factory.Create<LocalFolderTreeItem>(this, SelectedTreeItemChanged));
        builder.AddAttribute(8, "Root", Root);
        builder.AddAttribute(9, "DefaultSelectedPath", DefaultSelectPath);
        builder.AddAttribute(10, "SelectLocalFolder", this);
        builder.AddComponentReferenceCapture(11, value => theTree = (LocalFolderTree)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(12, "\r\n    ");

        builder.OpenElement(13, "div");
        if (ShowCreateButton)
        {
        builder.OpenElement(14, "button");
        builder.AddAttribute(15, "class", "btn btn-info");
        builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateClicked));
        builder.AddAttribute(17, "disabled", selected == null);
        builder.AddContent(18, L["Create"].Value);
        builder.CloseElement();
        }
        builder.AddMarkupContent(19, "\r\n        ");
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "btn btn-primary");
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnFolderSelected));
        builder.AddAttribute(23, "disabled", selected == null);
        builder.AddContent(24, L["Select"].Value);
        builder.CloseElement();
        if (selected != null)
        {
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "style", "margin-left:10px");
            // Shows where the choice leads. A path ending in ':', such as a drive letter, is shown
            // as is; otherwise NoChildName is appended, so on Windows C:\Mounts with NoChildName
            // Data shows C:\Mounts\Data.
            builder.AddContent(27, string.IsNullOrEmpty(NoChildName) || selected.FullPath.EndsWith(':') ? selected.FullPath : Path.Combine(selected.FullPath, NoChildName));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override void OnInitialized()
    {
        // Adds as extra root children the volumes that GetVolumes(true) returns but
        // GetVolumes(false) does not. Each gets an empty, non-null Children list, so the node
        // starts with no children and OnCreateClicked skips LoadChildren for it.
        if (LoadUnavailableDriveLetters && Root.FileManager != null)
        {
            var volumes = Root.FileManager.GetVolumes(false);
            Root.LoadChildren().AddRange(Root.FileManager.GetVolumes(true).Except(volumes).Select(v => new LocalFolderTreeItem(Root.FileManager, v) { Children = new List<LocalFolderTreeItem>() }));
        }
    }

    private void SelectedTreeItemChanged(LocalFolderTreeItem node)
    {
        selected = node;
    }

    private async Task OnFolderSelected()
    {
        // selected cannot be null here, because the Select button stays disabled until a node is
        // picked.
        await modal!.CloseAsync(ModalResult.Ok(selected!));
    }

    private async Task OnCreateClicked()
    {
        string foldername = "New Folder";
        string tmpfoldername = foldername;
        int i = 1;
        // Children is null until loaded, so the siblings are fetched before names are checked.
        if(selected.Children == null)
        {
            selected.LoadChildren();
        }
        var alreadyexists = selected.Children!;
        // Finds the first name that no sibling has, compared case-insensitively. With New Folder
        // and new folder (1) present, the loop rejects New Folder and New Folder (1), then settles
        // on New Folder (2).
        while(alreadyexists.Where(x=>x.Name.ToLower() == tmpfoldername.ToLower()).Count() > 0)
        {
            tmpfoldername = foldername + " ("+(i++) + ")";
        }
        var newitem = selected.CreateFolder(tmpfoldername);
        // A null result means no folder was created, so the tree and the selection are left
        // unchanged.
        if(newitem == null)
            return;
        newitem.EditMode = true;
        selected.Children!.Add(newitem);

        await theTree.SetSelectedNodeFromOut(newitem);
        selected = newitem;
        await InvokeAsync(()=>{
            StateHasChanged();
        });
        // The wait gives the rerendered tree time to register an element for the new item; if none
        // is registered by then, focusing is skipped.
        await Task.Delay(500);
        if(theTree.itemRef.ContainsKey(newitem!))
        {
            await browserService.SetFocusAndSelectAll(theTree.itemRef[newitem!]!);
        }
    }

    public async Task OnRenameKeyUp(KeyboardEventArgs args, LocalFolderTreeItem TheFile, ElementReference myref)
    {
        // Reads the edited text on every key release; only Enter and Escape act on it.
        string tmp = await browserService.GetInnerText(myref);

        if (args.Code == "Enter")
        {
            // Strips newlines that the Enter key may have added and writes the cleaned text back.
            // The rename happens only when the name changed.
            tmp = tmp.Replace("\n", string.Empty);
            await browserService.SetInnerText(myref,tmp);
            if(tmp != TheFile.Name)
            {
                TheFile.Rename(tmp);
            }
            await browserService.UnFocus(myref);
            TheFile.EditMode = false;
        }
        else if (args.Code == "Escape")
        {
            // Escape throws the edit away by restoring the item's current name.
            await browserService.SetInnerText(myref, TheFile.Name);
            await browserService.UnFocus(myref);
            TheFile.EditMode = false;
        }
    }

    public async Task OnRenameBlur(FocusEventArgs args, LocalFolderTreeItem TheFile, ElementReference myref)
    {
        // Leaving the field commits its text as is, without the newline stripping done on Enter.
        string tmp = await browserService.GetInnerText(myref);
        if(tmp != TheFile.Name)
        {
            TheFile.Rename(tmp);
        }
        TheFile.EditMode = false;
    }
}
