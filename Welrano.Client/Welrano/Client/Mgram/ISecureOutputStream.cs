/*
 * Wraps an output Stream with an IMessageProtection and a byte buffer supplied through
 * initSecureOutputStream. The key is chosen with setMessageKey or useSessionKey, and doFinal
 * completes the output. The IMgram network write methods take one of these alongside the plain
 * Stream.
 */
using System.IO;
using Welrano.Client.Security.Cs;

namespace Welrano.Client.Mgram
{
    public interface ISecureOutputStream
    {
	    IMessageProtection getMessageProtection();

        /// <summary>
        /// <summary>Get the outputstream for this class</summary>
        /// <returns>stream</returns>
        /// </summary>
        Stream getOutputStream();

        void setMessageKey(byte[] val);

        void doFinal();

        void initSecureOutputStream(Stream outputstream, IMessageProtection mp, byte[] buffer);
        void useSessionKey();
    }
}
