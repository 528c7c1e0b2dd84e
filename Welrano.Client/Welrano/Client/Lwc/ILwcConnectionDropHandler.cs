namespace Welrano.Client.Lwc
{
    using System;

    /// <summary>
    /// Connection drop handler.
    /// </summary>
    public interface ILwcConnectionDropHandler
    {
        /// <summary>
        /// Callback when connection is dropped.
        /// </summary>
        /// <param name="conn"> Handle to a LWC Connection. </param>
        /// <param name="e"> Optional derived ELwcException, explaining why the connection was destroyed. </param>
        void handleConnectionDrop(ILwcConnection conn, Exception e);
    }
}
