using System;
using System.IO;
using antlr;
using antlr.collections;

namespace Welrano.Client.Jms.Impl.Parser
{
	/// <summary>
	/// ParserNode is the class of node that makes up the abstract syntax tree
	/// when parsing the JMS message selector expression.
	/// </summary>
	public class ParserNode : BaseAST
	{
		protected internal antlr.Token m_token = null;
		protected internal string m_name = null;
		protected internal int m_ttype = 0;
		protected internal object m_value = null;
		
		// ParserNode empty constructor
		public ParserNode()
		{}
		
		/// <summary>
		/// These overloads leave the node empty; only the Token overload sets m_token and m_name,
		/// and ToString needs m_token to be set.
		/// </summary>
		public override void initialize(int t, string txt)
		{}
		public override void initialize(AST t)
		{}
		
		public override void initialize(antlr.Token tok)
		{
			setToken(tok);
		}
		
		internal virtual bool setToken(antlr.Token tok)
		{
			m_token = tok;
			// m_name starts as the raw token text; subclasses replace it with names such as "Add"
			// in initialize.
			m_name = tok.getText();
			return true;
		}
		
		public int getNodeType()
		{
			return m_ttype;
		}
		
		public antlr.Token getNodeToken()
		{
			return m_token;
		}
		
		public string getNodeName()
		{
			return m_name;
		}
		
		public override string ToString()
		{
			return " " + m_token.getText();
		}

		/// <summary>
		/// The element name is m_name, so a "+" node is written as &lt;Add&gt;.
		/// </summary>
		public override void xmlSerializeRootOpen(TextWriter outWriter)
		{
			outWriter.Write("<" + m_name + ">");
		}
		
		public override void xmlSerializeRootClose(TextWriter outWriter)
		{
			outWriter.Write("</" + m_name + ">");
		}

		public void setValue(object ov)
		{
			m_value = ov;
		}
		public object getValue()
		{
			return m_value;
		}
		
		// The eval function is virtual and needs to be overwritten by
		// those ParserNodes that have actions associated with them.
		public virtual object eval(Welrano.Jms.Message m)
		{
			// The base node returns the value stored by setValue and does not look at the message.
			return m_value;
		}
		
		/// <summary>
		/// Only signed integrals count here. Unsigned ones are checked by isUInt, and char and bool
		/// match neither.
		/// </summary>
		public static bool isInt(object o)
		{
			return (o != null && (o is sbyte || o is short || o is int || o is long));
		}
		public static bool isUInt(object o)
		{
			return (o != null && (o is byte || o is ushort || o is uint || o is ulong));
		}
		public static bool isReal(object o)
		{
			return (o != null && (o is float || o is decimal || o is double));
		}
	}

	
	/// <summary>
	/// Unary minus operator node.
	/// </summary>
	public class OpSign : ParserNode
	{
				
		public OpSign()
		{}
		
		// Eval
		public override object eval(Welrano.Jms.Message m)
		{
			// One Operand
			int num = base.getNumberOfChildren();
			// The operator needs exactly one operand; any other count yields null.
			if (num != 1)
			{
				return null;
			}

			// Signed integrals are widened to long and reals, including decimal, to double, so
			// -(int 5) yields long -5. Unsigned and non-numeric operands give null.
			ParserNode tmp = (ParserNode) this.getFirstChild();
			object o1 = tmp.eval(m);
			if (o1 == null)
			{// Note: This is null!  It's probably bad.
				return null;
			}
			else if (isInt(o1))
			{
				//May have to put this in a type if so.
				return -System.Convert.ToInt64(o1);
			}
			else if (isReal(o1))
			{
				//May have to put this in a type if so.
				return -System.Convert.ToDouble(o1);
			}
			else return null;
		}
	}

	/// <summary>
	/// This is the base class for the operator nodes that follow.
	/// </summary>
	public class BinaryOperator : ParserNode
	{
		public ParserNode Left()
		{
			ParserNode left = (ParserNode) this.getFirstChild();
			return left;
		}

		/// <summary>
		/// The right operand is the left operand's next sibling; any further children are ignored.
		/// </summary>
		public ParserNode Right()
		{
			ParserNode left = this.Left();
			if (left == null)
			{
				return null;
			}
			ParserNode right = (ParserNode) left.getNextSibling();
			return right;
		}
			
