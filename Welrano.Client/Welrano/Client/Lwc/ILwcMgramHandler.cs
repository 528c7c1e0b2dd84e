namespace Welrano.Client.Lwc
{
    using Welrano.Client;
    using Welrano.Client.Mgram;

    /// <summary>
    /// Callback mgram handler for LWC.
    /// </summary>
    public interface ILwcMgramHandler
    {
        /// <summary>
        /// Callback mgram handler.
        /// </summary>
        /// <param name="mgram"> A Mgram read from the wire. </param>
        /// <param name="channelId"> Channel from which the mgram was read. </param>
        void handleMgram(IMgram mgram, long channelId);
    }
}
