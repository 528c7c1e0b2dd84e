namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// A data structure to hold encryption information used in
    /// the CryptoInfoLinkedList class. similar to CipherSuiteInfo
    /// </summary>
    public sealed class CryptoInfo
    {
        /// <summary>
        /// buffer that contains the encrypted and decrypted message
        /// </summary>
        private byte[] m_messageBuffer = null;

        /// <summary>
        /// beginning index of the encrypted or decrypted message
        /// </summary>
        private int m_messageOffset = 0;

        /// <summary>
        /// length of the message that has been encrypted
        /// </summary>
        private int m_messageLength = 0;

        /// <summary>
        /// the length of encrypted message
        /// </summary>
        private int m_encryptionLength = 0;

        /// <summary>
        /// number of bytes of padding
        /// </summary>
        private int m_pad = -1;

        /// <summary>
        /// whether the encryption is at the end or not
        /// </summary>
        private bool m_encryptEnd;

        /// <summary>
        /// create a new object
        /// </summary>
        /// 
        /// <param name="messageBuffer">buffer that contains the message to be encrypted or decrypted</param>
        /// <param name="messageOffset">beginning offset of the message to be encrypted or decrypted</param>
        /// <param name="messageLength">length of the message to be encrypted or decrypted</param>
        public CryptoInfo(
                    byte[] messageBuffer,
                    int messageOffset,
                    int messageLength)
        {
            // The caller's array reference is stored, not a copy, so later writes to the buffer
            // are seen by both sides.
            m_messageBuffer = messageBuffer;
            m_messageOffset = messageOffset;
            m_messageLength = messageLength;
        } // end constructor

        /// <summary>
        /// retrieve the message buffer
        /// </summary>
        /// 
        /// <returns>message buffer</returns>
        public byte[] getBuffer()
        {
            return m_messageBuffer;
        } // end method

        /// <summary>
        /// set the message buffer
        /// </summary>
        /// 
        /// <param name="messageBuffer">buffer that contains the message to be encrypted or decrypted</param>
        /// <param name="messageOffset">beginning offset of the message to be encrypted or decrypted</param>
        /// <param name="messageLength">length of the message to be encrypted or decrypted</param>
        public void setBuffer(byte[] messageBuffer, int messageOffset, int messageLength)
        {
            // Buffer, offset and length are replaced together. Pad, encryption length and the end
            // flag are left unchanged.
            m_messageBuffer = messageBuffer;
            m_messageOffset = messageOffset;
            m_messageLength = messageLength;
        } // end method

        /// <summary>
        /// get the offset where the message begins
        /// </summary>
        /// 
        /// <returns>the beginning offset</returns>
        public int getOffset()
        {
            return m_messageOffset;
        } // end method

        /// <summary>
        /// set the offset where the message begins
        /// </summary>
        /// 
        /// <param name="val">offset</param>
        public void setOffset(int val)
        {
            // Changing the offset alone does not adjust the length. Nothing here checks offset or
            // length against the buffer size.
            m_messageOffset = val;
        } // end method

        /// <summary>
        /// get the message length
        /// </summary>
        /// 
        /// <returns>length of the message</returns>
        public int getMessageLength()
        {
            return m_messageLength;
        } // end method

        /// <summary>
        /// set the message length
        /// </summary>
        /// 
        /// <param name="val">length of the message</param>
        public void setMessageLength(int val)
        {
            m_messageLength = val;
        } // end method

        /// <summary>
        /// get the number of padding bytes
        /// </summary>
        /// 
        /// <returns>number of padding bytes</returns>
        public int getPad()
        {
            // This stays -1 until setPad is called, so an unset pad reads as -1 rather than 0.
            return m_pad;
        } // end method

        /// <summary>
        /// set the number of padding bytes
        /// </summary>
        /// 
        /// <param name="val">number of padding bytes</param>
        public void setPad(int val)
        {
            m_pad = val;
        } // end method

        /// <summary>
        /// get the encryption end boolean
        /// </summary>
        /// 
        /// <returns>encryption end boolean</returns>
        public bool getEncryptEnd()
        {
            // This is false until setEncryptEnd is called.
            return m_encryptEnd;
        } // end method

        /// <summary>
        /// set the encryption end boolean
        /// </summary>
        /// 
        /// <param name="val">encryptEnd boolean</param>
        public void setEncryptEnd(bool val)
        {
            m_encryptEnd = val;
        } // end method

        /// <summary>
        /// get the encryption length
        /// </summary>
        /// 
        /// <returns>encryption length</returns>
        public int getEncryptionLength()
        {
            // This is 0 until set. It is stored separately and is not derived from the message
            // length here.
            return m_encryptionLength;
        } // end method

        /// <summary>
        /// set the encryption length
        /// </summary>
        /// 
        /// <param name="val">encryption length</param>
        public void setEncryptionLength(int val)
        {
            m_encryptionLength = val;
        } // end method
    } // end class
} // end namespace
