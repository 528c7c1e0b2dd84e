namespace Welrano.Client.Evs
{
    /// <summary>
    /// All Evs port post completion callbacks derive from this interface
    /// </summary>
    public interface IEvsPortEventHandler
    {
        /// <summary>
        /// Used to deliver all Evs port events.
        /// </summary>
        /// <param name="dispatched_event">
        /// Event being delivered.
        /// </param>
        void handleEvent(IEvsPortEvent dispatched_event);
    }
}
