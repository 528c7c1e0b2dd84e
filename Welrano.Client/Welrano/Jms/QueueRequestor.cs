/*
 * Sends a request to a queue and blocks until a reply comes. The constructor creates a temporary
 * queue and a receiver on it, and each request names that queue as reply-to before it is sent.
 */
namespace Welrano.Jms
{
    public class QueueRequestor
    {
        private QueueSession session;
        private Queue queue;
        private TemporaryQueue tempQueue;
        private QueueSender sender;
        private QueueReceiver receiver;

        public QueueRequestor(QueueSession session, Queue queue)
        {
            this.session = session;
            this.queue = queue;
            tempQueue = session.createTemporaryQueue();
            sender = session.createSender(queue);
            receiver = session.createReceiver(tempQueue);
        }

        public Message request(Message message)
        {
            message.setJMSReplyTo(tempQueue);
            sender.send(message);
            // receive has no timeout, so this waits until any message arrives and returns the
            // first one.
            return receiver.receive();
        }

        public void close()
        {
            session.close();
            tempQueue.delete();
        }
    }
}
