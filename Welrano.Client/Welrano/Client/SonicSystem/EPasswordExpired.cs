
namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// ESecurityPolicyViolation adds 100, so error number 12 reaches ESecurityGeneralException as
	/// 112.
	/// </summary>
	public class ErrorConstants
	{
		// These error code and messages must match up with their counterparts
		// defined in Java SDK.
		public const int ERRNO_POLICY_PASSWORD_EXPIRED = 12;
		public static readonly string ERRMSG_PASSWORD_EXPIRED = "Password Expired";
	}

	/// <summary>
	/// Local exception to indicate client policy violation on account of password
	/// expiration.
	/// </summary>
	public class EPasswordExpired : ESecurityPolicyViolation
	{
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		public EPasswordExpired()
			:base(ErrorConstants.ERRNO_POLICY_PASSWORD_EXPIRED,
				ErrorConstants.ERRMSG_PASSWORD_EXPIRED)
		{}

	}//EPasswordExpired
}
