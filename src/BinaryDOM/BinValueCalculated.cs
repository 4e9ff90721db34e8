/*
 * Value node that differs from BinValue only in reporting CALCVALUE as its node type; it clones
 * through its copy constructor and prints from the wrapped variant.
 */
using System;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    public class BinValueCalculated : BinValue
    {
        public BinValueCalculated()
        {
        }

        public BinValueCalculated(TypeCode typ)
            : base(typ)
        {
        }

        public BinValueCalculated(Variant var)
            : this(var, false)
        {
        }

        public BinValueCalculated(Variant var, bool copy)
            : base(var, copy)
        {
        }

        public BinValueCalculated(BinValueCalculated other)
            : base(other)
        {
        }

        public override BinNodeType NodeType => BinNodeType.CALCVALUE;

        public override object Clone()
        {
            // Building this subclass keeps the CALCVALUE node type on the clone.
            return new BinValueCalculated(this);
        }

        public override string ToString()
        {
            return variant.ToString();
        }

        /// <summary>
        /// Gives the variant's type name, while ToString gives its value.
        /// </summary>
        public override string Description => variant.TypeName;
    }
}
