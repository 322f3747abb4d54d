using Microsoft.AspNetCore.Components;

namespace SharedRazorComponents.Shared.TreeView
{
    /// <summary>
    /// Called for the node under a dragged item; returns a string for that node.
    /// </summary>
    public delegate string DragOverDelegate<TNode>(TNode node);
}
