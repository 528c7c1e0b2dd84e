using Welrano.Jms.Ext;

namespace Welrano.Client.Jms.IO
{
	/// <summary>
	/// Fault-tolerant states of the connection's channels, as passed on to the connection state
	/// listener (Welrano.Jms.Ext.Constants): resequencing = reconnecting, disconnected = failed.
	/// </summary>
	public struct JIOFTState_fields
	{
		/// <summary>
		/// Each value is the listener constant itself, so a state can be passed on without mapping.
		/// </summary>
		public const int intf_CONNECTED = Constants.ACTIVE;
		public const int intf_RESEQUENCING = Constants.RECONNECTING;
		public const int intf_DISCONNECTED = Constants.FAILED;
	}
}