		public object leftv(Welrano.Jms.Message m)
		{
			ParserNode left = this.Left();
			if (left != null)
			{
				return left.eval(m);
			}
			return null;
		}

		public object rightv(Welrano.Jms.Message m)
		{
			ParserNode right = this.Right();
			if (right != null)
			{
				return right.eval(m);
			}
			return null;
		}

		public BinaryOperator()
		{}
	}
	// Operate on Children and get Result
	//this class handles mult, div, plus, minus
	public class OpMath : BinaryOperator
	{
		//Replicas of constants found in SelectorLexer
	    public const int PLUS =13;
	    public const int MINUS = 14;
	    public const int MULTIPLY = 15;
	    public const int DIVIDE = 16;
	
		public OpMath()
		{}

		public override void initialize(antlr.Token tok)
		{
			setToken(tok);
			// Text that matches none of these leaves m_ttype at 0, and eval then returns null.
			if (tok.getText().Equals("+"))
			{
				m_ttype = PLUS;
				m_name = "Add";
			}
			else if (tok.getText().Equals("-"))
			{
				//We're only interested in "-" here; not w/ (UnaryMinus).
				m_ttype = MINUS;
				m_name = "Subs";
			}
			else if (tok.getText().Equals("*"))
			{
				m_ttype = MULTIPLY;
				m_name = "Mult";
			}
			else if (tok.getText().Equals("/"))
			{
				m_ttype = DIVIDE;
				m_name = "Div";
			}
		}

		// Eval
		public override object eval(Welrano.Jms.Message m)
		{
			//This is the child node's f(x) return that needs to be acted upon...
			//Kindof a Self Referencing Problem.
			object o1 = this.leftv(m);
			object o2 = this.rightv(m);

			// A null operand, such as an absent property, makes the arithmetic result null.
			if (o1 == null || o2 == null)
			{// Note: This is null!  It's probably bad.
				return null;
			}
			// 2 basic operations, integral and float
			else if ((ParserNode.isInt(o1) || ParserNode.isUInt(o1)) &&
				(ParserNode.isInt(o2) || ParserNode.isUInt(o2)))
			{
				// Signed and unsigned integrals are all widened to long. Integer division
				// truncates, so 7 / 2 gives 3L, and dividing by zero throws DivideByZeroException.
				o1 = System.Convert.ToInt64(o1);
				o2 = System.Convert.ToInt64(o2);
				if (m_ttype == PLUS)
					return ((long) o1) + ((long) o2);
				else if (m_ttype == MINUS)
					return ((long) o1) - ((long) o2);
				else if (m_ttype == MULTIPLY)
					return ((long) o1) * ((long) o2);
				else if (m_ttype == DIVIDE)
					return ((long) o1) / ((long) o2);
				else
					return null;
			}
			else
			{
				o1 = System.Convert.ToDouble(o1);
				o2 = System.Convert.ToDouble(o2);
				if (m_ttype == PLUS)
					return ((double) o1) + ((double) o2);
				else if (m_ttype == MINUS)
					return ((double) o1) - ((double) o2);
				else if (m_ttype == MULTIPLY)
					return ((double) o1) * ((double) o2);
				else if (m_ttype == DIVIDE)
					return ((double) o1) / ((double) o2);
				else
					return null;
			}
		}
	}

	// this class handles 'AND' and 'OR', they are the two class binary boolean ops
	public class OpBinBool : BinaryOperator
	{
		// Actual Values given are returned by the parser as return types.
		public const int AND = 6;
		public const int OR = 7;
		
		public OpBinBool()
		{}

		public override void initialize(antlr.Token tok)
		{
			setToken(tok);
			if (tok.getText().ToUpper().Equals("AND"))
			{
				m_ttype = AND;
				m_name = "AND";
			}
			else if (tok.getText().ToUpper().Equals("OR"))
			{
				m_ttype = OR;
				m_name = "OR";
			}
			else
			{
				Console.WriteLine("Error (OpBinBool.initialize): Unrecognized Token: " + tok.getText());
			}
		}

