// Stand-in for TNet's Buffer: a pooled, growable byte buffer written and read through
// BinaryWriter/BinaryReader, carrying one packet.
using System.Collections.Generic;
using System.IO;

namespace TNet
{
	public class Buffer
	{
		private static Stack<Buffer> s_pool = new Stack<Buffer>();

		private MemoryStream m_stream = new MemoryStream();
		private BinaryWriter m_writer;
		private BinaryReader m_reader;

		private Buffer()
		{
			m_writer = new BinaryWriter(m_stream);
			m_reader = new BinaryReader(m_stream);
		}

		public static Buffer Create()
		{
			return s_pool.Count > 0 ? s_pool.Pop() : new Buffer();
		}

		public static Buffer Create(byte[] data, int offset, int count)
		{
			Buffer buffer = Create();
			buffer.m_stream.Write(data, offset, count);
			return buffer;
		}

		public int size
		{
			get { return (int)m_stream.Length; }
		}

		/// <summary>
		/// Empties the buffer and returns a writer at its start.
		/// </summary>
		public BinaryWriter BeginWriting()
		{
			m_stream.SetLength(0);
			return m_writer;
		}

		/// <summary>
		/// Returns a reader at the start of what was written.
		/// </summary>
		public BinaryReader BeginReading()
		{
			m_writer.Flush();
			m_stream.Position = 0;
			return m_reader;
		}

		public byte[] ToArray()
		{
			m_writer.Flush();
			return m_stream.ToArray();
		}

		public void Recycle()
		{
			m_stream.SetLength(0);
			s_pool.Push(this);
		}
	}
}
