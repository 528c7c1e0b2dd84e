/*
 * Bundles the crypto used to protect mgrams. It derives session and digest keys from a master
 * secret and encrypts or decrypts with an explicit key or the session key. It also makes digests
 * and makes or checks MACs. Byte-range overloads write into a caller buffer at an offset and
 * return an int; CryptoInfoLinkedList overloads work over a list of pieces. update, updateEx and
 * doFinal, optionally given a Cipher, handle data in chunks after init picks the operation and
 * session key.
 */
using Welrano.Client.Security.Cs;

namespace Welrano.Client.Security.Cs
{
    public interface IMessageProtection
    {
        int getSecretKeyLength();

        int getHashSize();

        /// <summary>
        /// The session key size is given in bits, while the digest key takes only the master
        /// secret.
        /// </summary>
        byte[] generateSessionKey(byte[] masterSecret, int bits);

        byte[] generateDigestKey(byte[] masterSecret);

        void init(int operation, byte[] sessionKey);

        int encrypt(byte[] key, byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset);

        byte[] encrypt(byte[] key, CryptoInfoLinkedList cryptoInfo);

        int encryptWithSessionKey(byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset);

        int decrypt(byte[] key, byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset);

        /// <summary>
        /// Unlike the CryptoInfoLinkedList encrypt overload, which returns a byte array, this
        /// decrypt overload returns nothing.
        /// </summary>
        void decrypt(byte[] key, CryptoInfoLinkedList cryptoInfo);

        int decryptWithSessionKey(byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset);

        /// <summary>
        /// Lets a caller size the output array before a buffer-writing encrypt or decrypt call.
        /// </summary>
        int getOutputSize(int inputSize);

        int digest(byte[] input, int inputOffset, int inputLen, byte[] output, int outputOffset, int outputLen);

        int mac(byte[] keyBuffer, int keyOffset, int keyLength, byte[] messageBuffer, int messageOffset, int messageLength, byte[] macBuffer, int macOffset, int macLength);

        int mac(byte[] keyBuffer, int keyOffset, int keyLength, CryptoInfoLinkedList cryptoInfo, byte[] macBuffer, int macOffset, int macLength);

        /// <summary>
        /// verifyMac takes the expected MAC in macBuffer and returns a bool, whereas mac writes a
        /// MAC into macBuffer and returns an int.
        /// </summary>
        bool verifyMac(byte[] keyBuffer, int keyOffset, int keyLength, byte[] messageBuffer, int messageOffset, int messageLength, byte[] macBuffer, int macOffset, int macLength);

        bool verifyMac(byte[] keyBuffer, int keyOffset, int keyLength, CryptoInfoLinkedList macStack, byte[] macBuffer, int macOffset, int macLength);

		byte[] update(byte[] input, int offset, int len);

        byte[] updateEx(byte[] input, int offset, int len);

		byte[] updateEx(Cipher cipher, byte[] input, int offset, int len);

        byte[] update(Cipher cipher, byte[] input, int offset, int len);

		byte[] doFinal(byte[] input, int offset, int len);

        byte[] doFinal(Cipher cipher, byte[] input, int offset, int len);

        byte[] doFinal();

        byte[] doFinal(Cipher cipher);

        CipherSuite getCipherSuite();

        bool needsPadding();
    }

    
}