		// Eval
		public override object eval(Welrano.Jms.Message m)
		{
			//This is the child node's f(x) return that needs to be acted upon...
			//Kindof a Self Referencing Problem.
			int num = base.getNumberOfChildren();
			// Exactly two operands are required; any other count is logged and gives null.
			if (num != 2)
			{
				System.Console.WriteLine("Error (OpOr): Unknown Operation on " + num + " Operand(s)!");
				return null;
			}
			object o1 = this.leftv(m);
			object o2 = this.rightv(m);

			// Both sides are always evaluated. If either side is not bool, including null, the
			// result is null.
			if ((o1 is bool) && (o2 is bool))
			{
				if (m_ttype == AND)
					return (((bool) o1) && ((bool) o2));
				else if (m_ttype == OR)
					return (((bool) o1) || ((bool) o2));
			}

			return null;
		}
	}
	//This class handles 'IN', 'IS', 'NOT', 'LIKE' and 'BETWEEN' Tokens
	public class OpBool : ParserNode
	{
		//Replicas of constants found in SelectorLexer
		public const int NOT = 8;
		public const int BETWEEN = 9;
		public const int LIKE = 44;
		public const int IN = 11;
		public const int IS = 12;
		
		public OpBool()
		{}

		public override void initialize(antlr.Token tok)
		{
			setToken(tok);
			if (tok.getText().ToUpper().Equals("NOT"))
			{
				m_ttype = NOT;
				m_name = "NOT";
			}
			else if (tok.getText().ToUpper().Equals("BETWEEN"))
			{
				m_ttype = BETWEEN;
				m_name = "BETWEEN";
			}
			else if (tok.getText().ToUpper().Equals("LIKE"))
			{
				m_ttype = LIKE;
				m_name = "LIKE";
			}
			else if (tok.getText().ToUpper().Equals("IN"))
			{
				m_ttype = IN;
				m_name = "IN";
			}
			else if (tok.getText().ToUpper().Equals("IS"))
			{
				m_ttype = IS;
				m_name = "IS";
			}
			else
			{
				Console.WriteLine("Error (OpBool.initialize): Unrecognized Token: " + tok.getText());
			}
		}

		// Eval
		public override object eval(Welrano.Jms.Message m)
		{
			//This is the child node's f(x) return that needs to be acted upon...
			//Kindof a Self Referencing Problem.
			object o = null;
			
			// An unrecognised m_ttype is logged and gives null.
			switch (m_ttype)
			{
				case NOT:
					o = this.not(m);
					break;
				case BETWEEN:
					o = this.between(m);
					break;
				case LIKE:
					o = this.like(m);
					break;
				case IN:
					o = this.included(m);
					break;
				case IS:
					o = this.be(m);
					break;
				default:
					System.Console.WriteLine( "Error (OpBool.eval): Unrecognized TokenType: "+m_ttype);
					break;
			}
				
			return o;
		}

		// Handles 'BETWEEN'/'NOT' Boolean Operation-
		// Note: Does not support precedence, only 3 or 4 operands
		//(eg. (<ID> [NOT] BETWEEN <a> AND <b>)
		//NOT is unary and not handled by this class
		private object between(Welrano.Jms.Message m)
		{
			bool ret = true;
			int num = base.getNumberOfChildren();
			// For Now this function does not allow paranthesis
			// only 3 or 4 operators.
			bool wthNot = false;
			// The children are the value, an optional NOT marker, then the low and high bounds.
			if (num < 3 || num > 4)
			{
				return null;
			}

			ParserNode tmp = (ParserNode) this.getFirstChild();
			object o1 = tmp.eval(m);
			if (num == 4)
			{
				tmp = (ParserNode) tmp.getNextSibling();
				if (tmp != null && tmp.getNodeType() == NOT)
				{
					wthNot = true;
				}
			}
			tmp = (ParserNode) tmp.getNextSibling();
			object o2 = tmp.eval(m);
			tmp = (ParserNode) tmp.getNextSibling();
			object o3 = tmp.eval(m);
			if (o1 == null || o2 == null || o3 == null)
			{//One of the Operands is null, don't know how to handle.
				return null;
			}
			else if	(o1 is System.ValueType && o2 is System.ValueType && o3 is System.ValueType)
			{
				//May have to put this in a type if so.
				long l1;
				
				if (o1 is int)
				{
					l1 = System.Convert.ToInt64(o1);
				}
				else
				{
					l1 = isInt(o1) ? System.Convert.ToInt64(o1) : 0;
				}
				
				// Exact long comparison happens only when the value is a signed integral and both
				// bounds are long. Otherwise all three are compared as doubles, e.g. 5 BETWEEN 1.5
				// AND 7 is true.
				if (isInt(o1) && o2 is long && o3 is long)
				{	//All three are ints
					ret = (l1 >= ((long)o2) && l1 <= ((long)o3));
					if (wthNot)
						return (!ret);
					else
						return ret;
				}
				else
				{	// A float or Int.
					ret = (System.Convert.ToDouble(o1) >= System.Convert.ToDouble(o2) && System.Convert.ToDouble(o1) <= System.Convert.ToDouble(o3));
					if (wthNot)
						return (!ret);
					else
						return ret;
				}
			}
			else return null;
		}

