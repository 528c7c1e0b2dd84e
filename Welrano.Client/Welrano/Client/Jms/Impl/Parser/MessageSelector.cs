using System;
using System.IO;

using Welrano.Jms;
namespace Welrano.Client.Jms.Impl.Parser
{
	/// <summary> 
	/// The MessageSelector class is an internal abstraction for a compiled
	/// JMS expression.  The Tree passed into it is a valid AST tree that has been previously
	/// checked for syntax errors.
	/// </summary>
	/// <remarks> 
	/// This class may be used directly in
	/// applications that do not need to rely on TCP/IP for message filtering in lieu of
	/// the selector expression processor on the server.
	/// </remarks>
	public class MessageSelector : IMessageSelector
	{
		/// <summary>
		/// the ParserNode parseNode is the Abstract Syntax Tree Root Node
		/// </summary>
		private ParserNode m_parserTree = null;

		/// <summary>
		/// Message Selector Class Constructor from to the AST Root Node
		/// </summary>
		/// <param name="root">
		/// .ParserNode The Abstract Syntax Tree Root Node
		/// </param>
		public MessageSelector(ParserNode root)
		{
			m_parserTree = root;
		}

		// "standard" interface operation
		/// <summary>
		/// Method match
		/// </summary>
		/// <param name="m">
		/// .JMSMessage Pass Through JMS Message.
		/// </param>
		/// <returns>
		/// .bool Return Returns a boolean value.
		/// </returns>
		///
		public virtual bool match(Welrano.Jms.Message m)
		{
			// A selector without a tree puts no condition on messages, so every message matches.
			if (m_parserTree == null)
			{
				return true;
			}
			// Evaluation can yield null or a non-boolean value, for example from a missing
			// property, and both count as a non-match instead of throwing.
			object o = m_parserTree.eval(m);

			if (o == null)
			{ // Something bad happened. (Could be a lot of things).
				return false;
			}
			else if (! (o is bool))
			{ // This just isnt a boolean condition.
				return false;
			}

			return ((o is bool) && System.Convert.ToBoolean(o));
		}
		
		// for debugging purposes only.
		/// <summary>
		/// Method display
		/// </summary>
		///
		public void display()
		{
			if (m_parserTree == null)
			{
				System.Console.Out.WriteLine("MessageSelector.display: Parser Tree null!");
				return;
			}
			// This writes the tree as XML to standard output and flushes it so the output appears
			// at once.
			TextWriter stream = System.Console.Out;
			m_parserTree.xmlSerialize(stream);
			stream.Flush();
		}
	}	
}
