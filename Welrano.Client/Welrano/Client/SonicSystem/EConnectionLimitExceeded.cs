using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This error can be thrown when the broker is configured during a
    * startup to have a maximum number of connections and a duplicate request
    * is issued.
    */

	public class EConnectionLimitExceeded : EConnectFailure
	{
		private static readonly int ERROR_ID = 150;

		private EConnectionLimitExceeded() : base(ERROR_ID)
		{
		}

		public EConnectionLimitExceeded(System.String s) : base(ERROR_ID, s)
		{
		}

		/// <summary>
		/// These constructors are for subtypes that need their own id. The public constructor
		/// always uses 150.
		/// </summary>
		protected internal EConnectionLimitExceeded(int errorID): base(errorID)
		{
		}
		
		protected internal EConnectionLimitExceeded(int errorID, System.String message) : base(errorID, message)
		{
		}
	}
}
