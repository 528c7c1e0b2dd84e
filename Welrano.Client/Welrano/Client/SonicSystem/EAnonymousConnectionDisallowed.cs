
namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// Local exception to indicate client attempting anonymous connection to broker
	/// and the policy disallows any anonymous connection.
	/// </summary>
	///
	public class EAnonymousConnectionDisallowed : ESecurityPolicyViolation
	{
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		public EAnonymousConnectionDisallowed()
			:base(3,
				SecurityConfig.ERRMSG_NO_ANONYMOUSCONNECTIONS)
		{}

	}//EAnonymousConnectionDisallowed
}
