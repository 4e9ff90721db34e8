/*
 * A typed array node of the binary DOM. Elements are stored as raw bytes in a BinStorage, and one
 * Variant fixes their type, byte size and byte order; that Variant is also reused when elements
 * are read out. Limit is the element count the array must reach, or long.MaxValue for an
 * open-ended array, and actual_size tracks how many whole elements are stored. Data goes in
 * through AddValues, after which FinishAddValues checks that a bounded array is exactly full;
 * ReadFrom runs Clear, AddValues and FinishAddValues in that order.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;

using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    public class BinValueArray : BinNode
    {
        /// <summary>
        /// Type of the elements in the value array
        /// </summary>
        readonly Variant variant;

        /// <summary>
        /// Data storage area
        /// </summary>
        BinStorage storage;

        /// <summary>
        /// Specifies the expected upper limit size of the dynamic array
        /// </summary>
        public long Limit
        {
            get;
            set;
        }

        /// <summary>
        /// Currently stored number of elements
        /// </summary>
        long actual_size;




        /// <summary>
        /// Creates an empty BinValueArray
        /// </summary>
        public BinValueArray()
        {
            // A parameterless array holds bytes, has no limit and starts empty.
            variant = new Variant(TypeCode.Byte);            
            storage = new BinStorage();
            Limit = long.MaxValue;
            actual_size = 0;
        }

        /// <summary>
        /// Creates a BinValueArray of specified size and type
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="dsize"></param>
        public BinValueArray(TypeCode typ, long dsize)
        {
            variant = new Variant(typ);
            actual_size = 0;
            Limit = dsize;
            // For a bounded array the storage is sized up front to Limit * ElementSize bytes, so
            // 10 elements of 4 bytes give 40. An unbounded limit is never multiplied, because
            // long.MaxValue times the element size would overflow.
            if (Limit != long.MaxValue)
            {
                storage = new BinStorage(Limit * ElementSize);
            }
            else
            {
                storage = new BinStorage();
            }
        }
        /// <summary>
        /// Creates a BinValueArray of specified limited size and type initialized from stream
        /// </summary>
        /// <param name="typ"></param>
        /// <param name="str"></param>
        /// <param name="position"></param>
        /// <param name="dsize"></param>
        public BinValueArray(TypeCode typ, Stream str, long position, long dsize)
        {
            variant = new Variant(typ);
            Limit = dsize;
            if (Limit != long.MaxValue)
            {
                try
                {
                    // If reading the expected bytes from the stream at position throws, a storage
                    // created with that byte size is used instead.
                    storage = new BinStorage(str, position, Limit * ElementSize);
                }
                catch (Exception)
                {
                    storage = new BinStorage(Limit * ElementSize);
                    //fallthrough
                }
                // Integer division counts whole elements only, so 10 bytes of 4-byte elements give
                // 2.
                actual_size = storage.Count / ElementSize;
            }
            else
            {
                storage = new BinStorage();
                actual_size = 0;
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="other"></param>
        public BinValueArray(BinValueArray other) : base(other)
        {
            // Both the element Variant and the storage are cloned rather than shared with the
            // source array.
            variant = (Variant) other.variant.Clone();
            storage = (BinStorage)other.storage.Clone();
            Limit = other.Limit;
            actual_size = other.actual_size;
        }
        public override object Clone()
        {
            return new BinValueArray(this);
        }

        public override IEnumerator GetEnumerator()
        {
            return null;
        }
        public override BinStorage InnerBin
        {
            get
            {
                return new BinStorageWrapper(this.storage);
            }
            set
            {
                // A bounded array accepts storage of exactly Limit * ElementSize bytes only, while
                // an unbounded one accepts any length. The element count becomes the byte count
                // divided by ElementSize.
                if (Limit != long.MaxValue && value.Count != Limit * ElementSize)
                    throw new BinException(this, "Wrong data size for array");
                storage = (BinStorage)value.Clone();
                this.actual_size = value.Count / ElementSize;
                ContentChanged();
            }
        }
        public override Stream InnerBinStream
        {
            get
            {
                return storage.GetStream();
            }
        }

        public override long Size
        {
            get { return Count * ElementSize; }
        }

        public override long Capacity
        {
            get
            {
                // A bounded array reports its capacity in bytes, but an unbounded one reports
                // long.MaxValue without multiplying it.
                if (Limit == long.MaxValue)
                    return Limit;
                return Limit * ElementSize;
            }
        }
        /// <summary>
        /// Size in bytes of element
        /// </summary>
        public long ElementSize
        {
            get
            {
                return variant.TypeSize;
            }
        }
        public override long Count
        {
            get { return actual_size; }
        }
        public bool BigEndian
        {
            get
            {
                return variant.BigEndian;
            }
            set
            {
                // this is the internal temporary Variant we use for storing values
                variant.BigEndian = value;
            }
        }
        /// <summary>
        /// The type of the value contained in the array
        /// </summary>
        public TypeCode VarType
        {
            get { return variant.VarType; }
        }

        public override long GetVirtualPosition(BinNode node)
        {
            // array has no children so this fails
            return 0;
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


        /// <summary>
        /// Reads element index into the array's single Variant and returns that same instance, so a
        /// result held by a caller is refilled by the next GetValue call.
        /// </summary>
        public Variant GetValue(long index)
        {
            storage.GetValue(index, variant);
            return variant;
        }

        public void AddValues(byte[] data)
        {
            // Accepts only whole elements that fit under Limit. With 4-byte elements, Limit 10 and
            // 8 elements stored, 12 bytes (3 elements) throw because 11 > 10, and 6 bytes throw
            // because they are not a multiple of 4. Nothing is stored when data is rejected.
            long n = data.Length / ElementSize;
            if (Count + n <= Limit && data.Length % ElementSize == 0)
            {
                storage.AddRange(data);
                this.actual_size += n;
                ContentChanged();
            }
            else
                throw new ArgumentOutOfRangeException("data");
        }
        public void AddValues(BinStorage data)
        {
            // Same checks as the byte-array overload, applied to the storage's byte count.
            long n = data.Count / ElementSize;
          
            if (Count + n <= Limit && data.Count % ElementSize == 0)
            {
                storage.AddRange(data);
                this.actual_size += n;
                ContentChanged();
            }
            else
                throw new ArgumentOutOfRangeException("data");
        }

        public override BinNodeType NodeType
        {
            get { return BinNodeType.VALUEARRAY; }
        }

        public void Clear()
        {
            // Resets both the bytes and the element count but keeps Limit, so a bounded array must
            // be refilled to the same size.
            storage.Clear();
            actual_size = 0;
            ContentChanged();
        }

        public override void WriteTo(Stream str)
        {
            storage.WriteTo(str);
        }
        /// <summary>
        /// Initializes ValueArray from stream data
        /// </summary>
        /// <param name="str"></param>
        public void AddValues(Stream str)
        {
            long excess;
            long read = 0;

            if (Limit != long.MaxValue)
            {
                // A bounded array reads only the bytes still missing; with Limit 10, 7 elements
                // stored and 4-byte elements, at most 12 more bytes are read. Nothing is read once
                // the array is full.
                long remaining = (Limit - this.actual_size) * ElementSize;
                if (remaining > 0)
                    read = storage.AddRangeLimited(str, remaining);
            }
            else
                read = storage.AddRange(str);
            
            // A partial trailing element is dropped from the storage: reading 30 bytes of 4-byte
            // elements leaves 28 bytes and 7 new elements.
            excess = read % ElementSize;
            if (excess != 0)
            {
                // last element is incomplete so remove it..
                read = read - excess;
                storage.Count -= excess;
            }
            actual_size += read / ElementSize;
            ContentChanged();
        }

        /// <summary>
        /// Call to finish adding values, checks that all necessary items have been read.
        /// </summary>
        public void FinishAddValues()
        {
            // Open-ended arrays always pass, while a bounded one must hold exactly Limit elements,
            // so a short stream ends in a BinException.
            if (Limit != long.MaxValue && actual_size != Limit)
            {
                throw new BinException(this, "Incorrect size of data");
            }
            
        }

        public override void ReadFrom(Stream str, BinEventHandler handler)
        {
            try
            {
                // Clearing first makes a repeated read replace the data instead of appending to
                // it.
                Clear();
                AddValues(str);
                FinishAddValues();
            }
            catch (BinException bin)
            {
                // A BinException goes to the handler as an Error, and the method returns without
                // marking SchemaInfo valid. With no handler, the exception is rethrown unchanged.
                if (handler != null)
                {
                    handler(this, new BinEventArgs(bin, SeverityType.Error));
                    return;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception)
            {
                // Any other exception is passed to Panic together with the handler.
                Panic("Error reading array", handler);
            }
            if (SchemaInfo != null)
                SchemaInfo.Validity = true;

        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(variant.TypeName);
            // Prints the type, then the limit in brackets ('*' when unbounded), then the stored
            // data and the dependency dump.
            sb.AppendFormat("[{0}] = ", Limit != long.MaxValue ? Limit.ToString() : "*");
            sb.Append(storage.ToString());
            sb.Append(DumpDependencies());
            sb.Append(Environment.NewLine);

            return sb.ToString();
        }

        public override string Description
        {
            get
            {
                StringBuilder enrichedname = new StringBuilder();
                if (this.SchemaInfo != null)
                {
                    if (this.SchemaInfo.SchemaItem != null)
                    {
                        enrichedname.Append(this.SchemaInfo.SchemaItem.Name).Append(": ");
                    }
                    if (this.SchemaInfo.SchemaType != null)
                    {
                        enrichedname.Append(this.SchemaInfo.SchemaType.ToString());
                    }
                    else
                    {
                        enrichedname.Append(this.variant.TypeName);
                    }
                }
                else
                {
                    enrichedname.Append(this.variant.TypeName);
                }
                // Unlike ToString, which shows the limit, the brackets here hold the number of
                // elements actually stored.
                enrichedname.Append('[').Append(Count).Append(']');
                return enrichedname.ToString();
            }
        }

    }
}
