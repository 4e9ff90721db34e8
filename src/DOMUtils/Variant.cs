using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace Gartalia.DOMUtils
{
    /// <summary>
    /// Typed value of a BinValue, an array element or a calculated result.
    /// Operators never change their operands; they return new values.
    /// </summary>
    [Serializable]
    public class Variant : ICloneable
    {
        private const string Digits = "0123456789abcdefghijklmnopqrstuvwxyz";

        private TypeCode type;
        private VariantValue value;

        /// <summary>
        /// Creates an empty (void) value
        /// </summary>
        public Variant()
        {
            type = TypeCode.Empty;
        }
        /// <summary>
        /// Creates a value of the specified type holding its default (zero, false or "")
        /// </summary>
        public Variant(TypeCode typ)
        {
            type = typ;
            if (typ == TypeCode.String)
            {
                value.vstring = string.Empty;
            }
        }
        /// <summary>
        /// Copy constructor: type, value and byte order
        /// </summary>
        public Variant(Variant other)
        {
            type = other.type;
            value = other.value;
            BigEndian = other.BigEndian;
        }

        #region Properties

        public TypeCode VarType => type;

        /// <summary>
        /// Size of the value in the file in bytes; 0 for String and Empty
        /// </summary>
        public long TypeSize
        {
            get
            {
                switch (type)
                {
                    case TypeCode.Boolean:
                    case TypeCode.Byte:
                    case TypeCode.SByte:
                        return 1;
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                        return 2;
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Single:
                        return 4;
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                    case TypeCode.Double:
                        return 8;
                    default:
                        return 0;
                }
            }
        }

        /// <summary>
        /// Byte order used by ReadFrom, WriteTo, GetValueArray and SetValueArray
        /// </summary>
        public bool BigEndian { get; set; }

        public string TypeName => type.ToString();

        /// <summary>
        /// Value as written in a schema: strings quoted, numbers as text
        /// </summary>
        public string StringValue => type == TypeCode.String ? "\"" + value.vstring + "\"" : ToString();

        #endregion

        #region Value access

        private static bool IsInteger(TypeCode t) => t >= TypeCode.SByte && t <= TypeCode.UInt64;
        private static bool IsUnsigned(TypeCode t) => t == TypeCode.Byte || t == TypeCode.UInt16 || t == TypeCode.UInt32 || t == TypeCode.UInt64;
        private static bool IsFloat(TypeCode t) => t == TypeCode.Single || t == TypeCode.Double;
        private static bool IsNumber(TypeCode t) => t != TypeCode.String && t != TypeCode.Empty;

        /// <summary>
        /// Value as Int64: floating point truncated, UInt64 reinterpreted, strings parsed
        /// </summary>
        private long L
        {
            get
            {
                switch (type)
                {
                    case TypeCode.Boolean: return value.vbool ? 1 : 0;
                    case TypeCode.Byte: return value.vbyte;
                    case TypeCode.SByte: return value.vsbyte;
                    case TypeCode.Int16: return value.vshort;
                    case TypeCode.UInt16: return value.vushort;
                    case TypeCode.Int32: return value.vint;
                    case TypeCode.UInt32: return value.vuint;
                    case TypeCode.Int64: return value.vlong;
                    case TypeCode.UInt64: return (long)value.vulong;
                    case TypeCode.Single: return (long)value.vfloat;
                    case TypeCode.Double: return (long)value.vdouble;
                    case TypeCode.String: return Parsed().L;
                    default: return 0;
                }
            }
        }

        private ulong U => type == TypeCode.UInt64 ? value.vulong : (ulong)L;

        private double D
        {
            get
            {
                switch (type)
                {
                    case TypeCode.Single: return value.vfloat;
                    case TypeCode.Double: return value.vdouble;
                    case TypeCode.UInt64: return value.vulong;
                    case TypeCode.String: return Parsed().D;
                    default: return L;
                }
            }
        }

        /// <summary>
        /// Truth value: non-zero numbers and non-empty strings are true
        /// </summary>
        private bool IsTrue => type == TypeCode.String ? !string.IsNullOrEmpty(value.vstring) : IsFloat(type) ? D != 0 : L != 0;

        private Variant Parsed()
        {
            Variant num = new Variant();
            num.ToNumber(value.vstring, 0);
            return num;
        }

        /// <summary>
        /// Raw bits of the value, TypeSize bytes wide
        /// </summary>
        private ulong GetBits()
        {
            switch (TypeSize)
            {
                case 1: return value.vbyte;
                case 2: return value.vushort;
                case 4: return value.vuint;
                case 8: return value.vulong;
                default: return 0;
            }
        }

        private void SetBits(ulong bits)
        {
            switch (TypeSize)
            {
                case 1: value.vbyte = (byte)bits; break;
                case 2: value.vushort = (ushort)bits; break;
                case 4: value.vuint = (uint)bits; break;
                case 8: value.vulong = bits; break;
            }
            if (type == TypeCode.Boolean)
            {
                value.vbool = bits != 0;
            }
        }

        /// <summary>
        /// Sets type t with value l (integer and Boolean types, truncated to the width) or d (Single, Double)
        /// </summary>
        private void Store(TypeCode t, long l, double d)
        {
            value = default;
            type = t;
            switch (t)
            {
                case TypeCode.Single: value.vfloat = (float)d; break;
                case TypeCode.Double: value.vdouble = d; break;
                default: SetBits((ulong)l); break;
            }
        }

        private object Boxed
        {
            get
            {
                switch (type)
                {
                    case TypeCode.Boolean: return value.vbool;
                    case TypeCode.Byte: return value.vbyte;
                    case TypeCode.SByte: return value.vsbyte;
                    case TypeCode.Int16: return value.vshort;
                    case TypeCode.UInt16: return value.vushort;
                    case TypeCode.Int32: return value.vint;
                    case TypeCode.UInt32: return value.vuint;
                    case TypeCode.Int64: return value.vlong;
                    case TypeCode.UInt64: return value.vulong;
                    case TypeCode.Single: return value.vfloat;
                    case TypeCode.Double: return value.vdouble;
                    case TypeCode.String: return value.vstring;
                    default: return null;
                }
            }
        }

        #endregion

        #region Assign / Convert

        public void Assign(string val)
        {
            Store(TypeCode.String, 0, 0);
            value.vstring = val;
        }
        public void Assign(long val) => Store(TypeCode.Int64, val, 0);
        public void Assign(double val) => Store(TypeCode.Double, 0, val);
        public void Assign(bool val) => Store(TypeCode.Boolean, val ? 1 : 0, 0);
        /// <summary>
        /// Copies value and type of another variant (byte order stays)
        /// </summary>
        public void Assign(Variant val)
        {
            type = val.type;
            value = val.value;
        }
        /// <summary>
        /// Takes the value of any primitive object (or Variant) and converts it to the current
        /// type; an Empty variant takes the object's type.
        /// </summary>
        public void Assign(object val)
        {
            TypeCode to = type;
            switch (val)
            {
                case Variant v: Assign(v); break;
                case string s: Assign(s); break;
                case bool b: Assign(b); break;
                case float or double: Assign(System.Convert.ToDouble(val)); break;
                case ulong u: Store(TypeCode.UInt64, (long)u, 0); break;
                default: Assign(System.Convert.ToInt64(val)); break;
            }
            if (to != TypeCode.Empty)
            {
                Convert(to);
            }
        }

        /// <summary>
        /// Changes the type in place. Strings are parsed as numbers (any type but Boolean, where a
        /// non-empty string is true); to Boolean non-zero is true; floating point is truncated to
        /// integers; integers are truncated to the width of the new type.
        /// </summary>
        public void Convert(TypeCode to)
        {
            if (to == type)
            {
                return;
            }
            if (to == TypeCode.String)
            {
                Assign(ToString());
            }
            else if (to == TypeCode.Boolean)
            {
                Assign(IsTrue);
            }
            else if (type == TypeCode.String)
            {
                ToNumber(value.vstring, 0);
                Convert(to);
            }
            else
            {
                Store(to, L, D);
            }
        }

        /// <summary>
        /// Parses text as a number and takes its value. Radix 0 detects it: "0x" prefix is hex,
        /// text with '.' or an exponent is Double, anything else decimal. Integers become Int64
        /// (UInt64 above Int64 range). Throws FormatException or OverflowException on bad text.
        /// </summary>
        public void ToNumber(string text, int radix)
        {
            string s = text.Trim();
            bool neg = s.StartsWith("-");
            if (neg || s.StartsWith("+"))
            {
                s = s.Substring(1);
            }
            if ((radix == 0 || radix == 16) && (s.StartsWith("0x") || s.StartsWith("0X")))
            {
                s = s.Substring(2);
                radix = 16;
            }
            else if (radix == 0)
            {
                if (s.IndexOfAny(new[] { '.', 'e', 'E' }) >= 0)
                {
                    Store(TypeCode.Double, 0, double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture));
                    return;
                }
                radix = 10;
            }
            if (radix < 2 || radix > 36 || s.Length == 0)
            {
                throw new FormatException("Invalid number: " + text);
            }
            ulong mag = 0;
            foreach (char c in s.ToLowerInvariant())
            {
                int digit = Digits.IndexOf(c);
                if (digit < 0 || digit >= radix)
                {
                    throw new FormatException("Invalid number: " + text);
                }
                mag = checked(mag * (ulong)radix + (ulong)digit);
            }
            if (neg && mag > 1UL << 63)
            {
                throw new OverflowException("Number out of range: " + text);
            }
            Store(!neg && mag > long.MaxValue ? TypeCode.UInt64 : TypeCode.Int64, neg ? -(long)mag : (long)mag, 0);
        }

        public object Clone()
        {
            return new Variant(this);
        }

        #endregion

        #region Text

        /// <summary>
        /// Value as text (invariant culture); Empty gives ""
        /// </summary>
        public override string ToString()
        {
            return System.Convert.ToString(Boxed, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Integers in the given radix (2..36, lower-case digits, '-' for negatives); other types as ToString()
        /// </summary>
        public string ToString(int radix)
        {
            if (radix == 10 || !IsInteger(type))
            {
                return ToString();
            }
            if (radix < 2 || radix > 36)
            {
                throw new ArgumentOutOfRangeException(nameof(radix));
            }
            bool neg = !IsUnsigned(type) && L < 0;
            ulong mag = neg ? (ulong)-L : U;
            StringBuilder sb = new StringBuilder();
            do
            {
                sb.Insert(0, Digits[(int)(mag % (ulong)radix)]);
                mag /= (ulong)radix;
            } while (mag != 0);
            return neg ? "-" + sb : sb.ToString();
        }

        #endregion

        #region Binary form

        /// <summary>
        /// The value's TypeSize bytes in file order
        /// </summary>
        public byte[] GetValueArray()
        {
            long size = TypeSize;
            ulong bits = GetBits();
            byte[] data = new byte[size];
            for (int i = 0; i < size; i++)
            {
                data[BigEndian ? size - 1 - i : i] = (byte)(bits >> (8 * i));
            }
            return data;
        }

        /// <summary>
        /// Takes the value from its first TypeSize bytes in file order
        /// </summary>
        public void SetValueArray(byte[] data)
        {
            long size = TypeSize;
            ulong bits = 0;
            for (int i = 0; i < size; i++)
            {
                bits |= (ulong)data[BigEndian ? size - 1 - i : i] << (8 * i);
            }
            SetBits(bits);
        }

        /// <summary>
        /// Reads TypeSize bytes; throws EndOfStreamException when the data ends first
        /// </summary>
        public void ReadFrom(BinaryReader reader)
        {
            byte[] data = reader.ReadBytes((int)TypeSize);
            if (data.Length < TypeSize)
            {
                throw new EndOfStreamException();
            }
            SetValueArray(data);
        }

        public void ReadFrom(Stream str)
        {
            ReadFrom(new BinaryReader(str, Encoding.UTF8, true));
        }

        public void WriteTo(Stream str)
        {
            byte[] data = GetValueArray();
            str.Write(data, 0, data.Length);
        }

        #endregion

        #region Operators

        /// <summary>
        /// Result type of arithmetic: Double if either is floating point, UInt64 if both are
        /// unsigned, Int64 otherwise
        /// </summary>
        private static TypeCode Promote(Variant a, Variant b)
        {
            if (IsFloat(a.type) || IsFloat(b.type))
            {
                return TypeCode.Double;
            }
            return IsUnsigned(a.type) && IsUnsigned(b.type) ? TypeCode.UInt64 : TypeCode.Int64;
        }

        private static Variant Make(TypeCode t, long l, double d)
        {
            Variant r = new Variant();
            r.Store(t, l, d);
            return r;
        }

        private static Variant Arith(Variant a, Variant b, char op)
        {
            if (op == '+' && a.type == TypeCode.String && b.type == TypeCode.String)
            {
                Variant s = new Variant();
                s.Assign(a.value.vstring + b.value.vstring);
                return s;
            }
            TypeCode t = Promote(a, b);
            switch (t)
            {
                case TypeCode.Double:
                    double dx = a.D, dy = b.D;
                    return Make(t, 0, op switch { '+' => dx + dy, '-' => dx - dy, '*' => dx * dy, '/' => dx / dy, _ => dx % dy });
                case TypeCode.UInt64:
                    ulong ux = a.U, uy = b.U;
                    return Make(t, (long)(op switch { '+' => ux + uy, '-' => ux - uy, '*' => ux * uy, '/' => ux / uy, _ => ux % uy }), 0);
                default:
                    long lx = a.L, ly = b.L;
                    return Make(t, op switch { '+' => lx + ly, '-' => lx - ly, '*' => lx * ly, '/' => lx / ly, _ => lx % ly }, 0);
            }
        }

        /// <summary>
        /// Bitwise operations keep the wider integer type of the operands
        /// </summary>
        private static Variant Bitwise(Variant a, Variant b, char op)
        {
            TypeCode t = IsInteger(a.type) && IsInteger(b.type) ? (b.TypeSize > a.TypeSize ? b.type : a.type) : TypeCode.Int64;
            long x = a.L, y = b.L;
            return Make(t, op == '&' ? x & y : op == '|' ? x | y : x ^ y, 0);
        }

        /// <summary>
        /// Shifts keep the integer type; right shift is logical for unsigned types
        /// </summary>
        private static Variant Shift(Variant a, int n, bool left)
        {
            TypeCode t = IsInteger(a.type) ? a.type : TypeCode.Int64;
            return Make(t, left ? a.L << n : IsUnsigned(t) ? (long)(a.U >> n) : a.L >> n, 0);
        }

        /// <summary>
        /// Strings compare ordinally with strings, everything else numerically
        /// </summary>
        private static int Compare(Variant a, Variant b)
        {
            if (a.type == TypeCode.String && b.type == TypeCode.String)
            {
                return string.CompareOrdinal(a.value.vstring, b.value.vstring);
            }
            switch (Promote(a, b))
            {
                case TypeCode.Double:
                    return a.D.CompareTo(b.D);
                case TypeCode.UInt64:
                    return a.U.CompareTo(b.U);
                default:
                    // a UInt64 above Int64 range is larger than any signed value
                    if (a.type == TypeCode.UInt64 && a.value.vulong > long.MaxValue)
                    {
                        return 1;
                    }
                    if (b.type == TypeCode.UInt64 && b.value.vulong > long.MaxValue)
                    {
                        return -1;
                    }
                    return a.L.CompareTo(b.L);
            }
        }

        public static Variant operator +(Variant a, Variant b) => Arith(a, b, '+');
        public static Variant operator -(Variant a, Variant b) => Arith(a, b, '-');
        public static Variant operator *(Variant a, Variant b) => Arith(a, b, '*');
        public static Variant operator /(Variant a, Variant b) => Arith(a, b, '/');
        public static Variant operator %(Variant a, Variant b) => Arith(a, b, '%');
        public static Variant operator &(Variant a, Variant b) => Bitwise(a, b, '&');
        public static Variant operator |(Variant a, Variant b) => Bitwise(a, b, '|');
        public static Variant operator ^(Variant a, Variant b) => Bitwise(a, b, '^');
        public static Variant operator <<(Variant a, int n) => Shift(a, n, true);
        public static Variant operator >>(Variant a, int n) => Shift(a, n, false);
        /// <summary>
        /// Complement keeping the width, e.g. ~(Byte)5 = 250
        /// </summary>
        public static Variant operator ~(Variant a) => Make(IsInteger(a.type) ? a.type : TypeCode.Int64, ~a.L, 0);
        /// <summary>
        /// Negation: Double for floating point, Int64 otherwise
        /// </summary>
        public static Variant operator -(Variant a) => IsFloat(a.type) ? Make(TypeCode.Double, 0, -a.D) : Make(TypeCode.Int64, -a.L, 0);

        public static bool operator ==(Variant a, Variant b) => ReferenceEquals(a, b) || (a is not null && a.Equals(b));
        public static bool operator !=(Variant a, Variant b) => !(a == b);
        public static bool operator <(Variant a, Variant b) => Compare(a, b) < 0;
        public static bool operator <=(Variant a, Variant b) => Compare(a, b) <= 0;
        public static bool operator >(Variant a, Variant b) => Compare(a, b) > 0;
        public static bool operator >=(Variant a, Variant b) => Compare(a, b) >= 0;

        /// <summary>
        /// Numbers are equal by value whatever their width (UInt16 5 equals Int64 5); strings
        /// equal only strings, Empty only Empty.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Variant v && (type == v.type || (IsNumber(type) && IsNumber(v.type))) && Compare(this, v) == 0;
        }

        public override int GetHashCode()
        {
            return type == TypeCode.String ? (value.vstring?.GetHashCode() ?? 0) : D.GetHashCode();
        }

        public static explicit operator long(Variant v) => v.L;
        public static explicit operator int(Variant v) => (int)v.L;
        public static explicit operator bool(Variant v) => v.IsTrue;
        public static explicit operator byte(Variant v) => (byte)v.L;
        public static explicit operator ushort(Variant v) => (ushort)v.L;
        public static explicit operator double(Variant v) => v.D;
        public static explicit operator string(Variant v) => v.ToString();

        #endregion
    }
}
