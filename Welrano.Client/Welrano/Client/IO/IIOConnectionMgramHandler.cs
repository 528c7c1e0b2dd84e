namespace Welrano.Client.IO
{
    using System;
    using Welrano.Client.Mgram;

    /// <summary>
    /// Mgram data handler.
    /// </summary>
    public interface IIOConnectionMgramHandler
    {
        /// <summary>
        /// IIOConnection->read(EvsDispatcher) will cause the dispatcher to call this function when 
        /// an Mgram is available for reading.
        /// </summary>
        /// <remarks>
        /// Note that status and mgram will be null for pings and flush completions. We may need to
        /// modify the interface to send pings to the application. At present we do not.
        /// </remarks>
        /// <param name="status"> Object indicating whether or not any i/o error occurred. If writing on a channel and connection dies, this value will be non-null. In that case, ignore the reference 'mgram'.</param>
        /// <param name="mgram"> Instance of an Mgram. If status is a reference, then mgram will be null, so ensure that you check it! </param>
        void handleMgram(EIOIOException status, IMgram mgram);
    }
}
