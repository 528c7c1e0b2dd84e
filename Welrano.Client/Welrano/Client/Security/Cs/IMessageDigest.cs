namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// Per the digest comments below, each digest call resets the buffer, so one run of updates
    /// yields one result. To digest two messages, update and digest each in turn.
    /// </summary>
    public interface IMessageDigest
    {
        /// <summary>Adds a byte array to the message to be digested.</summary>
        void update(byte[] data);

        /// <summary>Updates the message digest with the specified string</summary>
        void update(string data);

        /// <summary>
        /// Adds len bytes of the given byte array to the message to be digested,
        /// starting at position off.
        /// </summary>
        void update(byte[] inbuf, int inoffset, int inlen);

        /// <summary>
        /// Returns the byte array result of the digest operation, after input has been 
        /// added in the buffer by calling the update method.<p>
        /// As a side effect, the internal state of this cipher will have been resetted.</summary>
        byte[] digest();

        /// <summary>
        /// Similar to digest(). The input is appended to the previous input and
        /// the result of the digest operation is returned. As a side effect, the
        /// buffer is reset.
        ///</summary>
        byte[] digest(byte[] inbuf);

        /// <summary>
        /// Similar to digest(). The input is appended to the previous input and
        /// the result of the digest operation is returned. As a side effect, the
        /// buffer is reset.
        ///</summary>
        byte[] digest(string data);

        /// <summary>
        /// Keep outoffset plus outlen within outbuf's length.
        /// </summary>
        int digest(byte[] outbuf, int outoffset, int outlen);

    }
}
