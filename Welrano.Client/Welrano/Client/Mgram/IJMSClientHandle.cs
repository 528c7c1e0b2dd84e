namespace Welrano.Client.Mgram
{
    public interface IJMSClientHandle
    {
        bool getJMSAsynchronous();

        /// <summary>
        /// unused on client - by the broker
        /// </summary>
        void setJMSAsynchronous(bool val);

        /// <summary>
        /// Per-message encryption is a flag separate from the asynchronous setting.
        /// </summary>
        bool isPerMsgEncrypted();

        void setPerMsgEncrypted(bool val);
    }
}
