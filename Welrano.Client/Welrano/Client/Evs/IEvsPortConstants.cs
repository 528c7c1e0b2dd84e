namespace Welrano.Client.Evs
{
    /// <summary>
    /// Evs port type constants.
    /// </summary>
    public struct IEvsPortConstants
    {
        /// <summary>
        /// Port of type timer.
        /// </summary>
        public const int PORT_TYPE_TIMER = 0;

        /// <summary>
        /// Port of type DPC (Deferred Processing Call)
        /// </summary>
        public const int PORT_TYPE_DPC = 1;

        /// <summary>
        /// Port of type Network.
        /// </summary>
        public const int PORT_TYPE_NETWORK = 2;
    }
}
