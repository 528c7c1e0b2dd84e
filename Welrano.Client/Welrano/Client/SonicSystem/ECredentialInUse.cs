
namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// Local exception to indicate client violating a security semantic.
	/// </summary>
	///
	public class ECredentialInUse : ESecuritySemanticsViolation
	{
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		public ECredentialInUse()
			:base(2,
				SecurityConfig.ERRMSG_CREDENTIALS_INUSE)
		{}
	}//ECredentialInUse
}
