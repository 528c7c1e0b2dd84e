namespace Welrano.Client.Evs
{
    /// <summary>
    /// Timer event.
    /// </summary>
    public interface IEvsTimerPortEvent : IEvsPortEvent
    {
        /// <summary>
        /// Returns the amount of time that has elapsed before the port has been dispatched to the user.
        /// </summary>
        int getElapsedTime();
    }
}
