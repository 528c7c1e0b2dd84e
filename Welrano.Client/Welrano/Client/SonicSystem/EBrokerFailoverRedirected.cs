using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* 
	* When a client connects to a broker with fault torrance and the broker is
	* busy supporting the maximum number of active and idle clients, the 
	* broker will redirect this client connection to a broker in the providers
	* list that is not busy and will return this error.
	*
	* The URL returned includes the redirected to broker name, host and port
	* and the failover mode in use.
	*
	* @see AtomicLite#AtomicLite#()
	* @see ConnectionFactory#createConnectionFactory(String)
	* @see Connection#Connection#(String, String, Properties)
	*
	*/

	public class EBrokerFailoverRedirected : EConnectFailure
	{
		/// <summary>
		/// Error id handed to EConnectFailure. 182 marks a failover redirect, while
		/// EBrokerRedirected uses 181.
		/// </summary>
		private static readonly int ERROR_ID = 182;

		/*
		* the URL of broker that the client must connect to
		*/

		private System.String m_newBrokerURL;

		public virtual System.String NewBrokerURL
		{
			get
			{
				return m_newBrokerURL;
			}
			
		}
		
		/// <summary>
		/// Private, so no instance can be built without a target broker URL.
		/// </summary>
		private EBrokerFailoverRedirected():base(ERROR_ID)
		{
		}

		public EBrokerFailoverRedirected(System.String newBrokerURL):this()
		{
			m_newBrokerURL = newBrokerURL;
		}
	}
}
