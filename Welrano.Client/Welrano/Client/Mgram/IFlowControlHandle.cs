namespace Welrano.Client.Mgram
{
    /// <summary>
    /// Minimum priority is a C# byte, so stored values range from 0 to 255.
    /// </summary>
    public interface IFlowControlHandle
    {
        /// <summary>Get the message minPriority.</summary>
        /// 
        /// <returns>the message priority read from the static header.
        /// </returns>
        byte getMinPriority ();

        /// <summary> Set the message minPriority. </summary>
        void setMinPriority (byte priority);
    }
}
