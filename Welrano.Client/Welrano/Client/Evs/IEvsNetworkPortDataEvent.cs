namespace Welrano.Client.Evs
{
    using System;

    /// <summary>
    /// Network data event.
    /// </summary>
    public interface IEvsNetworkPortDataEvent : IEvsPortEvent
    {
        /// <summary>
        /// Retrieve event status.
        /// </summary>
        /// <returns> Instance of an EvsIOException </returns>
        EEvsIOException getStatus();

        /// <summary>
        /// Retrieve number of bytes transferred in the event.
        /// </summary>
        /// <returns> Number of bytes transferred </returns>
        int getBytesTransferred();

        /// <summary>
        /// Retrieve data object passed on network port write post.
        /// </summary>
        Object getDataObject();
    }
}
