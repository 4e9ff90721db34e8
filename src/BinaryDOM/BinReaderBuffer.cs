/*
 * Reads values and arrays from a stream for the binary reader, with a push-back store so that
 * bytes of a rejected node can be read again. While the store is empty, reads come straight from
 * the stream. After Reject puts bytes back, reads take them from the store first, starting at
 * read_ptr, and top up from the stream. Position counts bytes handed out minus bytes put back, so
 * it follows the reader's offset in the data, and EOF records that a read ran short. The reader
 * tries schema alternatives in turn and calls Reject on each failed node, so pushed-back bytes
 * must come out in their original order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using  Gartalia.DOMUtils;

namespace Gartalia.BinaryDOM
{
    internal sealed class BinReaderBuffer : IDisposable
    {
        #region Constructor/Destructor

        public BinReaderBuffer(Stream str)
        {
            data = new BinStorage();
            bstr = str;
            variant_bstr =  new BinaryReader(bstr, Encoding.UTF8, true);
        }

        #endregion

        #region Properties

        public bool Empty
        {
            get
            {
                // True only once a read has hit the end of the stream and every pushed-back byte
                // has been consumed; the stream itself is not probed here.
                return EOF && data.Count - read_ptr == 0;
            }
        }

        public long Position { get; private set; }

        public Stream UnderlyingStream
        {
            get
            {
                return bstr;
            }
            set
            {
                // Switching streams discards pushed-back bytes and restarts Position at zero,
                // since both belong to the old stream; the new reader is opened with leaveOpen, so
                // the previous stream is not closed.
                data.Clear();
                read_ptr = 0;
                Position = 0;
                EOF = false;
                bstr = value;
                variant_bstr.Dispose();
                variant_bstr = new BinaryReader(bstr, Encoding.UTF8, true);
            }
        }
        #endregion

        #region Methods

        public bool FillTo(Variant var)
        {
            // With pushed-back bytes waiting, the value is built from them first and then from the
            // stream, which keeps the bytes in order.
            if (data.Count > 0)
            {
                long length = var.TypeSize;
                long avail = data.Count - read_ptr;
                if (avail < length)
                {
                    avail = length - avail;
                    byte[] buf = MemoryBufferManager.GetByteBuffer(avail);
                    int lengthRead = bstr.Read(buf, 0, buf.Length);
                    // On a short read, whatever did arrive is kept in the store and read_ptr does
                    // not move, so the store still holds every byte not yet consumed.
                    if (lengthRead < avail)
                    {
                        if (lengthRead > 0)
                        {
                            data.AddRange(buf, 0, lengthRead);
                        }
                        MemoryBufferManager.FreeByteBuffer(buf);
                        EOF = true;
                        return false;
                    }
                    else
                    {
                        data.AddRange(buf);
                        MemoryBufferManager.FreeByteBuffer(buf);
                    }
                }
                var.SetValueArray(data.GetRange(read_ptr, length));
                read_ptr += length;
                Position += length;
                // A drained store is cleared so that later reads go straight to the stream again.
                if (read_ptr == data.Count)
                {
                    read_ptr = 0;
                    data.Clear();
                }
            }
            else
            {
                try
                {
                    // The BinaryReader throws EndOfStreamException when the stream ends partway
                    // through a value; that becomes a false result with EOF set.
                    var.ReadFrom(variant_bstr);
                }
                catch(EndOfStreamException)
                {
                    EOF = true;
                    return false;
                }
                Position += var.TypeSize;
            }
            return true;
        }

        public bool FillArray(BinValueArray var)
        {
            if (var.Capacity > 0)
            {
                // Only an array with no values yet is read. One that already reports values is
                // skipped over, either inside the store or by seeking the stream.
                if (var.Count == 0)
                {
                    if (data.Count > 0)
                    {
                        long needed_size = var.Capacity;
                        long avail = data.Count - read_ptr;
                        if (avail < needed_size)
                        {
                            // Leftover buffered bytes are topped up from the stream to a whole
                            // number of elements, so the part read from the stream starts on an
                            // element boundary. For example, element size 4 with 6 bytes buffered
                            // reads 2 more, giving 8.
                            long alignment = avail % var.ElementSize;
                            if (alignment > 0)
                            {
                                alignment = var.ElementSize - alignment;
                                for (long i = 0; i < alignment; ++i)
                                {
                                    int el = bstr.ReadByte();
                                    if (el == -1)
                                    {
                                        EOF = true;
                                        return false;
                                    }
                                    else
                                    {
                                        data.Add((byte)el);
                                    }
                                }
                                avail = data.Count - read_ptr;
                            }
                        }
                        using (var virtualBinStorage = new BinStorage())
                        {
                            long size = avail < needed_size ? avail : needed_size;
                            data.Copy(virtualBinStorage, read_ptr, size);
                            var.AddValues(virtualBinStorage);
                            read_ptr += size;
                            Position += size;
                            if (read_ptr == data.Count)
                            {
                                read_ptr = 0;
                                data.Clear();
                            }
                        }
                    }
                    long prevSize = var.Size;
                    try
                    {
                        // The rest comes straight from the stream; any exception is taken as the
                        // end of data, and Position grows by however much the array grew.
                        var.AddValues(bstr);
                        var.FinishAddValues();
                    }
                    catch(Exception)
                    {
                        EOF = true;
                        return false;
                    }
                    Position += var.Size - prevSize;
                }
                else
                {
                    if (data.Count - read_ptr >= var.Size)
                    {
                        read_ptr += var.Size;
                        if (read_ptr == data.Count)
                        {
                            read_ptr = 0;
                            data.Clear();
                        }
                    }
                    else 
                    {
                        // A skip past the end of the stream fails without moving. Otherwise the
                        // stream is seeked to the new Position, and the store is dropped because
                        // it lies behind that point.
                        if ((Position + var.Size) > bstr.Length)
                        {
                            EOF = true;
                            return false;
                        }
                        bstr.Seek(Position + var.Size,SeekOrigin.Begin);
                        read_ptr = 0;
                        data.Clear();
                    }
                    Position += var.Size;
                }
            }
            return true;
        }

        /// <summary>
        /// Undoes the read of a node so its bytes come out again next. If they are still in the
        /// store behind read_ptr, moving read_ptr back is enough. Otherwise the node's bytes,
        /// followed by the unread rest of the store, become the new store. Example: with read_ptr
        /// at 2 in a 10-byte store and a 5-byte node, the new store is the 5 node bytes plus the 8
        /// unread ones, read from 0.
        /// </summary>
        public void Reject(BinNode obj)
        {
            long size = obj.Size;
            if (size > 0)
            {
                Position -= size;
                if (data.Count > 0)
                {
                    if (size <= read_ptr)
                        read_ptr -= size;
                    else
                    {
                        var bin = obj.InnerBin;
                        if (read_ptr > 0)
                        {
                            using (var virtualBinStorage = new BinStorage())
                            {
                                data.Copy(virtualBinStorage, read_ptr, data.Count - read_ptr);
                                bin.AddRange(virtualBinStorage);
                                data.Dispose();
                                data = bin;
                                read_ptr = 0;
                            }
                        }
                        else
                        {
                            bin.AddRange(data);
                            data.Dispose();
                            data = bin;
                        }
                    }
                }
                else
                {
                    // With an empty store, the node's bytes simply become the store.
                    using (var virtualBinStorage = obj.InnerBin)
                    {
                        data.AddRange(virtualBinStorage);
                    }
                }
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Index in data of the next unread pushed-back byte.
        /// </summary>
        private long read_ptr;
        private BinStorage data;
        /// <summary>
        /// Set when a read runs short; cleared only when the stream is replaced.
        /// </summary>
        private bool EOF;
        private Stream bstr;
        private BinaryReader variant_bstr;
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            data.Dispose();
            // variant_bstr was opened with leaveOpen, so disposing it leaves the caller's stream
            // open.
            variant_bstr.Dispose();
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
