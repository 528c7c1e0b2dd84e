/*
 * Parses a boolean filter expression (comparisons, arithmetic, BETWEEN, IN, LIKE, IS NULL, NOT,
 * AND, OR) from a token stream into a tree of typed nodes, on the ANTLR 2 LLk parser base with two
 * tokens of lookahead. expr is the entry point and descends through boolexpr (OR), boolterm (AND),
 * booltst (optional = or <>), boolfactor (optional NOT) and boolprimary; numeric operands go
 * through numericexpr, term, factor and numericprimary. Each rule leaves its subtree in the shared
 * returnAST field, and its caller reads that field right after the call to attach it.
 * initializeASTFactory maps token types to node classes, and the rules' casts depend on that
 * mapping. Outside a trial parse, syntax errors are reported and skipped past; inside one they are
 * rethrown so the trial fails.
 */
namespace  Welrano.Client.Jms.Impl.Parser
{
using Token                = antlr.Token;
using TokenStream          = antlr.TokenStream;
using RecognitionException = antlr.RecognitionException;
using ANTLRException       = antlr.ANTLRException;
using NoViableAltException = antlr.NoViableAltException;
using MismatchedTokenException = antlr.MismatchedTokenException;
using SemanticException    = antlr.SemanticException;
using BitSet               = antlr.collections.impl.BitSet;
using AST                  = antlr.collections.AST;
public 	class SelectorParser : antlr.LLkParser
{
	/// <summary>
	/// Token type numbers. The rules' switch statements, the token sets, the factory mapping and
	/// tokenNames_ all index by these values, so they must match the numbers carried by the tokens
	/// the parser receives, and they must be changed together. Values 0, 2 and 3 are reserved by
	/// the library (3 is the null-tree lookahead).
	/// </summary>
	public const int EOF = 1;
	public const int NULL_TREE_LOOKAHEAD = 3;
	public const int NULL = 4;
	public const int BOOL = 5;
	public const int AND = 6;
	public const int OR = 7;
	public const int NOT = 8;
	public const int BETWEEN = 9;
	public const int ESCAPE = 10;
	public const int IN = 11;
	public const int IS = 12;
	public const int PLUS = 13;
	public const int MINUS = 14;
	public const int MULTIPLY = 15;
	public const int DIVIDE = 16;
	public const int EQ = 17;
	public const int NE = 18;
	public const int GT = 19;
	public const int GE = 20;
	public const int LS = 21;
	public const int LE = 22;
	public const int OctNumericalLiteral = 23;
	public const int ExactNumericalLiteral = 24;
	public const int ApproxNumericalLiteral = 25;
	public const int CharacterLiteral = 26;
	public const int StringLiteral = 27;
	public const int HexNumericalLiteral = 28;
	public const int SIGN = 29;
	public const int IDEN = 30;
	public const int PERIOD = 31;
	public const int WS = 32;
	public const int DEVIDE = 33;
	public const int LPAREN = 34;
	public const int RPAREN = 35;
	public const int COMMA = 36;
	public const int SEMI = 37;
	public const int DIGITS = 38;
	public const int ALPHA = 39;
	public const int OCT = 40;
	public const int EXPONENT = 41;
	public const int TRUE = 42;
	public const int FALSE = 43;
	public const int LIKE = 44;

	/// <summary>
	/// Runs from every constructor. It installs the token name table used in error messages, then
	/// prepares the AST factory so that nodes are created with the classes the rules cast to.
	/// </summary>
	protected void initialize()
	{
		tokenNames = tokenNames_;
		initializeFactory();
	}


	/// <summary>
	/// Base constructor over a buffered token source with caller-chosen lookahead k. The rules test
	/// at most LA(2), so a k below 2 would break their alternative choices.
	/// </summary>
	protected SelectorParser(antlr.TokenBuffer tokenBuf, int k) : base(tokenBuf, k)
	{
		initialize();
	}

	/// <summary>
	/// Uses the lookahead depth of 2 that the rules' LA(1)/LA(2) tests are written for.
	/// </summary>
	public SelectorParser(antlr.TokenBuffer tokenBuf) : this(tokenBuf, 2)
	{
	}

	protected SelectorParser(antlr.TokenStream lexer, int k) : base(lexer, k)
	{
		initialize();
	}

	public SelectorParser(antlr.TokenStream lexer) : this(lexer, 2)
	{
	}

	/// <summary>
	/// Builds a parser that shares its input state (token buffer and guessing depth) with another
	/// parser. Tokens consumed by either parser are therefore consumed for both.
	/// </summary>
	public SelectorParser(antlr.ParserSharedInputState state) : base(state, 2)
	{
		initialize();
	}

		/// <summary>
		/// Entry rule: parses one whole boolean expression followed by end of input. Trailing
		/// tokens after a complete expression fail match(EOF) and go to error recovery. The
		/// finished tree is left in returnAST for the caller.
		/// </summary>
		public void expr() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST expr_AST = null;
		// Sets ParserNode as the node class for every token type without its own entry from
		// initializeASTFactory, for example ESCAPE or any other unmapped token. This runs on every
		// call to expr, before any node is created.
		getASTFactory().setASTNodeType("Welrano.Client.Jms.Impl.Parser.ParserNode");

