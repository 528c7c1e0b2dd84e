/*
 * Adds prefetch count and threshold accessors to the JMS queue browser.
 */
namespace Welrano.Jms.Ext
{
    public interface QueueBrowser : Welrano.Jms.QueueBrowser
    {
        int getPrefetchCount();
        void setPrefetchCount(int count);
        int getPrefetchThreshold();
        void setPrefetchThreshold(int threshold);
    }
}
