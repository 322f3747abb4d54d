/*
 * Renders TreeView<Node> with bUnit. Its callbacks read a node's Children, fill them from Kids on
 * load while counting loads, record the node passed to SelectedNodeChanged and print the name. The
 * test expands, selects by click, collapses and expands again, then selects a deep node from
 * outside.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using SharedRazorComponents.Shared.TreeView;
using Xunit;

namespace Tests.Browser;

public class TreeViewTests
{
    /// <summary>
    /// A node whose children stay null until loaded, as FolderTree and LocalFolderTreeItem do.
    /// </summary>
    private class Node
    {
        public string Name;
        public List<Node> Children;
        /// <summary>
        /// The list a load hands over; Children stays null until the load callback copies it in.
        /// </summary>
        public List<Node> Kids = new();
        public int Loads;
    }

    [Fact]
    public async Task ExpandingLoadsChildrenOnceSelectingReportsTheNodeAndSelectingFromOutsideExpandsItsParents()
    {
        var leaf = new Node { Name = "leaf" };
        var mid = new Node { Name = "mid", Kids = { leaf } };
        var top = new Node { Name = "top", Kids = { mid } };
        Node reported = null;
        using var ctx = new BunitContext();
        var cut = ctx.Render<TreeView<Node>>(p => p
            .Add(x => x.RootNodes, new[] { top })
            .Add(x => x.GetChildNodesCallback, n => n.Children)
            .Add(x => x.LoadChildNodesCallback, n => { n.Loads++; n.Children = n.Kids; return Task.FromResult<IEnumerable<Node>>(n.Children); })
            .Add(x => x.SelectedNodeChanged, n => reported = n)
            .Add(x => x.NodeTemplate, n => b => b.AddContent(0, n.Name)));

        Assert.DoesNotContain("mid", cut.Markup);
        cut.Find(".treeview-toggle").Click();
        Assert.Contains("mid", cut.Markup);
        Assert.Equal(1, top.Loads);

        // Label 1 is mid, the row below top; the click both reports mid and marks it as the only
        // selected node.
        cut.FindAll(".treeview-label")[1].Click();
        Assert.Same(mid, reported);
        Assert.Same(mid, cut.Instance.SelectedNode);
        Assert.Single(cut.FindAll(".treeview-node.selected"));

        // Collapse and expand again: the loaded children are kept.
        cut.Find(".treeview-toggle").Click();
        Assert.DoesNotContain("mid", cut.Markup);
        cut.Find(".treeview-toggle").Click();
        Assert.Equal(1, top.Loads);

        // Collapsed again, top opens with mid when leaf is selected from outside.
        mid.Children = mid.Kids;
        cut.Find(".treeview-toggle").Click();
        await cut.InvokeAsync(() => cut.Instance.SetSelectedNodeFromOut(leaf));
        Assert.Contains("leaf", cut.Markup);
        Assert.Same(leaf, cut.Instance.SelectedNode);
        // Selecting from outside did not raise SelectedNodeChanged, so the last reported node is
        // still mid.
        Assert.Same(mid, reported);
    }
}
