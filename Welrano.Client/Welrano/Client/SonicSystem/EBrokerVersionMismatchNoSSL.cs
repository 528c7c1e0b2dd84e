using System;

namespace Welrano.Client.SonicSystem
{

	/*
	* This exception type will be thrown when the broker rejects the 
	* connection attempt because the broker supports SSL (i.e. SOnicMQ v2.x)
	* and the client run time does not support SSL (SonicMQ v1.x)
	*
	* @see Connection#Connection#(String, String, Properties)
	*      The API call that throws this error
	* @see AtomicLite#AtomicLite#()
	*/

	public class EBrokerVersionMismatchNoSSL : EConnectFailure
	{
		/// <summary>
		/// EBrokerVersionMismatch also uses id 101, and the two are sibling EConnectFailure types,
		/// so only the type tells them apart.
		/// </summary>
		private static readonly int ERROR_ID = 101;

		private EBrokerVersionMismatchNoSSL() : base(ERROR_ID)
		{
		}
		private EBrokerVersionMismatchNoSSL(System.String message) : base(ERROR_ID, message)
		{
		}

		public EBrokerVersionMismatchNoSSL(System.String msg, int brokerVersion, int clientVersion)
				:base (ERROR_ID, prAccessor.getString("CLIENT_BROKER_VERSION_MISMATCH"))
		{
		}		
	}
}