		// Handles 'NOT Boolean Operation-
		// (eg. [NOT] <var-id>)
		private object not(Welrano.Jms.Message m)
		{
			bool ret = true;
			int num = base.getNumberOfChildren();
			if (num !=1 )
			{
				System.Console.WriteLine("Error (OpBool.not): Improper [NOT] Operation on "+ num +" Operands!" +this.getNodeName());
				return null;
			}

			object o = null;
			ParserNode tmp = (ParserNode) this.getFirstChild();
			if (tmp == null)
				return null;
			o = tmp.eval(m);
			// NOT of a non-bool value, including null, yields null.
			if (o is bool)
			{
				ret = (bool) o;
				return (!ret);
			}
			else return null;
		}

		// Handles 'LIKE'/'NOT' Boolean Operation-
		// (eg. <var-id> [NOT] LIKE <pattern> ESCAPE <char>)
		// <pattern> may contain only % (multiple char) or
		// _ (single char), <char> may only be one char
		private object like(Welrano.Jms.Message m)
		{
			bool ret = false;
			int num = base.getNumberOfChildren();
			if (num < 2)
			{
				// Improper Operation
				return null;
			}

			ParserNode tmp = (ParserNode) this.getFirstChild();
			// tnp should be <var-id>
			if (tmp == null)
				return null;
			object o1 = tmp.eval(m);
			if (o1 == null)
				return null;

			tmp = (ParserNode) tmp.getNextSibling();
			// should be null or paren <pattern>
			if (tmp == null)
				return null;

			string pattern = (string) tmp.eval(m);
			if (pattern == null)
				return null;

			// if num = 4 then the next result should be <char>
			object oc = null;
			// With more than two children, the third child is skipped and the fourth is evaluated
			// as the escape char.
			if (num > 2)
			{
				tmp = (ParserNode) tmp.getNextSibling(); //null
				if (tmp == null)
					return null;
				tmp = (ParserNode) tmp.getNextSibling();
				if (tmp == null)
					return null;
				oc = tmp.eval(m);
			}

			// regex matching of pattern... '%' and '_' -incompatible with
			//.net Reg. Ex.
			System.Text.StringBuilder res
				= new System.Text.StringBuilder();
			// The LIKE pattern is turned into a regex: % becomes .*, _ becomes ., and every other
			// char is escaped. For example a_c% becomes a.c.*
			for (int i = 0; i<pattern.Length; i++)
			{
				switch (pattern[i])
				{
					case '%':
						res.Append('.');
						res.Append('*');
						break;
					case '_':
						res.Append('.');
						break;
					default:
						// When the escape char comes before % or _, the escape char is skipped and
						// the next char is appended as a literal. For example, with escape \ the
						// pattern 10\% matches only "10%".
						if (oc != null)
						{
							//Look for 'Escaped' % and _
							if (pattern[i] ==((char)oc)
								&& (pattern[i+1]== '%'
								|| pattern[i+1]== '_') )
							{
								i++;
							}
						}
						res.Append(System.Text.RegularExpressions.Regex.Escape(pattern[i].ToString()));
						break;
				}
			}

			// the matching with reg ex actually happens here.
			try{
				// Anchoring with ^ and $ means the whole string must match, not just a substring.
				System.Text.RegularExpressions.Regex exp
					= new System.Text.RegularExpressions.Regex("^" + res + "$");
				
				ret = exp.IsMatch((String) o1);
			}
			catch (System.ArgumentException)
			{
				// A regex that cannot be built is reported as an invalid selector rather than as
				// ArgumentException.
				throw new Welrano.Client.SonicSystem.EInvalidSelectorException("Boolean Operator: Invalid Pattern- "+res.ToString());
			}
			
