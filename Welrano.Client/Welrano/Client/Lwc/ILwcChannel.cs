namespace Welrano.Client.Lwc
{
    using Welrano.Client.Mgram;

    /// <summary>
    /// LWC connection channel.
    /// </summary>
    public interface ILwcChannel
    {
        /// <summary>
        /// Set a callback handler to receive all mgrams on this channel.
        /// </summary>
        /// <param name="handler"> Callback mgram handler.</param>
        void  setMgramHandler(ILwcMgramHandler handler);
    
        /// <summary>
        /// Retrieve channel id.
        /// </summary>
        /// <returns> Channel id for this channel. </returns>
        int getId();

        /// <summary>
        /// Write (i.e. send) a mgram to the kernel.
        /// </summary>
        /// <param name="mgram"> An instance of an MGram. </param>
        /// <exception cref="ELwcChannelClosedException"> Thrown if attempting to write on a closed channel. </exception>
        /// <exception cref="ELwcException"> Lwc exception upon I/O error. </exception>
        void write(IMgram mgram);
    }
}
