namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// The JMS acknowledge modes a session accepts; WELRANO_CLIENT_ACKNOWLEDGE acknowledges one message at a time.
	/// </summary>
	public static class AckMode
	{
		public const int AUTO_ACKNOWLEDGE = Welrano.Jms.SessionMode.AUTO_ACKNOWLEDGE;
		public const int CLIENT_ACKNOWLEDGE = Welrano.Jms.SessionMode.CLIENT_ACKNOWLEDGE;
		public const int DUPS_OK_ACKNOWLEDGE = Welrano.Jms.SessionMode.DUPS_OK_ACKNOWLEDGE;
		/// <summary>
		/// Each value is the constant from the session mode types, so the numbers always agree with
		/// what a session accepts.
		/// </summary>
		public const int WELRANO_CLIENT_ACKNOWLEDGE = Welrano.Jms.Ext.SessionMode.SINGLE_MESSAGE_ACKNOWLEDGE;
	}
}