			return ret;
		}
		// Hanlde 'IN' Boolean Operation- (eg. <var-id> IN (<val>, ...)
		private object included(Welrano.Jms.Message m)
		{
			int num = base.getNumberOfChildren();
			if (num < 2)
			{
				// Improper Operation
				return null;
			}

			ParserNode tmp = (ParserNode) this.getFirstChild();
			if (tmp == null)
				return null;

			object o1 = tmp.eval(m);
			if (o1 == null)
				return null;

			string str2 = null;
			bool result = false;

			//setting up a loop so that it goes through all
			// the children (operands of the 'IN' type)
			for (int i = 1; i<num; i++)
			{
				// Each candidate is compared with string.Equals(object), which is ordinal and
				// case-sensitive. A non-string value never matches.
				tmp = (ParserNode) tmp.getNextSibling();
				if (tmp != null)
				{
					str2 = (string) tmp.eval(m);
					if (str2.Equals(o1))
					{
						//does not initiate rest of for loop (returns early)
						return true;
					}
				}
			}

			return result;
		}
		// Hanlde 'IS' Boolean Operation-
		// (eg. <identifier> IS [NOT] NULL)
		// Does not Support NOT Paranthesis
		private object be(Welrano.Jms.Message m)
		{
			bool ret = false;
			int num = base.getNumberOfChildren();
			if (num != 2)
			{
				// Improper Operation
				return null;
			}

			ParserNode beNode = (ParserNode) this.getFirstChild();
			if (beNode == null)
				return null;

			// Only the first child is evaluated; the result is true when it yields null.
			object o = beNode.eval(m);
			ret = (o == null);

			return ret;
		}
	}
	// Operate on 2 Children and get Boolean Result.
	// this class handles (< >  <> = etc.)
	
	public class BoolComp : BinaryOperator
	{
		//Replicas of constants found in SelectorLexer
	    public const int EQ = 17;
	    public const int NE = 18;
	    public const int GT = 19;
	    public const int GE = 20;
	    public const int LS = 21;
	    public const int LE = 22;
	
		public BoolComp()
		{}

		public override void initialize(antlr.Token tok)
		{
			setToken(tok);
			if (tok.getText().ToUpper().Equals("="))
			{
				m_ttype = EQ;
				m_name = "EQ";
			}
			else if (tok.getText().ToUpper().Equals("<>"))
			{
				m_ttype = NE;
				m_name = "NE";
			}
			else if (tok.getText().ToUpper().Equals(">"))
			{
				m_ttype = GT;
				m_name = "GT";
			}
			else if (tok.getText().ToUpper().Equals(">="))
			{
				m_ttype = GE;
				m_name = "GE";
			}
			else if (tok.getText().ToUpper().Equals("<"))
			{
				m_ttype = LS;
				m_name = "LT";
			}
			else if (tok.getText().ToUpper().Equals("<="))
			{
				m_ttype = LE;
				m_name = "LE";
			}
			else
			{
				Console.WriteLine("Error (BoolComp.init): Unrecognized Token: " + tok.getText());
			}
		}

		// Eval
		public override object eval(Welrano.Jms.Message m)
		{
			bool ret = false;
			
			switch (m_ttype)
			{
				case EQ:
					ret = this.eq(m);
					break;
				case NE:
					// NE is the plain negation of eq, so null <> null is false and null <> 5 is
					// true.
					ret =  !(this.eq(m));
					break;
				case GT:
					ret = this.gte(BoolComp.GT, m);
					break;
				case GE:
					ret = this.gte(BoolComp.GE, m);
					break;
				case LS:
					// The bothNumeric guard is needed because gte returns false for non-numeric or
					// null operands, so negating it alone would make "abc" < 5 true. Both operands
					// are evaluated twice here.
					ret =  this.bothNumeric(m) && !(this.gte(BoolComp.GE, m));
					break;
				case LE:
					// This is the same guard as for LS: without it, negating GT would turn a
					// non-comparable pair into true.
					ret = this.bothNumeric(m) && !(this.gte(BoolComp.GT, m));
					break;
				default:
					System.Console.WriteLine("Error (BoolComp.eval): Unrecognized TokenType: "+m_ttype);
					break;
			}
			return ret;
		}

