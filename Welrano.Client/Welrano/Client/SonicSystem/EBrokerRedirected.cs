using System;

namespace Welrano.Client.SonicSystem
{
	/*
	*
	* When a redirector service is installed on a broker, a client can be
	* immediately redirected to an application specific broker for its user id.
	*
	* At connect time, the client will get a connect fail and this error to
	* indicate it should re-attempt the connect to another broker.
	*
	* @see EBrokerRedirected#NewBrokerURL
	*/

	public class EBrokerRedirected : EConnectFailure
	{
		/// <summary>
		/// Error id handed to EConnectFailure. 181 marks a redirector-service redirect, while
		/// EBrokerFailoverRedirected uses 182.
		/// </summary>
		private static readonly int ERROR_ID = 181;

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
		/// Private, so the error id is only ever set together with a target URL.
		/// </summary>
		private EBrokerRedirected() : base(ERROR_ID)
		{
		}

		public EBrokerRedirected(System.String newBrokerURL) : this()
		{
			m_newBrokerURL = newBrokerURL;
		}
	}
}
