using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * The authentication and access control service for the broker can be
    * configured to prevent access to specific queue names.  This exception
    * indicates that the user did not have permission to attempt a request
    * to a queue name.
    *
    * @see Session#createFactory
    */

	public class EUnauthorizedToReceiveFromQueue : EGeneralException
	{
		private static readonly int ERROR_ID = 125;

		/// <summary>
		/// Both constructors report id 125. The type derives directly from EGeneralException, so
		/// EUsage and EConnectFailure handlers do not catch it.
		/// </summary>
		public EUnauthorizedToReceiveFromQueue() : base(ERROR_ID)
		{
		}

		public EUnauthorizedToReceiveFromQueue(System.String message) : base(ERROR_ID, message)
		{
		}
	}
}