		private bool eq(Welrano.Jms.Message m)
		{
			//Ask the left AST to eval and return
			object o1 = leftv(m);
			//Ask the right AST to eval and return;
			object o2 = rightv(m);

			if (o1 == null && o2 == null)
			{
				return true;
			}
			if (o1 == null || o2 == null)
			{//Note: This is null!  It's probably bad...
				return false;
			}
			//Int, Int
			//Int, Float
			//Float, Float
			//String, String

			else if (o1 is string && o2 is string)
			{
				string s1 = o1 as string;
				string s2 = o2 as string;
				if (s1 == null && s2 == null)
				{
					return true;
				}
				if (s1 == null || s2 == null)
				{
					return false;
				}
				return s1.Equals(s2);
			}
			else if (o1 is System.ValueType && o2 is System.ValueType)
			{
				System.ValueType v1 = o1 as System.ValueType;
				System.ValueType v2 = o2 as System.ValueType;
				if (v1 == null && v2 == null)
				{
					return true;
				}
				if (v1 == null || v2 == null)
				{
					return false;
				}
				//this way the types are all the same.
				
				object l1, l2; 
				// An int is widened to long so that int 5 equals long 5 through Equals. Other
				// pairs fall back to a double comparison, so 2 = 2.0 is true. Unsigned values are
				// in neither isInt nor isReal, so byte 2 = long 2 is false.
				if (v1 is int)
				{
					long theValue = System.Convert.ToInt64(v1);
					l1 = theValue;
				}
				else
				{
					l1 = v1;
				}
				l2 = v2;
				if (l1.Equals(l2) || ((isInt(l1) || isReal(l1)) && (isInt(l2) || isReal(l2)) && System.Convert.ToDouble(l1) == System.Convert.ToDouble(l2)))
				{
					return true;
				}
			}

			return false;
		}

		private bool bothNumeric(Welrano.Jms.Message m)
		{
			object o1 = leftv(m);
			object o2 = rightv(m);
			return (isInt(o1) || isUInt(o1) || isReal(o1)) && (isInt(o2) || isUInt(o2) || isReal(o2));
		}

		private bool gte(int op, Welrano.Jms.Message m)
		{
			//Ask the left AST to eval and return
			object o1 = leftv(m);
			//Ask the right AST to eval and return;
			object o2 = rightv(m);

			if (o1 == null || o2 == null)
			{// Note: This is null!  It's probably bad.
				// null comparisons are always false.
				return false;
			}
			else if (! (o1 is System.ValueType && o2 is System.ValueType))
			{
				//This is true to objects that are not value types.
				return false;
			}
			else
			{
				System.ValueType v1 = o1 as System.ValueType;
				System.ValueType v2 = o2 as System.ValueType;
				if (v1 == null || v2 == null)
				{
					return false;
				}
				
				// This shortcut only applies when both values have the same type and are equal.
				if (op == GE && v1.Equals(v2))
				{
					return true;
				}

				// Integral pairs are compared as long. A ulong above long.MaxValue makes
				// Convert.ToInt64 throw OverflowException.
				if ((ParserNode.isInt(v1)||ParserNode.isUInt(v1))
					&& (ParserNode.isInt(v2)||ParserNode.isUInt(v2)))
				{
					long l1, l2; 
					if (v1 is int)
					{
						l1 = System.Convert.ToInt64(v1);
					}
					else
					{
						l1 = System.Convert.ToInt64(v1);
					}
					if (v2 is int)
					{
						l2 = System.Convert.ToInt64(v2);
					}
					else
					{
						l2 = System.Convert.ToInt64(v2);
					}
					if (op == GE)
					{
						return (l1 >= l2);
					}
					if (op == GT)
					{
						return (l1 > l2);
					}
				}
				else if (ParserNode.isReal(v1) || ParserNode.isReal(v2))
				{
					if (op == GE)
					{
						return (System.Convert.ToDouble(v1) >= System.Convert.ToDouble(v2));
					}
					if (op == GT)
					{
						return (System.Convert.ToDouble(v1) > System.Convert.ToDouble(v2));
					}
				}
			}
			return false;
		}
	}
}
