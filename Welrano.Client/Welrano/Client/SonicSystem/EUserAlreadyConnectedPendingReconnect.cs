using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This error can be thrown by a connect attempt if the service is
    * configured to not allow sharing of connections by a single user, and
    * the earlier instance of this user is still detectably dead. This error
    * explicitly indicates that it may be retry-able after a small duration.
    *
    * @see Connection#Connection#(String, String, Properties)
    */

	public class EUserAlreadyConnectedPendingReconnect : EUserAlreadyConnected
	{
		private static readonly int ERROR_ID = 127;

		private EUserAlreadyConnectedPendingReconnect() : base(ERROR_ID)
		{
		}

	    /// <summary>
	    /// This reports 127, not the parent's 129, but EUserAlreadyConnected handlers still catch
	    /// it. Its catch must come first to handle the retry case separately.
	    /// </summary>
	    public EUserAlreadyConnectedPendingReconnect(System.String s) : base(ERROR_ID, s)
		{
		}
	}
}
