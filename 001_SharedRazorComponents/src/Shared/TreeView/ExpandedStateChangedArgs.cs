/*
 * Holds event data for a tree node and its new expanded state. It is immutable, and only code in
 * the same assembly can construct it.
 */
namespace SharedRazorComponents.Shared.TreeView
{
    public class ExpandedStateChangedArgs<TNode>
    {
        internal ExpandedStateChangedArgs(TNode node, bool newState)
        {
            Node = node;
            NewState = newState;
        }

        public TNode Node { get; }
        public bool NewState { get; }
    }
}
