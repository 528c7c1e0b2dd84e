namespace Welrano.Client.IO
{
    using Welrano.Client.IO;

    /// <summary>
    /// Flush data completion handler.
    /// </summary>
    public interface IIOConnectionFlushCompletionHandler
    {
        /// <summary>
        /// Completion handler for IIO flush.
        /// </summary>
        /// <param name="context"> Flush request context. </param>
        void handleCompletion(AsyncFlushContext context);
    }
}
