namespace Welrano.Client.Lwc
{
    /// <summary>
    /// Connection states.
    /// </summary>
    public sealed class ILwcConnectionState
    {
        /// <summary>
        /// Connection is stopped.
        /// </summary>
        public const int STATE_STOPPED = 1;

        /// <summary>
        /// Data is flowing.
        /// </summary>
        public const int STATE_STARTED = 2;

        /// <summary>
        /// Waiting for async close to complete.
        /// </summary>
        public const int STATE_CLOSING = 3;

        /// <summary>
        /// Closed
        /// </summary>
        public const int STATE_CLOSED = 4;
    }
}
