using System;

namespace Welrano.Client.SonicSystem
{
	/// <summary>Thrown when a Sonic.Client.Jms.JMSSelector is
	/// constructed with a non parsable JMS message selector syntax
	/// </summary>
	public class EInvalidSelectorException : EGeneralException
	{
		private const int ERROR_ID = 133;

		public EInvalidSelectorException() : base(ERROR_ID, (System.String) (prAccessor.getString("INVALID_SELECTOR")))
		{
		}

		/// <summary>
		/// Lets the caller supply specific text in place of the INVALID_SELECTOR default, under the
		/// same id 133.
		/// </summary>
		public EInvalidSelectorException(System.String errorMessage) : base(ERROR_ID, errorMessage)
		{
		}
	}
}
