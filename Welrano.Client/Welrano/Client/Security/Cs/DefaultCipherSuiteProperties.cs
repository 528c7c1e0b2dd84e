using System;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// hard wires the default cipher suite
    /// </summary>
    public sealed class DefaultCipherSuiteProperties
    {
        /// <summary>
        /// the provider
        /// </summary>
        public static String PROVIDER = "WelranoSoftware";

        /// <summary>
        /// the version
        /// </summary>
        public static String VERSION = "1.0";

        /// <summary>
        /// the transformation
        /// </summary>
        public static String TRANSFORMATION = "DES";

        /// <summary>
        /// the key size
        /// </summary>
        public static int KEY_SIZE = 8;

        /// <summary>
        /// the block size
        /// </summary>
        public static int BLOCK_SIZE = 8;

        /// <summary>
        /// the digest
        /// </summary>
        public static String DIGEST = "MD5";

        /// <summary>
        /// the hash length
        /// </summary>
        public static int DIGEST_HASH_LENGTH = 16;
    } // end class
} // end namespace
