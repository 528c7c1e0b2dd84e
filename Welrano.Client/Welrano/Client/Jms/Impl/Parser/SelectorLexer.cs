/*
 * Turns a selector text into tokens for SelectorParser. The constructor reads the whole reader
 * into one string. Each nextToken call scans from the shared offset m_pos: it skips whitespace,
 * then the first character decides whether an identifier or keyword, a number, a string literal or
 * an operator follows. nextToken records the type it returned so that literal can tell a string
 * just after ESCAPE from other strings. Once the text is used up, every further call returns an
 * EOF token, and any unrecognized character throws TokenStreamException with its offset.
 */
using System;
using System.IO;
using System.Text;
using antlr;

namespace Welrano.Client.Jms.Impl.Parser
{
	/// <summary>
	/// Lexer of the JMS message selector (SQL92 conditional expression) that feeds SelectorParser:
	/// identifiers, keywords in any case, string literals ('' stands for one quote), exact, approximate,
	/// hex and octal numbers, operators, parentheses and comma.
	/// </summary>
	public class SelectorLexer : TokenStream
	{
		/// <summary>
		/// Whole selector text; the reader is not touched again after construction.
		/// </summary>
		private readonly string m_text;
		/// <summary>
		/// Offset of the next unscanned character; every scanning method advances it past what it
		/// consumed.
		/// </summary>
		private int m_pos = 0;
		/// <summary>
		/// Type of the previously returned token, read only by literal to spot the character right
		/// after ESCAPE.
		/// </summary>
		private int m_lastType = 0;

		public SelectorLexer(TextReader reader)
		{
			m_text = reader.ReadToEnd();
		}

		public Token nextToken()
		{
			Token t = scan();
			m_lastType = t.getType();
			return t;
		}

		/// <summary>
		/// Looks i characters ahead without consuming. Past the end it yields '\0', which no
		/// scanning loop accepts, so the loops stop at the end of the text without their own bounds
		/// checks.
		/// </summary>
		private char peek(int i)
		{
			return m_pos + i < m_text.Length ? m_text[m_pos + i] : '\0';
		}

		/// <summary>
		/// The token text is the source slice from start to m_pos, so m_pos must already be past
		/// the token when this is called.
		/// </summary>
		private Token make(int type, int start)
		{
			return new Token(type, m_text.Substring(start, m_pos - start));
		}

		private Token scan()
		{
			while (m_pos < m_text.Length && char.IsWhiteSpace(m_text[m_pos]))
				m_pos++;
			if (m_pos >= m_text.Length)
				return new Token(SelectorParser.EOF, "<EOF>");
			int start = m_pos;
			char c = m_text[m_pos];
			// The loop re-tests the first character and then takes letters, digits, '_' and '$';
			// keyword decides whether the word is reserved.
			if (char.IsLetter(c) || c == '_' || c == '$')
			{
				while (char.IsLetterOrDigit(peek(0)) || peek(0) == '_' || peek(0) == '$')
					m_pos++;
				return make(keyword(m_text.Substring(start, m_pos - start)), start);
			}
			// A dot starts a number only when a digit follows, as in .5. A lone dot falls through
			// to the switch and throws.
			if (char.IsDigit(c) || (c == '.' && char.IsDigit(peek(1))))
				return number(start);
			if (c == '\'')
				return literal();
			// The character is consumed before the switch so that make includes it; two-character
			// operators consume one more.
			m_pos++;
			switch (c)
			{
				case '=': return make(SelectorParser.EQ, start);
				case '+': return make(SelectorParser.PLUS, start);
				case '-': return make(SelectorParser.MINUS, start);
				case '*': return make(SelectorParser.MULTIPLY, start);
				case '/': return make(SelectorParser.DIVIDE, start);
				case '(': return make(SelectorParser.LPAREN, start);
				case ')': return make(SelectorParser.RPAREN, start);
				case ',': return make(SelectorParser.COMMA, start);
				case '>':
					if (peek(0) == '=')
					{
						m_pos++;
						return make(SelectorParser.GE, start);
					}
					return make(SelectorParser.GT, start);
				case '<':
					if (peek(0) == '=' || peek(0) == '>')
					{
						m_pos++;
						// m_pos is now past the second character, so peek(-1) is that character:
						// '<=' gives LE and '<>' gives NE.
						return make(peek(-1) == '=' ? SelectorParser.LE : SelectorParser.NE, start);
					}
					return make(SelectorParser.LS, start);
			}
			throw new TokenStreamException("unexpected character '" + c + "' at " + start);
		}

