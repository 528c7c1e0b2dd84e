namespace Welrano.Client.Evs
{
    /// <summary>
    /// All Evs ports should implement this base interface.
    /// </summary>
    public interface IEvsPort
    {
        /// <summary>
        /// Returns true if port is hot, false if port is cold.
        /// </summary>
        bool isHot();

        /// <summary>
        /// Returns true if port has thread, false if threadless.
        /// </summary>
        bool isThreaded();

        /// <summary>
        /// Returns the type of the port in question.
        /// </summary>
        int getType();
    }
}
