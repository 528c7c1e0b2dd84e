using System;
using System.IO;
using Welrano.Client.Util;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// Abstract base class for encrypting and decrypting blocks of data
    /// using the DES encryption algorithm. This is used to create password
    /// lists where the passwords are encrypted with the broker's admin
    /// password. <br/>
    /// The class performes the encryption of the data, padding the necessary
    /// bytes to make a full block. The length of the clear data is written
    /// first as we need to know where the padded bytes start to decrypt properly.<br/>
    /// To properly use this is class, implement the protected method getSalt
    /// that returns an array of bytes of the use of with the message digest
    /// to get the 8 byte key for encryption.
    /// </summary>
    public abstract class DESString
    {
        /// <summary>
        /// length of a DES block in bytes
        /// </summary>
        public static readonly int DES_BLOCK_LENGTH = 8;

        /// <summary>
        /// length of a DES key in bytes
        /// </summary>
        public static readonly int DES_KEY_LENGTH = 8;

        /// <summary>
        /// default constructor
        /// </summary>
        protected DESString()
        {
        } // end constructor

        /// <summary>
        /// returns the bytes from which the encryption key is derived
        /// </summary>
        /// 
        /// <returns>the salt bytes</returns>
        protected internal abstract byte[] getSalt();

        /// <summary>
        /// computes the number of padding bytes needed to fill the last block
        /// </summary>
        /// 
        /// <param name="dataSize">size of the data in bytes</param>
        /// 
        /// <returns>number of padding bytes</returns>
        public static int computePad(int dataSize)
        {
            int pad = 0;
            int remainder = dataSize % DES_BLOCK_LENGTH;
            if (remainder > 0)
            {
                pad = DES_BLOCK_LENGTH - remainder;
            }
            return pad;
        } // end method

        /// <summary>
        /// encrypts a phrase and returns it base64 encoded, preceded by
        /// the length of the clear phrase
        /// </summary>
        /// 
        /// <param name="clear_text_phrase">phrase to be encrypted</param>
        /// 
        /// <returns>the encoded phrase</returns>
        protected internal string DESEncrypt(string clear_text_phrase)
        {
            int length = clear_text_phrase.Length;
            int pad = computePad(length);
            byte[] clearBytes = new byte[length + pad];
            Array.Copy(UtilSupport.ToByteArray(clear_text_phrase), 0, clearBytes, 0, length);

            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write(length);

            // the key is taken from the digest of the salt
            byte[] key = new byte[DES_KEY_LENGTH];
            MessageDigestFactory digestFactory = MessageDigestFactory.getMessageDigestFactory();
            IMessageDigest messageDigest = digestFactory.createMessageDigest("SHA");
            Array.Copy(messageDigest.digest(getSalt()), 6, key, 0, DES_KEY_LENGTH);

            Cipher cipher = Cipher.getInstance("DES");
            // the blocks are padded here, not by the cipher
            cipher.setPaddingMode(System.Security.Cryptography.PaddingMode.None);
            cipher.init(Cipher.ENCRYPT_MODE, key);
            byte[] encrypted = new byte[clearBytes.Length];
            cipher.doFinal(clearBytes, 0, clearBytes.Length, encrypted, 0);
            writer.Write(encrypted);

            // wipe the sensitive data
            for (int i = 0; i < clearBytes.Length; i++)
            {
                clearBytes[i] = 0;
            }
            for (int i = 0; i < encrypted.Length; i++)
            {
                encrypted[i] = 0;
            }
            for (int i = 0; i < key.Length; i++)
            {
                key[i] = 0;
            }
            return Convert.ToBase64String(stream.ToArray());
        } // end method

        /// <summary>
        /// decrypts a phrase that was encrypted with DESEncrypt
        /// </summary>
        /// 
        /// <param name="encoded_phrase">the encoded phrase</param>
        /// 
        /// <returns>the clear phrase</returns>
        protected internal string DESDecrypt(string encoded_phrase)
        {
            byte[] data = Convert.FromBase64String(encoded_phrase);
            MemoryStream stream = new MemoryStream(data);
            BinaryReader reader = new BinaryReader(stream);
            int length = reader.ReadInt32();
            if (length < 0)
            {
                throw new IOException("Unable to decrypt data.  Verify that the data is encrypted.");
            }

            int pad = computePad(length);
            byte[] encrypted = new byte[length + pad];
            UtilSupport.ReadInput(reader.BaseStream, encrypted, 0, encrypted.Length);

            // the key is taken from the digest of the salt
            byte[] key = new byte[DES_KEY_LENGTH];
            MessageDigestFactory digestFactory = MessageDigestFactory.getMessageDigestFactory();
            IMessageDigest messageDigest = digestFactory.createMessageDigest("SHA");
            Array.Copy(messageDigest.digest(getSalt()), 6, key, 0, DES_KEY_LENGTH);

            Cipher cipher = Cipher.getInstance("DES");
            // the blocks are padded here, not by the cipher
            cipher.setPaddingMode(System.Security.Cryptography.PaddingMode.None);
            cipher.init(Cipher.DECRYPT_MODE, key);
            data = new byte[encrypted.Length];
            cipher.doFinal(encrypted, 0, encrypted.Length, data, 0);
            messageDigest.update(data);
            messageDigest.digest();

            byte[] clearBytes = new byte[length];
            Array.Copy(data, 0, clearBytes, 0, length);
            data = null;
            return new string(UtilSupport.ToCharArray(clearBytes));
        } // end method
    } // end class
} // end namespace
