namespace Welrano.Jms {
	/// <summary>
	/// A time to live of 0 means the message never expires; priority 4 is the middle of 0 to 9.
	/// </summary>
	public class DefaultMessageProperties 
	{
		/**
		 * The default setting of Welrano.Jms.DeliveryMode for a message.
		 * This is set to Welrano.Jms.DeliveryMode.PERSISTENT.
		 */
		public const int DEFAULT_DELIVERY_MODE = DeliveryMode.PERSISTENT;

		/**
		 * The default setting of Message Priority for a message.
		 * Set to 4.
		 */
		public const int DEFAULT_PRIORITY = 4;

		/**
		 * The default setting of TTL (Time To Live) for a message.
		 * Set to 0.
		 */
		public const long DEFAULT_TIME_TO_LIVE = 0L;
	}
}
