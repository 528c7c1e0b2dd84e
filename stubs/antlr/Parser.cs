// Replacement for the ANTLR 2 C# runtime (no package registry serves it):
// tokens, the lookahead buffer, the LL(k) parser base and its exceptions.
using System;
using System.Collections.Generic;
using antlr.collections;
using antlr.collections.impl;

namespace antlr
{
	public class Token
	{
		public const int EOF_TYPE = 1;
		protected int type;
		protected string text;

		public Token(int t, string txt)
		{
			type = t;
			text = txt;
		}

		public virtual int getType() { return type; }
		public virtual string getText() { return text; }
		public override string ToString() { return "[\"" + text + "\",<" + type + ">]"; }
	}

	public interface TokenStream
	{
		Token nextToken();
	}

	/// <summary>Lookahead buffer over a token stream; keeps every token read so that mark/rewind can go back.</summary>
	public class TokenBuffer
	{
		private readonly TokenStream input;
		private readonly List<Token> tokens = new List<Token>();
		private int pos;

		public TokenBuffer(TokenStream input)
		{
			this.input = input;
		}

		public Token LT(int i)
		{
			while (tokens.Count < pos + i)
			{
				Token last = tokens.Count > 0 ? tokens[tokens.Count - 1] : null;
				tokens.Add(last != null && last.getType() == Token.EOF_TYPE ? last : input.nextToken());
			}
			return tokens[pos + i - 1];
		}

		public int LA(int i) { return LT(i).getType(); }
		public void consume() { pos++; }
		public int mark() { return pos; }
		public void rewind(int m) { pos = m; }
	}

	public class ParserSharedInputState
	{
		public TokenBuffer input;
		public int guessing = 0;
		public string filename;
	}

	public abstract class LLkParser
	{
		protected string[] tokenNames;
		protected ASTFactory astFactory;
		protected AST returnAST;
		protected ParserSharedInputState inputState;

		/// <summary>
		/// The lookahead depth k is ignored in this stub; ANTLR 2 keeps it in the parser, whereas
		/// this token buffer reads as far ahead as asked.
		/// </summary>
		protected LLkParser(ParserSharedInputState state, int k)
		{
			inputState = state;
		}

		protected LLkParser(TokenBuffer tokenBuf, int k) : this(new ParserSharedInputState { input = tokenBuf }, k)
		{
		}

		protected LLkParser(TokenStream lexer, int k) : this(new TokenBuffer(lexer), k)
		{
		}

		public Token LT(int i) { return inputState.input.LT(i); }
		public int LA(int i) { return inputState.input.LA(i); }
		public void consume() { inputState.input.consume(); }
		public int mark() { return inputState.input.mark(); }
		public void rewind(int m) { inputState.input.rewind(m); }
		public string getFilename() { return inputState.filename; }
		public ASTFactory getASTFactory() { return astFactory; }
		public AST getAST() { return returnAST; }

		public void match(int t)
		{
			if (LA(1) != t)
				throw new MismatchedTokenException(tokenNames, LT(1), t, getFilename());
			consume();
		}

		public void consumeUntil(BitSet set)
		{
			while (LA(1) != Token.EOF_TYPE && !set.member(LA(1)))
				consume();
		}

		/// <summary>A syntax error ends the parse: the exception goes on to the caller.</summary>
		public virtual void reportError(RecognitionException ex)
		{
			// ANTLR 2's default writes the error to standard error and lets the parse go on, so
			// generated rules that catch and report errors stop here instead.
			throw ex;
		}
	}

	public class ANTLRException : Exception
	{
		public ANTLRException(string message) : base(message) {}
	}

	/// <summary>Thrown by a lexer on input it cannot turn into a token.</summary>
	public class TokenStreamException : ANTLRException
	{
		public TokenStreamException(string message) : base(message) {}
	}

	public class RecognitionException : ANTLRException
	{
		public string fileName;

		public RecognitionException(string message, string fileName) : base(message)
		{
			this.fileName = fileName;
		}
	}

	public class NoViableAltException : RecognitionException
	{
		public Token token;

		public NoViableAltException(Token t, string fileName) : base("unexpected token: " + t.getText(), fileName)
		{
			token = t;
		}
	}

	public class MismatchedTokenException : RecognitionException
	{
		public Token token;
		public int expecting;

		public MismatchedTokenException(string[] tokenNames, Token t, int expecting, string fileName)
			: base("expecting " + (tokenNames != null && expecting < tokenNames.Length ? tokenNames[expecting] : expecting.ToString())
				+ ", found '" + t.getText() + "'", fileName)
		{
			token = t;
			this.expecting = expecting;
		}
	}

	public class SemanticException : RecognitionException
	{
		public SemanticException(string message) : base(message, null) {}
	}
}
