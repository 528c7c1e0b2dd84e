using System;

namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// Local exception to indicate client policy violations and the associated 
	/// end-user notification if close down.
	/// </summary>
	///
	public class ESecurityPolicyViolation : ESecurityGeneralException
	{
		/// <summary>
		/// This constructor creates a security exception with error id.
		/// </summary>
		/// <param name="errId">Error-Id for this exception.</param>
		/// <param name="msg">Text message to indicate the close down reason.</param>
		public ESecurityPolicyViolation (int errId, System.String msg)
			:base(errId+100, msg)
		{}

		/// <summary>
		/// This constructor creates a security exception.
		/// </summary>
		/// <param name="msg">Text message to indicate the close down reason.</param>
		public ESecurityPolicyViolation(System.String msg)
			:base(100, msg)
		{}

	}//ESecurityPolicyViolation
}
