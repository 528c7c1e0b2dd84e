using Welrano.Client.Util;
using System;

namespace Welrano.Client.Mgram
{
	public partial class MgramConstants
	{
		
		// Mgram version
		public const byte CURR_VERSION = 26;
		// Mgram version
		public const sbyte LAST_SUPPORTED_VERSION = 24;
		/// <summary>
		/// 30 * 1024 = 30720 bytes.
		/// </summary>
		public const int OUTPUT_BUFFER_SIZE = 30 * 1024;
		// Mgram Steramer Flags
		public const int AF_NONE = 0;
		public const int AF_STRING = 1;
		public const int AF_FIXED = 2;
		public const int AF_VAR = 3;
		
		
		// only internal use so far
		//
		public const sbyte TXN_FILE_SAVE_POINT_MARKER_TYPE = - 3;
		// only internal use so far
		//
		public const sbyte TXN_FILE_EOF_MARKER_TYPE = - 2;
		/// <summary>
		/// Negative values are kept apart from the action types, which start at PING_TYPE 0.
		/// </summary>
		public const sbyte ERROR_TYPE = - 1;
		
		// Mgram action type
		public const sbyte PING_TYPE = 0;
		public const sbyte CONNECT_TYPE = 1;
		public const sbyte NORMAL_TYPE = 2;
		public const sbyte ACK_TYPE = 3;
		public const sbyte VERSION_TYPE = 4;
		public const sbyte IB_CONVERT_TYPE = 5;
		public const sbyte FLOW_CONTROL_TYPE = 6;
		public const sbyte DISCONNECT_TYPE = 7;
		public const sbyte TXN_REQUEST_TYPE = 8;
		/// <summary>
		/// Values 9, 10 and 15 are not assigned in this list; a new type needs a value not already
		/// used here.
		/// </summary>
		public const sbyte QUEUE_ACKFORWARD_TYPE = 11;
		public const sbyte QUEUE_NORMAL_TYPE = 12;
		public const sbyte QUEUE_GET_TYPE = 13;
		public const sbyte QUEUE_ACK_TYPE = 14;
		public const sbyte GR_CONVERT_TYPE = 16;
		public const sbyte GR_ROUTEINFO_TYPE = 17;
		public const sbyte BLOCK_TYPE = 18;
		public const sbyte RESUME_TYPE = 19;
		public const sbyte NACK_TYPE = 20;
		public const sbyte FAILOVER_STATUS_NOTIFICATION_TYPE = 21;
		public const sbyte FT_CONVERT_TYPE = 22;
		public const sbyte IDR_TYPE = 23;
		public const sbyte STATE_EVENT_TYPE = 24;
		public const sbyte OPERATION_TYPE = 25;
		public const sbyte EXTENDED_TXN_REQUEST_TYPE = 26;
		public const sbyte BATCH_TYPE = 27;
		public const sbyte ACK_LIST_TYPE = 28;
		public const sbyte DATABASE_TYPE = 29;
		public const sbyte QUEUE_OPEN_REMOTE_RECEIVER = 30;
		public const sbyte QUEUE_CLOSE_REMOTE_RECEIVER = 31;
		public const sbyte CONNECTION_SYNC_TYPE = 32;
		public const sbyte WINDOWED_TXN_ACK_TYPE = 33;
		public const sbyte REPLICATION_REQUEST_REPLY_TYPE = 34;
		public const sbyte REPLICATED_MGRAM_TYPE = 35;
		
		//
		// Determines the number of levels of priority for user messages
		public const byte USER_PRIORITIES = 10;
		//
		// Determines the normal priority for a message
		//  (when a priority is passed in, this is the number that is
		//   added to the calculated lowest for this kind of message -
		public const byte NORMAL_PRIORITY = 0;
		//     normal is 0,
		//     high is 1
		//     ack is 2)
		//
		// MAX_USER_PRIORITY is the maximum user priority.
		// Must be consistent with the priority set from the resources
		public static readonly byte MAX_USER_PRIORITY = (byte) (USER_PRIORITIES - 1);
		
