/*
 * Reads and writes big-endian integers of 1, 2, 4, 6 and 8 bytes, and length-prefixed strings,
 * over a Stream. Every read goes through readBytes, which loops until the full count has arrived,
 * so a short Read from a network stream is not taken for the end. readBE then folds the bytes most
 * significant first. The string bytes come from and go to StringUtil.
 */
using System;
using System.IO;

namespace Welrano.Client.Util
{
	/// <summary>
	/// Big-endian reads and writes over streams (java.io.DataInput/DataOutput style).
	/// Strings ("stream UTF") are a 2-byte big-endian length followed by modified UTF-8,
	/// as DataOutput.writeUTF; the byte form is made by StringUtil.
	/// </summary>
	public sealed class StreamUtil
	{
		private StreamUtil()
		{
		}

		public static void readBytes(Stream s, byte[] b, int offset, int length)
		{
			while (length > 0)
			{
				int n = s.Read(b, offset, length);
				// A Read of 0 means the stream ended before length bytes arrived.
				if (n <= 0)
					throw new EndOfStreamException();
				offset += n;
				length -= n;
			}
		}

		private static long readBE(Stream s, int length)
		{
			byte[] b = new byte[length];
			readBytes(s, b, 0, length);
			long v = 0;
			// Example: bytes 0x01 0x02 fold to 258. The narrowing casts in the callers give
			// negative values: readShort turns 0xFF 0xFE into -2.
			foreach (byte x in b)
				v = (v << 8) | x;
			return v;
		}

		private static void writeBE(long v, int length, Stream s)
		{
			byte[] b = new byte[length];
			// Fills from the last byte back and drops any higher bits, so writeShort(70000) writes
			// 0x11 0x70.
			for (int i = length - 1; i >= 0; i--, v >>= 8)
				b[i] = (byte) v;
			s.Write(b, 0, length);
		}

		public static byte readByte(Stream s)
		{
			return (byte) readBE(s, 1);
		}

		public static bool readBoolean(Stream s)
		{
			return readBE(s, 1) != 0;
		}

		public static short readShort(Stream s)
		{
			return (short) readBE(s, 2);
		}

		public static int readInt(Stream s)
		{
			return (int) readBE(s, 4);
		}

		public static long read6ByteLong(Stream s)
		{
			return readBE(s, 6);
		}

		public static long readLong(Stream s)
		{
			return readBE(s, 8);
		}

		/// <summary>Reads a stream UTF and returns it with its length prefix.</summary>
		public static byte[] readUTFString(Stream s)
		{
			byte[] b = new byte[2];
			readBytes(s, b, 0, 2);
			int len = (b[0] << 8) | b[1];
			// The prefix is read unsigned (0 to 65535) and stays in the array, which is the form
			// UTFToString expects at offset 0.
			Array.Resize(ref b, len + 2);
			readBytes(s, b, 2, len);
			return b;
		}

		public static string readUTF(Stream s)
		{
			return StringUtil.UTFToString(readUTFString(s), 0);
		}

		public static void skip(Stream s, int length)
		{
			readBytes(s, new byte[length], 0, length);
		}

		public static void writeByte(int v, Stream s)
		{
			s.WriteByte((byte) v);
		}

		public static void writeBoolean(bool v, Stream s)
		{
			s.WriteByte((byte) (v ? 1 : 0));
		}

		public static void writeShort(int v, Stream s)
		{
			writeBE(v, 2, s);
		}

		public static void writeInt(int v, Stream s)
		{
			writeBE(v, 4, s);
		}

		public static void write6ByteLong(long v, Stream s)
		{
			writeBE(v, 6, s);
		}

		public static void writeLong(long v, Stream s)
		{
			writeBE(v, 8, s);
		}

		public static void writeBytes(byte[] b, int offset, Stream s)
		{
			s.Write(b, offset, b.Length - offset);
		}

		public static void writeUTF(string v, Stream s)
		{
			writeBytes(StringUtil.stringToUTF(v), 0, s);
		}
	}
}
