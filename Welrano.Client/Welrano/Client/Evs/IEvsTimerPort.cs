namespace Welrano.Client.Evs
{
    using System;

    /// <summary>
    /// Evs timer port.
    /// </summary>
    public interface IEvsTimerPort : IEvsPort
    {
        /// <summary>
        /// Start a timer.
        /// </summary>
        /// <param name="dispatcher"> Dispatcher object. </param>
        /// <param name="priority"> Priority of timer, normally expressed as EvsPortEvent.NormalPriority.</param>
        /// <param name="interval"> Checking time-interval. </param>
        /// <param name="handler"> Callback handler object which is called when timer event occurs. </param>
        /// <param name="data"> User data that is passed to callback handler. </param>
        /// <exception cref="EvsException">
        /// If unsuccessful.
        /// </exception>
        void start(
            IEvsDispatcher dispatcher,
            byte           priority,
            int            interval,
            IEvsPortEventHandler  handler,
            Object         data
        );

        /// <summary>
        /// Reset the timer.
        /// </summary>
        /// <remarks>
        /// Last dispatch time is only relevant to processing time of the timer callback.
        /// If the callback takes W time-units to process and the timer interval is X, then
        /// the timer expires X-W time-units after the callback has completed.
        /// If unknown, pass in zero, in which case the new timeout will be W time-units after the
        /// current time.
        /// </remarks>
        /// <param name="lastDispatchTime"> Timestamp of invocation of callback event handler. </param>
        /// <exception cref="EvsException">
        /// If reset is unsuccessful.
        /// </exception>
        void reset(
            long lastDispatchTime 
        );

        /// <summary>
        /// Cancel a timer.
        /// </summary>
        /// <exception cref="EvsException">
        /// If stop is unsuccessful.
        /// </exception>
        void stop();
    }
}
