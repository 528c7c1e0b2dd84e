namespace Welrano.Client.Evs
{
    using System;

    /// <summary>
    /// EVS deferred procedure call port.
    /// </summary>
    public interface IEvsDPCPort : IEvsPort
    {
        /// <summary>
        /// Post a DPC object for deferred processing.
        /// </summary>
        /// <param name="dispatcher">
        /// The dispatcher through which to post the DPC call.
        /// </param>
        /// <param name="priority">
        /// The priority at which the call needs to be processed.
        /// </param>
        /// <param name="handler">
        /// Callback handler which would eventually be called to deliver DPC to registered party.
        /// </param>
        /// <param name="data">
        /// Optional DPC data.
        /// </param>
        /// <exception cref="EvsException">
        /// Exception thrown upon error.
        /// </exception>
        void post(
            IEvsDispatcher dispatcher,
            byte priority,
            IEvsPortEventHandler handler,
            Object data);
    }
}
