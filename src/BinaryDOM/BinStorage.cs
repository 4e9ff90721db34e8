using System;
using System.IO;
using Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// The bytes behind a node's InnerBin, addressed by 0-based offsets within the storage. They
    /// are held in a TempStream, so in memory up to FileManager.PreswapSize and in a temp file
    /// beyond. A storage made by the copy constructor shares that backing, bytes and Count alike.
    /// </summary>
    public class BinStorage : IDisposable, ICloneable
    {
        private readonly TempStream data;

        public BinStorage()
        {
            data = new TempStream();
        }

        /// <summary>
        /// An empty storage; capacity is the expected size in bytes, a hint only.
        /// </summary>
        public BinStorage(long capacity)
        {
            data = new TempStream(capacity);
        }

        /// <summary>
        /// Copies length bytes of source from offset position on, fewer when the source ends first.
        /// The source Position is left as it was. A source that cannot be read or seeked, such as a
        /// disposed one, gives an empty storage.
        /// </summary>
        public BinStorage(Stream source, long position, long length) : this(length)
        {
            if (source.CanRead && source.CanSeek)
            {
                long saved = source.Position;
                try
                {
                    source.Seek(position, SeekOrigin.Begin);
                    AddRangeLimited(source, length);
                }
                finally
                {
                    source.Position = saved;
                }
            }
        }

        /// <summary>
        /// Shares the backing of other; disposing either one releases it.
        /// </summary>
        protected BinStorage(BinStorage other)
        {
            data = other.data;
        }

        /// <summary>
        /// Number of bytes held. Setting a smaller value drops the bytes past it.
        /// </summary>
        public long Count
        {
            get { return data.Length; }
            set { data.SetLength(value); }
        }

        public void Add(byte b)
        {
            data.Seek(0, SeekOrigin.End);
            data.WriteByte(b);
        }

        public void AddRange(byte[] bytes)
        {
            AddRange(bytes, 0, bytes.Length);
        }

        public void AddRange(byte[] bytes, int offset, int count)
        {
            data.Seek(0, SeekOrigin.End);
            data.Write(bytes, offset, count);
        }

        /// <summary>
        /// Appends a copy of the bytes of other.
        /// </summary>
        public void AddRange(BinStorage other)
        {
            data.Seek(0, SeekOrigin.End);
            other.WriteTo(data);
        }

        /// <summary>
        /// Appends what is left in source and returns the number of bytes appended.
        /// </summary>
        public long AddRange(Stream source)
        {
            return AddRangeLimited(source, long.MaxValue);
        }

        /// <summary>
        /// Appends at most maxBytes from source and returns the number of bytes appended.
        /// </summary>
        public long AddRangeLimited(Stream source, long maxBytes)
        {
            data.Seek(0, SeekOrigin.End);
            return Transfer(source, data, maxBytes);
        }

        /// <summary>
        /// A new array with count bytes from start on; the range must lie within the storage.
        /// </summary>
        public byte[] GetRange(long start, long count)
        {
            if (start < 0 || count < 0 || start + count > Count)
                throw new ArgumentOutOfRangeException(nameof(count));
            byte[] result = new byte[count];
            data.Position = start;
            int done = 0;
            int read;
            while (done < result.Length && (read = data.Read(result, done, result.Length - done)) > 0)
                done += read;
            return result;
        }

        /// <summary>
        /// Replaces the content of destination with count bytes from start on, fewer when the
        /// storage ends first.
        /// </summary>
        public void Copy(BinStorage destination, long start, long count)
        {
            destination.Clear();
            data.Position = start;
            Transfer(data, destination.data, count);
        }

        /// <summary>
        /// Loads element index into value. Elements are value.TypeSize bytes each, so element index
        /// starts at byte index * TypeSize.
        /// </summary>
        public void GetValue(long index, Variant value)
        {
            value.SetValueArray(GetRange(index * value.TypeSize, value.TypeSize));
        }

        public void Clear()
        {
            data.SetLength(0);
        }

        /// <summary>
        /// A new read-only, seekable stream over the bytes held now. Disposing it leaves the
        /// storage alone; it cannot be read once the storage is disposed.
        /// </summary>
        public Stream GetStream()
        {
            return new LimitedStream(data, 0, data.Length);
        }

        public void WriteTo(Stream s)
        {
            WriteTo(s, 0, Count);
        }

        /// <summary>
        /// Writes length bytes from start on, fewer when the storage ends first.
        /// </summary>
        public void WriteTo(Stream s, long start, long length)
        {
            data.Position = start;
            Transfer(data, s, length);
        }

        /// <summary>
        /// An independent storage with a copy of the bytes, also when this one is a wrapper.
        /// </summary>
        public object Clone()
        {
            BinStorage copy = new(Count);
            copy.AddRange(this);
            return copy;
        }

        /// <summary>
        /// The bytes in hex, for node dumps, e.g. "07-08-0A".
        /// </summary>
        public override string ToString()
        {
            return BitConverter.ToString(GetRange(0, Count));
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases the backing memory or temp file.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                data.Dispose();
        }

        /// <summary>
        /// Copies up to max bytes from the current position of source to the current position of
        /// target, in chunks of FileManager.PremapSize bytes, and returns how many were copied.
        /// </summary>
        private static long Transfer(Stream source, Stream target, long max)
        {
            byte[] buf = MemoryBufferManager.GetByteBuffer(FileManager.PremapSize);
            long total = 0;
            int read;
            while (total < max && (read = source.Read(buf, 0, (int)Math.Min(buf.Length, max - total))) > 0)
            {
                target.Write(buf, 0, read);
                total += read;
            }
            MemoryBufferManager.FreeByteBuffer(buf);
            return total;
        }
    }
}
