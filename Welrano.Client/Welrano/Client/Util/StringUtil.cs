using System.IO;
using System.Text;

namespace Welrano.Client.Util
{
	/// <summary>Stream UTF strings: 2-byte big-endian length + modified UTF-8 (see StreamUtil).</summary>
	public sealed class StringUtil
	{
		public static readonly byte[] EmptyUTF = new byte[2];

		private StringUtil()
		{
		}

		/// <summary>Returns the string as stream UTF, length prefix included.</summary>
		public static byte[] stringToUTF(string s)
		{
			byte[] r = new byte[lengthUTF(s)];
			int n = r.Length - 2, i = 2;
			// n is the body length, and the prefix holds only 16 bits.
			if (n > 0xFFFF)
				throw new IOException("UTF string too long: " + n);
			r[0] = (byte) (n >> 8);
			r[1] = (byte) n;
			foreach (char c in s)
			{
				// '\0' is left out of the one-byte form and falls to the two-byte branch as C0 80,
				// so the body never holds a zero byte.
				if (c >= 0x0001 && c <= 0x007F)
					r[i++] = (byte) c;
				else if (c <= 0x07FF)
				{
					r[i++] = (byte) (0xC0 | (c >> 6));
					r[i++] = (byte) (0x80 | (c & 0x3F));
				}
				else
				{
					// Surrogates are encoded one char at a time, three bytes each, never as a
					// single four-byte sequence.
					r[i++] = (byte) (0xE0 | (c >> 12));
					r[i++] = (byte) (0x80 | ((c >> 6) & 0x3F));
					r[i++] = (byte) (0x80 | (c & 0x3F));
				}
			}
			return r;
		}

		/// <summary>Decodes the stream UTF (length prefix included) that starts at offset.</summary>
		public static string UTFToString(byte[] b, int offset)
		{
			// end = offset + 2 + length. For example, prefix 00 05 at offset 0 gives end 7.
			int end = offset + 2 + ((b[offset] << 8) | b[offset + 1]);
			StringBuilder sb = new StringBuilder();
			for (int i = offset + 2; i < end; )
			{
				int c = b[i++];
				// A lead byte of 0xE0 or more starts three bytes and 0xC0..0xDF starts two;
				// anything lower is taken as one char.
				if (c >= 0xE0)
					c = ((c & 0x0F) << 12) | ((b[i++] & 0x3F) << 6) | (b[i++] & 0x3F);
				else if (c >= 0xC0)
					c = ((c & 0x1F) << 6) | (b[i++] & 0x3F);
				sb.Append((char) c);
			}
			return sb.ToString();
		}

		/// <summary>Length of the string as stream UTF, length prefix included.</summary>
		public static int lengthUTF(string s)
		{
			int n = 2;
			foreach (char c in s)
				n += (c >= 0x0001 && c <= 0x007F) ? 1 : (c <= 0x07FF ? 2 : 3);
			return n;
		}
	}
}
