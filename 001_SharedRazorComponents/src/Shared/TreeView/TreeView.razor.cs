/*
 * Renders a generic tree by building the render tree by hand, with RenderNodes recursing into each
 * expanded node. Expanding a node whose children are unknown loads them first. A node that renders
 * expanded with unknown children is queued in toLoad, shown with a placeholder, loaded after the
 * render, and then drawn again. Selection is kept here and reported through SelectedNodeChanged,
 * and SetSelectedNodeFromOut searches the known children to expand a node's ancestors.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SharedRazorComponents.Shared.TreeView
{
    public delegate string DragOverDelegate<TNode>(TNode node);

    /// <summary>
    /// A tree of nested lists. Children are asked for with GetChildNodesCallback; a node whose
    /// children are still null is loaded with LoadChildNodesCallback when it is expanded. The
    /// expanded state is read from IsNodeExpandedCallback when given, else kept here.
    /// </summary>
    public class TreeView<TNode> : ComponentBase where TNode : class
    {
        /// <summary>
        /// When set, this single root wins and RootNodes is ignored; with neither set, the tree is
        /// empty.
        /// </summary>
        [Parameter] public TNode RootNode { get; set; }
        [Parameter] public IEnumerable<TNode> RootNodes { get; set; }
        [Parameter] public EventCallback<TNode> SelectedNodeChanged { get; set; }
        [Parameter] public IsNodeExpandedDelegate<TNode> IsNodeExpandedCallback { get; set; }
        [Parameter] public EventCallback<ExpandedStateChangedArgs<TNode>> ExpandStateChanged { get; set; }
        [Parameter] public GetChildNodesDelegate<TNode> GetChildNodesCallback { get; set; }
        [Parameter] public LoadChildNodesDelegate<TNode> LoadChildNodesCallback { get; set; }
        /// <summary>
        /// Its result becomes the node's inline ondragover script; an empty string makes the node no
        /// drop target.
        /// </summary>
        [Parameter] public DragOverDelegate<TNode> DragOverCallback { get; set; }
        [Parameter] public EventCallback<TNode> ItemsDropped { get; set; }
        [Parameter] public RenderFragment<TNode> NodeTemplate { get; set; }

        public TNode SelectedNode { get; private set; }

        /// <summary>
        /// Uses TNode's own equality; SetExpanded updates it even when IsNodeExpandedCallback
        /// decides the state, in which case it is never read.
        /// </summary>
        private readonly HashSet<TNode> expanded = new HashSet<TNode>();
        /// <summary>
        /// Entries are never removed, so once a node's children are stored here it is not loaded
        /// again.
        /// </summary>
        private readonly Dictionary<TNode, IEnumerable<TNode>> loaded = new Dictionary<TNode, IEnumerable<TNode>>();
        /// <summary>
        /// Nodes shown expanded whose children are not known yet; OnAfterRenderAsync loads them.
        /// </summary>
        private readonly HashSet<TNode> toLoad = new HashSet<TNode>();

        private IEnumerable<TNode> Roots => RootNode != null ? new[] { RootNode } : RootNodes ?? Enumerable.Empty<TNode>();

        private bool IsExpanded(TNode node) => IsNodeExpandedCallback != null ? IsNodeExpandedCallback(node) : expanded.Contains(node);

        /// <summary>
        /// GetChildNodesCallback wins, a null from it falls back to the loaded cache, and null
        /// overall means the children are not known yet.
        /// </summary>
        private IEnumerable<TNode> ChildrenOf(TNode node) => GetChildNodesCallback?.Invoke(node) ?? loaded.GetValueOrDefault(node);

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "treeview");
            // Regions give each recursive RenderNodes call its own sequence-number space, so the
            // fixed numbers 0 to 17 can repeat at every level.
            builder.OpenRegion(2);
            RenderNodes(builder, Roots);
            builder.CloseRegion();
            builder.CloseElement();
        }

        private void RenderNodes(RenderTreeBuilder builder, IEnumerable<TNode> nodes)
        {
            foreach (var node in nodes)
            {
                var children = ChildrenOf(node);
                bool isExpanded = IsExpanded(node);
                builder.OpenElement(0, "li");
                // Keys each item by its node so that elements follow nodes when the list changes;
                // two siblings with equal nodes make Blazor throw.
                builder.SetKey(node);
                builder.OpenElement(1, "div");
                // With TNode constrained only to class, == compares references here, so an equal
                // but distinct instance is not marked selected.
                builder.AddAttribute(2, "class", node == SelectedNode ? "treeview-node selected" : "treeview-node");
                var dragOver = DragOverCallback?.Invoke(node);
                if (!string.IsNullOrEmpty(dragOver))
                {
                    builder.AddAttribute(3, "ondragover", dragOver);
                    builder.AddAttribute(4, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => ItemsDropped.InvokeAsync(node)));
                }
                builder.OpenElement(5, "span");
                builder.AddAttribute(6, "class", "treeview-toggle");
                builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(node)));
                // A node known to have no children gets no arrow.
                if (children == null || children.Any())
                {
                    builder.OpenElement(8, "i");
                    builder.AddAttribute(9, "class", isExpanded ? "fa fa-fw fa-caret-down" : "fa fa-fw fa-caret-right");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(10, "span");
                builder.AddAttribute(11, "class", "treeview-label");
                builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Select(node)));
                builder.AddContent(13, NodeTemplate, node);
                builder.CloseElement();
                builder.CloseElement();
                if (isExpanded)
                {
                    if (children == null)
                    {
                        // Rendering cannot await, so the load is queued for OnAfterRenderAsync and
                        // a placeholder list is shown in the meantime.
                        toLoad.Add(node);
                        builder.AddMarkupContent(14, "<ul class=\"treeview\"><li>...</li></ul>");
                    }
                    else
                    {
                        builder.OpenElement(15, "ul");
                        builder.AddAttribute(16, "class", "treeview");
                        builder.OpenRegion(17);
                        RenderNodes(builder, children);
                        builder.CloseRegion();
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
        }

        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Copies and clears the queue before awaiting, so nodes queued by renders during the
            // loads stay for the next pass.
            if (toLoad.Count == 0)
                return;
            var nodes = toLoad.ToList();
            toLoad.Clear();
            foreach (var node in nodes)
                await Load(node);
            // One re-render after all loads shows the children; a node that loaded empty then
            // loses its arrow.
            StateHasChanged();
        }

        /// <summary>
        /// A missing callback or a null result is stored as an empty list, so the node counts as
        /// known and childless instead of loading again.
        /// </summary>
        private async Task Load(TNode node)
        {
            if (LoadChildNodesCallback != null)
                loaded[node] = await LoadChildNodesCallback(node) ?? Enumerable.Empty<TNode>();
            else
                loaded[node] = Enumerable.Empty<TNode>();
        }

        /// <summary>
        /// Loads before marking the node expanded, so the next render shows its children rather
        /// than the placeholder. ExpandStateChanged is raised on every call, even when the state
        /// does not change. With IsNodeExpandedCallback set, the owner must update its own state
        /// from that event, or a toggle shows no change.
        /// </summary>
        private async Task SetExpanded(TNode node, bool state)
        {
            if (state && ChildrenOf(node) == null)
                await Load(node);
            if (state)
                expanded.Add(node);
            else
                expanded.Remove(node);
            await ExpandStateChanged.InvokeAsync(new ExpandedStateChangedArgs<TNode>(node, state));
        }

        private Task Toggle(TNode node) => SetExpanded(node, !IsExpanded(node));

        private async Task Select(TNode node)
        {
            // Set before the event is raised, so handlers read the new selection.
            SelectedNode = node;
            await SelectedNodeChanged.InvokeAsync(node);
        }

        /// <summary>
        /// Selects a node chosen elsewhere without raising SelectedNodeChanged, and expands the
        /// loaded nodes above it so that it shows.
        /// </summary>
        public async Task SetSelectedNodeFromOut(TNode node)
        {
            SelectedNode = node;
            // Only children already known through ChildrenOf are searched, so a node under an
            // unloaded parent is not found; it is still selected, but nothing expands.
            var path = new List<TNode>();
            if (FindPath(Roots, node, path))
            {
                // Take drops the last entry, the target itself: a path of root, A, B expands root
                // and A but not B.
                foreach (var ancestor in path.Take(path.Count - 1).Where(n => !IsExpanded(n)))
                    await SetExpanded(ancestor, true);
            }
            await InvokeAsync(StateHasChanged);
        }

        /// <summary>
        /// Depth-first search that pushes each node onto path and pops it at a dead end, so when it
        /// returns true path holds the route from a root down to target; == compares references, as
        /// in rendering.
        /// </summary>
        private bool FindPath(IEnumerable<TNode> nodes, TNode target, List<TNode> path)
        {
            foreach (var node in nodes)
            {
                path.Add(node);
                if (node == target || FindPath(ChildrenOf(node) ?? Enumerable.Empty<TNode>(), target, path))
                    return true;
                path.RemoveAt(path.Count - 1);
            }
            return false;
        }
    }
}
