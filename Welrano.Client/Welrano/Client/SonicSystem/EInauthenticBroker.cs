
namespace Welrano.Client.SonicSystem
{
	/// <summary>
	/// Local exception to indicate client connection's inability to authenticate 
	/// a broker.
	/// </summary>
	///
	
	public class EInauthenticBroker : ESecurityPolicyViolation
	{
		/// <summary>
		/// This constructor creates an exception.
		/// </summary>
		public EInauthenticBroker()
			:base(2,
				SecurityConfig.ERRMSG_INAUTHENTIC_BROKER)
		{}
	}//EInauthenticBroker
}
