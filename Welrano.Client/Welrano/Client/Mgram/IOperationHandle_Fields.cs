/*
 * Twenty-five integer operation codes, numbered consecutively from 1 to 25 with no gaps or
 * repeats. As static readonly fields they are evaluated at run time and cannot be switch case
 * labels, so they must be compared with equality tests.
 */
namespace Welrano.Client.Mgram
{
	public struct IOperationHandle_Fields
	{
		/// <summary>
		/// Codes start at 1, so a default int of 0 never matches any of them.
		/// </summary>
		public static readonly int FIRST_MSG_NOTIFICATION = 1;
		public static readonly int LAST_MSG_NOTIFICATION = 2;
		public static readonly int SINGLE_TARGET_MSG = 3;
		public static readonly int DURABLE_SEARCH_OP = 4;
		public static readonly int DURABLE_SEARCH_REPLY_OP = 5;
		public static readonly int DURABLE_GET_MGRAM_OP = 6;
		public static readonly int DURABLE_GET_MGRAM_REPLY_OP = 7;
		public static readonly int DURABLE_BROWSE_OP = 8;
		public static readonly int DURABLE_BROWSE_REPLY_OP = 9;
		public static readonly int DURABLE_REMOVE_OP = 10;
		public static readonly int DURABLE_REMOVE_REPLY_OP = 11;
		public static readonly int DURABLE_TRACKING_MGRAM_OP = 12;
		public static readonly int OP_GROUP_SUBSCRIPTION_WITH_LOOKUP = 13;
		public static readonly int OP_GROUP_SUBSCRIPTION_WITHOUT_LOOKUP = 14;
		public static readonly int CWADS_PING = 15;
		public static readonly int CWADS_PING_REPLY = 16;
		public static readonly int CWADS_LIST_XFER_OP = 17;
		public static readonly int CWADS_LIST_XFER_REPLY_OP = 18;
		public static readonly int CWADS_INFO_OP = 19;
		public static readonly int REMOTE_RESTORE_PHASES_DONE = 20;
		public static readonly int DELIVERY_FINISHED = 21;
		public static readonly int FT_REFLECTION_OP = 22;
		public static readonly int FT_OPERATION = 23;
		public static readonly int WRAPPED_TXN_MGRAM = 24;
		public static readonly int WRAPPED_GUAR_FORMAT_MGRAM = 25;
	}
}
