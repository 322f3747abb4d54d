/*
 * Declares three generic callback signatures that each take a parent node: two return its child
 * nodes, synchronously or as a Task, and one returns a bool.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;

namespace SharedRazorComponents.Shared.TreeView
{
    public delegate IEnumerable<TNode> GetChildNodesDelegate<TNode>(TNode parentNode);
    public delegate Task<IEnumerable<TNode>> LoadChildNodesDelegate<TNode>(TNode parentNode);
    public delegate bool IsNodeExpandedDelegate<TNode>(TNode parentNode);
}
