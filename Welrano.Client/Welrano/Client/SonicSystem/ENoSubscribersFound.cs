using System;

namespace Welrano.Client.SonicSystem
{
	/*
	* This exception may be thrown when a client attempts a "required send"  
	*  on a topic that has no durable or non-durable subscribers. i.e RequiredConsumer in AQE channel is -ve This exception may be thrown when a client 
	* attempts a security management operation that requires a subscription.
	*/

	public class ENoSubscribersFound : EGeneralException
	{
		private const int ERROR_ID = 162;

		private ENoSubscribersFound() : base(ERROR_ID)
		{
		}

		/// <summary>
		/// The arguments text is passed straight through as the message, and the id is always 162.
		/// </summary>
		public ENoSubscribersFound(System.String arguments) : base(ERROR_ID, arguments)
		{
		}
	}
}
