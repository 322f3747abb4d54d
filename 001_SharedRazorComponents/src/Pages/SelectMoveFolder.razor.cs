/*
 * Shows a folder tree in a modal so the user can pick the destination for moving Sources, and
 * closes with the picked item. The embedded FileTree is built from FileBrowser and Root and
 * reports each selection through SelectedTreeItemChanged. Move stays disabled while CantMove
 * holds. Create adds a uniquely named folder under the selected node and wraps it in a new tree
 * node. It then selects that node and, after a short wait, focuses its element with the text
 * selected.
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
public class SelectMoveFolder : ComponentBase
{
    [Inject]
    private IStringLocalizer<SelectMoveFolder> L {get;set;}

    [Inject]
    private BrowserService browserService { get; set; }
    
    [CascadingParameter] BlazoredModalInstance? modal { get; set; }
    [Parameter, AllowNull] public FileBrowser FileBrowser { get; set; } = default!;
    [Parameter] public SelectableItemBase? Root { get; set; } = default!;
    [Parameter] public IEnumerable<SelectableItemBase> Sources { get; set; } = default!;

    /// <summary>
    /// True when nothing is selected, when the target is the current parent of any source, or when
    /// the target is a source itself or lies inside one. With source /a/b, target /a is its parent.
    /// Target /a/b/c becomes /a/b/c/, which starts with /a/b/. Target /a/bc passes, because the
    /// appended slash stops the prefix match. Backslashes in the parent path are turned into
    /// slashes before comparing.
    /// </summary>
    private bool CantMove =>
        (theTree?.GetSelected() == null)
        || Sources.Any(x => theTree!.GetSelected()!.Item.FullPathName == Path.GetDirectoryName(x.FullPathName)!.Replace('\\','/') || (theTree!.GetSelected()!.Item.FullPathName + "/").StartsWith(x.FullPathName+"/"));

    /// <summary>
    /// Item from the last SelectedTreeItemChanged, or the folder just created. Create uses it,
    /// while Move reads the tree's own selection instead.
    /// </summary>
    private SelectableItemBase? selected;
    private FileTree theTree;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "style", "height: 600px; width: 400px;");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "style", "height: 550px; width: 100%; display: inline-block");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "treeview-standalone");
        builder.OpenComponent<FileTree>(6);
        builder.AddAttribute(7, "SelectedItemChanged", EventCallback.Factory.Create<SelectableItemBase>(this, SelectedTreeItemChanged));
        builder.AddAttribute(8, "FileBrowser", FileBrowser);
        builder.AddAttribute(9, "Root", Root);
        builder.AddComponentReferenceCapture(10, value => theTree = (FileTree)value);
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(11, "\r\n    ");

        builder.OpenElement(12, "div");
        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "btn btn-info");
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCreateClicked));
        // Create stays disabled until a node is picked; OnCreateClicked creates in that node.
        builder.AddAttribute(16, "disabled", selected == null);
        builder.AddContent(17, L["Create"].Value);
        builder.CloseElement();
        builder.AddMarkupContent(18, "\r\n        ");
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "class", "btn btn-primary");
        builder.AddAttribute(21, "disabled", CantMove);
        builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnMoveFolderSelected));
        builder.AddContent(23, L["Move"].Value);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void SelectedTreeItemChanged(SelectableItemBase node)
    {
        selected = node;
    }


    private async Task OnCreateClicked()
    {
        string foldername = "New Folder";
        string tmpfoldername = foldername;
        // Candidate names are checked against the children of the selected tree node, loaded
        // first when the node has not been expanded yet.
        var alreadyexists = theTree.GetSelectedChildNodes() ?? await theTree.LoadSelectedChildNodes();
        int i = 1;
        // Case-insensitive search for a free name among the selected node's children; with New
        // Folder taken, the result is New Folder (1).
        while(alreadyexists.Where(x=>x.Item.Name.ToLower() == tmpfoldername.ToLower()).Count() > 0)
        {
            tmpfoldername = foldername + " ("+(i++) + ")";
        }


        var newitem = await selected.CreateFolder(tmpfoldername);
        // Null means nothing was created, so the tree is left as it was.
        if(newitem == null)
            return;
        newitem.EditMode = true;
        // The new item is wrapped in a tree node and appended to the selected node's children so
        // that it appears in the tree.
        FolderTree newtreeitem = new FolderTree(newitem, false);
        theTree.GetSelected()!.Children!.Add(newtreeitem);
        await theTree.SetSelectedNodeFromOut(newtreeitem);
        selected = newitem;
        await InvokeAsync(()=>{
            StateHasChanged();
        });
        // The wait lets the rerendered tree register an element for the new node; if none is
        // registered by then, focusing is skipped.
        await Task.Delay(500);
        if(theTree.itemRef.ContainsKey(theTree.GetSelected()!))
        {
            await browserService.SetFocusAndSelectAll(theTree.itemRef[theTree.GetSelected()!]!);
        }
    }

    private async Task OnMoveFolderSelected()
    {
        // Returns the Item of the tree's selected node, not the selected field.
        await modal!.CloseAsync(ModalResult.Ok(theTree.GetSelected()?.Item!)!);
    }
}
