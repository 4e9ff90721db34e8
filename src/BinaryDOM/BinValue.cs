/*
 * A single scalar node of the binary DOM, kept in one Variant that supplies its type, byte size,
 * byte order and serialized bytes. Size and Capacity both equal the Variant's type size, Count is
 * always 1, and the node has no children. Reads and writes go straight through the Variant. When
 * schema information marks the value as a pointer, GetPointerLocation turns it into a location
 * through a directory entry in the owning document's schema.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Collections;
using System.Text;

using Gartalia.DOMUtils;
using System.Runtime.CompilerServices;

namespace Gartalia.BinaryDOM
{
    public class BinValue : BinNode
    {
        /// <summary>
        /// Storage for the value
        /// </summary>
        protected Variant variant;

        /// <summary>
        /// Creates void BinValue
        /// </summary>
        public BinValue()
        {
            variant = new Variant();
        }
        /// <summary>
        /// Creates BinValue of specified type initialized with default value
        /// </summary>
        /// <param name="typ"></param>
        public BinValue(TypeCode typ)
        {
            variant = new Variant(typ);
        }
        /// <summary>
        /// Creates BinValue using specified Variant
        /// </summary>
        /// <param name="var"></param>
        public BinValue(Variant var)
        {
            variant = new Variant(var);
        }
        /// <summary>
        /// Creates BinValue as reference or copy depending on copy field
        /// </summary>
        /// <param name="var"></param>
        /// <param name="copy"></param>
        public BinValue(Variant var, bool copy)
        {
            // With copy set to false the Variant is shared, so changes made through either holder
            // are seen by the other.
            if (copy)
            {
                variant = new Variant(var);
            }
            else
            {
                variant = var;
            }
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public BinValue(BinValue other) : base(other)
        {
            variant = new Variant(other.variant);
        }

        public override bool HasChildNodes
        {
            get
            {
                return false;
            }
        }

        public override BinNodeList ChildNodes
        {
            get
            {
                return null;
            }
        }

        public bool IsPointer
        {
            get
            {
                // True when the schema item carries a 'pointer' annotation; the annotation's value
                // names the schema directory that GetPointerLocation uses.
                return BinSchemaUtils.AnnotationExists(this.SchemaInfo, "pointer");
            }

        }

        public long GetPointerLocation()
        {
            // -1 means no location. It is returned when the node is not in a document with a
            // schema, has no schema item, lacks the pointer annotation, names no known directory,
            // or fails the directory rule.
            long loc = -1; 

            BinDocument doc = this.OwnerDocument;

            if (doc == null || doc.Schema == null || this.SchemaInfo == null || this.SchemaInfo.SchemaItem == null)
                return loc;

            if (BinSchemaUtils.AnnotationExists(this.SchemaInfo, "pointer"))
            {
                BinSchemaDirectoryElement dir = doc.Schema.FindDirectory(this.SchemaInfo.SchemaItem.GetAnnotationValue("pointer"));

                if (dir != null)
                {

                    BinDomQuery query = new BinDomQuery();
                    // A directory without a rule always applies; a rule is evaluated as a path
                    // expression starting from this node.
                    if (dir.rule == null || query.QueryToBool(this, new BinPathExpression(dir.rule)))
                    {
                        // calculate absolute value
                        if (dir.pointer != null)
                        {
                            // The directory's pointer expression, evaluated from this node, gives
                            // the location. Without such an expression the stored value itself is
                            // the location, so a stored 1024 yields 1024.
                            loc = query.QueryToNumber(this, new BinPathExpression(dir.pointer));
                        }
                        else
                        {
                            loc = (long)this.Value;
                        }
                    }
                }
                
            }

            return loc;

        }

        public Variant Value
        {
            get
            {
                return variant;
            }
        }
        public TypeCode VarType
        {
            get { return variant.VarType; }
        }
        public override object Clone()
        {
            return new BinValue(this);
        }
        public override IEnumerator GetEnumerator()
        {
            return null;
        }

        public override long Size
        {
            get { return variant.TypeSize; }
        }

        public override long Capacity
        {
            get
            {
                return variant.TypeSize;
            }
        }


        public override long Count
        {
            get { return 1; }
        }
        public bool BigEndian
        {
            get
            {
                return variant.BigEndian;
            }
            set
            {
                variant.BigEndian = value;
            }
        }
        public override BinStorage InnerBin
        {
            get
            {
                BinStorage bin = new BinStorage();
                // Each get builds a new BinStorage filled from the Variant's bytes; the value
                // changes only when storage is assigned through the setter.
                bin.AddRange(variant.GetValueArray());
                return bin;
            }
            set
            {
                // Only the first TypeSize bytes of the given storage are used, so a 4-byte type
                // takes bytes 0..3; ContentChanged then signals the change.
                variant.SetValueArray(value.GetRange(0, variant.TypeSize));
                ContentChanged();
            }
        }
        public override Stream InnerBinStream
        {
            get
            {
                // The stream is created with writable set to false, so it cannot be used to alter
                // the value.
                return new MemoryStream(variant.GetValueArray(), false);
            }
        }        

        public override BinNodeType NodeType
        {
            get { return BinNodeType.VALUE; }
        }

        public override long GetVirtualPosition(BinNode node)
        {
            return 0;
        }

        public override void WriteTo(Stream str)
        {
            variant.WriteTo(str);
        }
        public override void ReadFrom(Stream str, BinEventHandler handler)
        {
            try
            {
                // Any exception from reading is routed to Panic together with the handler instead
                // of escaping directly.
                variant.ReadFrom(str);
            }
            catch (Exception)
            {
                Panic("Error reading value", handler); 
            }
            ContentChanged();
            if (SchemaInfo != null)
                SchemaInfo.Validity = true;
        }
        public override string ToString()
        {
            // The text form is the value, a semicolon, the dependency dump and a newline, giving
            // one line per value.
            StringBuilder sb = new StringBuilder(variant.ToString());
            sb.Append(';');
            sb.Append(DumpDependencies());
            sb.Append(Environment.NewLine);

            return sb.ToString();

        }
        public override string Description
        {
            get
            {
                // Builds 'Name: Type' when schema information exists, using the schema type's text
                // if there is one and the Variant's type name otherwise. Without schema
                // information, only the type name is given.
                string desc = string.Empty;
                if (this.SchemaInfo != null)
                {
                    if (this.SchemaInfo.SchemaItem != null)
                    {
                        desc = this.SchemaInfo.SchemaItem.Name + ": ";
                    }
                    if (this.SchemaInfo.SchemaType != null)
                    {
                        desc = desc + this.SchemaInfo.SchemaType.ToString();
                    }
                    else
                    {
                        desc = desc + this.variant.TypeName;
                    }
                }
                else
                {
                    desc = this.variant.TypeName;
                }
                return desc;
            }
        }


    }
}
