using System.IO;
using Welrano.Client.Security.Cs;

namespace Welrano.Client.Mgram
{
    public interface ISecureInputStream
    {
        
        void bytesExpected(int count);

        
        /// <summary>
        /// <summary>Returns</summary>
        /// <returns>the input stream contained by this secure input stream.</returns>
        /// </summary>
        Stream getInputStream();

        /// <summary>
        /// Supplies the underlying stream, the message protection and a working buffer in one call.
        /// The key is chosen separately through setMessageKey or useSessionKey.
        /// </summary>
        void initSecureInputStream(Stream is_strm, IMessageProtection mp, byte[] buffer);

        void setMessageKey(byte[] key);

        void useSessionKey();
    }
}
