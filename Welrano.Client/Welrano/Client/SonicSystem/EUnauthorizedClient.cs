using System;

namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// Local exception to indicate client connection's unauthorized usage.
	///	This occurs when client tries to do an action for which it is not 
	///	authorized.
	///	</summary>
	///
	public class EUnauthorizedClient : ESecurityPolicyViolation
	{
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		public EUnauthorizedClient()
			:base(7,
				SecurityConfig.ERRMSG_UNAUTHORIZED_CLIENT)
		{}
		
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		/// <param name="msg">Text message to indicate the close down reason.
		/// </param>
		public EUnauthorizedClient(System.String msg)
			:base(7, msg)
		{}
	}//EUnauthorizedClient
}
