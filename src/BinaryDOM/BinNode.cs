/*
 * Defines the abstract base for nodes in a binary document tree, and the list type that holds
 * their children. Nodes find their place in the tree through `ParentNode` and their parent's
 * `ChildNodes`; `OwnerDocument` and `RootNode` find the top of the tree by walking upward. Path
 * queries are compiled, checked against the owner document's schema when there is one, and then
 * run by a query object. An alternate view is another node built from this node's bytes,
 * optionally passed through a converter plugin. It is cached in two fields until `ContentChanged`
 * clears them, and writing it back reverses the conversion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Gartalia.DOMUtils;
using Gartalia.BinaryDOM.Plugins;

namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Child list used by every node type; it is a serializable `HugeList` with constructors for an
    /// empty list and for a copy of a sequence.
    /// </summary>
    [Serializable]
    public class BinNodeList : HugeList<BinNode> 
    { 
        public BinNodeList() { }
        public BinNodeList(IEnumerable<BinNode> collection) : base(collection) { }
    }

    public abstract class BinNode : ICloneable, IEnumerable, IBinNavigable 
    {
        /// <summary>
        /// Starts at -1 and stays there until `Position` is assigned; `BinStruct.Size` treats -1 as
        /// "not placed" and then sums its children instead.
        /// </summary>
        protected long position;

        protected BinNode()
        {
            this.position = -1;
        }

        /// <summary>
        /// copy constructor
        /// parent node and dependency graph is not cloned
        /// </summary>
        protected BinNode(BinNode other)
        {
            // Only the position is copied: `SchemaInfo`, `ParentNode`, `Dependencies` and the
            // cached alternate view start out null in the copy.
            this.position = other.position;
        }

        public BinNode ParentNode { get; set; }

        public BinNodeList Dependencies { get; internal set; }

        public BinNode NextSibling
        {
            get
            {
                if (this.ParentNode is not null)
                {
                    // Linear search for this node in the parent's list; a root node, or the last
                    // child, gets null.
                    HugeListNode<BinNode> n = this.ParentNode.ChildNodes.Find(this);
                    if (n is not null && n.Next is not null)
                        return n.Next.Value;
                }
                return null;
            }
        }

        public BinNode PreviousSibling
        {
            get
            {
                if (this.ParentNode is not null)
                {
                    // Mirrors `NextSibling`: a root node, or the first child, gets null.
                    HugeListNode<BinNode> n = this.ParentNode.ChildNodes.Find(this);
                    if (n is not null && n.Previous is not null)
                        return n.Previous.Value;
                }
                return null;
            }
        }

        public BinDocument OwnerDocument
        {
            get
            {
                // Starts at this node itself, so a document returns itself; a tree with no
                // document node at its top gives null.
                BinNode current = this;
                while (current is not null)
                {
                    if (current.NodeType == BinNodeType.DOCUMENT)
                        return (BinDocument)current;
                    current = current.ParentNode;
                }
                return null;
            }
        }

        public BinNode RootNode
        {
            get
            {
                // Unlike `OwnerDocument`, this never returns null; a node with no parent is its
                // own root.
                BinNode current = this;
                while (current.ParentNode is not null)
                {
                    current = current.ParentNode;
                }
                return current;
            }
        }

        // schema info
        public IBinSchemaInfo SchemaInfo { get; set; }

        // queries
        public BinNodeCollection SelectNodes(string xpath)
        {
            // When the owner document has a schema, the compiled expression is checked against it
            // before it runs. A collection result is returned as it is, and any other single node
            // is wrapped in a new collection with one child.
            BinDomQuery query = new();
            BinPathExpression expr = BinPathExpression.Compile(xpath);
            BinDocument doc = this.OwnerDocument;
            if (doc is not null && doc.Schema is not null)
            {
                // check expression to static types
                doc.Schema.CheckExpression(this, expr);
            }
            var node = query.Query(this, expr);
            if (node.NodeType == BinNodeType.COLLECTION)
                return (BinNodeCollection)node;
            else
                return new BinNodeCollection() { ChildNodes = { node } };
        }

        public BinNode SelectSingleNode(string xpath)
        {
            BinDomQuery query = new();
            BinPathExpression expr = BinPathExpression.Compile(xpath);
            BinDocument doc = this.OwnerDocument;
            if (doc is not null && doc.Schema is not null)
            {
                // check expression to static types
                doc.Schema.CheckExpression(this, expr);
            }
            // Runs the same schema check as `SelectNodes`, then returns the single node the query
            // produces.
            return query.QueryToNode(this, expr);
        }

        // navigator
        public BinPathNavigator CreateNavigator()
        {
            return new(this);
        }

        public string HelpString
        {
            get
            {
                if (this.SchemaInfo is not null && this.SchemaInfo.SchemaItem is not null)
                    return this.SchemaInfo.SchemaItem.HelpString;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Resolves which schema view applies, or null when none does. This requires a non-empty
        /// node, an owner document with a schema, and schema info on the node. An empty name, or
        /// the name given by the "alterview" annotation, selects that annotated view. Any other
        /// name is looked up and accepted only for an `ITEM_STRUCT` type whose structure name
        /// equals the view's `SourceStruct`. For example, "text" on a type whose structure is named
        /// "Rec" is kept only if that view's `SourceStruct` is "Rec".
        /// </summary>
        private BinSchemaView GetViewObject(string name)
        {
            BinSchemaView view = null;
            BinDocument doc = this.OwnerDocument;
            if (this.Count > 0 && doc is not null && doc.Schema is not null
                && this.SchemaInfo is not null)
            {
                string av_name = BinSchemaUtils.GetAnnotation(this.SchemaInfo, "alterview");
                if (string.IsNullOrEmpty(name) || name == av_name)
                {
                    // An empty annotation leaves the view null even when the requested name
                    // matched it.
                    if (av_name.Length > 0)
                        view = doc.Schema.FindView(av_name);
                }
                else
                {
                    // check path - must match current node
                    BinSchemaType type = this.SchemaInfo.SchemaType;
                    if (type != null && type.TypeCode == BinTypeCode.ITEM_STRUCT && type.Structure is not null)
                    {
                        view = doc.Schema.FindView(name);
                        if (view is not null && view.SourceStruct != type.Structure.Name)
                            view = null;
                    }
                }
            }
            return view;
        }

        /// <summary>
        /// alternate view section
        /// </summary>
        public bool HasAlternateView
        {
            get
            {
                // Checks only the annotation, so `GetAlternateView` can still return null when
                // there is no owner document, no schema, or no view by that name.
                return this.Count > 0 && BinSchemaUtils.AnnotationExists(this.SchemaInfo, "alterview");
            }
        }

        /// <summary>
        /// Cache for the last view read or written, keyed by the name it was requested under; a
        /// null name and an empty name count as the same key.
        /// </summary>
        private BinNode alterview = null;
        private string alterview_name = null;

        /// <summary>
        /// Drops the cached view so that the next `GetAlternateView` rebuilds it from the current
        /// bytes; `BinStruct`'s mutators call this after every structural change.
        /// </summary>
        public void ContentChanged()
        {
            this.alterview = null;
            this.alterview_name = null;
        }

        /// <summary>
        /// Get the alternate view named by name
        /// </summary>
        public BinNode GetAlternateView(string name, BinEventHandler handler)
        {
            // Returns the cached view only when the requested name matches the name it was stored
            // under, counting null and empty as equal.
            if (this.alterview is not null)
            {
                if ((string.IsNullOrEmpty(this.alterview_name) && string.IsNullOrEmpty(name))
                    || this.alterview_name == name)
                    return this.alterview;
            }

            BinSchemaView view = this.GetViewObject(name);
            if (view is not null)
            {
                Stream source;
                // pre-processing
                if (view.rule is not null)
                {
                    BinDomQuery query = new();
                    BinNode node = query.Query(this, new BinPathExpression(view.rule));
                    source = node.InnerBinStream;
                }
                else
                {
                    source = this.InnerBinStream;
                }
                // convert
                if (view.nspace is not null)
                {
                    IStreamConverter conversion_plugin = PluginManager.LoadConverter(view.nspace, view.Function);
                    if (conversion_plugin is not null)
                    {
                        // invoke plugin (pass stream prepared from BinNode)
                        TempStream stream = new();
                        // The converter writes into a temporary stream that is rewound before
                        // being read as the new source.
                        // The original source is disposed once converted, also when the converter
                        // throws, and before throwing when no converter loads.
                        using (source)
                            conversion_plugin.Convert(source, stream);
                        stream.Seek(0, SeekOrigin.Begin);
                        source = stream;
                    }
                    else
                    {
                        source.Dispose();
                        throw new BinException(this, "Cannot load encoding handler");
                    }
                }
                // build new node
                BinNode av = BinDocument.CreateNode(view.Type, view.rep, this);
                using (source)
                    av.ReadFrom(source, handler);
                // Cached under the name exactly as it was requested, so a later call with the same
                // name reuses this node.
                this.alterview = av;
                this.alterview_name = name;
                return av;
            }
            return null;
        }

        /// <summary>
        /// Set the alternate view named by name
        /// </summary>
        public void SetAlternateView(BinNode str, string name, BinEventHandler handler)
        {
            // A null node, or a name that resolves to no view, makes this call do nothing and
            // leaves the cache unchanged.
            if (str is not null)
            {
                BinSchemaView view = this.GetViewObject(name);
                if (view is not null)
                {
                    // Runs the reverse of `GetAlternateView`: the view node's bytes go through
                    // `ConvertBack` and are then parsed into this node or into the rule's target.
                    Stream source = str.InnerBinStream;
                    // deconvert
                    if (view.nspace is not null)
                    {
                        IStreamConverter conversion_plugin = PluginManager.LoadConverter(view.nspace, view.Function);
                        if (conversion_plugin is not null)
                        {
                            // invoke plugin (pass stream) to convert and serialize
                            TempStream stream = new();
                            using (source)
                                conversion_plugin.ConvertBack(source, stream);
                            stream.Seek(0, SeekOrigin.Begin);
                            source = stream;
                        }
                        else
                        {
                            source.Dispose();
                            throw new BinException(this, "Cannot load encoding handler");
                        }
                    }
                    // post-processing
                    using (source)
                    {
                        // With a rule, the converted bytes replace the contents of the node the
                        // rule selects, not this node.
                        if (view.rule is not null)
                        {
                            BinDomQuery query = new();
                            BinNode node = query.Query(this, new BinPathExpression(view.rule));
                            node.ReadFrom(source, handler);
                        }
                        else
                        {
                            this.ReadFrom(source, handler);
                        }
                    }

                    // Set last: when this node is a `BinStruct`, `ReadFrom` calls `RemoveAll`,
                    // which calls `ContentChanged` and clears the cache. Caching any earlier would
                    // be undone.
                    this.alterview = str;
                    this.alterview_name = name;
                }
            }
        }

        /// <summary>
        /// Throws only when no handler is given; with a handler the error is reported and control
        /// returns, so callers must carry on after reporting.
        /// </summary>
        protected void Panic(string msg, BinEventHandler handler)
        {
            var ex = new BinException(this, msg);
            if (handler is not null)
                handler(this, new BinEventArgs(ex, SeverityType.Error));
            else
                throw ex;
        }

        // data members
        public virtual long Position
        {
            get { return this.position; }
            set { this.position = value; }
        }

        public abstract bool HasChildNodes { get; }

        public abstract BinNodeList ChildNodes { get; }

        public abstract long Size { get; }

        /// <summary>
        /// `long.MaxValue` marks a node with no fixed size; parents use it to hand such a node all
        /// of the remaining bytes.
        /// </summary>
        public abstract long Capacity { get; }

        /// <summary>
        /// Number of direct children; `GetViewObject` and `HasAlternateView` treat 0 as "no view".
        /// </summary>
        public abstract long Count { get; }
        
        public abstract string Description { get; }

        public abstract BinStorage InnerBin { get; set; }

        public abstract Stream InnerBinStream { get; }

        public abstract BinNodeType NodeType { get; }

        /// <summary>
        /// Offset of `node` measured from this node; each subclass defines how it computes this.
        /// </summary>
        public abstract long GetVirtualPosition(BinNode node);

        public abstract void WriteTo(Stream str);

        public abstract void ReadFrom(Stream str, BinEventHandler handler);

        public abstract object Clone();

        public abstract IEnumerator GetEnumerator();

        /// <summary>
        /// Joins each dependency's `ToString` with no separator between them; returns an empty
        /// string when dependencies were never set.
        /// </summary>
        public string DumpDependencies()
        {
            if (this.Dependencies is not null)
            {
                StringBuilder msg = new("Dependencies: {");
                foreach (BinNode node in this.Dependencies)
                    msg.Append(node.ToString());
                msg.Append('}');
                return msg.ToString();
            }
            return string.Empty;
        }
    }
}