		try {      // for error handling
			boolexpr();
			// The guessing counter is above zero only while a syntactic predicate is
			// trial-parsing. Tree links are skipped then because mark/rewind discards that work.
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			match(EOF);
			expr_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			// Recovery: report the error, drop the offending token, then skip tokens until one in
			// tokenSet_0_ is reached. Inside a trial parse, the exception is rethrown instead so
			// that the enclosing predicate records failure.
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_0_);
			}
			else
			{
				throw;
			}
		}
		// expr_AST stays null if recovery ran before the tree was read, so callers can receive a
		// null tree after a reported error.
		returnAST = expr_AST;
	}
	
	/// <summary>
	/// Left-associative OR chain. Each OR token becomes the new root, with the tree built so far as
	/// its first child and the next boolterm as its second. Example: "x OR y OR z" becomes OR(OR(x,
	/// y), z).
	/// </summary>
	public void boolexpr() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolexpr_AST = null;

		try {      // for error handling
			boolterm();
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			{    // ( ... )*
				for (;;)
				{
					if ((LA(1) == OR))
					{
						OpBinBool tmp26_AST = null;
						// Casting to OpBinBool works only because initializeASTFactory maps OR (7)
						// to that class. Changing the mapping would make this cast throw.
						tmp26_AST = (OpBinBool) astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, (AST) tmp26_AST);
						match(OR);
						boolterm();
						if (0 == inputState.guessing)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
					}
					else
					{
						break;
					}
					
				}
			}    // ( ... )*
			boolexpr_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// tokenSet_1_ is the recovery set for this level, used to resume after a failed OR
				// chain.
				consumeUntil(tokenSet_1_);
			}
			else
			{
				throw;
			}
		}
		returnAST = boolexpr_AST;
	}
	
	/// <summary>
	/// Left-associative AND chain, built like boolexpr but one level deeper, so AND binds tighter
	/// than OR. Example: "a OR b AND c" becomes OR(a, AND(b, c)).
	/// </summary>
	public void boolterm() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolterm_AST = null;

		try {      // for error handling
			booltst();
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			{    // ( ... )*
				for (;;)
				{
					if ((LA(1) == AND))
					{
						OpBinBool tmp27_AST = null;
						tmp27_AST = (OpBinBool) astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, (AST) tmp27_AST);
						match(AND);
						booltst();
						if (0 == inputState.guessing)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
					}
					else
					{
						break;
					}
					
				}
			}    // ( ... )*
			boolterm_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// tokenSet_2_ is the recovery set for an AND chain.
				consumeUntil(tokenSet_2_);
			}
			else
			{
				throw;
			}
		}
		returnAST = boolterm_AST;
	}
	
	/// <summary>
	/// One boolfactor, optionally compared with a second one by = or &lt;&gt;. The operator becomes
	/// a BoolComp root over the two operands. There is no loop, so at most one such comparison is
	/// made at this level.
	/// </summary>
	public void booltst() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST booltst_AST = null;

		try {      // for error handling
			boolfactor();
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			{    // ( ... )?
				// The empty alternative is allowed only when the next token is EOF, AND, OR or
				// RPAREN, the tokens that may legally follow here. Any other token raises
				// NoViableAltException at once rather than leaving it to the caller.
				switch ( LA(1) )
				{
				case EQ:
				case NE:
				{
					{
						switch ( LA(1) )
						{
						case EQ:
						{
							BoolComp tmp28_AST = null;
							// EQ and NE both map to BoolComp, which this cast depends on.
							tmp28_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp28_AST);
							match(EQ);
							break;
						}
						case NE:
						{
							BoolComp tmp29_AST = null;
							tmp29_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp29_AST);
							match(NE);
							break;
						}
						default:
						{
							throw new NoViableAltException(LT(1), getFilename());
						}
						 }
					}
					boolfactor();
					if (0 == inputState.guessing)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					break;
				}
				case EOF:
				case AND:
				case OR:
				case RPAREN:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			booltst_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// tokenSet_3_ is the recovery set for this level.
				consumeUntil(tokenSet_3_);
			}
			else
			{
				throw;
			}
		}
		returnAST = booltst_AST;
	}
	
	/// <summary>
	/// Optional NOT prefix over one boolprimary. NOT becomes an OpBool root with the primary as its
	/// only child, for example NOT(a IS NULL).
	/// </summary>
	public void boolfactor() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolfactor_AST = null;

		try {      // for error handling
			{    // ( ... )?
				// The listed non-NOT tokens are those that may begin a boolprimary. Any other
				// first token, for example a CharacterLiteral, fails here before boolprimary is
				// tried.
				switch ( LA(1) )
				{
				case NOT:
				{
					OpBool tmp30_AST = null;
					tmp30_AST = (OpBool) astFactory.create(LT(1));
					astFactory.makeASTRoot(currentAST, (AST) tmp30_AST);
					match(NOT);
					break;
				}
				case PLUS:
				case MINUS:
				case OctNumericalLiteral:
				case ExactNumericalLiteral:
				case ApproxNumericalLiteral:
				case StringLiteral:
				case HexNumericalLiteral:
				case IDEN:
				case LPAREN:
				case TRUE:
				case FALSE:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			boolprimary();
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			boolfactor_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// tokenSet_4_ is the recovery set shared by boolfactor, boolprimary and the
				// predicate rules.
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = boolfactor_AST;
	}

	/// <summary>
	/// Chooses, in order: a TRUE/FALSE literal, a full predicate (by trial parse), a bare
	/// identifier, or a parenthesised boolean expression. Because the predicate is tried before the
	/// parenthesised form, an input such as "(a + 1) &gt; 2" is taken as a numeric comparison when
	/// the trial parse succeeds.
	/// </summary>
	public void boolprimary() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolprimary_AST = null;

		try {      // for error handling
			if ((LA(1) == TRUE || LA(1) == FALSE))
			{
				boolLiteral();
				if (0 == inputState.guessing)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				boolprimary_AST = currentAST.root;
			}
			else {
				// Syntactic predicate. When the two-token check passes, the position is marked,
				// the guessing counter is raised, and boolPredicate is run as a trial. The
				// position is then rewound whether or not the trial succeeded, so the real parse
				// below starts from the same token.
				bool synPredMatched11 = false;
				if (((tokenSet_5_.member(LA(1))) && (tokenSet_6_.member(LA(2)))))
				{
					int _m11 = mark();
					synPredMatched11 = true;
					inputState.guessing++;
					try {
						{
							boolPredicate();
						}
					}
					catch (RecognitionException)
					{
						synPredMatched11 = false;
					}
					// Rewinding before decrementing guessing keeps the whole trial, including any
					// exceptions it raised, inside guessing mode. The counter goes back to its
					// previous value, so nested predicates work.
					rewind(_m11);
					inputState.guessing--;
				}
				if ( synPredMatched11 )
				{
					boolPredicate();
					if (0 == inputState.guessing)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					boolprimary_AST = currentAST.root;
				}
				else if ((LA(1) == IDEN) && (tokenSet_4_.member(LA(2)))) {
					strId();
					if (0 == inputState.guessing)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					boolprimary_AST = currentAST.root;
				}
				else if ((LA(1) == LPAREN) && (tokenSet_7_.member(LA(2)))) {
					// The parentheses produce no nodes. Only the inner boolexpr subtree is
					// attached, so grouping shows up solely in the shape of the tree.
					match(LPAREN);
					boolexpr();
					if (0 == inputState.guessing)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					match(RPAREN);
					boolprimary_AST = currentAST.root;
				}
				else
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				
			}
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = boolprimary_AST;
	}
	
	/// <summary>
	/// Creates a single node for a TRUE or FALSE token. Both token types map to ValBool in
	/// initializeASTFactory.
	/// </summary>
	public void boolLiteral() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolLiteral_AST = null;

		try {      // for error handling
			switch ( LA(1) )
			{
			case TRUE:
			{
				antlr.collections.AST tmp31_AST = null;
				tmp31_AST = astFactory.create(LT(1));
				astFactory.addASTChild(currentAST, tmp31_AST);
				match(TRUE);
				boolLiteral_AST = currentAST.root;
				break;
			}
			case FALSE:
			{
				antlr.collections.AST tmp32_AST = null;
				tmp32_AST = astFactory.create(LT(1));
				astFactory.addASTChild(currentAST, tmp32_AST);
				match(FALSE);
				boolLiteral_AST = currentAST.root;
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = boolLiteral_AST;
	}
	
	/// <summary>
	/// Selects the predicate form with trial parses tried in a fixed order: BETWEEN, IN, LIKE, IS
	/// NULL, then plain comparison. Two tokens of lookahead cannot separate "x NOT BETWEEN", "x NOT
	/// IN" and "x NOT LIKE", so each trial reads up to the keyword. Example: for "x NOT LIKE 'a%'",
	/// the BETWEEN trial fails at LIKE, the IN trial fails at LIKE, and the LIKE trial succeeds.
	/// </summary>
	public void boolPredicate() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST boolPredicate_AST = null;

		try {      // for error handling
			bool synPredMatched32 = false;
			// tokenSet_8_ and tokenSet_9_ pre-filter the first two tokens so that the BETWEEN
			// trial, which parses a whole numeric expression, runs only when it can plausibly
			// succeed.
			if (((tokenSet_8_.member(LA(1))) && (tokenSet_9_.member(LA(2)))))
			{
				int _m32 = mark();
				synPredMatched32 = true;
				inputState.guessing++;
				try {
					{
						numericexpr();
						{
							switch ( LA(1) )
							{
							case NOT:
							{
								match(NOT);
								break;
							}
							case BETWEEN:
							{
								break;
							}
							default:
							{
								throw new NoViableAltException(LT(1), getFilename());
							}
							 }
						}
						match(BETWEEN);
					}
				}
				catch (RecognitionException)
				{
					synPredMatched32 = false;
				}
				rewind(_m32);
				inputState.guessing--;
			}
			if ( synPredMatched32 )
			{
				betweenPredicate();
				if (0 == inputState.guessing)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				boolPredicate_AST = currentAST.root;
			}
			else {
				bool synPredMatched34 = false;
				// The IN, LIKE and IS trials all require an identifier first. Only a numeric
				// expression can start a BETWEEN, and a string literal can start only a plain
				// comparison.
				if (((LA(1) == IDEN) && (LA(2) == NOT || LA(2) == IN)))
				{
					int _m34 = mark();
					synPredMatched34 = true;
					inputState.guessing++;
					try {
						{
							strId();
							{
								switch ( LA(1) )
								{
								case NOT:
								{
									match(NOT);
									break;
								}
								case IN:
								{
									break;
								}
								default:
								{
									throw new NoViableAltException(LT(1), getFilename());
								}
								 }
							}
							match(IN);
						}
					}
					catch (RecognitionException)
					{
						synPredMatched34 = false;
					}
					rewind(_m34);
					inputState.guessing--;
				}
				if ( synPredMatched34 )
				{
					inPredicate();
					if (0 == inputState.guessing)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					boolPredicate_AST = currentAST.root;
				}
				else {
					bool synPredMatched36 = false;
					if (((LA(1) == IDEN) && (LA(2) == NOT || LA(2) == LIKE)))
					{
						int _m36 = mark();
						synPredMatched36 = true;
						inputState.guessing++;
						try {
							{
								strId();
								{
									switch ( LA(1) )
									{
									case NOT:
									{
										match(NOT);
										break;
									}
									case LIKE:
									{
										break;
									}
									default:
									{
										throw new NoViableAltException(LT(1), getFilename());
									}
									 }
								}
								match(LIKE);
							}
						}
						catch (RecognitionException)
						{
							synPredMatched36 = false;
						}
						rewind(_m36);
						inputState.guessing--;
					}
					if ( synPredMatched36 )
					{
						likePredicate();
						if (0 == inputState.guessing)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
						boolPredicate_AST = currentAST.root;
					}
					else {
						bool synPredMatched39 = false;
						if (((LA(1) == IDEN) && (LA(2) == IS)))
						{
							int _m39 = mark();
							synPredMatched39 = true;
							inputState.guessing++;
							try {
								{
									strId();
									match(IS);
								}
							}
							catch (RecognitionException)
							{
								synPredMatched39 = false;
							}
							rewind(_m39);
							inputState.guessing--;
						}
						if ( synPredMatched39 )
						{
							nullPredicate();
							if (0 == inputState.guessing)
							{
								astFactory.addASTChild(currentAST, returnAST);
							}
							boolPredicate_AST = currentAST.root;
						}
						else if ((tokenSet_5_.member(LA(1))) && (tokenSet_10_.member(LA(2)))) {
							comparisonPredicate();
							if (0 == inputState.guessing)
							{
								astFactory.addASTChild(currentAST, returnAST);
							}
							boolPredicate_AST = currentAST.root;
						}
						else
						{
							throw new NoViableAltException(LT(1), getFilename());
						}
						}
					}
				}
			}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = boolPredicate_AST;
	}
	
	/// <summary>
	/// Wraps one IDEN token in an Iden node. It is used for names on either side of comparisons and
	/// in every IN, LIKE and IS predicate.
	/// </summary>
	public void strId() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST strId_AST = null;

		try {      // for error handling
			Iden tmp33_AST = null;
			tmp33_AST = (Iden) astFactory.create(LT(1));
			astFactory.addASTChild(currentAST, tmp33_AST);
			match(IDEN);
			strId_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// tokenSet_11_ is the recovery set after an identifier.
				consumeUntil(tokenSet_11_);
			}
			else
			{
				throw;
			}
		}
		returnAST = strId_AST;
	}

	/// <summary>
	/// Left-associative chain of + and - over terms. Example: "1 - 2 + 3" becomes PLUS(MINUS(1, 2),
	/// 3). Each operator becomes an OpMath root over the tree so far.
	/// </summary>
	public void numericexpr() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST numericexpr_AST = null;

		try {      // for error handling
			term();
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			{    // ( ... )*
				for (;;)
				{
					if ((LA(1) == PLUS || LA(1) == MINUS))
					{
						{
							switch ( LA(1) )
							{
							case PLUS:
							{
								OpMath tmp34_AST = null;
								tmp34_AST = (OpMath) astFactory.create(LT(1));
								astFactory.makeASTRoot(currentAST, (AST) tmp34_AST);
								match(PLUS);
								break;
							}
							case MINUS:
							{
								OpMath tmp35_AST = null;
								tmp35_AST = (OpMath) astFactory.create(LT(1));
								astFactory.makeASTRoot(currentAST, (AST) tmp35_AST);
								match(MINUS);
								break;
							}
							default:
							{
								throw new NoViableAltException(LT(1), getFilename());
							}
							 }
						}
						term();
						if (0 == inputState.guessing)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
					}
					else
					{
						break;
					}
					
				}
			}    // ( ... )*
			numericexpr_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// tokenSet_12_ is the recovery set for a numeric expression.
				consumeUntil(tokenSet_12_);
			}
			else
			{
				throw;
			}
		}
		returnAST = numericexpr_AST;
	}
	
	/// <summary>
	/// Parses "expr [NOT] BETWEEN from AND to". Unlike the chain rules, it collects the parts in
	/// locals and builds the tree in one step: BETWEEN with children npr, from and to, placed under
	/// NOT when NOT was present. Example: "p NOT BETWEEN 1 AND 5" becomes NOT(BETWEEN(p, 1, 5)).
	/// </summary>
	public void betweenPredicate() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST betweenPredicate_AST = null;
		antlr.collections.AST npr_AST = null;
		antlr.Token t = null;
		OpBool t_AST = null;
		antlr.collections.AST from_AST = null;
		antlr.collections.AST to_AST = null;

		try {      // for error handling
			numericexpr();
			if (0 == inputState.guessing)
			{
				// Each operand subtree is read from returnAST immediately after its call, because
				// the next rule call overwrites that shared field.
				npr_AST = (antlr.collections.AST)returnAST;
			}
			{    // ( ... )?
				switch ( LA(1) )
				{
				case NOT:
				{
					t = LT(1);
					t_AST = (OpBool) astFactory.create(t);
					match(NOT);
					break;
				}
				case BETWEEN:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			OpBool tmp36_AST = null;
			// The BETWEEN node is created but not attached here. It only becomes the root of the
			// inner array in the make call below.
			tmp36_AST = (OpBool) astFactory.create(LT(1));
			match(BETWEEN);
			numericexpr();
			if (0 == inputState.guessing)
			{
				from_AST = (antlr.collections.AST)returnAST;
			}
			// The AND inside BETWEEN is matched as a keyword and produces no node, so it is never
			// mistaken for a boolean AND.
			match(AND);
			numericexpr();
			if (0 == inputState.guessing)
			{
				to_AST = (antlr.collections.AST)returnAST;
			}
			if ( 0==inputState.guessing )
			{
				betweenPredicate_AST = currentAST.root;
				// The factory's make skips null entries. When NOT was absent, t_AST is null and
				// the BETWEEN subtree itself becomes the result instead of a child.
				betweenPredicate_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.impl.ASTArray(2)).add((antlr.collections.AST)t_AST).add(astFactory.make( (new antlr.collections.impl.ASTArray(4)).add(tmp36_AST).add(npr_AST).add(from_AST).add(to_AST)))) ;
				currentAST.root = betweenPredicate_AST;
				// Resets the pair so that currentAST reflects the rebuilt tree. child is set to
				// the first child (or the root) and then advanced to the last sibling, so anything
				// added later would be appended in the right place.
				currentAST.child = betweenPredicate_AST!=null &&betweenPredicate_AST.getFirstChild()!=null ?
					betweenPredicate_AST.getFirstChild() : betweenPredicate_AST;
				currentAST.advanceChildToEnd();
			}
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = betweenPredicate_AST;
	}
	
	/// <summary>
	/// Parses "id [NOT] IN ('s1', 's2', ...)" into IN(id, s1, s2, ...), under NOT when it is
	/// present. At least one string literal is required, and only string literals are accepted in
	/// the list.
	/// </summary>
	public void inPredicate() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST inPredicate_AST = null;
		antlr.collections.AST id_AST = null;
		antlr.Token n = null;
		OpBool n_AST = null;
		antlr.Token s1 = null;
		ValString s1_AST = null;
		antlr.Token s2 = null;
		ValString s2_AST = null;

		try {      // for error handling
			strId();
			if (0 == inputState.guessing)
			{
				id_AST = (antlr.collections.AST)returnAST;
			}
			{    // ( ... )?
				switch ( LA(1) )
				{
				case NOT:
				{
					n = LT(1);
					n_AST = (OpBool) astFactory.create(n);
					match(NOT);
					break;
				}
				case IN:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			OpBool tmp37_AST = null;
			tmp37_AST = (OpBool) astFactory.create(LT(1));
			match(IN);
			match(LPAREN);
			s1 = LT(1);
			s1_AST = (ValString) astFactory.create(s1);
			// Later strings are chained directly as siblings of the first one. Adding s1 to the IN
			// node therefore brings the whole list, since make follows the sibling chain to its
			// end. Example: "c IN ('r', 'g')" gives IN(c, 'r', 'g').
			antlr.collections.AST last = s1_AST;
			match(StringLiteral);
			{    // ( ... )*
				for (;;)
				{
					if ((LA(1) == COMMA))
					{
						match(COMMA);
						s2 = LT(1);
						s2_AST = (ValString) astFactory.create(s2);
						last.setNextSibling(s2_AST);
						last = s2_AST;
						match(StringLiteral);
					}
					else
					{
						break;
					}
					
				}
			}    // ( ... )*
			match(RPAREN);
			if ( 0==inputState.guessing )
			{
				inPredicate_AST = currentAST.root;
				inPredicate_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.impl.ASTArray(2)).add((antlr.collections.AST)n_AST).add(astFactory.make( (new antlr.collections.impl.ASTArray(3)).add(tmp37_AST).add(id_AST).add((antlr.collections.AST)s1_AST)))) ;
				currentAST.root = inPredicate_AST;
				currentAST.child = inPredicate_AST!=null &&inPredicate_AST.getFirstChild()!=null ?
					inPredicate_AST.getFirstChild() : inPredicate_AST;
				currentAST.advanceChildToEnd();
			}
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = inPredicate_AST;
	}
	
	/// <summary>
	/// Parses "id [NOT] LIKE 'pattern' [ESCAPE 'c']" into LIKE(id, pattern, ESCAPE, char), under
	/// NOT when it is present. When no ESCAPE clause is given, i_AST_in and e_AST stay null and
	/// make leaves them out, so the LIKE node then has two children.
	/// </summary>
	public void likePredicate() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST likePredicate_AST = null;
		antlr.collections.AST i_AST = null;
		antlr.Token n = null;
		OpBool n_AST = null;
		antlr.Token s = null;
		ValString s_AST = null;
		antlr.Token i = null;
		antlr.collections.AST i_AST_in = null;
		antlr.Token e = null;
		ValChar e_AST = null;

		try {      // for error handling
			strId();
			if (0 == inputState.guessing)
			{
				i_AST = (antlr.collections.AST)returnAST;
			}
			{    // ( ... )?
				switch ( LA(1) )
				{
				case NOT:
				{
					n = LT(1);
					n_AST = (OpBool) astFactory.create(n);
					match(NOT);
					break;
				}
				case LIKE:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			antlr.collections.AST tmp38_AST = null;
			// LIKE (44) maps to OpBool, but this node is kept as a plain AST. Only the ESCAPE
			// token, which has no mapping, receives the default ParserNode class.
			tmp38_AST = astFactory.create(LT(1));
			match(LIKE);
			s = LT(1);
			s_AST = (ValString) astFactory.create(s);
			match(StringLiteral);
			{    // ( ... )?
				// The ESCAPE clause is optional. Without it, the next token must be one that may
				// follow a predicate here (EOF, AND, OR, EQ, NE or RPAREN); anything else is an
				// error.
				switch ( LA(1) )
				{
				case ESCAPE:
				{
					i = LT(1);
					i_AST_in = astFactory.create(i);
					match(ESCAPE);
					e = LT(1);
					e_AST = (ValChar) astFactory.create(e);
					match(CharacterLiteral);
					break;
				}
				case EOF:
				case AND:
				case OR:
				case EQ:
				case NE:
				case RPAREN:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			if ( 0==inputState.guessing )
			{
				likePredicate_AST = currentAST.root;
				likePredicate_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.impl.ASTArray(2)).add((antlr.collections.AST)n_AST).add(astFactory.make( (new antlr.collections.impl.ASTArray(5)).add(tmp38_AST).add(i_AST).add((antlr.collections.AST)s_AST).add(i_AST_in).add((antlr.collections.AST)e_AST)))) ;
				currentAST.root = likePredicate_AST;
				currentAST.child = likePredicate_AST!=null &&likePredicate_AST.getFirstChild()!=null ?
					likePredicate_AST.getFirstChild() : likePredicate_AST;
				currentAST.advanceChildToEnd();
			}
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = likePredicate_AST;
	}
	
	/// <summary>
	/// Parses "id IS [NOT] NULL" into IS(id, NULL), under NOT when it is present. Unlike BETWEEN,
	/// IN and LIKE, the NOT comes after the keyword here.
	/// </summary>
	public void nullPredicate() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST nullPredicate_AST = null;
		antlr.collections.AST i_AST = null;
		antlr.Token n = null;
		OpBool n_AST = null;
		ValNull nu_AST = null;

		try {      // for error handling
			strId();
			if (0 == inputState.guessing)
			{
				i_AST = (antlr.collections.AST)returnAST;
			}
			antlr.collections.AST tmp39_AST = null;
			// The IS token maps to OpBool and the NULL token to ValNull, which the casts here and
			// below depend on.
			tmp39_AST = (OpBool) astFactory.create(LT(1));
			match(IS);
			{    // ( ... )?
				switch ( LA(1) )
				{
				case NOT:
				{
					n = LT(1);
					n_AST = (OpBool) astFactory.create(n);
					match(NOT);
					break;
				}
				case NULL:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			nu_AST = (ValNull) astFactory.create(LT(1));
			match(NULL);
			if ( 0==inputState.guessing )
			{
				nullPredicate_AST = currentAST.root;
				nullPredicate_AST = (antlr.collections.AST)astFactory.make( (new antlr.collections.impl.ASTArray(2)).add((antlr.collections.AST)n_AST).add(astFactory.make( (new antlr.collections.impl.ASTArray(3)).add(tmp39_AST).add(i_AST).add((antlr.collections.AST)nu_AST)))) ;
				currentAST.root = nullPredicate_AST;
				currentAST.child = nullPredicate_AST!=null &&nullPredicate_AST.getFirstChild()!=null ?
					nullPredicate_AST.getFirstChild() : nullPredicate_AST;
				currentAST.advanceChildToEnd();
			}
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = nullPredicate_AST;
	}
	
	/// <summary>
	/// First tries a string comparison (string or identifier, = or &lt;&gt;, string or identifier).
	/// Otherwise it falls back to a numeric comparison with any of the six operators. Example: for
	/// "a = 5" the string trial fails at 5, which strexpr rejects, so the numeric path is used. For
	/// "a = b" the string trial succeeds, so two identifiers always take the string path.
	/// </summary>
	public void comparisonPredicate() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST comparisonPredicate_AST = null;

		try {      // for error handling
			bool synPredMatched48 = false;
			if (((LA(1) == StringLiteral || LA(1) == IDEN) && (LA(2) == EQ || LA(2) == NE)))
			{
				int _m48 = mark();
				synPredMatched48 = true;
				inputState.guessing++;
				try {
					{
						strexpr();
						{
							switch ( LA(1) )
							{
							case EQ:
							{
								match(EQ);
								break;
							}
							case NE:
							{
								match(NE);
								break;
							}
							default:
							{
								throw new NoViableAltException(LT(1), getFilename());
							}
							 }
						}
						strexpr();
					}
				}
				catch (RecognitionException)
				{
					synPredMatched48 = false;
				}
				rewind(_m48);
				inputState.guessing--;
			}
			if ( synPredMatched48 )
			{
				// The comparison operator becomes a BoolComp root over the two operands, so "name
				// <> 'x'" becomes NE(name, 'x').
				strexpr();
				if (0 == inputState.guessing)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				{
					switch ( LA(1) )
					{
					case EQ:
					{
						BoolComp tmp40_AST = null;
						tmp40_AST = (BoolComp) astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, (AST) tmp40_AST);
						match(EQ);
						break;
					}
					case NE:
					{
						BoolComp tmp41_AST = null;
						tmp41_AST = (BoolComp) astFactory.create(LT(1));
						astFactory.makeASTRoot(currentAST, (AST) tmp41_AST);
						match(NE);
						break;
					}
					default:
					{
						throw new NoViableAltException(LT(1), getFilename());
					}
					 }
				}
				strexpr();
				if (0 == inputState.guessing)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				comparisonPredicate_AST = currentAST.root;
			}
			else if ((tokenSet_8_.member(LA(1))) && (tokenSet_10_.member(LA(2)))) {
				// The numeric alternative is guarded by a full trial parse of "numericexpr op
				// numericexpr", so a missing or unsupported operator falls through to
				// NoViableAltException below.
				bool synPredMatched50 = false;
				if (((tokenSet_8_.member(LA(1))) && (tokenSet_10_.member(LA(2)))))
				{
					int _m50 = mark();
					synPredMatched50 = true;
					inputState.guessing++;
					try {
						{
							numericexpr();
							{
								switch ( LA(1) )
								{
								case EQ:
								{
									match(EQ);
									break;
								}
								case NE:
								{
									match(NE);
									break;
								}
								case GT:
								{
									match(GT);
									break;
								}
								case GE:
								{
									match(GE);
									break;
								}
								case LS:
								{
									match(LS);
									break;
								}
								case LE:
								{
									match(LE);
									break;
								}
								default:
								{
									throw new NoViableAltException(LT(1), getFilename());
								}
								 }
							}
							numericexpr();
						}
					}
					catch (RecognitionException)
					{
						synPredMatched50 = false;
					}
					rewind(_m50);
					inputState.guessing--;
				}
				if ( synPredMatched50 )
				{
					numericexpr();
					if (0 == inputState.guessing)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					{
						switch ( LA(1) )
						{
						case EQ:
						{
							BoolComp tmp42_AST = null;
							tmp42_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp42_AST);
							match(EQ);
							break;
						}
						case NE:
						{
							BoolComp tmp43_AST = null;
							tmp43_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp43_AST);
							match(NE);
							break;
						}
						case GT:
						{
							BoolComp tmp44_AST = null;
							tmp44_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp44_AST);
							match(GT);
							break;
						}
						case GE:
						{
							BoolComp tmp45_AST = null;
							tmp45_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp45_AST);
							match(GE);
							break;
						}
						case LS:
						{
							BoolComp tmp46_AST = null;
							tmp46_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp46_AST);
							match(LS);
							break;
						}
						case LE:
						{
							BoolComp tmp47_AST = null;
							tmp47_AST = (BoolComp) astFactory.create(LT(1));
							astFactory.makeASTRoot(currentAST, (AST) tmp47_AST);
							match(LE);
							break;
						}
						default:
						{
							throw new NoViableAltException(LT(1), getFilename());
						}
						 }
					}
					numericexpr();
					if (0 == inputState.guessing)
					{
						astFactory.addASTChild(currentAST, returnAST);
					}
					comparisonPredicate_AST = currentAST.root;
				}
				else
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				
			}
			else
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// Every comparison failure recovers to tokenSet_4_, like the other predicate
				// rules.
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = comparisonPredicate_AST;
	}

	/// <summary>
	/// A string operand: either a StringLiteral (as a ValString node) or an identifier. No string
	/// operators are accepted, so a string side is always a single node.
	/// </summary>
	public void strexpr() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST strexpr_AST = null;

		try {      // for error handling
			switch ( LA(1) )
			{
			case StringLiteral:
			{
				ValString tmp49_AST = null;
				tmp49_AST = (ValString) astFactory.create(LT(1));
				astFactory.addASTChild(currentAST, tmp49_AST);
				match(StringLiteral);
				strexpr_AST = currentAST.root;
				break;
			}
			case IDEN:
			{
				strId();
				if (0 == inputState.guessing)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				strexpr_AST = currentAST.root;
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_4_);
			}
			else
			{
				throw;
			}
		}
		returnAST = strexpr_AST;
	}
	
	/// <summary>
	/// Left-associative chain of * and / over factors. Because numericexpr calls term for its
	/// operands, multiplication binds tighter: "1 + 2 * 3" becomes PLUS(1, MULTIPLY(2, 3)).
	/// </summary>
	public void term() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST term_AST = null;

		try {      // for error handling
			factor();
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			{    // ( ... )*
				for (;;)
				{
					if ((LA(1) == MULTIPLY || LA(1) == DIVIDE))
					{
						{
							switch ( LA(1) )
							{
							case MULTIPLY:
							{
								OpMath tmp50_AST = null;
								tmp50_AST = (OpMath) astFactory.create(LT(1));
								astFactory.makeASTRoot(currentAST, (AST) tmp50_AST);
								match(MULTIPLY);
								break;
							}
							case DIVIDE:
							{
								OpMath tmp51_AST = null;
								tmp51_AST = (OpMath) astFactory.create(LT(1));
								astFactory.makeASTRoot(currentAST, (AST) tmp51_AST);
								match(DIVIDE);
								break;
							}
							default:
							{
								throw new NoViableAltException(LT(1), getFilename());
							}
							 }
						}
						factor();
						if (0 == inputState.guessing)
						{
							astFactory.addASTChild(currentAST, returnAST);
						}
					}
					else
					{
						break;
					}
					
				}
			}    // ( ... )*
			term_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_13_);
			}
			else
			{
				throw;
			}
		}
		returnAST = term_AST;
	}
	
	/// <summary>
	/// Optional unary sign before a numeric primary. A leading + is consumed and leaves no node, so
	/// "+3" gives just 3. A leading - becomes an OpSign root, so "-3" gives OpSign(3).
	/// </summary>
	public void factor() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST factor_AST = null;

		try {      // for error handling
			{    // ( ... )?
				switch ( LA(1) )
				{
				case PLUS:
				{
					match(PLUS);
					break;
				}
				case MINUS:
				{
					OpSign tmp52_AST = null;
					// The class name is passed explicitly because MINUS normally maps to OpMath.
					// This gives unary minus a different node class from binary minus.
					tmp52_AST = (OpSign) astFactory.create(LT(1), "Welrano.Client.Jms.Impl.Parser.OpSign");
					astFactory.makeASTRoot(currentAST, (AST) tmp52_AST);
					match(MINUS);
					break;
				}
				// These are the tokens that can start a numeric primary without a sign. Any other
				// token fails here.
				case OctNumericalLiteral:
				case ExactNumericalLiteral:
				case ApproxNumericalLiteral:
				case HexNumericalLiteral:
				case IDEN:
				case LPAREN:
				{
					break;
				}
				default:
				{
					throw new NoViableAltException(LT(1), getFilename());
				}
				 }
			}    // ( ... )?
			numericprimary();
			if (0 == inputState.guessing)
			{
				astFactory.addASTChild(currentAST, returnAST);
			}
			factor_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_14_);
			}
			else
			{
				throw;
			}
		}
		returnAST = factor_AST;
	}

	/// <summary>
	/// Turns one numeric primary into a node. Each literal kind gets its own class (octal to
	/// NumOct, exact to NumInt, approximate to NumReal, hex to NumHex), an identifier goes through
	/// strId, and a parenthesised numericexpr is attached without nodes for the parentheses.
	/// </summary>
	public void numericprimary() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST numericprimary_AST = null;

		try {      // for error handling
			switch ( LA(1) )
			{
			case OctNumericalLiteral:
			{
				NumOct tmp53_AST = null;
				tmp53_AST = (NumOct) astFactory.create(LT(1));
				astFactory.addASTChild(currentAST, tmp53_AST);
				match(OctNumericalLiteral);
				numericprimary_AST = currentAST.root;
				break;
			}
			case ExactNumericalLiteral:
			{
				NumInt tmp54_AST = null;
				tmp54_AST = (NumInt) astFactory.create(LT(1));
				astFactory.addASTChild(currentAST, tmp54_AST);
				match(ExactNumericalLiteral);
				numericprimary_AST = currentAST.root;
				break;
			}
			case ApproxNumericalLiteral:
			{
				NumReal tmp55_AST = null;
				tmp55_AST = (NumReal) astFactory.create(LT(1));
				astFactory.addASTChild(currentAST, tmp55_AST);
				match(ApproxNumericalLiteral);
				numericprimary_AST = currentAST.root;
				break;
			}
			case HexNumericalLiteral:
			{
				NumHex tmp56_AST = null;
				tmp56_AST = (NumHex) astFactory.create(LT(1));
				astFactory.addASTChild(currentAST, tmp56_AST);
				match(HexNumericalLiteral);
				numericprimary_AST = currentAST.root;
				break;
			}
			case IDEN:
			{
				strId();
				if (0 == inputState.guessing)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				numericprimary_AST = currentAST.root;
				break;
			}
			case LPAREN:
			{
				match(LPAREN);
				numericexpr();
				if (0 == inputState.guessing)
				{
					astFactory.addASTChild(currentAST, returnAST);
				}
				match(RPAREN);
				numericprimary_AST = currentAST.root;
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				// tokenSet_14_ is the recovery set shared by factor and numericprimary.
				consumeUntil(tokenSet_14_);
			}
			else
			{
				throw;
			}
		}
		returnAST = numericprimary_AST;
	}
	
	public void sign() //throws RecognitionException, TokenStreamException
{
		
		returnAST = null;
		antlr.ASTPair currentAST = new antlr.ASTPair();
		antlr.collections.AST sign_AST = null;

		try {      // for error handling
			switch ( LA(1) )
			{
			case MINUS:
			{
				match(MINUS);
				break;
			}
			case PLUS:
			{
				OpSign tmp57_AST = null;
				tmp57_AST = (OpSign) astFactory.create(LT(1), "Welrano.Client.Jms.Impl.Parser.OpSign");
				astFactory.addASTChild(currentAST, tmp57_AST);
				match(PLUS);
				break;
			}
			default:
			{
				throw new NoViableAltException(LT(1), getFilename());
			}
			 }
			sign_AST = currentAST.root;
		}
		catch (RecognitionException ex) 
		{
			if (0 == inputState.guessing)
			{
				reportError(ex);
				consume();
				consumeUntil(tokenSet_0_);
			}
			else
			{
				throw;
			}
		}
		returnAST = sign_AST;
	}
	

	/// <summary>
	/// Keeps a factory that was already assigned, and otherwise creates one. In either case it then
	/// registers the token-to-class mapping.
	/// </summary>
	private void initializeFactory()
	{
		if (astFactory == null)
		{
			astFactory = new antlr.ASTFactory();
		}
		initializeASTFactory( astFactory );
	}
	/// <summary>
	/// Maps token types to node classes by number: 4 NULL, 5 BOOL, 6 AND, 7 OR, 8 NOT, 9 BETWEEN,
	/// 11 IN, 12 IS, 13-16 arithmetic, 17-22 comparisons, 23-28 literals, 29 SIGN, 30 IDEN, 42/43
	/// TRUE/FALSE, 44 LIKE. The max node type of 44 covers the highest of these. Token types left
	/// out, such as ESCAPE, get whatever default node class is set, which expr sets to ParserNode.
	/// </summary>
	public static void initializeASTFactory( antlr.ASTFactory factory )
	{
		factory.setMaxNodeType(44);
		factory.setTokenTypeASTNodeType(4, "Welrano.Client.Jms.Impl.Parser.ValNull");
		factory.setTokenTypeASTNodeType(5, "Welrano.Client.Jms.Impl.Parser.ValBool");
		factory.setTokenTypeASTNodeType(6, "Welrano.Client.Jms.Impl.Parser.OpBinBool");
		factory.setTokenTypeASTNodeType(7, "Welrano.Client.Jms.Impl.Parser.OpBinBool");
		factory.setTokenTypeASTNodeType(8, "Welrano.Client.Jms.Impl.Parser.OpBool");
		factory.setTokenTypeASTNodeType(9, "Welrano.Client.Jms.Impl.Parser.OpBool");
		factory.setTokenTypeASTNodeType(11, "Welrano.Client.Jms.Impl.Parser.OpBool");
		factory.setTokenTypeASTNodeType(12, "Welrano.Client.Jms.Impl.Parser.OpBool");
		factory.setTokenTypeASTNodeType(13, "Welrano.Client.Jms.Impl.Parser.OpMath");
		factory.setTokenTypeASTNodeType(14, "Welrano.Client.Jms.Impl.Parser.OpMath");
		factory.setTokenTypeASTNodeType(15, "Welrano.Client.Jms.Impl.Parser.OpMath");
		factory.setTokenTypeASTNodeType(16, "Welrano.Client.Jms.Impl.Parser.OpMath");
		factory.setTokenTypeASTNodeType(17, "Welrano.Client.Jms.Impl.Parser.BoolComp");
		factory.setTokenTypeASTNodeType(18, "Welrano.Client.Jms.Impl.Parser.BoolComp");
		factory.setTokenTypeASTNodeType(19, "Welrano.Client.Jms.Impl.Parser.BoolComp");
		factory.setTokenTypeASTNodeType(20, "Welrano.Client.Jms.Impl.Parser.BoolComp");
		factory.setTokenTypeASTNodeType(21, "Welrano.Client.Jms.Impl.Parser.BoolComp");
		factory.setTokenTypeASTNodeType(22, "Welrano.Client.Jms.Impl.Parser.BoolComp");
		factory.setTokenTypeASTNodeType(23, "Welrano.Client.Jms.Impl.Parser.NumOct");
		factory.setTokenTypeASTNodeType(24, "Welrano.Client.Jms.Impl.Parser.NumInt");
		factory.setTokenTypeASTNodeType(25, "Welrano.Client.Jms.Impl.Parser.NumReal");
		factory.setTokenTypeASTNodeType(26, "Welrano.Client.Jms.Impl.Parser.ValChar");
		factory.setTokenTypeASTNodeType(27, "Welrano.Client.Jms.Impl.Parser.ValString");
		factory.setTokenTypeASTNodeType(28, "Welrano.Client.Jms.Impl.Parser.NumHex");
		factory.setTokenTypeASTNodeType(29, "Welrano.Client.Jms.Impl.Parser.OpSign");
		factory.setTokenTypeASTNodeType(30, "Welrano.Client.Jms.Impl.Parser.Iden");
		factory.setTokenTypeASTNodeType(42, "Welrano.Client.Jms.Impl.Parser.ValBool");
		factory.setTokenTypeASTNodeType(43, "Welrano.Client.Jms.Impl.Parser.ValBool");
		factory.setTokenTypeASTNodeType(44, "Welrano.Client.Jms.Impl.Parser.OpBool");
	}
	/// <summary>
	/// Display names indexed by token type, with placeholders at 0 and 2. Entry n must name
	/// constant n, or error messages will name the wrong token.
	/// </summary>
	public static readonly string[] tokenNames_ = new string[] {
		@"""<0>""",
		@"""EOF""",
		@"""<2>""",
		@"""NULL_TREE_LOOKAHEAD""",
		@"""NULL""",
		@"""BOOL""",
		@"""AND""",
		@"""OR""",
		@"""NOT""",
		@"""BETWEEN""",
		@"""ESCAPE""",
		@"""IN""",
		@"""IS""",
		@"""PLUS""",
		@"""MINUS""",
		@"""MULTIPLY""",
		@"""DIVIDE""",
		@"""EQ""",
		@"""NE""",
		@"""GT""",
		@"""GE""",
		@"""LS""",
		@"""LE""",
		@"""OctNumericalLiteral""",
		@"""ExactNumericalLiteral""",
		@"""ApproxNumericalLiteral""",
		@"""CharacterLiteral""",
		@"""StringLiteral""",
		@"""HexNumericalLiteral""",
		@"""SIGN""",
		@"""IDEN""",
		@"""PERIOD""",
		@"""WS""",
		@"""DEVIDE""",
		@"""LPAREN""",
		@"""RPAREN""",
		@"""COMMA""",
		@"""SEMI""",
		@"""DIGITS""",
		@"""ALPHA""",
		@"""OCT""",
		@"""EXPONENT""",
		@"""TRUE""",
		@"""FALSE""",
		@"""LIKE"""
	};
	
	/// <summary>
	/// Each mk_tokenSet_ method returns the words of a BitSet in which bit n marks token type n as
	/// a member. The sets serve either as two-token lookahead filters or as the tokens that error
	/// recovery skips ahead to.
	/// </summary>
	private static long[] mk_tokenSet_0_()
	{
		long[] data = { 2L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for expr.
	/// </summary>
	public static readonly BitSet tokenSet_0_ = new BitSet(mk_tokenSet_0_());
	private static long[] mk_tokenSet_1_()
	{
		long[] data = { 34359738370L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for boolexpr.
	/// </summary>
	public static readonly BitSet tokenSet_1_ = new BitSet(mk_tokenSet_1_());
	private static long[] mk_tokenSet_2_()
	{
		long[] data = { 34359738498L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for boolterm.
	/// </summary>
	public static readonly BitSet tokenSet_2_ = new BitSet(mk_tokenSet_2_());
	private static long[] mk_tokenSet_3_()
	{
		long[] data = { 34359738562L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for booltst.
	/// </summary>
	public static readonly BitSet tokenSet_3_ = new BitSet(mk_tokenSet_3_());
	private static long[] mk_tokenSet_4_()
	{
		long[] data = { 34360131778L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for boolfactor, boolprimary, strexpr and the predicate rules. boolprimary also
	/// uses it as the test on the token after a bare identifier.
	/// </summary>
	public static readonly BitSet tokenSet_4_ = new BitSet(mk_tokenSet_4_());
	private static long[] mk_tokenSet_5_()
	{
		long[] data = { 18715009024L, 0L};
		return data;
	}
	/// <summary>
	/// First-token filter for the predicate and comparison choices in boolprimary and
	/// boolPredicate.
	/// </summary>
	public static readonly BitSet tokenSet_5_ = new BitSet(mk_tokenSet_5_());
	private static long[] mk_tokenSet_6_()
	{
		long[] data = { 17610775198464L, 0L};
		return data;
	}
	/// <summary>
	/// Second-token filter for the predicate trial parse in boolprimary.
	/// </summary>
	public static readonly BitSet tokenSet_6_ = new BitSet(mk_tokenSet_6_());
	private static long[] mk_tokenSet_7_()
	{
		long[] data = { 13212854542592L, 0L};
		return data;
	}
	/// <summary>
	/// Second-token filter that admits the parenthesised boolean alternative in boolprimary.
	/// </summary>
	public static readonly BitSet tokenSet_7_ = new BitSet(mk_tokenSet_7_());
	private static long[] mk_tokenSet_8_()
	{
		long[] data = { 18580791296L, 0L};
		return data;
	}
	/// <summary>
	/// First-token filter for the BETWEEN trial and the numeric comparison path.
	/// </summary>
	public static readonly BitSet tokenSet_8_ = new BitSet(mk_tokenSet_8_());
	private static long[] mk_tokenSet_9_()
	{
		long[] data = { 18580890368L, 0L};
		return data;
	}
	/// <summary>
	/// Second-token filter for the BETWEEN trial.
	/// </summary>
	public static readonly BitSet tokenSet_9_ = new BitSet(mk_tokenSet_9_());
	private static long[] mk_tokenSet_10_()
	{
		long[] data = { 18589147136L, 0L};
		return data;
	}
	/// <summary>
	/// Second-token filter for plain comparisons, used both in boolPredicate and for the numeric
	/// path in comparisonPredicate.
	/// </summary>
	public static readonly BitSet tokenSet_10_ = new BitSet(mk_tokenSet_10_());
	private static long[] mk_tokenSet_11_()
	{
		long[] data = { 17626554170306L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set after an identifier.
	/// </summary>
	public static readonly BitSet tokenSet_11_ = new BitSet(mk_tokenSet_11_());
	private static long[] mk_tokenSet_12_()
	{
		long[] data = { 34367996866L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for numericexpr.
	/// </summary>
	public static readonly BitSet tokenSet_12_ = new BitSet(mk_tokenSet_12_());
	private static long[] mk_tokenSet_13_()
	{
		long[] data = { 34368021442L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for term.
	/// </summary>
	public static readonly BitSet tokenSet_13_ = new BitSet(mk_tokenSet_13_());
	private static long[] mk_tokenSet_14_()
	{
		long[] data = { 34368119746L, 0L};
		return data;
	}
	/// <summary>
	/// Recovery set for factor and numericprimary.
	/// </summary>
	public static readonly BitSet tokenSet_14_ = new BitSet(mk_tokenSet_14_());
	
	}
}
