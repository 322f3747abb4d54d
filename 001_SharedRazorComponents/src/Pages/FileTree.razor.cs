/*
 * Wraps a generic TreeView over FolderTree nodes, building its markup by hand in BuildRenderTree
 * and wiring each tree callback to a method here. The root node is created only after the first
 * render, and a second render then hands it to the tree, so the tree first receives a null
 * RootNode. Selection, child loading, drag-over text and drops are passed on to the FileBrowser
 * parameter, which must be set for those paths. Nodes in edit mode capture their span in itemRef
 * so the browser's rename handlers can reach the element.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using SharedRazorComponents.Data;
using SharedRazorComponents.Shared.TreeView;

namespace SharedRazorComponents.Pages;

public class FileTree : ComponentBase
{

    /// <summary>
    /// Maps each rendered node to its name span. The element reference captures in the node
    /// template fill it and the rename handlers read it, so an entry exists only after that node
    /// has rendered.
    /// </summary>
    public Dictionary<FolderTree, ElementReference> itemRef { get; set; } = 
        new Dictionary<FolderTree, ElementReference>();

    /// <summary>
    /// Set by the component reference capture during rendering, so methods that read it need at
    /// least one render to have happened.
    /// </summary>
    private TreeView<FolderTree> theTree;
    private FolderTree rootTree;

    [Parameter]
    public EventCallback<SelectableItemBase> SelectedItemChanged { get; set; }
    
    [Parameter]
    public FileBrowser? FileBrowser { get; set; }
    
    [Parameter]
    public SelectableItemBase? Root { get; set; }

    /// <summary>
    /// Sequence numbers are fixed literals for each source position so the renderer's diff can
    /// match frames between renders; each branch of the node template uses its own numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<TreeView<FolderTree>>(0);
        builder.AddAttribute(1, "RootNode", rootTree);
        builder.AddAttribute(2, "SelectedNodeChanged", EventCallback.Factory.Create<FolderTree>(this, SelectedNodeChanged));
        builder.AddAttribute(3, "IsNodeExpandedCallback", new IsNodeExpandedDelegate<FolderTree>(IsNodeExpanded));
        builder.AddAttribute(4, "ExpandStateChanged", EventCallback.Factory.Create<ExpandedStateChangedArgs<FolderTree>>(this, ExpandedStateChanged));
        builder.AddAttribute(5, "GetChildNodesCallback", new GetChildNodesDelegate<FolderTree>(GetChildNodes));
        builder.AddAttribute(6, "LoadChildNodesCallback", new LoadChildNodesDelegate<FolderTree>(LoadChildNodes));
        builder.AddAttribute(7, "DragOverCallback", new DragOverDelegate<FolderTree>(DragOverString));
        builder.AddAttribute(8, "ItemsDropped", EventCallback.Factory.Create<FolderTree>(this, OnItemsDropped));
        builder.AddAttribute(9, "NodeTemplate", (RenderFragment<FolderTree>)(context => nodeBuilder =>
        {
            nodeBuilder.OpenElement(10, "span");
            nodeBuilder.AddAttribute(11, "title", context.Item.Name);
            // Cloud roots show their list-mode icon image beside the name. Other folders get a
            // folder icon and either an editable name or a plain one.
            if (context.Item.IsCloudRoot)
            {
                nodeBuilder.OpenElement(12, "span");
                nodeBuilder.OpenElement(13, "img");
                nodeBuilder.AddAttribute(14, "src", ImageSource.GetListModeIcon(context.Item));
                nodeBuilder.AddAttribute(15, "style", "height: 24px; margin-right:5px");
                nodeBuilder.CloseElement();
                nodeBuilder.OpenElement(16, "span");
                nodeBuilder.AddAttribute(17, "class", "filetext");
                nodeBuilder.AddContent(18, context.Item.Name);
                nodeBuilder.CloseElement();
                nodeBuilder.CloseElement();
            }
            else
            {
                nodeBuilder.AddMarkupContent(19, "<span style=\"font-weight: 100; font-size:20px; color: #4285F4; margin-right:5px\"><i class=\"far fa-folder\"></i></span>");
                if (context.Item.EditMode)
                {
                    nodeBuilder.OpenElement(20, "span");
                    nodeBuilder.AddAttribute(21, "contenteditable", "true");
                    // Key and blur events go to FileBrowser with the node's item and its captured
                    // span; the itemRef lookup needs the capture on this span to have run.
                    nodeBuilder.AddAttribute(22, "onkeyup", EventCallback.Factory.Create<KeyboardEventArgs>(this,
                        args => FileBrowser.OnRenameKeyUp(args, context.Item, itemRef[context])));
                    // Keyups and clicks inside the editable name stop here instead of bubbling to
                    // enclosing elements.
                    nodeBuilder.AddEventStopPropagationAttribute(23, "onkeyup", true);
                    nodeBuilder.AddAttribute(24, "onblur", EventCallback.Factory.Create<FocusEventArgs>(this,
                        args => FileBrowser.OnRenameBlur(args, context.Item, itemRef[context])));
                    nodeBuilder.AddEventStopPropagationAttribute(25, "onclick", true);
                    nodeBuilder.AddAttribute(26, "style", "margin:0px; width:100%; height:100%;");
                    nodeBuilder.AddElementReferenceCapture(27, value => itemRef[context] = value);
                    nodeBuilder.AddContent(28, context.Item.Name);
                    nodeBuilder.CloseElement();
                }
                else
                {
                    nodeBuilder.OpenElement(29, "span");
                    nodeBuilder.AddAttribute(30, "style", "margin:0px;user-select:none");
                    nodeBuilder.AddElementReferenceCapture(31, value => itemRef[context] = value);
                    nodeBuilder.AddContent(32, context.Item.Name);
                    nodeBuilder.CloseElement();
                }
            }
            nodeBuilder.CloseElement();
        }));
        builder.AddComponentReferenceCapture(33, value => theTree = (TreeView<FolderTree>)value);
        builder.CloseComponent();
    }
    
    public FolderTree GetSelected()
    {
        return theTree.SelectedNode;
    }

    /// <summary>
    /// Does nothing when the tree already selects currentDir's node, or before rootTree exists, so
    /// calls made before the first render return quietly. Otherwise it searches from the root using
    /// the browser's current directory path and selects the node if one is found.
    /// </summary>
    public async Task ChangeSelected(SelectableItemBase currentDir)
    {
        if (theTree.SelectedNode == null || theTree.SelectedNode.Item != currentDir)
        {
            if(rootTree == null)
            {
                return;
            }
            var foundFolderTree = await rootTree.FindFolderTree(currentDir, FileBrowser.currentDir.FullPathName);
            if (foundFolderTree != null)
            {
                await theTree.SetSelectedNodeFromOut(foundFolderTree);
            }
        }
    }
    
    public async Task SetSelectedNodeFromOut(FolderTree node)
    {
        await theTree.SetSelectedNodeFromOut(node);
    }

    public async Task RefreshSelectedChildren()
    {
        if (theTree.SelectedNode != null)
        {
            await theTree.SelectedNode.LoadChildren();
        }
    }

    /// <summary>
    /// On the first render only, builds the root node from Root, selects the browser's current
    /// directory if one is set, and requests a re-render so TreeView receives the new root.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender)
        {
            rootTree = new FolderTree(Root, true);

            if (FileBrowser != null && FileBrowser.currentDir != null)
            {
                await ChangeSelected(FileBrowser.currentDir);
            }

            await InvokeAsync(() => { StateHasChanged(); });
        }
    }

    public IEnumerable<FolderTree> GetChildNodes(FolderTree parent)
    {
        return parent.Children;
    }

    public IEnumerable<FolderTree>? GetSelectedChildNodes()
    {
        return GetChildNodes(theTree.SelectedNode);
    }

    /// <summary>
    /// For the folder the browser is currently showing, children are built from its already ordered
    /// file list instead of being loaded again; any other folder loads its own children. parent
    /// must not be null.
    /// </summary>
    public async Task<IEnumerable<FolderTree>?> LoadChildNodes(FolderTree? parent)
    {
        if (parent.Item == FileBrowser.currentDir)
        {
            return parent.LoadChildrenFromList(FileBrowser.orderedSubFiles);
        }
        else
        {
            return await parent.LoadChildren();
        }
    }

    public async Task<IEnumerable<FolderTree>?> LoadSelectedChildNodes()
    {
        return await LoadChildNodes(theTree.SelectedNode);
    }

    private bool IsNodeExpanded(FolderTree? node)
    {
        return node.IsExpanded;
    }

    /// <summary>
    /// A cleared selection is passed on as null; otherwise the node's underlying item, not the
    /// FolderTree, is reported.
    /// </summary>
    private async Task SelectedNodeChanged(FolderTree node)
    {
        if(node == null)
        {
            await SelectedItemChanged.InvokeAsync(null);
        }
        else
        {
            await SelectedItemChanged.InvokeAsync(node.Item);
        }
    }

    /// <summary>
    /// Stores the new state on the node itself, which IsNodeExpanded reads back.
    /// </summary>
    private void ExpandedStateChanged(ExpandedStateChangedArgs<FolderTree> arg)
    {
        arg.Node.IsExpanded = arg.NewState;
    }

    /// <summary>
    /// Moves the dragged items into the drop target's folder first, then refreshes the browser's
    /// listing so the move shows.
    /// </summary>
    private async Task OnItemsDropped(FolderTree item)
    {
        await FileBrowser.MoveDraggedItemsToFolder(item.Item);
        await FileBrowser.RefreshSubFiles(false, true);
    }

    public string DragOverString(FolderTree node)
    {
        return FileBrowser.DragOver(node.Item);
    }
}
