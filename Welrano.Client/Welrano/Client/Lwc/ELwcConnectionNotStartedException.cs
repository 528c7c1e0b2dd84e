namespace Welrano.Client.Lwc
{
    /// <summary>
    /// Connection not started exception.
    /// </summary>
    public class ELwcConnectionNotStartedException : ELwcException
    {
        /// <summary>
        /// Initializes a new connection not started exception.
        /// </summary>
        /// <param name="whatFailed"> Method name for exception tracking </param>
        public ELwcConnectionNotStartedException(string whatFailed) : base (whatFailed, "connection has not been started")
        {
        }
    }
}
