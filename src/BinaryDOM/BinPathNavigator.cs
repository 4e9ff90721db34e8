namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Visits the nodes below the node it was created on, in document order.
    /// </summary>
    public class BinPathNavigator
    {
        readonly BinNode start;

        /// <summary>
        /// The list entry of the node returned last, so a walk that passes each returned node
        /// back in does not search the parent's list at every step.
        /// </summary>
        HugeListNode<BinNode> current;

        public BinPathNavigator(BinNode node)
        {
            start = node;
        }

        /// <summary>
        /// The node after node in a depth-first pre-order walk: its first child, else its next
        /// sibling, else the next sibling of the nearest ancestor that has one. Null when the walk
        /// has left the navigator's start node.
        /// </summary>
        public BinNode Descendant(BinNode node)
        {
            HugeListNode<BinNode> entry = current is not null && current.Value == node ? current : null;
            current = null;
            if (node.HasChildNodes)
            {
                current = node.ChildNodes.First;
                return current.Value;
            }
            while (node != start && node.ParentNode is not null)
            {
                entry ??= node.ParentNode.ChildNodes.Find(node);
                if (entry is not null && entry.Next is not null)
                {
                    current = entry.Next;
                    return current.Value;
                }
                node = node.ParentNode;
                entry = null;
            }
            return null;
        }
    }
}