		private static int keyword(string word)
		{
			// Matching uses the invariant upper-case form, so 'and', 'And' and 'AND' all give AND;
			// any other word is an identifier.
			switch (word.ToUpperInvariant())
			{
				case "AND": return SelectorParser.AND;
				case "OR": return SelectorParser.OR;
				case "NOT": return SelectorParser.NOT;
				case "BETWEEN": return SelectorParser.BETWEEN;
				case "IN": return SelectorParser.IN;
				case "IS": return SelectorParser.IS;
				case "LIKE": return SelectorParser.LIKE;
				case "ESCAPE": return SelectorParser.ESCAPE;
				case "NULL": return SelectorParser.NULL;
				case "TRUE": return SelectorParser.TRUE;
				case "FALSE": return SelectorParser.FALSE;
				default: return SelectorParser.IDEN;
			}
		}

		// 0x1F (hex), 017 (octal), 42 or 42L (exact), 1.5, .5, 2e10, 1.5E-3 (approximate)
		private Token number(int start)
		{
			// Hex needs a hex digit after 0x. '0x' alone scans as exact 0, and x then becomes the
			// next token, an identifier.
			if (peek(0) == '0' && (peek(1) == 'x' || peek(1) == 'X') && Uri.IsHexDigit(peek(2)))
			{
				m_pos += 2;
				while (Uri.IsHexDigit(peek(0)))
					m_pos++;
				return make(SelectorParser.HexNumericalLiteral, start);
			}
			while (char.IsDigit(peek(0)))
				m_pos++;
			bool approx = false;
			if (peek(0) == '.')
			{
				approx = true;
				m_pos++;
				while (char.IsDigit(peek(0)))
					m_pos++;
			}
			// An exponent needs a digit after the e, or a sign and then a digit. m_pos += 2
			// consumes the e plus that digit or sign. In '1e' the e is left for the next token.
			if ((peek(0) == 'e' || peek(0) == 'E')
				&& (char.IsDigit(peek(1)) || ((peek(1) == '+' || peek(1) == '-') && char.IsDigit(peek(2)))))
			{
				approx = true;
				m_pos += 2;
				while (char.IsDigit(peek(0)))
					m_pos++;
			}
			if (approx)
				return make(SelectorParser.ApproxNumericalLiteral, start);
			// '42L' is exact and keeps the L in its text. '017' is octal. '019' (it holds 8 or 9)
			// and '0' (one digit) are exact, and '017L' is exact because the suffix test comes
			// first.
			string digits = m_text.Substring(start, m_pos - start);
			if (peek(0) == 'L' || peek(0) == 'l')
				m_pos++;
			else if (digits.Length > 1 && digits[0] == '0' && digits.IndexOfAny(new char[] { '8', '9' }) < 0)
				return make(SelectorParser.OctNumericalLiteral, start);
			return make(SelectorParser.ExactNumericalLiteral, start);
		}

		// The token text keeps the outer quotes, with each '' inside turned into one quote.
		// A one-character literal after ESCAPE is the CharacterLiteral the parser expects there.
		private Token literal()
		{
			StringBuilder sb = new StringBuilder("'");
			// Starts past the opening quote. A quote followed by a second quote skips the first
			// and appends the second, so 'It''s' yields the text 'It's'.
			for (m_pos++; ; m_pos++)
			{
				if (m_pos >= m_text.Length)
					throw new TokenStreamException("unterminated string literal");
				if (m_text[m_pos] == '\'')
				{
					if (peek(1) != '\'')
						break;
					m_pos++;
				}
				sb.Append(m_text[m_pos]);
			}
			// Steps past the closing quote, which the loop broke on without consuming.
			m_pos++;
			sb.Append('\'');
			// Length 3 means quote, one character, quote. A longer literal after ESCAPE stays a
			// StringLiteral.
			int type = m_lastType == SelectorParser.ESCAPE && sb.Length == 3 ? SelectorParser.CharacterLiteral : SelectorParser.StringLiteral;
			return new Token(type, sb.ToString());
		}
	}
}
