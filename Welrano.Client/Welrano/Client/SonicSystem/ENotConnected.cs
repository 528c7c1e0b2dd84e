using System;

namespace Welrano.Client.SonicSystem
{
    /*
    * This error can be thrown when any send API on an AtomicChannel
    * is called.  The client runtime will throw this error if connectivity
    * to the broker is not available when the method is called.
    */

	public class ENotConnected:ENetworkFailure
	{
		private static readonly int ERROR_ID = 106;

		/// <summary>
		/// This goes through ENetworkFailure's id-taking constructor, so ENetworkFailure handlers
		/// also catch it, carrying id 106.
		/// </summary>
		public ENotConnected():base(ERROR_ID, prAccessor.getString("STR008"))
		{
		}

		private ENotConnected(System.String message):base(ERROR_ID, message)
		{
		}
	}
}
