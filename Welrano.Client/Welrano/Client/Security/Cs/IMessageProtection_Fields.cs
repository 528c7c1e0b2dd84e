namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// Mode constants for message protection: encryption or decryption.
    /// </summary>
    public struct IMessageProtection_Fields
    {
        /// <summary>
        /// These are static readonly, not const, so other assemblies read the values at run time.
        /// </summary>
        public static readonly int ENCRYPT_MODE = 1;
        public static readonly int DECRYPT_MODE = 2;
    }
}
