using System;

namespace Welrano.Client.SonicSystem
{

	/*
	* This exception type will be thrown when the broker rejects the 
	* connection attempt because the broker supports a higher version of 
	* the protocol than the client can support.
	*
	* @see Connection#Connection#(String, String, Properties)
	*      The API call that throws this error
	* @see AtomicLite#AtomicLite#()
	*/

	public class EBrokerVersionMismatch : EConnectFailure
	{
		private static readonly int ERROR_ID = 101;

		private EBrokerVersionMismatch() : base(ERROR_ID)
		{
		}
		private EBrokerVersionMismatch(System.String message) : base(ERROR_ID, message)
		{
		}

		/// <summary>
		/// String.Format receives msg, brokerVersion, clientVersion in that order, so STR003 may
		/// use only indices 0 to 2. A higher index throws FormatException.
		/// </summary>
		public EBrokerVersionMismatch(System.String msg, int brokerVersion, int clientVersion)
				:base(ERROR_ID, System.String.Format(prAccessor.getString("STR003"),msg,brokerVersion,clientVersion))
		{
		}		

		/// <summary>
		/// msg is null here, and String.Format writes nothing for a null argument.
		/// </summary>
		public EBrokerVersionMismatch(int brokerVersion, int clientVersion)
				:this(null, brokerVersion, clientVersion)
		{
		}		

	}
}
