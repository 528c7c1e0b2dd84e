namespace Welrano.Client.Evs
{
    using System;

    /// <summary>
    /// All Evs port events implement this base interface.
    /// </summary>
    public interface IEvsPortEvent
    {
        /// <summary>
        /// Returns the timeout priority of the event.
        /// </summary>
        byte getPriority();

        /// <summary>
        /// Returns port event-type of the event.
        /// </summary>
        int getType();

        /// <summary>
        /// Returns the data associated with the interface when the post was first done.
        /// </summary>
        Object getData();

        /// <summary>
        /// Returns the port on which the event occurred
        /// </summary>
        IEvsPort getPort();

        /// <summary>
        /// Returns the dispatcher for the event.
        /// </summary>
        IEvsDispatcher getDispatcher();
    }
}
