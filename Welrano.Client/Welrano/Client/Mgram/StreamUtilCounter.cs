/*
 * Wraps the StreamUtil read methods and keeps a running count of the bytes each call consumes.
 * When the counter is built with applySizeLimit true, every increment is checked against
 * MgramConfig.MAX_MSG_SIZE. resetCounter lets one instance measure successive messages.
 */
using System.IO;

using Welrano.Client.SonicSystem;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram
{
	public sealed class StreamUtilCounter
	{
		public int Counter
		{
			get
			{
				return m_count;
			}
		}
		private int m_count = 0;
        private bool m_applySizeLimit = false;

		public StreamUtilCounter(bool applySizeLimit)
		{
            m_applySizeLimit = applySizeLimit;
		}

		public short readShort(Stream inputStream)
		{
			// The count is raised before reading, so an oversized message throws before these
			// bytes are taken from the stream.
			incrementCounter(sizeof(short));
			return StreamUtil.readShort(inputStream);
		}

		public long readLong(Stream inputStream)
		{
			incrementCounter(sizeof(long));
			return StreamUtil.readLong(inputStream);
		}

		public long read6ByteLong(Stream inputStream)
		{
			incrementCounter(6);
			return StreamUtil.read6ByteLong(inputStream);
		}

		public int readInt(Stream inputStream)
		{
			incrementCounter(sizeof(int));
			return StreamUtil.readInt(inputStream);
		}

		public byte[] readUTFString(Stream inputStream)
		{
			// The length of a string is known only after it is read, so this call counts the bytes
			// afterwards.
			byte[] temp = StreamUtil.readUTFString(inputStream);
			incrementCounter(temp.Length);
			return temp;
		}

		public void readBytes(Stream inputStream, byte[] target, int offset, int length)
		{
			incrementCounter(length);
			StreamUtil.readBytes(inputStream, target, offset, length);
		}

		public byte readByte(Stream inputStream)
		{
			incrementCounter(sizeof(byte));
			return StreamUtil.readByte(inputStream);
		}

		public void resetCounter()
		{
			m_count = 0;
		}

		public void skip(Stream inputStream, int len)
		{
			incrementCounter(len);
			StreamUtil.skip(inputStream, len);
		}

		public void incrementCounter(int value)
		{
			m_count += value;
			// A MAX_MSG_SIZE of zero or less turns the limit off. With a limit of 100 and a count
			// of 96, readLong makes the count 104 and throws EMsgTooBigException.
			if (m_applySizeLimit && MgramConfig.MAX_MSG_SIZE > 0 && m_count > MgramConfig.MAX_MSG_SIZE)
				throw new EMsgTooBigException(m_count, MgramConfig.MAX_MSG_SIZE);
		}
	}
}
