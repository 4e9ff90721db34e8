// Replacement for the Be.Windows.Forms hex box control, written from its callers (DataViewer's
// ViewerControl and FindForm); only the members they use exist.
namespace Be.Windows.Forms {
	using System;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// The bytes a HexBox shows. The editing members are called only when the box is not ReadOnly.
	/// </summary>
	public interface IByteProvider {
		long Length { get; }
		byte ReadByte(long index);
		void WriteByte(long index, byte value);
		void InsertBytes(long index, byte[] bs);
		void DeleteBytes(long index, long length);
	}

	/// <summary>
	/// Editable bytes held in memory.
	/// </summary>
	public class DynamicByteProvider : IByteProvider {
		public DynamicByteProvider(byte[] data) => Bytes = new List<byte>(data);

		/// <summary>The current bytes; edits change this list.</summary>
		public List<byte> Bytes { get; }

		public long Length => Bytes.Count;

		public byte ReadByte(long index) => Bytes[(int)index];

		public void WriteByte(long index, byte value) => Bytes[(int)index] = value;

		public void InsertBytes(long index, byte[] bs) => Bytes.InsertRange((int)index, bs);

		public void DeleteBytes(long index, long length) => Bytes.RemoveRange((int)index, (int)length);
	}

	/// <summary>
	/// Read-only view of a stream, read a block at a time. The stream stays the caller's: it is
	/// neither owned nor closed here.
	/// </summary>
	public class DynamicFileByteProvider : IByteProvider {
		private const int BlockSize = 4096;
		private readonly Stream m_stream;
		private readonly byte[] m_block = new byte[BlockSize];
		private long m_blockStart = -1;
		private int m_blockCount;

		public DynamicFileByteProvider(Stream stream) {
			m_stream = stream;
			Length = stream.Length;
		}

		public long Length { get; }

		public byte ReadByte(long index) {
			if (index < m_blockStart || index >= m_blockStart + m_blockCount) {
				m_blockStart = index - index % BlockSize;
				m_blockCount = 0;
				m_stream.Position = m_blockStart;
				// A short read is not the end: keep reading until the block is full or the stream ends.
				int n;
				while (m_blockCount < BlockSize && (n = m_stream.Read(m_block, m_blockCount, BlockSize - m_blockCount)) > 0) {
					m_blockCount += n;
				}
			}
			return m_block[index - m_blockStart];
		}

		public void WriteByte(long index, byte value) => throw new NotSupportedException();

		public void InsertBytes(long index, byte[] bs) => throw new NotSupportedException();

		public void DeleteBytes(long index, long length) => throw new NotSupportedException();
	}
}
