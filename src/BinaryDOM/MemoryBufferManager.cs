using System;

namespace Gartalia.BinaryDOM
{
    /// <summary>
    /// Hands out byte buffers of exactly the size asked for. The last buffer given back on a
    /// thread is kept and handed out again when the same size is asked for next, so its old
    /// content is still in it.
    /// </summary>
    internal static class MemoryBufferManager
    {
        [ThreadStatic]
        private static byte[] spare;

        public static byte[] GetByteBuffer(long size)
        {
            byte[] buf = spare;
            if (buf is not null && buf.Length == size)
            {
                spare = null;
                return buf;
            }
            return new byte[size];
        }

        /// <summary>
        /// The caller must not use buf afterwards.
        /// </summary>
        public static void FreeByteBuffer(byte[] buf)
        {
            spare = buf;
        }
    }
}
