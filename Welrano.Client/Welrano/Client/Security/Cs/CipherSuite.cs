using System;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// This is a container encapsulates three components, namely, a cipher algorithm,
    /// a message digest, and a <see cref="Welrano.Client.Security.Cs.MessageAuthenticationCode"/>.
    /// Each <see cref="Welrano.Client.Security.Cs.MessageAuthenticationCode"/>
    /// must create its <see cref="Welrano.Client.Security.Cs.MessageAuthenticationCodeKeyGenerator"/>
    /// and authentication algorithm(i.e. <see cref="Welrano.Client.Security.Cs.MessageAuthenticationCode"/>)
    /// from an instance of <see cref="Welrano.Client.Security.Cs.CipherSuite"/> to be
    /// used for digest and encryption operations.
    /// </summary>
    public class CipherSuite
    {

        /// <summary>
        /// default cipher index
        /// </summary>
        public static int DEFAULT_CIPHER_INDEX = 0;

        /// <summary>
        /// default digest index
        /// </summary>
        public static int DEFAULT_DIGEST_INDEX = 0;

        /// <summary>
        /// invalid secret key length
        /// </summary>
        public static int INVALID_SECRET_KEY_LENGTH = 0;

        /// <summary>
        /// invalid block size
        /// </summary>
        public static int INVALID_BLOCK_SIZE = 0;

        /// <summary>
        /// invalid hash length
        /// </summary>
        public static int INVALID_HASH_LENGTH = 0;

        /// <summary>
        /// block size
        /// </summary>
        private static int m_blockSize = INVALID_BLOCK_SIZE;

        /// <summary>
        /// cipher provider name
        /// </summary>
        public string m_cipherProviderName = null;

        /// <summary>
        /// cipher provider version
        /// </summary>
        public string m_cipherProviderVersion = null;

        /// <summary>
        /// cipher transformation
        /// </summary>
        public string m_cipherTransformation = null;

        /// <summary>
        /// cipher algorithm
        /// </summary>
        public string m_cipherAlgorithm = null;

        /// <summary>
        /// is cipher mode ecb
        /// </summary>
        private bool m_isCipherModeECB = true;

        /// <summary>
        /// secret key length
        /// </summary>
        private int m_secretKeyLength = INVALID_SECRET_KEY_LENGTH;

        /// <summary>
        /// message digest provider name
        /// </summary>
        public string m_digestProviderName = null;

        /// <summary>
        /// message digest provider version
        /// </summary>
        public string m_digestProviderVersion = null;

        /// <summary>
        /// digest algorithm
        /// </summary>
        public string m_digestAlgorithm = null;

        /// <summary>
        /// hash length
        /// </summary>
        private int m_hashLength = INVALID_HASH_LENGTH;

        /// <summary>
        /// cipher factory
        /// </summary>
        private CipherFactory m_cipherFactory = null;

        /// <summary>
        /// message digest factory
        /// </summary>
        private MessageDigestFactory m_messageDigestFactory = null;

        /// <summary>
        /// whether the key size is supplied or not
        /// </summary>
        public bool m_isKeySizeSupplied;

        /// <summary>
        /// creates a cipher suite
        /// </summary>
        /// <param name="cipherProviderName">name of the cryptography service provider
        /// used for encryption</param>
        /// <param name="cipherProviderVersion">version of the cryptography service provider
        /// used for encryption</param>
        /// <param name="cipherTransformation">transformation of the cryptography service provider
        /// used for encryption</param>
        /// <param name="keyLength">key length used for encryption</param>
        /// <param name="digestProviderName">name of the cryptography service provider
        /// used for message digest</param>
        /// <param name="digestProviderVersion">version of the cryptography service provider
        /// message digest</param>
        /// <param name="digest">digest algorithm of the cryptography service provider
        /// used for message digest</param>
        /// <param name="hashLength">hash length of cryptography service provider used
        /// for message digest</param>
        public CipherSuite(
            string cipherProviderName,
            string cipherProviderVersion,
            string cipherTransformation,
            int keyLength,
            string digestProviderName,
            string digestProviderVersion,
            string digest,
            int hashLength)
        {
            /* ASSIGNMENTS */
            // encryption
            m_cipherProviderName = cipherProviderName;
            m_cipherProviderVersion = cipherProviderVersion;
            m_cipherTransformation = cipherTransformation;
            // The algorithm name is the full transformation string, so getCipherAlgorithm and
            // getCipherTransformation return the same value.
            m_cipherAlgorithm = m_cipherTransformation;
            // The key length is stored as given; the constructor does not check it against
            // INVALID_SECRET_KEY_LENGTH or against the cipher.
            m_secretKeyLength = keyLength;

            // digest
            m_digestProviderName = digestProviderName;
            m_digestProviderVersion = digestProviderVersion;
            m_digestAlgorithm = digest;
            // The hash length is stored as given and is not checked against the digest algorithm.
            m_hashLength = hashLength;

            // cipher factory
            m_cipherFactory = CipherFactory.getCipherFactory();

            // message digest factory
            m_messageDigestFactory = MessageDigestFactory.getMessageDigestFactory();

            // A cipher is created only to read its block size and is then dropped. If createCipher
            // throws, construction fails; if it returns null, the next line throws
            // NullReferenceException.
            ICipher cipher = m_cipherFactory.createCipher(cipherTransformation);
            // m_blockSize is static, so each new suite replaces the block size that getBlockSize
            // reports for every existing suite.
            m_blockSize = cipher.getBlocksize();
            cipher = null;
        } // end constructor

        /// <summary>
        /// creates a new cipher object
        /// </summary>
        /// 
        /// <param name="transformation">transformation is a string that describes the operation
        /// (or set of operations) to be performed and the key algorithm with which the key is
        /// to be used.</param>
        /// 
        /// <returns>an instance of cipher</returns>
        public ICipher createNewCipher(string transformation)
        {
            // Each call returns a new cipher from the shared factory, and the transformation
            // passed here may differ from the one the suite was built with.
            ICipher cipher = m_cipherFactory.createCipher(transformation);

            // This is a case-insensitive match on the suite's provider name, not on the
            // transformation. A null provider name compares as less than any string, so it throws
            // nothing and the cipher keeps the factory's modes.
            if (String.Compare(
                    m_cipherProviderName,
                    DefaultCipherSuiteProperties.PROVIDER,
                    true) == 0)
            {
                // With ECB and no padding, callers must supply whole blocks themselves, which is 8
                // bytes for the default DES suite.
                cipher.setCipherMode(System.Security.Cryptography.CipherMode.ECB);
                cipher.setPaddingMode(System.Security.Cryptography.PaddingMode.None);
            }
            return cipher;
        } // end method

        /// <summary>
        /// creates a new message digest object
        /// </summary>
        /// 
        /// <param name="digest">digest is the name of the digest to use.</param>
        /// 
        /// <returns>an instance of message digest</returns>
        public IMessageDigest createNewMessageDigest(string digest)
        {
            // Nothing is cached: every call creates a new digest object.
            return m_messageDigestFactory.createMessageDigest(digest);
        } // end method

        /// <summary>
        ///  returns an instance of the message authentication code which encapsulates
        ///  the functionality of cipher suite, message digest and message authentication
        ///  code generator
        /// </summary>
        /// 
        /// <returns>an instance of the message authentication code</returns>
        public IMessageProtection createNewMessageProtection()
        {
            // The protection object receives this suite and builds its cipher and digest from it.
            return new MessageProtection(this);
        } // end method

        /// <summary>
        /// get cipher suite information
        /// </summary>
        /// 
        /// <returns>cipher suite information</returns>
        public CipherSuiteInfo getCipherSuiteInfo()
        {
            return null;
        }// end method

        /// <summary>
        /// indicate whether the cipher mode is ECB or not
        /// </summary>
        /// 
        /// <returns>
        /// true if the cipher mode is ECB (blockmode is used) or
        /// false if the stream mode is used
        /// </returns>
        public bool isCipherModeECB()
        {
            // Nothing in this class assigns the field after its initializer, so this returns true.
            return m_isCipherModeECB;
        } // end method

        /// <summary>
        /// get cipher transformation
        /// </summary>
        /// 
        /// <returns>cipher transformation</returns>
        public string getCipherTransformation()
        {
            return m_cipherTransformation;
        } // end method

        /// <summary>
        /// get cipher algorithm
        /// </summary>
        /// 
        /// <returns>cipher algorithm</returns>
        public string getCipherAlgorithm()
        {
            return m_cipherAlgorithm;
        } // end method

        /// <summary>
        /// get digest algorithm
        /// </summary>
        /// 
        /// <returns>digest algorithm</returns>
        public string getDigestAlgorithm()
        {
            return m_digestAlgorithm;
        } // end method

        /// <summary>
        /// get the length of the secret key
        /// </summary>
        /// 
        /// <returns>length of the secret key</returns>
        public int getSecretKeyLength()
        {
            return m_secretKeyLength;
        } // end method

        /// <summary>
        /// get the block size of the message in bytes
        /// </summary>
        /// 
        /// <returns>the block size of the message in bytes</returns>
        public int getBlockSize()
        {
            // The value comes from the most recently constructed suite because the field is
            // static; it is 0 (INVALID_BLOCK_SIZE) before any suite is built.
            return m_blockSize;
        } // end method

        /// <summary>
        /// get the hash length
        /// </summary>
        /// 
        /// <returns>the hash length</returns>
        public int getHashLength()
        {
            return m_hashLength;
        } // end method

    } // end class

} // end namespace
