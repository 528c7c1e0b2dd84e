/*
 * Extends the JMS session with XML and multipart message factories, plus accessors for transaction
 * batch size, flow to disk and durable message order.
 */
namespace Welrano.Jms.Ext
{
    public interface Session : Welrano.Jms.Session
    {
        XMLMessage createXMLMessage();
        XMLMessage createXMLMessage(string text);
        MultipartMessage createMultipartMessage();
        int getTxnBatchSize();
        void setTxnBatchSize(int txnBatchSize);
        int getFlowToDisk();
        void setFlowToDisk(int flowToDisk);
        bool getDurableMessageOrder();
        void setDurableMessageOrder(bool durableSubscriberMessageOrder);
    }
}
