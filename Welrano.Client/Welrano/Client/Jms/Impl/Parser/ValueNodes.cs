using System;
using Token	= antlr.Token;
using Welrano.Jms;

namespace Welrano.Client.Jms.Impl.Parser
{

	public class ValNull  : ParserNode
	{
		public const int NULL=4;
	
		public ValNull()
			: base()
		{
		}
		public override void initialize(Token tok)
		{
			setToken(tok);
			setValueType();
		}

		protected internal virtual void setValueType()
		{
			m_ttype = NULL;
			m_name  = "NULL";
		}
	}

	public class ValBool  : ParserNode
	{
		public const int BOOL=5;
	
		public ValBool()
			: base()
		{
		}
		public override void initialize(Token tok)
		{
			setToken(tok);
			setValueType();
		}

		protected internal virtual void setValueType()
		{
			m_ttype = BOOL;
			m_name  = "Boolean";

			bool val;
			String val_s = m_token.getText();

			// Only the text TRUE in any letter case gives true; every other token text gives false
			// rather than an error.
			if (val_s.ToUpper().Equals("TRUE"))
			{
				val = true;
			}
			else
			{
				val = false;
			}

			setValue(val);
		}
	}
    
	public class NumInt : ParserNode
	{
		public const int INT=24;
		public const int OCT=23;
		public const int HEX=28;
		public NumInt()
			: base()
		{
		}
		public override void initialize(Token tok)
		{
			setToken(tok);
			setValueType();
		}

		protected internal virtual void setValueType()
		{
			m_ttype = INT;
			m_name = "Int";

			String input = m_token.getText();
			input.Trim();

			// A Java long suffix is dropped before parsing; TrimEnd strips every trailing L or l,
			// so "42L" and "42lL" both give 42. Int64.Parse throws on text outside the long range.
			if (input.EndsWith("L") || input.EndsWith("l"))
			{
				input = input.TrimEnd(new char[] { 'L', 'l' });
			}

			setValue((System.Int64)Int64.Parse(input));
		}
	}

	public class NumOct : NumInt
	{
		public NumOct()
			: base()
		{
		}
        
		/// <summary>
		/// The whole token is read in base 8, so "017" gives 15; a digit 8 or 9 makes Convert
		/// throw.
		/// </summary>
		protected internal override void setValueType()
		{ 
			m_ttype = OCT;
			m_name  = "Octal";

			// these are longs for Java

			setValue((long) Convert.ToInt64(m_token.getText(), 8));
		}
	}

	public class NumHex : NumInt
	{
		public NumHex()
			: base()
		{
		}
        
		/// <summary>
		/// The whole token is read in base 16, where Convert accepts an optional 0x prefix, so
		/// "0x1F" gives 31.
		/// </summary>
		protected internal override void setValueType()
		{ 
			m_ttype = OCT;
			m_name  = "Octal";

			// these are longs for Java

			setValue((long) Convert.ToInt64(m_token.getText(), 16));
		}
	}

	public class NumReal : ParserNode
	{
		public const  int REAL = 25;
		protected internal double 		m_double = 0.0;
		public NumReal()
			: base()
		{
		}
		public override void initialize(Token tok)
		{
			setToken(tok);
			setValueType();
		}

		protected internal virtual void setValueType()
		{
			m_ttype = REAL;
			m_name = "Real";
            
			String input = m_token.getText();
			input.Trim();
			// The invariant culture keeps '.' as the decimal separator, so "1.5" parses as 1.5
			// whatever the thread culture is.
			setValue((System.Double) Double.Parse(input, System.Globalization.CultureInfo.InvariantCulture));
		}
	}
    
	public class ValChar : ParserNode
	{
		public const int CHAR=26;
	
		public ValChar()
			: base()
		{
		}
		public override void initialize(Token tok)
		{
			setToken(tok);
			setValueType();
		}

		protected internal virtual void setValueType()
		{
			m_ttype = CHAR;
			m_name  = "Char";

			String val = m_token.getText();
 
			// The token must be exactly quote, character, quote, such as '4'; any other length
			// leaves no value set.
			if (val.Length != 3)
			{
				System.Console.WriteLine("ValChar.init(): token length =" + val.Length);
				return;
			}

			// The token holds one char between the two Quote
			// characters (').  e.g., '4'

			char c = val[1];
			setValue((System.Char) c);
		}
	}

	public class ValString : ParserNode
	{
		public const int STRING=27;

		public ValString()
			: base()
		{
		}
		public override void initialize(Token tok)
		{
			setToken(tok);
			setValueType();
		}

		protected internal virtual void setValueType()
		{
			m_ttype = STRING;
			m_name  = "String";

			String val = m_token.getText();

			// get rid of extra whitespace

			val = val.Trim();

			// get rid of quotes at beginning and end

			if (val.StartsWith("'") && val.EndsWith("'"))
			{
				val = val.Substring(1, (val.Length - 2));
			}

			setValue(val);
		}
	}
    
	/**
	 * This is the identifier node of the parse tree.  This is an
	 * object that is a reference to a field of some message.
	 * That is all this object does is give you a raw perspective
	 * of a property.  If this Identifier is of the form
	 * 
	 *        ... value='STOCK.IBM'...
	 * 
	 * Then eval( message ) returns the String "STOCK.IBM".  The
	 * object is, separate within its context of identifiers and lets
	 * the enclosing nodes deal with the composition of two of these
	 * nodes.
	 **/
	  
	public class Iden : ParserNode
	{
		public const int IDEN=30;

		internal static readonly String JMSDeliveryMode = String.Intern("JMSDeliveryMode");
		internal static readonly String JMSPriority = String.Intern("JMSPriority");
		internal static readonly String JMSMessageID = String.Intern("JMSMessageID");
		internal static readonly String JMSTimestamp = String.Intern("JMSTimestamp");
		internal static readonly String JMSCorrelationID = String.Intern("JMSCorrelationID");
		internal static readonly String JMSType = String.Intern("JMSType");

		internal String m_varname = null;

		public Iden()
			: base()
		{
		}
		public override void initialize(Token tok)
		{
			setToken(tok);
			setValueType();
		}
		protected internal virtual void setValueType()
		{
			m_ttype   = IDEN;
			m_name    = "Identifier";
			m_varname = m_token.getText();
		}

		/**
		 * This function is different from normal in that the
		 * Iden requires the message instance passed to it so
		 * that it may evaluate its associated field.
		 *
		 * Header fields are looked up on the message; any other
		 * name is treated as a property.
		 *
		 * @init msg the message to evaluate
		 *
		 * @return the value of this identifier on the given message
		 **/
		public override Object eval(Welrano.Jms.Message m)
		{
			// Without a message there is nothing to look up, so the identifier evaluates to null.
			if (m == null) return null;
      
			// Header names match exactly and case-sensitively; any other name, including other JMS
			// header names, falls through to a property lookup on the message.
			String var = System.String.Intern(m_varname);
      
			if ( var == ( JMSDeliveryMode ) )
				return m.getJMSDeliveryMode();

			if ( var == ( JMSPriority ) )
				return m.getJMSPriority();

			if ( var == ( JMSMessageID ) )
				return m.getJMSMessageID();
			
			if ( var == ( JMSTimestamp ) )
				return m.getJMSTimestamp();

			if ( var == ( JMSCorrelationID ) )
				return m.getJMSCorrelationID();

			if ( var == ( JMSType ) )
				return m.getJMSType();

			// had to be a property... better be

			return m.getObjectProperty( m_varname );
		}
	}
}
