using System;

namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// ESecurityPolicyViolation adds 100 to these numbers, so ERRNO_POLICY_INAUTHENTIC_CLIENT of 1
	/// reaches ESecurityGeneralException as 101.
	/// </summary>
	public class ErrorConsts
	{
		// These error code and messages must match up with their counterparts
		// defined in Java SDK.
		public const int ERRNO_POLICY_INAUTHENTIC_CLIENT = 1;
		/// <summary>
		/// Default text used only by the parameterless EInauthenticClient constructor. The other
		/// constructors take their text from the caller.
		/// </summary>
		public static readonly string ERRMSG_INAUTHENTIC_CLIENT = "Inauthentic Client";
	}

	/// <summary>
	/// Local exception to indicate client connection's inability to authenticate.
	/// </summary>
	///
	public class EInauthenticClient : ESecurityPolicyViolation
	{
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		/// <param name="errorId">Error-Id for this exception.</param>
		/// <param name="msg">Text message to indicate the close down reason.</param>
		public EInauthenticClient(int errorId, System.String msg)
			:base(errorId, msg)
		{}
		
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		/// <param name="msg">Text message to indicate the close down reason.</param>
		public EInauthenticClient(System.String msg)
			:this(ErrorConsts.ERRNO_POLICY_INAUTHENTIC_CLIENT, msg)
		{}

		/// <summary>
		/// This constructor creates a parameterless exception.
		/// </summary>
		public EInauthenticClient()
			:this(ErrorConsts.ERRNO_POLICY_INAUTHENTIC_CLIENT, 
			ErrorConsts.ERRMSG_INAUTHENTIC_CLIENT)
		{}

	}//EInauthenticClient
}
