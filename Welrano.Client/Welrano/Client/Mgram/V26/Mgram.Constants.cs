namespace Welrano.Client.Mgram.V26
{
	/// <summary>Type names of the V26 mgram; the *_TYPE and MGRAM_* names come from MgramConstants, as the Java Mgram implements it.</summary>
	public sealed partial class Mgram : MgramConstants
	{
		/// <summary>
		/// Each alias equals its *_TYPE value. Code comparing getType() against either name gets
		/// the same result.
		/// </summary>
		public const sbyte ERROR = ERROR_TYPE;
		public const sbyte PING = PING_TYPE;
		public const sbyte CONNECT = CONNECT_TYPE;
		public const sbyte NORMAL = NORMAL_TYPE;
		public const sbyte ACK = ACK_TYPE;
		public const sbyte VERSION = VERSION_TYPE;
		public const sbyte IB_CONVERT = IB_CONVERT_TYPE;
		public const sbyte DISCONNECT = DISCONNECT_TYPE;
		public const sbyte QUEUE_ACKFORWARD = QUEUE_ACKFORWARD_TYPE;
		public const sbyte QUEUE_NORMAL = QUEUE_NORMAL_TYPE;
		public const sbyte QUEUE_GET = QUEUE_GET_TYPE;
		public const sbyte QUEUE_ACK = QUEUE_ACK_TYPE;

		/// <summary>Static header bytes 3 and 4 (never read): written as 0.</summary>
		public const byte NO_FIELDS = 0;
		/// <summary>Success of a validation; failures are negative codes.</summary>
		public const int STATUS_OK = 0;

		/// <summary>Address formats: by subject (a match vector) or none (the channel alone routes).</summary>
		public const int SubjectBased = AF_VAR;
		public const int ChannelBased = AF_NONE;

		/// <summary>
		/// These route-limit aliases for setRouteLimit and getRouteLimit carry the RTE_* values
		/// unchanged.
		/// </summary>
		public const int RTE_LIMIT_BROKER = RTE_BROKER;
		public const int RTE_LIMIT_LOCAL = RTE_LOCAL;
		public const int RTE_LIMIT_COLLECTIVE = RTE_COLLECTIVE;
		public const int RTE_LIMIT_GLOBAL = RTE_GLOBAL;
	}
}
