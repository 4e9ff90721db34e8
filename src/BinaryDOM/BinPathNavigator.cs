using System.Collections.Generic;

namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Visits the nodes below the node it was created on, in document order.
    /// </summary>
    public class BinPathNavigator
    {
        readonly BinNode start;

        /// <summary>
        /// The list entries from a child of the start node down to the node returned last, so a
        /// walk that passes each returned node back in never searches a list.
        /// </summary>
        readonly Stack<HugeListNode<BinNode>> path = new();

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
            if (path.Count == 0 ? node != start : path.Peek().Value != node)
                FindPath(node);
            if (node.HasChildNodes)
            {
                path.Push(node.ChildNodes.First);
                return node.ChildNodes.First.Value;
            }
            while (path.Count > 0)
            {
                HugeListNode<BinNode> entry = path.Pop();
                if (entry.Next is not null)
                {
                    path.Push(entry.Next);
                    return entry.Next.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Rebuilds path for a node that is not the one returned last, searching each parent's
        /// list once on the way up to the start node.
        /// </summary>
        private void FindPath(BinNode node)
        {
            List<HugeListNode<BinNode>> entries = [];
            for (; node != start && node.ParentNode is not null; node = node.ParentNode)
            {
                HugeListNode<BinNode> entry = node.ParentNode.ChildNodes.Find(node);
                if (entry is null)
                    break;
                entries.Add(entry);
            }
            path.Clear();
            for (int i = entries.Count - 1; i >= 0; i--)
                path.Push(entries[i]);
        }
    }
}
