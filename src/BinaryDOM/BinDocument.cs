/*
 * Root of a binary DOM tree: a structure that also holds the schema and the DetectDependencies
 * flag, which ReadFrom and Validate pass on to the reader and the validator. Static helpers build
 * free-standing nodes. CreateStructure(string) and CreateNode build schema-typed nodes, and
 * CreateNode sizes arrays by a query around an existing node. FindNodeByPosition maps a byte
 * offset to the leaf that covers it. CreateStructure(string) needs Schema to be set, either by
 * assignment or by Validate.
 */
using System.IO;
using System.Runtime.CompilerServices;

using Gartalia.DOMUtils;
using System;

namespace Gartalia.BinaryDOM
{
    public class BinDocument : BinStruct
	{
		public BinDocument()
        {
        }


		/// <summary>
		/// Carries over the schema and the flag, so a copy can still create schema-typed structures
		/// and reads or validates like its source.
		/// </summary>
		public BinDocument(BinDocument other) : base(other)
        {
            Schema = other.Schema;
            DetectDependencies = other.DetectDependencies;
        }
		
        public override BinNodeType NodeType
        {
			get { return BinNodeType.DOCUMENT;}
		}


        public BinSchema Schema
        {
            get;
            set;
        }


        public override object Clone()
        {
			return new BinDocument(this);
		}

        public bool DetectDependencies
        {
            get;
            set;
        }

        /// <summary>
        /// Creates a BinStructure populated by a list of nodes
        /// </summary>
        /// <param name="nodes">Any BinNodes</param>
        /// <returns></returns>
        public static BinStruct CreateStructure(BinNode[] nodes)
        {
            BinStruct str = new BinStruct();
            if (nodes != null)
            {
                foreach (BinNode node in nodes)
                {
                    str.AppendChild(node);
                }
            }
            return str;
        }

        public static BinValue CreateValue(TypeCode typ, object val)
        {
            BinValue value = new BinValue(typ);
            value.Value.Assign(val);
            return value;
        }

        public static BinValueArray CreateValueArray(TypeCode typ, long dsize, byte[] data)
        {
            // dsize is the element limit, and long.MaxValue means unbounded. A bounded array must
            // end exactly full or FinishAddValues throws BinException; for example, a limit of 3
            // with 4-byte elements needs exactly 12 bytes.
            BinValueArray value = new BinValueArray(typ, dsize);
            value.AddValues(data);
            value.FinishAddValues();
            return value;
        }

        public static BinValueArray CreateValueArray(TypeCode typ, long dsize, Stream data)
        {
            BinValueArray value = new BinValueArray(typ, dsize);
            value.AddValues(data);
            value.FinishAddValues();
            return value;
        }


        /// <summary>
        /// Creates a structure identified by its name.
        /// </summary>
        /// <param name="name">The name of the structure to create</param>
        /// <returns></returns>
        public BinStruct CreateStructure(string name)
        {
            // A missing schema or an unknown name throws BinException rather than returning null.
            if (Schema == null)
            {
                throw new BinException(this, "Document does not contain a schema");
            }

            BinSchemaStruct str = Schema.FindStructure(name);
            if (str == null)
            {
                throw new BinException(this, "Structure " + name + " not found in schema");
            }


            return new BinStruct()
            { SchemaInfo = new BinSchemaInfo(null, new BinSchemaType(str), false) };
        }

        /// <summary>
        /// Creates a BinNode from specified BinSchemaType
        /// </summary>
        /// <param name="type"></param>
        /// <param name="dim"></param>
        /// <returns></returns>
        internal static BinNode CreateNode(BinSchemaType type, ExprEl dim, BinNode original)
        {
            BinNode node;
            // A struct type gives an empty BinStruct, a type without a dimension gives a single
            // BinValue, and a dimensioned type gives a BinValueArray; the last two keep the
            // schema's byte order.
            if (type.TypeCode == BinTypeCode.ITEM_STRUCT)
            {

                node = new BinStruct();
            }
            else
                if (dim == null)
                {
                    node = new BinValue(BinSchemaUtils.BinTypeCode2TypeCode(type.TypeCode)) { BigEndian = type.BigEndian };
                }
                else
                {
                    long size;

                    // An 'any' dimension leaves the array unbounded. Otherwise the dimension is
                    // evaluated as a path relative to original, so a result of 5 limits the array
                    // to 5 elements.
                    if (BinSchemaUtils.IsAny(dim))
                        size = long.MaxValue;
                    else
                    {
                        BinDomQuery query = new BinDomQuery();
                        size = query.QueryToNumber(original, new BinPathExpression(dim));
                    }
                        
                    
                    node = new BinValueArray(BinSchemaUtils.BinTypeCode2TypeCode(type.TypeCode), size) { BigEndian = type.BigEndian };
                }
            node.SchemaInfo = new BinSchemaInfo(null, type, false);
            // original must not be null, because its parent becomes the new node's parent.
            node.ParentNode = original.ParentNode;
            return node;
        }

        /// <summary>
        /// Searches for node occupying specified position.
        /// </summary>
        /// <param name="pointer"></param>
        /// <returns></returns>
        public BinNode FindNodeByPosition(long pointer)
        {
            return FindNodeByPositionImpl(this, pointer);
        }
        /// <summary>
        /// Implements FindNodeByPosition(long)
        /// </summary>
        /// <param name="root"></param>
        /// <param name="pointer"></param>
        /// <returns></returns>
        static BinNode FindNodeByPositionImpl(BinNode root, long pointer)
        {
            // Children are taken as sorted by Position. The last child starting before pointer is
            // remembered, so the search can step back into it once a later child starts past
            // pointer. Only a leaf decides the result, by testing Position <= pointer < Position +
            // Size. For example, with children at 0 (size 4) and 4 (size 8), pointer 6 leads into
            // the second child, which covers 4..11.
            BinNode nodeLessThan = null;
            if (root != null)
            {
                if (root.HasChildNodes)
                {
                    foreach (BinNode child in root.ChildNodes)
                    {
                        if (child.Position == pointer)
                        {
                            return FindNodeByPositionImpl(child, pointer);
                        }
                        if (child.Position > pointer)
                        {
                            // If the first child already starts after pointer, nodeLessThan is
                            // still null and the result is null.
                            return FindNodeByPositionImpl(nodeLessThan, pointer);
                        }
                        nodeLessThan = child;
                    }
                    return FindNodeByPositionImpl(nodeLessThan, pointer);
                }
                else
                    if (root.Position <= pointer && root.Position + root.Size > pointer)
                    return root;
            }
            return null;
        }

        #region File IO operations
        public override void ReadFrom(Stream str, BinEventHandler handler)
        {
            // Old children are removed first, so a second read replaces the tree rather than
            // appending to it.
            RemoveAll();
            BinReader reader = new BinReader { DetectDependencies = DetectDependencies };
            reader.Parse(this, str, handler);
        }
        public void Validate(BinSchema sch, BinEventHandler han)
        {
            BinValidator val = new BinValidator(sch);
            val.DetectDependencies = DetectDependencies;
            // The schema is attached before validation runs, so it stays on the document even if
            // validation throws.
            Schema = sch;
            val.Validate(this, han);
        }
        #endregion
    }
}
