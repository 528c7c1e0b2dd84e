/*
 * Negative integer error codes kept as public constants; since they are const, callers compile the
 * values in, so changing one requires rebuilding those callers.
 */
namespace Welrano.Client.SonicSystem
{
	/*
	* Please use error codes from ErrorCodes class and not this class.
	*
	*/
	public sealed class IErrorCodes
	{
		/// <summary>
		/// Generic failure; the specific codes below run from -2 to -40 with gaps, and -4, -6 to
		/// -14, -21, -24 and -28 to -32 are unassigned here.
		/// </summary>
		public const int ERROR = - 1;
		public const int ERR_PRIVACY_FAILED = - 2;
		public const int ERR_INTEGRITY_FAILED = - 3;
		public const int ERR_CONNECTION_DROPPED = - 5;
		public const int ERR_MG_VERS_MISMATCH = - 15;
		public const int ERR_PROTO_VERS_MISMATCH = - 16;
		public const int ERR_ALREADY_CONNECTED = - 17;
		public const int ERR_MAX_CONNECT_EXCEEDED = - 18;
		public const int ERR_UNEXPECTED_MG = - 19;
		public const int ERR_INVALID_MG_FORMAT = - 20;
		public const int ERR_UNEXPECTED_EXCEPTION = - 22;
		public const int ERR_IB_CONNECT_REFUSED = - 23;
		public const int ERR_INAUTHENTIC_CLIENT = - 25;
		public const int ERR_INAUTHENTIC_BROKER = - 26;
		public const int ERR_CLIENT_CONNECTIONS_DISABLED = - 27;
		public const int ERR_UNABLE_TO_CONNECT = - 33;
		public const int ERR_BROKER_REDIRECTED = - 34;
		public const int ERR_IP_ADDRESS_LIMIT_EXCEEDED = - 35;
		public const int ERR_FAULT_TOLERANCE_UNSUPPORTED = - 36;
		public const int ERR_BROKER_FAILOVER_REDIRECTED = - 37;
		public const int ERR_SOCKET_ID_MISMATCH = - 38;
		public const int ERR_CONNECTION_NOT_RESUMABLE = - 39;
		public const int ERR_ALREADY_CONNECTED_PENDING_RECONNECT = - 40;
	}
}
