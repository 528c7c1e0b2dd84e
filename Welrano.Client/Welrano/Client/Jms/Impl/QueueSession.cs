namespace Welrano.Client.Jms.Impl
{
    using Welrano.Jms;

	/// <summary>
	/// Queue Session.
	/// </summary>
	public class QueueSession : Session, Welrano.Jms.Ext.QueueSession
	{

		/// <summary>
		/// Create a queue session.
		/// </summary>
		public QueueSession(Connection connection,
							bool transacted,
							int acknowledgeMode)
			: base(connection, transacted, acknowledgeMode)
		{}

		/// <summary>
		/// Create a queue Receiver.
		/// </summary>
		public Welrano.Jms.QueueReceiver createReceiver(Welrano.Jms.Queue queue)
		{
			// The cast assumes createConsumer returns a QueueReceiver for a queue; if it does not,
			// an InvalidCastException is thrown.
			return (Welrano.Jms.QueueReceiver)(this.createConsumer(queue));
		}

		/// <summary>
		/// Create a queue receiver with a message selector
		/// </summary>
		public Welrano.Jms.QueueReceiver createReceiver(Welrano.Jms.Queue queue,
														 string messageSelector)
		{
			return (Welrano.Jms.QueueReceiver)(this.createConsumer(queue,
																 messageSelector));
		}

		/// <summary>
		/// Create a queue sender
		/// </summary>
		public Welrano.Jms.QueueSender createSender(Welrano.Jms.Queue queue)
		{
			Welrano.Jms.QueueSender sender = null;
			// This is checked before construction so that no sender is created for a session that
			// is closing.
			if (this.isClosing())
            {
				throw this.getJMSObjectClosedException();
            }
			sender = new QueueSender(this, queue);
			// Persistent delivery is only applied here; otherwise the sender keeps the mode its
			// constructor set.
			if (this.isDefaultToPersistentDelivery())
			{
				sender.setDeliveryMode(Welrano.Jms.DeliveryMode.PERSISTENT);
			}
			return sender;
		}
    }
}
