namespace Welrano.Client.Evs
{
    using System;
    using System.Threading;

    /// <summary>
    /// The main interface to the Event Dispatcher. All Evs ports reference a dispatcher.
    /// </summary>
    public interface IEvsDispatcher
    {
        /// <summary>
        /// Determines if the dispatcher is hot or not.
        /// </summary>
        /// <returns>
        /// True if it's hot, false if it isn't.
        /// </returns>
        bool isHot();

        /// <summary>
        /// Determines if the dispatcher is threaded or not.
        /// </summary>
        /// <returns>
        /// True if it's threaded, false if it isn't.
        /// </returns>
        bool isThreaded();

        /// <summary>
        /// Retrieve a reference to the thread that created the dispatcher.
        /// </summary>
        /// <returns>
        /// A thread instance.
        /// </returns>
        Thread getOwner();

        /// <summary>
        /// Retrieves dispatcher statistics.
        /// </summary>
        /// <returns>
        /// An instance of IEvsDispatcherStatistics.
        /// </returns>
        IEvsDispatcherStatistics getStatistics();

        /// <summary>
        /// Set attachment to dispatcher.
        /// </summary>
        /// <param name="attachment">
        /// Optional object to attach to the dispatcher.
        /// </param>
        void setAttachment(Object attachment);

        /// <summary>
        /// Get attachment to dispatcher.
        /// </summary>
        /// <returns> An object attached to the dispatcher. Null if none.</returns>
        Object getAttachment();

        /// <summary>
        /// Causes the dispatcher to acquire ownership of events. If the dispatcher is called
        /// from a thread other than the owner, events which are dropped due to dispatcher
        /// being too busy will be dropped for the other thread but delivered to the owner.
        /// Note that if the dispatcher is using a port attached to the kernel, NT does not
        /// allow arbitrary threads to post events back to the dispatcher and, in that case,
        /// the dispatcher may no longer be hot.
        /// </summary>
        void acquire();

        /// <summary>
        /// Dispatch events from this dispatcher.
        /// </summary>
        /// <param name="timeout">
        /// Timeout for dispatching events.
        /// </param>
        /// <exception cref="EvsException">
        /// Exception upon error.
        /// </exception>
        void dispatch(int timeout);
    }
}
