/*
 * Shows a TreeView of local folders whose top level comes from the Root item and is loaded during
 * initialization so rendering can start at once. Nothing is rendered until that top level exists.
 * Child lookups and loads go straight to each item, and a selection is reported as the item
 * itself. Nodes in edit mode send rename keys and blur events to the SelectLocalFolder parameter,
 * together with their span captured in itemRef.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared.TreeView;

namespace SharedRazorComponents.Pages;

public class LocalFolderTree : ComponentBase
{
    /// <summary>
    /// Maps each node to a span. The element captures in the template fill it and the rename
    /// handlers read it, so a node must have rendered once before those handlers can use it.
    /// </summary>
    public Dictionary<LocalFolderTreeItem, ElementReference> itemRef { get; set; } =
        new Dictionary<LocalFolderTreeItem, ElementReference>();

    private IEnumerable<LocalFolderTreeItem>? RootFiles;
    private TreeView<LocalFolderTreeItem> theTree;

    [Parameter]
    public EventCallback<LocalFolderTreeItem> SelectedItemChanged { get; set; }
    
    [Parameter]
    public LocalFolderTreeItem? Root { get; set; }

    [Parameter]
    public string? DefaultSelectedPath { get; set; }
    
    [Parameter]
    public SelectLocalFolder? SelectLocalFolder { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // OnInitialized runs before the first render and sets RootFiles, so this is false only
        // when loading gave null.
        if (RootFiles != null)
        {
            builder.OpenComponent<TreeView<LocalFolderTreeItem>>(0);
            builder.AddAttribute(1, "RootNodes", RootFiles);
            builder.AddAttribute(2, "GetChildNodesCallback", new GetChildNodesDelegate<LocalFolderTreeItem>(GetChildNodes));
            builder.AddAttribute(3, "LoadChildNodesCallback", new LoadChildNodesDelegate<LocalFolderTreeItem>(LoadChildNodes));
            builder.AddAttribute(4, "SelectedNodeChanged", EventCallback.Factory.Create<LocalFolderTreeItem>(this, SelectedNodeChanged));
            builder.AddAttribute(5, "DragOverCallback", new DragOverDelegate<LocalFolderTreeItem>(OnDragOverString));
            builder.AddAttribute(6, "NodeTemplate", (RenderFragment<LocalFolderTreeItem>)(context => nodeBuilder =>
            {
                nodeBuilder.OpenElement(7, "span");
                nodeBuilder.AddAttribute(8, "title", context.FullPath);
                // A node in edit mode shows only an editable name span. Other nodes show a folder
                // icon span, which is the one captured as the element reference, followed by the
                // name.
                if (context.EditMode)
                {
                    nodeBuilder.OpenElement(9, "span");
                    nodeBuilder.AddAttribute(10, "contenteditable", "true");
                    nodeBuilder.AddAttribute(11, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this,
                        args => SelectLocalFolder.OnRenameKeyUp(args, context, itemRef[context])));
                    // Keyups and clicks inside the editable name stop at this span instead of
                    // reaching enclosing elements.
                    nodeBuilder.AddEventStopPropagationAttribute(12, "onkeyup", true);
                    nodeBuilder.AddAttribute(13, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this,
                        args => SelectLocalFolder.OnRenameBlur(args, context, itemRef[context])));
                    nodeBuilder.AddEventStopPropagationAttribute(14, "onclick", true);
                    nodeBuilder.AddAttribute(15, "style", "margin:0px; width:100%; height:100%;");
                    nodeBuilder.AddElementReferenceCapture(16, value => itemRef[context] = value);
                    nodeBuilder.AddContent(17, context.Name);
                    nodeBuilder.CloseElement();
                }
                else
                {
                    nodeBuilder.OpenElement(18, "span");
                    nodeBuilder.AddAttribute(19, "style", "font-weight: 100; font-size:20px; color: #4285F4; margin-right:5px");
                    nodeBuilder.AddElementReferenceCapture(20, value => itemRef[context] = value);
                    nodeBuilder.AddMarkupContent(21, "<i class=\"far fa-folder\"></i>");
                    nodeBuilder.CloseElement();
                    nodeBuilder.OpenElement(22, "span");
                    nodeBuilder.AddAttribute(23, "class", "filetext");
                    nodeBuilder.AddContent(24, context.Name);
                    nodeBuilder.CloseElement();
                }
                nodeBuilder.CloseElement();
            }));
            builder.AddComponentReferenceCapture(25, value => theTree = (TreeView<LocalFolderTreeItem>)value);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// Loads the top level synchronously before the first render, so the tree appears on the first
    /// pass; children the root already holds (SelectLocalFolder adds free drive letters) are kept.
    /// Root must be set by then. It is read only once, so a later change to Root does not reload.
    /// </summary>
    protected override void OnInitialized()
    {
        if (RootFiles == null)
        {
            RootFiles = Root.Children ?? Root.LoadChildren();
        }
    }

    public async Task SetSelectedNodeFromOut(LocalFolderTreeItem node)
    {
        await theTree.SetSelectedNodeFromOut(node);
    }
    
    /// <summary>
    /// Skips the work when the selection already has this full path. Otherwise it searches from
    /// Root synchronously and selects the match; when nothing is found, the selection stays as it
    /// is.
    /// </summary>
    public async Task ChangeSelected(string path)
    {
        if (theTree.SelectedNode == null || theTree.SelectedNode.FullPath != path)
        {
            if(Root == null)
            {
                return;
            }
            var foundFolderTree = Root.FindFolderTree(path);
            if (foundFolderTree != null)
            {
                await theTree.SetSelectedNodeFromOut(foundFolderTree);
            }
        }
    }

    private IEnumerable<LocalFolderTreeItem>? GetChildNodes(LocalFolderTreeItem? parent)
    {
        return parent.Children;
    }

    /// <summary>
    /// LoadChildren is synchronous here, so its result is wrapped in a completed task to fit the
    /// tree's asynchronous delegate.
    /// </summary>
    private async Task<IEnumerable<LocalFolderTreeItem>?> LoadChildNodes(LocalFolderTreeItem? parent)
    {
        return await Task.FromResult(parent.LoadChildren());
    }

    /// <summary>
    /// Passes on null for a cleared selection, otherwise the selected item itself.
    /// </summary>
    private async Task SelectedNodeChanged(LocalFolderTreeItem node)
    {
        if(node == null)
        {
            await SelectedItemChanged.InvokeAsync(null);
        }
        else
        {
            await SelectedItemChanged.InvokeAsync(node);
        }
    }
    
    /// <summary>
    /// Returns an empty string for every node, whatever is being dragged.
    /// </summary>
    public string OnDragOverString(LocalFolderTreeItem node)
    {
        return string.Empty;
    }
}
