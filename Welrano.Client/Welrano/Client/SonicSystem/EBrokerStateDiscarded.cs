using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* When the a broker gets a control request to discard itself and its 
	* persisted state (via storage manager), the broker will eventually reject
	* all client connects with this exception after all disk state has been 
	* flushed to the persistent storage as requested.
	*/

	public class EBrokerStateDiscarded : EGeneralException
	{
		/// <summary>
		/// Every instance reports id 126. The parameterless constructor passes no message of its
		/// own to the base.
		/// </summary>
		private const int ERROR_ID = 126;

		public EBrokerStateDiscarded() : base(ERROR_ID)
		{
		}

		public EBrokerStateDiscarded(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
