using System;

namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// Local exception to indicate client connection's integrity compromised
	/// during a message transport.
	/// </summary>
	///
	public class EIntegrityCompromised : ESecurityPolicyViolation
	{
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		public EIntegrityCompromised()
			:base(5,
				SecurityConfig.ERRMSG_INTEGRITY_COMPROMISED)
		{}
	
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		/// <param name="ErrorMsg">Text message to indicate the close down reason.</param>
		public EIntegrityCompromised(System.String ErrorMsg)
			:base(5,ErrorMsg)
		{}

	}//EIntegrityCompromised
}
