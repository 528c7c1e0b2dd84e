/*
 * Gives access to an mgram's dynamic header: message key, digest, security byte, pad and length,
 * and writes the header to a stream with an IMessageProtection.
 */
namespace Welrano.Client.Mgram
{
    public interface IDynamicHeader
    {
        byte[] getMessageKey ();

        void setMessageKey (byte[] val);

        byte[] getDigest ();

        /// <summary>
        /// The digest setter is named setMessageDigest, while its getter is getDigest.
        /// </summary>
        void setMessageDigest (byte[] val);

        byte getSecurity ();

        /// <summary>
        /// The key and digest to write are passed in as arguments, apart from the values held by
        /// the setters.
        /// </summary>
        void writeToStream (System.IO.Stream os, Security.Cs.IMessageProtection mp, byte[] messageKey, byte[] digest);

        int getMessagePad ();

        int getMessageLength ();
    }
}
