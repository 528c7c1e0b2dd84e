using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This error can be thrown by a connect attempt if the service is
    * configured to not allow sharing of connections by a single user.
    *
    * @see Connection#Connection#(String, String, Properties)
    */

	public class EUserAlreadyConnected:EConnectFailure
	{
		private static readonly int ERROR_ID = 129;

		private EUserAlreadyConnected():base(ERROR_ID)
		{
		}
		public EUserAlreadyConnected(System.String s):base(ERROR_ID, s)
		{
		}

		/// <summary>
		/// These constructors let subtypes keep their own id. EUserAlreadyConnectedPendingReconnect
		/// uses them to report 127 instead of 129.
		/// </summary>
		protected internal EUserAlreadyConnected(int errorId):base(errorId)
		{
		}
		
		public EUserAlreadyConnected(int errorId, System.String s):base(errorId, s)
		{
		}

	}
}
