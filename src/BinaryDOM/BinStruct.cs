/*
 * A structured node that owns an ordered list of children and keeps their positions and parent
 * links up to date. When a readable, seekable data source is attached, its bytes and stream are
 * read from that source over the window from `Position` to `Position` plus `Size`. Otherwise they
 * are built from the children. Every mutator sets the new child's parent and calls
 * `ContentChanged`, so a cached alternate view is rebuilt on next use. `ReadFrom` discards the
 * current children and has a `BinReader` parse the structure from a stream.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    public class BinStruct : BinNode 
    {
        readonly BinNodeList children;
        /// <summary>
        /// Optional backing stream; it is not copied by the copy constructor, so a clone builds its
        /// bytes from its children.
        /// </summary>
        Stream stream;

        public BinStruct()
        {
            this.children = [];
        }

        /// <summary>
        /// copy constructor
        /// parent node is not cloned
        /// </summary>
        public BinStruct(BinStruct other) : base(other)
        {
            this.children = [];
            foreach (BinNode node in other.ChildNodes)
            {
                // Unlike `BinNodeCollection`, children are deep-cloned and re-parented here, so
                // the copy owns its subtree.
                BinNode new_node = (BinNode)node.Clone();	// new node
                new_node.ParentNode = this;
                this.children.Add(new_node);
            }
        }

        /// <summary>
        /// Internal flag; the copy constructor does not copy it.
        /// </summary>
        internal bool ItemRejected { get; set; }

        // set in case data source is stream
        internal Stream DataSource 
        { 
            get { return this.stream; }
            set 
            {
                // A stream that cannot both read and seek is ignored, and the previous data source
                // stays in place.
                if (value.CanRead && value.CanSeek)
                    this.stream = value;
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

        public override long Position
        {
            get { return this.position; }
            // Places the children one after another from `value`; for example, 100 with child
            // sizes 4 and 8 gives positions 100 and 104. Nested structs receive their position
            // through this same override and place their own children in turn.
            set
            {
                this.position = value;
                long pos = value;
                for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                {
                    node.Value.Position = pos;
                    pos += node.Value.Size;
                }
            }
        }

        public override long Size
        {
            get
            {
                long size = 0;
                // Once placed, the size runs from this node's start to the end of its last child,
                // covering any gaps. For example, `Position` 100 and a last child at 140 with size
                // 10 gives 50. An empty struct has size 0.
                if (Position != -1)
                {
                    HugeListNode<BinNode> last = this.children.Last;
                    if (last is not null)
                    {
                        size = last.Value.Position + last.Value.Size - Position;
                    }
                }
                else
                {
                    // While the node is unplaced (-1), the size is the sum of the children's
                    // sizes.
                    for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                    {
                        size += node.Value.Size; // lazy loading
                    }
                }
                return size;
            }
        }

        public override long Capacity
        {
            get
            {
                // Sum of the children's capacities, but the result is unbounded as soon as any
                // child is unbounded.
                long result = 0;
                for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                {
                    long capacity = node.Value.Capacity;
                    if (capacity == long.MaxValue)
                        return long.MaxValue;
                    result += capacity;
                }
                return result;
            }
        }

        public override long Count
        {
            get { return this.children.Count; }
        }

        public override object Clone()
        {
            return new BinStruct(this);
        }

        public override long GetVirtualPosition(BinNode node)
        {
            // Assumes `node`'s position lies within this struct; the result is a plain difference,
            // with no check that `node` is a descendant.
            return node.Position - this.Position;
        }

        public BinNode FirstChild
        {
            get
            {
                return this.children.Count > 0 ? this.children.First.Value : null;
            }
        }

        public BinNode LastChild
        {
            get
            {
                return this.children.Count > 0 ? this.children.Last.Value : null;
            }
        }

        public override BinStorage InnerBin
        {
            get
            {
                BinStorage result;

                // Reads this node's window from the data source when there is one; if that yields
                // no bytes, the children's bytes are concatenated instead.
                if (this.stream is not null)
                {
                    result = new(this.stream, this.Position, this.Size);
                }
                else
                    result = new();

                // lazy loading
                if (result.Count == 0)
                {
                    for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                    {
                        using BinStorage data = node.Value.InnerBin;
                        result.AddRange(data);
                    }
                }
                
                return result;
            }
            set
            {
                // Like `BinNodeCollection.InnerBin`, this slices `value` across the children.
                // However, it advances by each child's `Size` after assignment rather than by the
                // slice length, and it clears the cached view when done.
                long pos = 0;
                using BinStorage data = new();
                for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
                {
                    if (pos >= value.Count)
                        throw new BinException(this, "Not enough data for structure");
                    long capacity = node.Value.Capacity;
                    if (capacity == long.MaxValue)
                        capacity = value.Count - pos;
                    value.Copy(data, pos, capacity);
                    node.Value.InnerBin = data;
                    pos += node.Value.Size;
                }
                this.ContentChanged();
            }
        }

        public override Stream InnerBinStream
        {
            get
            {
                if (this.stream is not null)
                {
                    // A window over the data source from `Position` with length `Size`; without a
                    // source the stream is assembled from the children.
                    return new LimitedStream(this.stream, this.Position, this.Size);
                }
                return new BinCollectionNodeStream(this);
            }
        }
        
        public override BinNodeType NodeType
        {
            get { return BinNodeType.STRUCT; }
        }
        
        /// <summary>
        /// Each insert sets the parent before linking the child and clears the cached view
        /// afterwards; the node is not detached from any previous parent.
        /// </summary>
        public BinNode AppendChild(BinNode newChild)
        {
            newChild.ParentNode = this;
            this.children.AddLast(newChild);
            this.ContentChanged();
            return newChild;
        }

        public BinNode InsertAfter(BinNode newChild, BinNode refChild)
        {
            newChild.ParentNode = this;
            this.children.AddAfter(refChild, newChild);
            this.ContentChanged();
            return newChild;
        }

        public BinNode InsertBefore(BinNode newChild, BinNode refChild)
        {
            newChild.ParentNode = this;
            this.children.AddBefore(refChild, newChild);
            this.ContentChanged();
            return newChild;
        }

        public BinNode PrependChild(BinNode newChild)
        {
            newChild.ParentNode = this;
            this.children.AddFirst(newChild);
            this.ContentChanged();
            return newChild;
        }

        public void RemoveAll()
        {
            // Parent links are cleared before the list is emptied, so removed children no longer
            // report this struct as their parent.
            for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
            {
                node.Value.ParentNode = null;
            }

            this.children.Clear();
            this.ContentChanged();
        }

        public BinNode RemoveChild(BinNode oldChild)
        {
            // A child that is not found is returned unchanged, and its parent and the cached view
            // are left as they were.
            if (this.children.Remove(oldChild))
            {
                oldChild.ParentNode = null;
                this.ContentChanged();
            }
            return oldChild;
        }

        public void RemoveLastChild()
        {
            // Removing from an empty struct does nothing and leaves the cached view in place.
            if (this.children.Last is not null)
            {
                this.children.Last.Value.ParentNode = null;
                this.children.RemoveTail();
                this.ContentChanged();
            }
        }

        public void RemoveFirstChild()
        {
            if (this.children.First is not null)
            {
                this.children.First.Value.ParentNode = null;
                this.children.RemoveHead();
                this.ContentChanged();
            }
        }

        public BinNode ReplaceChild(BinNode newChild, BinNode oldChild)
        {
            // The new child goes in right after the old one before the old one is removed, so it
            // takes the same place. When `oldChild` is absent nothing changes, but `newChild` is
            // still returned.
            HugeListNode<BinNode> node = this.children.Find(oldChild);
            if (node is not null)
            {
                this.children.AddAfter(node, newChild);
                this.children.Remove(node);
                oldChild.ParentNode = null;
                newChild.ParentNode = this;
                this.ContentChanged();
            }
            return newChild;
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

        public override void ReadFrom(Stream str, BinEventHandler handler)
        {
            // Existing children are dropped first. The reader then rebuilds them from the stream
            // and takes the dependency-detection setting from the owner document, if there is one.
            this.RemoveAll();
            BinReader reader = new();
            BinDocument doc = this.OwnerDocument;
            if (doc is not null)
                reader.DetectDependencies = doc.DetectDependencies;
            reader.ParseStructure(this, str, handler);
        }
        
        public override string ToString()
        {
            StringBuilder msg = new();
            // Writes "document " whenever a derived type reports a node type other than `STRUCT`.
            if (NodeType == BinNodeType.STRUCT)
                msg.Append("struct ");
            else
                msg.Append("document ");
            if (this.SchemaInfo is not null && this.SchemaInfo.SchemaType is not null)
            {
                msg.Append(this.SchemaInfo.SchemaType.Name);
                msg.Append(' ');
            }
            msg.Append('{');
            msg.Append(Environment.NewLine);
            for (HugeListNode<BinNode> node = this.children.First; node is not null; node = node.Next)
            {
                msg.Append(node.Value.ToString());
            }
            msg.Append('}');
            msg.Append(this.DumpDependencies());
            msg.Append(Environment.NewLine);
            return msg.ToString();
        }

        public override string Description
        {
            get
            {
                string desc = string.Empty;
                // For example, an item named "Header" with type "HDR" gives "Header: HDR". When
                // the type is missing, the item name is replaced by "Structure" or "Document".
                if (this.SchemaInfo is not null)
                {
                    if (this.SchemaInfo.SchemaItem is not null)
                        desc = this.SchemaInfo.SchemaItem.Name + ": ";
                    if (this.SchemaInfo.SchemaType is not null)
                        desc += this.SchemaInfo.SchemaType.Name;
                    else if (NodeType == BinNodeType.STRUCT)
                        desc = "Structure";
                    else
                        desc = "Document";
                }
                else if (NodeType == BinNodeType.STRUCT)
                    desc = "Structure";
                else
                    desc = "Document";

                return desc;
            }
        }

        public string LongDescription
        {
            get
            {
                // Help text comes from the structure definition of the schema type, not from the
                // item, unlike `HelpString`.
                if (this.SchemaInfo is not null && this.SchemaInfo.SchemaType is not null
                    && this.SchemaInfo.SchemaType.Structure is not null)
                    return this.SchemaInfo.SchemaType.Structure.HelpString;
                return string.Empty;
            }
        }
    }
}
