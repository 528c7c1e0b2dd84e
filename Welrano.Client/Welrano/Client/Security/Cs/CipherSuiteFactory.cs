using System;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// A factory class for creating the cipher suite objects.
    /// (This class follows a singleton design pattern.)
    /// </summary>
    public class CipherSuiteFactory
    {
        /// <summary>
        /// looks for an installed implementation of the cipher suite whose specification
        /// is identified by the parameters supplied in this method. only the default
        /// suite is installed: if all the parameters match it, the default implementation
        /// is returned. otherwise, null is returned.
        /// <note>the default values are
        /// cipherProviderName	= "WelranoSoftware",
        /// cipherProviderVersion = "1.0",
        /// cipherTransformation = "DES",
        /// keySize = 8,
        /// digestProviderName = "WelranoSoftware",
        /// digestProviderVersion = "1.0",
        /// digest = "MD5",
        /// hashLength = 16
        /// </note>
        /// </summary>
        /// 
        /// <param name="cipherProviderName">the cryptography service provider
        /// name that is used for encrypting the messages</param>
        /// <param name="cipherProviderVersion">the cryptography service provider
        /// version that is used for encrypting the messages</param>
        /// <param name="transformation">transformation is described as follows by Sun.
        /// 5A transformation is a string that describes the operation (or set of operations)
        /// to be performed and the algorithm with which the key is to be used.. it has
        /// three components separated by '/' chars: algorithm/mode/padding.
        /// if no mode or padding (including the separators) is provided,
        /// a particular provider's default is used.
        /// if a mode or padding is provided, it must, of course, be supported
        /// by the particular provider. 5a
        /// hence, it looks like algorithm[/mode[/padding]].
        /// </param>
        /// <param name="keySize">key size used for encrypting the messages</param>
        /// <param name="digestProviderName">the cryptography service provider
        /// name that is used for message digest operations</param>
        /// <param name="digestProviderVersion">the cryptography service provider
        /// version that is used for message digest operations</param>
        /// <param name="digest">the cryptography service provider
        /// digest algorithm used for message digest operations.</param>
        /// 
        /// <returns>an instance of CipherSuite</returns>
        public static CipherSuite createCipherSuite(
                string cipherProviderName,
                string cipherProviderVersion,
                string transformation,
                int keySize,
                string digestProviderName,
                string digestProviderVersion,
                string digest)
        {
            // verifies whether there is a suite installed for the
            // selected values
            CipherSuite cipherSuite = null;
            // All six strings must be non-null and match the defaults, ignoring case. keySize is
            // not compared, so any key size is accepted. The explicit null checks make a null
            // argument end in a null return instead of reaching the constructor. On a match, the
            // suite is built from the default constants, not from the arguments, so it has key
            // length 8, hash length 16 and the canonical casing whatever the caller passed. For
            // example, ("welranosoftware", "1.0", "des", 16, "WELRANOSOFTWARE", "1.0", "md5")
            // matches and yields a suite whose getSecretKeyLength returns 8. Any mismatch, such as
            // version "1.1" or digest "SHA", returns null. Callers must check for null before
            // using the result.
            if ((cipherProviderName != null)
                && (String.Compare(
                    cipherProviderName,
                    DefaultCipherSuiteProperties.PROVIDER,
                    true) == 0)
                && (cipherProviderVersion != null)
                && (String.Compare(
                    cipherProviderVersion,
                    DefaultCipherSuiteProperties.VERSION,
                    true) == 0)
                && (transformation != null)
                && (String.Compare(
                    transformation,
                    DefaultCipherSuiteProperties.TRANSFORMATION,
                    true) == 0)
                && (digestProviderName != null)
                && (String.Compare(
                    digestProviderName,
                    DefaultCipherSuiteProperties.PROVIDER,
                    true) == 0)
                && (digestProviderVersion != null)
                && (String.Compare(
                    digestProviderVersion,
                    DefaultCipherSuiteProperties.VERSION,
                    true) == 0)
                && (digest != null)
                && (String.Compare(
                    digest,
                    DefaultCipherSuiteProperties.DIGEST,
                    true) == 0))
            {
                // build the default cipher suite
                cipherSuite =
                    new CipherSuite(
                    DefaultCipherSuiteProperties.PROVIDER,
                    DefaultCipherSuiteProperties.VERSION,
                    DefaultCipherSuiteProperties.TRANSFORMATION,
                    DefaultCipherSuiteProperties.KEY_SIZE,
                    DefaultCipherSuiteProperties.PROVIDER,
                    DefaultCipherSuiteProperties.VERSION,
                    DefaultCipherSuiteProperties.DIGEST,
                    DefaultCipherSuiteProperties.DIGEST_HASH_LENGTH);

                // so return it here
                return cipherSuite;
            } // end if
            else
            {
                // the API specifications clearly say that this method should
                // return null if there is no implementation of the suite does
                // not exist
                return null;
            } // end else
        } // end method
    } // end class
} // end namespace
