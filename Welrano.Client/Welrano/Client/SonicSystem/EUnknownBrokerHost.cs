using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This exception type will be thrown when the host name portion of
    * the broker string was not resolvable to an IP address.
    */

	public class EUnknownBrokerHost : EConnectFailure
	{
		private static readonly int ERROR_ID = 103;

		private EUnknownBrokerHost():base(ERROR_ID)
		{
		}

		/// <summary>
		/// The host name itself becomes the exception message, and the id is always 103.
		/// </summary>
		public EUnknownBrokerHost(System.String hostName):base(ERROR_ID, hostName)
		{
		}
	}
}
