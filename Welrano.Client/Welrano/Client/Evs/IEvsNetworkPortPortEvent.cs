namespace Welrano.Client.Evs
{
    /// <summary>
    /// Network port (i.e. not data) event.
    /// </summary>
    public interface IEvsNetworkPortPortEvent : IEvsPortEvent
    {
        /// <summary>
        /// Retrieve event status.
        /// </summary>
        /// <returns> A reference to an EvsIOException. </returns>
        EEvsIOException getStatus();

        /// <summary>
        /// Retrieve associated network port.
        /// </summary>
        IEvsNetworkPort getNetworkPort();
    }
}
