using System;
using System.IO;
using antlr;

namespace Welrano.Client.Jms.Impl.Parser
{
	/// <summary>A factory that creates a MessageSelector objects for Sonic Clients that want message filtering. </summary>
	public class SelectorFactory : ISelectorFactory
	{
   		/// <summary>
		/// Virtual Method createMessageSelector(string) Creates a Message Selector from a string.
		/// </summary>
		/// <remarks> 
		/// This is useful for testing, but should only be thought of as "guts" and not depended
		/// upon for production code.
		/// </remarks>
		/// <param name="selectorString"> The JMS selector string which resembles a SQL92 comnditional expression).
		/// </param>
		/// <returns>	.MessageSelector MessageSelector object.	</returns>
		/// <seealso cref="MessageSelector" >MessageSelector</seealso>
		public virtual IMessageSelector createMessageSelector(string selectorString)
		{
			IMessageSelector selector = null;
			try
			{
				// A null selectorString throws ArgumentNullException here. Like lexer and parser
				// errors, it leaves this method as an InvalidSelectorException.
				StringReader reader = new StringReader(selectorString);

				SelectorLexer lexer = new SelectorLexer(reader);
				SelectorParser script = new SelectorParser(lexer);
				script.expr();
				ParserNode tree = (ParserNode)script.getAST();
				selector = new MessageSelector(tree);
			}
			catch (Exception ex)
			{
				// Only the message is kept. The original exception type and stack trace are
				// dropped.
				throw new Welrano.Jms.InvalidSelectorException(ex.Message);
			}
			return selector;

		}
	}// End Class
}
