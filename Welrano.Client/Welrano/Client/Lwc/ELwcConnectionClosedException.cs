namespace Welrano.Client.Lwc
{
    /// <summary>
    /// Connection closed exception.
    /// </summary>
    public class ELwcConnectionClosedException : ELwcException
    {
        /// <summary>
        /// Initializes a new connection closed exception.
        /// </summary>
        /// <param name="whatFailed"> Method name for exception tracking. </param>
        public ELwcConnectionClosedException(string whatFailed) : base (whatFailed, "connection is closed")
        {
        }
    }
}
