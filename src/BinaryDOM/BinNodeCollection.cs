/*
 * A node that groups other nodes without owning them, as `SelectNodes` uses it for query results.
 * Children added here keep their own `ParentNode`, and a copy shares the same child objects. Size,
 * bytes, streams, reads and writes are each the children's values taken one after another in list
 * order. Its capacity is unbounded, so a parent that distributes bytes gives it all of the
 * remainder.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    public class BinNodeCollection : BinNode 
    {
        readonly BinNodeList children;

        public BinNodeCollection()
        {
            // Children are added directly to this list or through `AddUnique`; no parent link is
            // set on them.
            this.children = [];
        }

        /// <summary>
        /// copy constructor
        /// parent node is not cloned
        /// </summary>
        public BinNodeCollection(BinNodeCollection other) : base(other)
        {
            // Only the list is new: a change made through either collection to a shared child
            // shows up in both.
            this.children = [];
            foreach (BinNode node in other.ChildNodes)
            {
                this.children.Add(node); // common reference
            }
        }

        public BinNode this[long index]
        {
            get
            {
                return this.children[index].Value;
            }
        }

        public override bool HasChildNodes
        {
            get
            {
                return this.children.Count > 0;
            }
        }

        public override BinNodeList ChildNodes
        {
            get
            {
                return this.children;
            }
        }

        public override long Size
        {
            get
            {
                // Plain sum of the children's sizes, with no gaps between them.
                long size = 0;
                for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                {
                    size += node.Value.Size;
                }
                return size;
            }
        }

        public override long Capacity
        {
            get
            {
                // Reported as unbounded, so a `BinStruct` or collection that sets `InnerBin` gives
                // this node every remaining byte.
                return long.MaxValue;
            }
        }

        public override long Count
        {
            get { return this.children.Count; }
        }

        public override object Clone()
        {
            return new BinNodeCollection(this);
        }

        public override BinStorage InnerBin
        {
            get
            {
                // The caller owns the returned storage. Each child's storage is disposed right
                // after its bytes are appended.
                BinStorage result = new();
                for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                {
                    using BinStorage data = node.Value.InnerBin;
                    result.AddRange(data);
                }
                return result;
            }
            set
            {
                // Splits `value` across the children in order, each taking its capacity, and an
                // unbounded child takes all that is left. For example, 10 bytes over capacities 4
                // and unbounded gives bytes 0–3 and 4–9. Three children of capacity 4 with only 8
                // bytes throws at the third child. Bytes beyond the last child are ignored.
                long pos = 0;
                using BinStorage data = new();
                for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                {
                    if (pos >= value.Count)
                        throw new BinException(this, "Not enough data for collection");
                    long capacity = node.Value.Capacity;
                    if (capacity == long.MaxValue)
                        capacity = value.Count - pos;
                    value.Copy(data, pos, capacity);
                    node.Value.InnerBin = data;
                    pos += capacity;
                }
            }
        }

        public override Stream InnerBinStream
        {
            // process all children
            get { return new BinCollectionNodeStream(this); }
        }
        
        public override BinNodeType NodeType
        {
            get { return BinNodeType.COLLECTION; }
        }

        /// <summary>
        /// Returns 0 when `node` is not found in this collection, which cannot be told apart from
        /// an offset of 0.
        /// </summary>
        public override long GetVirtualPosition(BinNode node)
        {
            long pos = 0;
            if (this.FindNode(this, node, ref pos)) 
                return pos;
            else
                return 0;
        }

        /// <summary>
        /// Depth-first search that adds the size of every leaf passed before the target, while
        /// branch nodes contribute only through their leaves. For example, with children A (a leaf
        /// of size 3) and B (leaves of sizes 2 and 5), B's second leaf gets offset 3 + 2 = 5.
        /// </summary>
        private bool FindNode(BinNode parent, BinNode node, ref long pos)
        {
            if (node == parent) 
                return true;
            if (parent.HasChildNodes)
            {
                foreach (BinNode child in parent.ChildNodes)
                {
                    if (this.FindNode(child, node, ref pos)) 
                        return true;
                }
            }
            else pos += parent.Size; // add sizes
            return false;
        }

        /// <summary>
        /// Ignores null and any item already present; `Contains` scans the whole list, so each call
        /// is linear.
        /// </summary>
        public void AddUnique(BinNode item)
        {
            if (item is not null && !this.children.Contains(item))
                this.children.AddLast(item);
        }

        public override IEnumerator GetEnumerator()
        {
            return this.children.GetEnumerator();
        }

        public override void WriteTo(Stream str)
        {
            for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
            {
                node.Value.WriteTo(str);
            }
        }

        /// <summary>
        /// Every child reads from the same stream one after another, so each child starts where the
        /// previous one stopped.
        /// </summary>
        public override void ReadFrom(Stream str, BinEventHandler handler)
        {
            for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
            {
                node.Value.ReadFrom(str, handler);
            }
        }

        public override string ToString()
        {
            StringBuilder msg = new("Collection {");
            msg.Append(Environment.NewLine);
            for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
            {
                msg.Append(node.Value.ToString());
            }
            msg.Append('}');
            return msg.ToString();
        }

        public override string Description
        {
            get { return "Collection"; }
        }
    }
}
