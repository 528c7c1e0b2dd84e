/*
 * Static helpers that give Java behavior on .NET types: unsigned right shifts, byte and char array
 * conversions, stream reads that report the end with -1, ArrayList capacity and size changes, and
 * a white-space tokenizer. The helpers share no state. Tokenizer splits its whole input up front
 * and then hands out tokens by index.
 */
using System;
using System.Collections;
using System.IO;

namespace Welrano.Client.Util
{
	/// <summary>Helpers of the Java conversion (JLCA SupportClass) for Welrano.Client.Util.</summary>
	public class UtilSupport
	{
		public static int Identity(int literal)
		{
			return literal;
		}

		public static long Identity(long literal)
		{
			return literal;
		}

		/// <summary>Java's unsigned right shift (>>>).</summary>
		public static int URShift(int number, int bits)
		{
			// The uint cast makes >> shift in zeros: URShift(-8, 1) gives 0x7FFFFFFC, where -8 >>
			// 1 gives -4.
			return (int) ((uint) number >> bits);
		}

		public static long URShift(long number, int bits)
		{
			return (long) ((ulong) number >> bits);
		}

		public static byte[] ToByteArray(string s)
		{
			byte[] b = new byte[s.Length];
			// Only the low 8 bits of each char are kept, so characters above 255 lose their high
			// byte.
			for (int i = 0; i < s.Length; i++)
				b[i] = (byte) s[i];
			return b;
		}

		public static char[] ToCharArray(byte[] b)
		{
			char[] c = new char[b.Length];
			b.CopyTo(c, 0);
			return c;
		}

		/// <summary>Reads up to count bytes; returns -1 at the end of the stream (java.io.InputStream.read).</summary>
		public static int ReadInput(Stream s, byte[] target, int start, int count)
		{
			if (count == 0)
				return 0;
			int n = s.Read(target, start, count);
			// Stream.Read returns 0 only at the end, and that is mapped here to -1. A zero count
			// is answered first so that it is not taken for the end.
			return n == 0 ? -1 : n;
		}

		public static void WriteOutput(Stream s, byte[] b)
		{
			s.Write(b, 0, b.Length);
		}

		public static void WriteStackTrace(Exception e, TextWriter w)
		{
			w.WriteLine(e);
			w.Flush();
		}

		public static object CreateNewInstance(Type t)
		{
			return Activator.CreateInstance(t);
		}

		public static void EnsureListCapacity(ArrayList l, int capacity)
		{
			if (l.Capacity < capacity)
				l.Capacity = capacity;
		}

		/// <summary>java.util.Vector.setSize: pads with nulls or truncates.</summary>
		public static void SetSize(ArrayList l, int size)
		{
			if (size < l.Count)
				l.RemoveRange(size, l.Count - size);
			else
				l.AddRange(new object[size - l.Count]);
		}

		/// <summary>java.util.StringTokenizer over white space.</summary>
		public class Tokenizer
		{
			private readonly string[] m_tokens;
			private int m_next;

			public Tokenizer(string s)
			{
				m_tokens = s.Split(new char[] { ' ', '\t', '\n', '\r', '\f' }, StringSplitOptions.RemoveEmptyEntries);
			}

			public bool HasMoreTokens()
			{
				return m_next < m_tokens.Length;
			}

			public string NextToken()
			{
				// Past the last token the array index throws IndexOutOfRangeException.
				return m_tokens[m_next++];
			}
		}
	}
}
