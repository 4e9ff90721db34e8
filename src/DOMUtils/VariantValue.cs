using System;
using System.Runtime.InteropServices;

namespace Gartalia.DOMUtils
{
    /// <summary>
    /// Storage of a variant value
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Explicit)]
    public struct VariantValue
    {
        /// <summary>
        /// Boolean value
        /// </summary>
        [FieldOffset(0)]
        public bool vbool;
        /// <summary>
        /// Byte value
        /// </summary>
        [FieldOffset(0)]
        public byte vbyte;
        /// <summary>
        /// Signed byte value
        /// </summary>
        [FieldOffset(0)]
        public sbyte vsbyte;
        /// <summary>
        /// Short value
        /// </summary>
        [FieldOffset(0)]
        public short vshort;
        /// <summary>
        /// Unsigned short value
        /// </summary>
        [FieldOffset(0)]
        public ushort vushort;
        /// <summary>
        /// Int value
        /// </summary>
        [FieldOffset(0)]
        public int vint;
        /// <summary>
        /// Unsigned int value
        /// </summary>
        [FieldOffset(0)]
        public uint vuint;
        /// <summary>
        /// Long value
        /// </summary>
        [FieldOffset(0)]
        public long vlong;
        /// <summary>
        /// Unsigned long value
        /// </summary>
        [FieldOffset(0)]
        public ulong vulong;
        /// <summary>
        /// Float value
        /// </summary>
        [FieldOffset(0)]
        public float vfloat;
        /// <summary>
        /// Double value
        /// </summary>
        [FieldOffset(0)]
        public double vdouble;
        /// <summary>
        /// String value
        /// </summary>
        [FieldOffset(8)]
        public string vstring;
    }
}
