namespace Welrano.Client.Mgram
{
	/// <summary>
	/// The V26 names of the mgram types (values of MgramConstants) and of the request/reply kinds
	/// of the static header (values of V26.Mgram.RRS_*). QUEUE_SESSION_FLOW_CONTROL is the queue ack (14).
	/// </summary>
	public class MgramConstants_Fields
	{
		/// <summary>
		/// Each name aliases a MgramConstants value, so the two sets cannot drift apart; change a
		/// value in MgramConstants only.
		/// </summary>
		public const int MGRAM_ACK_V2 = MgramConstants.ACK_TYPE;
		public const int MGRAM_VERSION = MgramConstants.VERSION_TYPE;
		public const int MGRAM_FLOW_CONTROL = MgramConstants.FLOW_CONTROL_TYPE;
		public const int MGRAM_DISCONNECT = MgramConstants.DISCONNECT_TYPE;
		public const int MGRAM_TXN_REQUEST = MgramConstants.TXN_REQUEST_TYPE;
		public const int MGRAM_QUEUE = MgramConstants.QUEUE_GET_TYPE;
		/// <summary>
		/// MGRAM_QUEUE is the queue get type (13), not the queue ack.
		/// </summary>
		public const int MGRAM_QUEUE_SESSION_FLOW_CONTROL = MgramConstants.QUEUE_ACK_TYPE;
		public const int MGRAM_NACK = MgramConstants.NACK_TYPE;
		public const int MGRAM_FAILOVER_STATUS_NOTIFICATION = MgramConstants.FAILOVER_STATUS_NOTIFICATION_TYPE;
		public const int MGRAM_INTERNAL_DELIVERY_RECEIPT = MgramConstants.IDR_TYPE;
		public const int MGRAM_OPERATION = MgramConstants.OPERATION_TYPE;
		public const int MGRAM_EXTENDED_TXN_REQUEST = MgramConstants.EXTENDED_TXN_REQUEST_TYPE;
		public const int MGRAM_BATCH = MgramConstants.BATCH_TYPE;
		public const int MGRAM_ACKLIST = MgramConstants.ACK_LIST_TYPE;
		public const int MGRAM_OPEN_REMOTE_RECEIVER = MgramConstants.QUEUE_OPEN_REMOTE_RECEIVER;
		public const int MGRAM_CLOSE_REMOTE_RECEIVER = MgramConstants.QUEUE_CLOSE_REMOTE_RECEIVER;
		public const int MGRAM_CONNECTION_SYNC = MgramConstants.CONNECTION_SYNC_TYPE;
		public const int MGRAM_WINDOW_ACK_V2 = MgramConstants.WINDOWED_TXN_ACK_TYPE;

		/// <summary>
		/// These come from the V26 static header's RRS_* values, not from MgramConstants, so they
		/// follow the V26 header definitions.
		/// </summary>
		public const int REQUEST_NOREPLY = V26.Mgram.RRS_SEND;
		public const int EASY_REQUEST_REPLY = V26.Mgram.RRS_REQUEST;
		public const int REPLY_ACK = V26.Mgram.RRS_REPLY;
	}

	/// <summary>As the Java MgramConstants interface, the class carries the V26 names too.</summary>
	public partial class MgramConstants : MgramConstants_Fields
	{
	}
}
