namespace Welrano.Client.Mgram
{
    using Welrano.Client.Mgram;

    /// <summary>
    /// The IAckHandle interface allows mgrams to be easily translated between versions of the protocol.
    /// </summary>
    public interface IAckHandle
    {
        /// <summary>
        /// Returns tracking number.
        /// </summary>
        long getTrackingNumber();

        /// <summary>
        /// Sets the tracking number.
        /// </summary>
        void setTrackingNumber(long number);

        /// <summary>
        /// Returns the error.
        /// </summary>
        short getErr();

        /// <summary>
        /// Sets the error.
        /// </summary>
        void setErr(short number);

        /// <summary>
        /// Returns the clientId.
        /// </summary>
        long getClientID();

        /// <summary>
        /// Sets the clientId.
        /// </summary>
        void setClientID(long id);
    }
}
