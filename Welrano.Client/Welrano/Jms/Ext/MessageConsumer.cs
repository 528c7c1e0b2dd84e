namespace Welrano.Jms.Ext
{
    using Welrano.Jms;

    /**
     * The base class for all welrano consumer interfaces.  This class will be the parent of the queue
     * receiver interface and the topic consumer interface.  Client programs should use either the
     * queue or topic consumer interface instead of this one since this one does not provide any
     * useful functionality aside from the base JMS functionality.
     */
    public interface MessageConsumer : global::Welrano.Jms.MessageConsumer
    {
        /// <summary>
        /// Per-consumer prefetch settings with the same names as those on Ext.ConnectionFactory.
        /// The threshold only matters while prefetching is on.
        /// </summary>
        int getPrefetchCount();
        void setPrefetchCount(int prefetchCount);
        int getPrefetchThreshold();
        void setPrefetchThreshold(int threshold);
    }
}
