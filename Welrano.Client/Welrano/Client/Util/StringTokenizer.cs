/*
 * Splits a string into tokens one at a time, where a token is a run of characters outside the
 * delimiter set (by default space, tab, newline, carriage return and form feed). Only NextToken
 * moves m_pos, so CountTokens scans ahead without consuming anything. Adjacent delimiters never
 * yield empty tokens.
 */
namespace Welrano.Client.Util
{
	/// <summary> Port of java.util.StringTokenizer: tokens are the maximal runs of non-delimiter characters.</summary>
	public class StringTokenizer
	{
		private System.String m_str;
		private System.String m_delims;
		private int m_pos;

		public StringTokenizer(System.String str) : this(str, " \t\n\r\f")
		{
		}

		public StringTokenizer(System.String str, System.String delims)
		{
			m_str = str;
			m_delims = delims;
		}

		private int skipDelims(int pos)
		{
			while (pos < m_str.Length && m_delims.IndexOf(m_str[pos]) >= 0)
				pos++;
			return pos;
		}

		private int scanToken(int pos)
		{
			while (pos < m_str.Length && m_delims.IndexOf(m_str[pos]) < 0)
				pos++;
			return pos;
		}

		public virtual System.String NextToken()
		{
			int start = skipDelims(m_pos);
			// When only delimiters or nothing is left, this throws rather than returning null.
			if (start == m_str.Length)
				throw new System.InvalidOperationException("No more tokens");
			m_pos = scanToken(start);
			return m_str.Substring(start, m_pos - start);
		}

		/// <summary> Number of tokens NextToken() can still return.</summary>
		public virtual int CountTokens()
		{
			int n = 0;
			for (int pos = skipDelims(m_pos); pos < m_str.Length; pos = skipDelims(scanToken(pos)))
				n++;
			return n;
		}
	}
}
