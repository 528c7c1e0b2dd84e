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

		public short readShort(Stream is_Renamed)
		{
			incrementCounter(sizeof(short));
			return StreamUtil.readShort(is_Renamed);
		}

		public long readLong(Stream is_Renamed)
		{
			incrementCounter(sizeof(long));
			return StreamUtil.readLong(is_Renamed);
		}

		public long read6ByteLong(Stream is_Renamed)
		{
			incrementCounter(6);
			return StreamUtil.read6ByteLong(is_Renamed);
		}

		public int readInt(Stream is_Renamed)
		{
			incrementCounter(sizeof(int));
			return StreamUtil.readInt(is_Renamed);
		}

		public byte[] readUTFString(Stream is_Renamed)
		{
			byte[] temp = StreamUtil.readUTFString(is_Renamed);
			incrementCounter(temp.Length);
			return temp;
		}

		public void readBytes(Stream is_Renamed, byte[] target, int offset, int length)
		{
			incrementCounter(length);
			StreamUtil.readBytes(is_Renamed, target, offset, length);
		}

		public byte readByte(Stream is_Renamed)
		{
			incrementCounter(sizeof(byte));
			return StreamUtil.readByte(is_Renamed);
		}

		public void resetCounter()
		{
			m_count = 0;
		}

		public void skip(Stream is_Renamed, int len)
		{
			incrementCounter(len);
			StreamUtil.skip(is_Renamed, len);
		}

		public void incrementCounter(int value)
		{
			m_count += value;
			if (m_applySizeLimit && MgramConfig.MAX_MSG_SIZE > 0 && m_count > MgramConfig.MAX_MSG_SIZE)
				throw new EMsgTooBigException(m_count, MgramConfig.MAX_MSG_SIZE);
		}
	}
}