		// MAX_PRIORITY, ACK_PRIORITY, ... are the Mgram's internal
		// priorities (normal priority = 0).
		public static readonly byte MAX_PRIORITY = (byte) (MAX_USER_PRIORITY + 3);
		/// <summary>
		/// With USER_PRIORITIES 10, user priorities run 0..9 (MAX_USER_PRIORITY 9) and the internal
		/// ones sit above them: HIGH 10, ACK 11, and MAX_PRIORITY above is 9 + 3 = 12. Changing
		/// USER_PRIORITIES shifts all of them.
		/// </summary>
		public static readonly byte HIGH_PRIORITY = (byte) (MAX_USER_PRIORITY + 1);
		public static readonly byte ACK_PRIORITY = (byte) (MAX_USER_PRIORITY + 2);
		/// <summary>
		/// Flow control and ping share the top priority (12); disconnect shares the ack priority
		/// (11).
		/// </summary>
		public static readonly byte FLOW_CONTROL_PRIORITY = MAX_PRIORITY;
		public static readonly byte PING_PRIORITY = MAX_PRIORITY;
		public static readonly byte DISCONNECT_PRIORITY = ACK_PRIORITY;
		
		
		// routingBits
		public const int RTE_BROKER = 0;
		public const int RTE_LOCAL = 1;
		public const int RTE_COLLECTIVE = 2;
		public const int RTE_GLOBAL = 7;
		
		// Mgram Webmeister flags/masks
		public const short LOAD_BALANCING_MASK = 0x0001;
		public const short FAULT_TOLERANCE_MASK = 0x0002;
		public const short RESUME_CONNECTION_MASK = 0x0004;
		public const short LB_CONNECT_DATA_MASK = 0x0008;
		public const short CONNECT_PARAMS_MASK = 0x0010;
		
		// used exclusively by IDR
		public const int TYPE_PTP = 0;
		public const int TYPE_PUBSUB = 1;
		public const sbyte IDR_REQ = 1;
		public const sbyte IDR_RSP = 2;
		public const sbyte IDR_ACK = 3;
		public const int MAX_ACKS_AND_DNRS_PER_MSG = 2000;
		
		// data parcel fun
		//
		public static System.String SECURE_INPUT_STREAM = "SecureInputStream";
		public static System.String SECURE_OUTPUT_STREAM = "SecureOutputStream";
		public static System.String TTE_TTL_CONVERT = "TteTtlConvert";
		public static System.String CLIENT_SECURITY_CONTEXT = "ClientSecurityContext";
		public static System.String MESSAGE_PROTECTION = "MessageProtection";
		public static System.String DECRYPT_MESSAGE_PROTECTION = "DecryptMessageProtection";
		
		public static System.String MGRAM_STATUS_LISTENER = "MgramStatusListener";
		
		public static System.String CAN_BE_ENCRYPTED = "CanBeEncrypted";
		public static System.String IGNORE_SECURITY = "IgnoreSecurity";
		
		// also used exclusively by IDR (and nobody elese!)
		public static sbyte MASK_CATEGORY = (sbyte) 1;
		public static sbyte MASK_PTP_VAL = (sbyte) 1;
		public static sbyte MASK_PUBSUB_VAL = (sbyte) 0;
		public static sbyte MASK_LIST_TYPE = (sbyte) 14;
		public static sbyte MASK_UGA_VAL = (sbyte) 0;
		public static sbyte MASK_DNR_VAL = (sbyte) 2;
		public static sbyte MASK_PREQ_VAL = (sbyte) 4;
		public static sbyte MASK_PREP_VAL = (sbyte) 6;
		
		public static short TX_REQUEST_COMMIT_SUBTYPE = 0;
		public static short TX_REQUEST_BEGIN_SUBTYPE = 1;
		public static short TX_REQUEST_ABORT_SUBTYPE = 2;
		public static short TX_REQUEST_COMMIT_NO_DUP_SUBTYPE = 3;
		public static short TX_REQUEST_COMMIT_CHANNEL_NO_DUP_SUBTYPE = 4;
		public static short TX_REQUEST_DELETE_CHANNEL_NO_DUP_SUBTYPE = 5;
		public static short TX_REQUEST_UPDATE_CHANNEL_NO_DUP_SUBTYPE = 6;
	}
}
