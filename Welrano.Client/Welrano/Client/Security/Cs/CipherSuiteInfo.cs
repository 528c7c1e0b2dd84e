using System;
using System.Collections;
using System.Text;
using Welrano.Client.Util;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// Welrano(TM) helps to abstract the details of the cryptography
    /// service provider used for encryption and message
    /// digests through the use of the class CipherSuite.
    /// However, the class CipherSuiteInfo provides a way to
    /// configure the available cipher suites (i.e. cipher + digest
    /// algorithm).
    /// Note that in Welrano(TM), a set of cipher suites is used so as
    /// to accommodate broad range of versions ranging from WelranoMQ
    /// to ESB containers (FTP, BRIDGE).
    /// This functionality of sharing the cipher suites between
    /// the clients and the server is a new addition to the Security API.
    /// Hence the interoperability with ESB containers and JMS clients
    /// does not exist with the versions prior to WelranoMQ Version 6.0x.
    /// (This class follows a singleton design pattern.)
    /// </summary>
    public class CipherSuiteInfo
    {
        /// <summary>
        /// the version of the CipherSuiteInfo object.
        /// a HEX value is suitable.
        /// 0-255 as HEX: 0x00 - 0xFF
        /// </summary>
        private const short CURRENT_VERSION = 0;

        private const string PROVIDER_HEADER = " $P$ ";

        private const string VERSION_HEADER = " $V$ ";

        private const string CIPHER_HEADER = " $C$ ";

        private const string DIGEST_HEADER = " $D$ ";

        /// <summary>
        /// -1 serves as the starting value of the match counters, so the first entry gets index 0,
        /// and also as the not-found result of IndexOf in writeBytesWithoutKeySize.
        /// </summary>
        private const int LAST_INDEX = -1;

        /// <summary>
        /// external -> stores all the providers in a valid priority list in a descending manner.
        /// the first provider is more important than the second and so on.
        /// key - String of the provider (none)
        /// value - a String object containing the name of the provider.
        /// </summary>
        private ArrayList m_providerPriorityList;


        /// <summary>
        /// external -> stores all the versions of a provider
        /// key - String of the provider ex: new String("Welrano")
        /// value - an ArrayList of versions supported by it.
        /// </summary>
        private Hashtable m_providerVersionTable;

        /// <summary>
        /// external -> stores all the ciphers of a provider
        /// key - String ex: WelranoSoftware1.0 for Welrano provider and version 1.0
        /// value - an ArrayList of ciphers of the above key
        /// </summary>
        private Hashtable m_providerCipherTable;

        /// <summary>
        /// external -> stores all the message digests of a provider
        /// key - String ex: WelranoSoftware1.0 for Welrano provider and version 1.0
        /// value - an ArrayList of message digests of the above key
        /// </summary>
        private Hashtable m_providerDigestTable;

        /// <summary>
        /// returns the set of provider names
        /// </summary>
        /// 
        /// <returns>
        /// returns an array list of providers
        /// </returns>
        public virtual ArrayList getProviders()
        {
            // Returns the internal list itself, not a copy, so changes made through it alter the
            // priority order used by the lookups and writers.
            return m_providerPriorityList;
        } // end method

        /// <summary>
        /// default constructor
        /// </summary>
        public CipherSuiteInfo()
        {
            m_providerPriorityList = new ArrayList();
            m_providerVersionTable = new Hashtable();
            m_providerCipherTable = new Hashtable();
            m_providerDigestTable = new Hashtable();
        } // end constructor

        /// <summary>
        /// adds the cryptography service provider that provides cipher and message
        /// digest services along with its version.
        /// the call to this should be followed by calls to setCipherInfo
        /// and/or setMessageDigestInfo
        /// which set the ciphers and message digests respectively.
        /// to call this more than once for the same provider version pair won't
        /// have any effect.
        /// but the order of the calls to this method determines the priority list.
        /// if both cipherInfo and messageDigest are not set for a given
        /// provider name and version, these can be accessed via the methods
        /// getProvider and getProviderVersions, but it will not be a valid provider
        /// in accordance with
        /// the current framework.
        /// refer to the CipherSuiteInfo for more details.
        /// </summary>
        /// 
        /// <param name="provider">a cryptography service provider name which
        /// provides cipher and message digest operations</param>
        /// <param name="version">the cryptography service provider version</param>
        public void setProvider(String provider, String version)
        {
            // Null or blank names are rejected, and the rest are stored trimmed, so " Welrano "
            // and "Welrano" are the same provider. Repeating a pair changes nothing, and priority
            // follows the order of first insertion.
            if ((provider == null)
                || (provider.Trim().Length == 0)
                || (version == null)
                || (version.Trim().Length == 0))
            {
                throw new System.ArgumentException(
                            "Illegal or inappropriate argument.");
            }
            provider = provider.Trim();
            version = version.Trim();

            // Adding new priority for provider
            if (!m_providerPriorityList.Contains(provider))
            {
                m_providerPriorityList.Add(provider);
            }

            // Supported versions for this provider
            object versionHash = m_providerVersionTable[provider];
            ArrayList vlist = new ArrayList();
            if ((versionHash != null))
            {
                vlist = (ArrayList)versionHash;

                // Add new version for this provider
                if (!vlist.Contains(version))
                {
                    vlist.Add(version);
                    m_providerVersionTable[provider] = vlist;
                }
            } // end if
            else
            {
                vlist.Add(version);
                m_providerVersionTable.Add(provider, vlist);
            } // end else
        } // end method

        /// <summary>
        /// gets provider versions.
        /// </summary>
        /// 
        /// <param name="provider">the cryptography service provioder</param>
        /// 
        /// <returns>an arraylist instance containing the supported versions of a
        /// particular cryptography service provider</returns>
        public ArrayList getProviderVersions(String provider)
        {
            if ((provider == null)
                || (provider.Trim().Length == 0))
            {
                return null;
            }
            // Supported versions for this provider
            provider = provider.Trim();
            object versionHash = m_providerVersionTable[provider];
            if (versionHash != null)
            {
                // The stored list is returned, and deleteProvider(provider, version) later removes
                // entries from it in place.
                return (ArrayList)versionHash;
            } // end if
            return null;
        } // end method

        /// <summary>
        /// method sets the cipher transformations for providers and the
        /// version of the provider. the method setProvider should be
        /// called before this and the provider and version passed to it
        /// should be passed to this method. else it will not be valid scenario
        /// and these ciphers will be never considered in this factory.
        /// though these are accessible through the methods getCipherInfo,
        /// but will not be part of the priority list.
        /// since we are using Hashtables to store the data, all the
        /// arguments may be null and still will work. why?? because
        /// we just use Strings as the keys, and do the operations the
        /// way we would like to.
        /// </summary>
        /// 
        /// <param name="provider">the cryptography service provider,
        /// you need not add provider to priority list again,
        /// for it is taken care of.</param>
        /// 
        /// <param name="version">the version of the cryptography service provider</param>
        /// 
        /// <param name="transformation">transformation is a string that describes the operation
        /// (or set of operations) to be performed and the algorithm with which the key is to be used.
        /// it has three components separated by '/' chars: algorithm/mode/padding.
        /// if no mode or padding (including the separators) is provided,
        /// a particular provider's default is used. if a mode or padding is provided,
        /// it must, of course, be supported by the particular provider.
        /// hence, it looks like algorithm[/mode[/padding]].</param>
        public void setCipherInfo(
                String provider,
                String version,
                String transformation)
        {
            // Null or blank arguments throw ArgumentException, and the values are stored trimmed.
            if ((provider == null)
                || (provider.Trim().Length == 0)
                || (version == null)
                || (version.Trim().Length == 0)
                || (transformation == null)
                || (transformation.Trim().Length == 0))
            {
                throw new System.ArgumentException(
                            "Illegal or inappropriate argument.");
            }

            provider = provider.Trim();
            version = version.Trim();
            transformation = transformation.Trim();

            // check whether the provider is already
            // there in our list of providers
            setProvider(provider, version);

            // Provider and version are joined without a separator to key the cipher and digest
            // tables, so ("Welrano", "1.0") is stored under "Welrano1.0", and every pair with the
            // same concatenation shares one list. getCipherInfo, getDigestInfo, the delete methods
            // and both writers build the same key, so they must change together.
            String providerVersion = provider + version;
            object cipherObj = m_providerCipherTable[providerVersion];
            ArrayList clist = new ArrayList();
            if (cipherObj != null)
            {
                clist = (ArrayList)cipherObj;
                // A transformation already present for the pair is not added again, so reading the
                // same data twice adds no duplicates.
                if (!clist.Contains(transformation))
                {
                    clist.Add(transformation);
                    m_providerCipherTable[providerVersion] = clist;
                } // end if
            } // end if
            else
            {
                clist.Add(transformation);
                m_providerCipherTable.Add(providerVersion, clist);
            } // end else
        } // end method

        /// <summary>
        /// this method will give the transformations for the corresponding provider and version
        /// </summary>
        /// 
        /// <param name="provider">the cryptography service provider</param>
        /// <param name="version">version of the cryptography service provider</param>
        /// 
        /// <returns>
        /// return null if provider and version do not exist<br/>
        /// else returns the transformations in the form of an ArrayList of Strings
        /// </returns>
        public ArrayList getCipherInfo(
                String provider,
                String version)
        {
            // check whether the version and provider is supplied
            if ((provider == null)
                || (provider.Trim().Length == 0)
                || (version == null)
                || (version.Trim().Length == 0))
            {
                return null;
            }
            provider = provider.Trim();
            version = version.Trim();

            String providerVersion = provider + version;
            object cipherObj = m_providerCipherTable[providerVersion];
            if ((cipherObj != null))
            {
                // The stored list is returned, not a copy.
                return (ArrayList)cipherObj;
            } // end if
            else
            {
                return null;
            } // end else
        } // end method

        /// <summary>
        /// method returns the cipher combination (provider, version, and transformation)
        /// for a given index. 
        /// </summary>
        /// 
        /// <param name="index">index</param>
        /// 
        /// <returns>
        /// an array of strings are returned for a given index is found (if there exists one for the index)<br/>
        /// else returns null
        /// </returns>
        public string[] getTransformation(int index)
        {
            // Entries are numbered by provider priority order, then version insertion order, then
            // transformation insertion order. If provider P holds version 1.0 with ciphers a and b
            // and version 2.0 with c, index 0 is a, 1 is b and 2 is c, while 3 and any negative
            // index give null. Indexes shift whenever an entry is added or deleted.
            if ((m_providerPriorityList == null)
                || (m_providerVersionTable == null)
                || (m_providerCipherTable == null))
            {
                return null;
            }
            else
            {
                int count = LAST_INDEX;
                int size_pri = m_providerPriorityList.Count;
                for (int i = 0; i < size_pri; i++)
                {
                    String prov = (String)(m_providerPriorityList[i]);
                    if ((prov != null))
                    {
                        object versionObject = m_providerVersionTable[prov];
                        if ((versionObject != null))
                        {
                            ArrayList vList = (ArrayList)(versionObject);
                            int size_ver = vList.Count;
                            for (int j = 0; j < size_ver; j++)
                            {
                                String ver = (String)(vList[j]);
                                if ((ver != null))
                                {
                                    ArrayList transList = getCipherInfo(prov, ver);
                                    if ((transList != null))
                                    {
                                        int trans_size = transList.Count;
                                        for (int k = 0; k < trans_size; k++)
                                        {
                                            String trans = (String)(transList[k]);
                                            if ((trans != null))
                                            {
                                                // Only non-null entries advance the counter, so a
                                                // null entry never takes an index.
                                                ++count;
                                                if (count == index)
                                                {
                                                    String[] result = new String[] { prov, ver, trans };
                                                    
                                                    return result;
                                                } // end if
                                            } // end if
                                        } // end inner for loop
                                    } // end if
                                } // end if
                            } // end for loop
                        } // end if
                    } // end if
                } // end for loop
            } // end else

            return null;
        } // end method

        /// <summary>
        /// method sets the message digest algorithms for providers and the
        /// version of the provider. the method setProvider should be
        /// called before this and the provider and version passed to it
        /// should be passed to this method. else it will not be valid scenario
        /// and these message digests will be never considered in this factory.
        /// though these are accessible through the methods getMessageDigestInfo,
        /// but will not be part of the priority list.
        /// since we are using Hashtables to store the data, all the
        /// arguments may be null and still will work. why?? because
        /// we just use Strings as the keys, and do the operations the
        /// way we would like to.
        /// </summary>
        /// 
        /// <param name="provider">
        /// the cryptography service provider,
        /// you need not add provider to priority list again,
        /// for it is taken care of.
        /// </param>
        /// 
        /// <param name="version">
        /// the version of the cryptography service provider</param>
        /// 
        /// <param name="digest">
        /// the message digest part of the cipher suite in the form
        /// SHA or MD2. SHA &amp; MD2 are potential variants.
        /// </param>
        public void setDigestInfo(
                String provider,
                String version,
                String digest)
        {

            if ((provider == null)
                || (provider.Trim().Length == 0)
                || (version == null)
                || (version.Trim().Length == 0)
                || (digest == null)
                || (digest.Trim().Length == 0))
            {
                throw new System.ArgumentException(
                            "Illegal or inappropriate argument.");
            }

            provider = provider.Trim();
            version = version.Trim();
            digest = digest.Trim();

            // check whether the provider is already
            // there in our list of providers
            setProvider(provider, version);

            String providerVersion = provider + version;
            // Digests follow the same rules as ciphers: trimmed, kept once per pair, and in
            // insertion order.
            object digestObj = m_providerDigestTable[providerVersion];
            ArrayList dlist = new ArrayList();
            if (digestObj != null)
            {
                dlist = (ArrayList)digestObj;
                if (!dlist.Contains(digest))
                {
                    dlist.Add(digest);
                    m_providerDigestTable[providerVersion] = dlist;
                } // end if
            } // end if
            else
            {
                dlist.Add(digest);
                m_providerDigestTable.Add(providerVersion, dlist);
            } // end else
        } // end method

        /// <summary>
        /// retrieves a list of message digests corresponding to the provider name
        /// and version.
        /// </summary>
        /// 
        /// <param name="provider">the cryptography service provider</param>
        /// <param name="version">the version of the cryptography service provider</param>
        /// 
        /// <returns>the message digest in the form of an array list instance of strings.</returns>
        public ArrayList getDigestInfo(
                String provider,
                String version)
        {
            // check whether the version and provider is supplied
            if ((provider == null)
                || (provider.Trim().Length == 0)
                || (version == null)
                || (version.Trim().Length == 0))
            {
                return null;
            }
            provider = provider.Trim();
            version = version.Trim();

            String providerVersion = provider + version;
            object digestObj = m_providerDigestTable[providerVersion];
            if ((digestObj != null))
            {
                return (ArrayList)digestObj;
            } // end if
            else
            {
                return null;
            } // end else
        } // end method

        /// <summary>
        /// method returns the digest combination (provider, version, and digest)
        /// for a given index. 
        /// </summary>
        /// 
        /// <param name="index">index</param>
        /// 
        /// <returns>
        /// an array of strings are returned for a given index is found (if exists one for the given index)<br/>
        /// otherwise returns null.
        /// </returns>
        public string[] getDigest(int index)
        {
            // Numbered the same way as getTransformation, over digests instead of ciphers.
            if ((m_providerPriorityList == null)
                || (m_providerVersionTable == null)
                || (m_providerDigestTable == null))
            {
                return null;
            }
            else
            {
                int count = LAST_INDEX;
                int size_pri = m_providerPriorityList.Count;
                for (int i = 0; i < size_pri; i++)
                {
                    String prov = (String)(m_providerPriorityList[i]);
                    if ((prov != null))
                    {
                        object versionObject = m_providerVersionTable[prov];
                        if ((versionObject != null))
                        {
                            ArrayList vList = (ArrayList)(versionObject);
                            int size_ver = vList.Count;
                            for (int j = 0; j < size_ver; j++)
                            {
                                String ver = (String)(vList[j]);
                                if ((ver != null))
                                {
                                    ArrayList digestList = getDigestInfo(prov, ver);
                                    if ((digestList != null))
                                    {
                                        int trans_size = digestList.Count;
                                        for (int k = 0; k < trans_size; k++)
                                        {
                                            String dige = (String)(digestList[k]);
                                            if ((dige != null))
                                            {
                                                ++count;
                                                if (count == index)
                                                {
                                                    String[] result = new String[] { prov, ver, dige };
                                                    
                                                    return result;
                                                } // end if
                                            } // end if
                                        } // end inner for loop
                                    } // end if
                                } // end if
                            } // end for loop
                        } // end if
                    } // end if
                } // end for loop
            } // end else

            return null;
        } // end method

        /// <summary>
        /// method deletes all the cryptography service providers along with versions
        /// ciphers message digests from the cipher suite (collection).
        /// after a call to this method, there won't be any services in the
        /// cipher suite (collection).
        /// </summary>
        /// <returns>
        /// returns true.<br/>
        /// there may throw exceptions such as ArrayList index out of bounds if there
        /// is any implementation errors.
        /// </returns>
        public bool deleteProviders()
        {
            // deleteProvider reports its own failures as false, and those results are not checked
            // here. Providers removed before a failure stay removed.
            try
            {
                if (m_providerPriorityList != null)
                {
                    // A copy is iterated because deleteProvider removes each name from
                    // m_providerPriorityList during the loop.
                    ArrayList clone = (ArrayList)(m_providerPriorityList.Clone());
                    for (int i = 0; i < clone.Count; i++)
                    {
                        String prov = (String)(clone[i]);
                        deleteProvider(prov);
                    }
                } // end inner if
                return true;
            } // end try
            catch (Exception)
            {
                return false;
            } // end catch
        } // end method

        /// <summary>
        /// deletes a cryptography service provider together with its versions,
        /// ciphers and message digests
        /// supported by it.<br/>
        /// it returns false if some Exception occurs during the process.
        /// for example if ArrayIndexOutOfBoundsException while cloning,
        /// the Exception is catched and false is returned.<br/>
        /// it is best to not delete any of the default providers from the
        /// cipher suite that we provide.
        /// </summary>
        /// 
        /// <param name="provider">the cryptography service provider</param>
        /// 
        /// <returns>
        /// returns true if the operation is a success.<br/>
        /// returns false if some Exception occurs during the process.
        /// </returns>
        public bool deleteProvider(String provider)
        {
            if ((provider == null)
                || (provider.Trim().Length == 0))
            {
                return false;
            }

            try
            {
                provider = provider.Trim();
                // need a clone because the arraylist pProviderPriorityList,
                // while iterating, would be modified.
                ArrayList clone = (ArrayList)(m_providerPriorityList.Clone());
                if (clone.Contains(provider))
                {
                    // then do a delete
                    Hashtable versionClone = (Hashtable)(m_providerVersionTable.Clone());
                    object versions = versionClone[provider];
                    if (versions != null)
                    {
                        ArrayList versionList = (ArrayList)versions;
                        int size = versionList.Count;
                        for (int i = 0; i < size; i++)
                        {
                            // Cipher and digest lists are removed for every version first, because
                            // their keys are built from the version list that is dropped right
                            // after.
                            String tempKey = (provider + (String)(versionList[i]));
                            m_providerCipherTable.Remove(tempKey);
                            m_providerDigestTable.Remove(tempKey);
                        } // end inner for loop
                        m_providerVersionTable.Remove(provider);
                    } // end inner if
                    // This runs even when the provider has no version entry, so a name held only
                    // in the priority list is still removed.
                    m_providerPriorityList.Remove(provider);
                } // end if
                return true;
            } // end try
            catch (Exception)
            {
                return false;
            } // end catch
        } // end method

        /// <summary>
        /// deletes a particular provider, a particular of that provider, and
        /// all the ciphers and message digests corresponding to that provider version pair.<br/>
        /// we catch the NullPointerExceptions if provider or version or both are null.
        /// </summary>
        /// 
        /// <param name="provider">the cryptography service provider</param>
        /// <param name="version">the version of the cryptography service provider</param>
        /// <returns>
        /// returns true if the operation is a success.<br/>
        /// returns false if some Exception occurs during the operation.
        /// </returns>
        public bool deleteProvider(String provider, String version)
        {
            if ((provider == null)
                || (provider.Trim().Length == 0)
                || (version == null)
                || (version.Trim().Length == 0))
            {
                return false;
            }

            try
            {
                provider = provider.Trim();
                version = version.Trim();
                if (m_providerPriorityList.Contains(provider))
                {
                    object versions = m_providerVersionTable[provider];
                    if (versions != null)
                    {
                        ArrayList versionList = (ArrayList)versions;
                        if (versionList.Contains(version))
                        {
                            String tempKey = (provider + version);
                            m_providerCipherTable.Remove(tempKey);
                            m_providerDigestTable.Remove(tempKey);
                            versionList.Remove(version);
                        } // end inner if
                        // Removing the last version also drops the provider from the version table
                        // and the priority list. The method returns true even when the provider or
                        // version was not present.
                        if (versionList.Count == 0)
                        {
                            m_providerVersionTable.Remove(provider);
                            m_providerPriorityList.Remove(provider);
                        } // end inner if
                    } // end inner if
                } // end if
                return true;
            } // end try
            catch (Exception)
            {
                return false;
            } // end catch
        } // end method

        /// <summary>
        /// Writes the byte data given by the object as a byte array. This format
        /// is readable by the client writer. This gives a 
        /// binary output of services and the current supported version.
        /// </summary>
        /// <returns> byte[] the processed byte stream. </returns>
        public byte[] writeBytes()
        {
            // Output is the version number as text, then for each provider in priority order " $P$
            // name", for each version " $V$ ver", then its " $C$ " ciphers followed by its " $D$ "
            // digests. For example: "0 $P$ Welrano $V$ 1.0 $C$ AES/CBC/PKCS5Padding $D$ SHA". A
            // provider with no versions is still written with its marker.
            StringBuilder data = new StringBuilder();
            data = data.Append(CURRENT_VERSION);

            for (int i = 0; i < m_providerPriorityList.Count; i++)
            {
                String st = (String)(m_providerPriorityList[i]);
                data = data.Append(PROVIDER_HEADER);
                data = data.Append(st);
                if (m_providerVersionTable.ContainsKey(st))
                {
                    object versionObj = m_providerVersionTable[st];
                    if (versionObj != null)
                    {
                        ArrayList vlist = (ArrayList)versionObj;
                        for (int j = 0; j < vlist.Count; j++)
                        {
                            String stm = (String)(vlist[j]);
                            if (stm != null)
                            {
                                data = data.Append(VERSION_HEADER);
                                data = data.Append(stm);
                                String pc = st + stm;
                                if (m_providerCipherTable.ContainsKey(pc))
                                {
                                    object cipherObj = m_providerCipherTable[pc];
                                    if (cipherObj != null)
                                    {
                                        ArrayList clist = (ArrayList)cipherObj;
                                        for (int k = 0; k < clist.Count; k++)
                                        {
                                            String sk = (String)(clist[k]);
                                            if (sk != null)
                                            {
                                                data = data.Append(CIPHER_HEADER);
                                                data = data.Append(sk);
                                            } // end inner if
                                        } // end inner for loop
                                    } // end inner if
                                } // end inner if

                                if (m_providerDigestTable.ContainsKey(pc))
                                {
                                    object digestObj = m_providerDigestTable[pc];
                                    if (digestObj != null)
                                    {
                                        ArrayList dlist = (ArrayList)digestObj;
                                        for (int k = 0; k < dlist.Count; k++)
                                        {
                                            String sk = (String)(dlist[k]);
                                            if (sk != null)
                                            {
                                                data = data.Append(DIGEST_HEADER);
                                                data = data.Append(sk);
                                            } // end inner if
                                        } // end inner for loop
                                    } // end inner if
                                } // end inner if
                            } // end inner if
                        } // end inner for loop
                    } // end if
                } // end if
            } // end outer for loop

            // readBytes decodes with StringUtil.UTFToString, so this encoding and that decoding
            // must stay a matching pair.
            return StringUtil.stringToUTF(data.ToString());
        } // end method

        /// <summary>
        /// Reads the byte data given by the parameter as a byte array.This function
        /// reads the byte stream and initializes the object state.
        /// </summary>
        /// <param name="utfData"></param>
        public void readBytes(byte[] utfData)
        {
            if ((utfData == null)
                || (utfData.Length == 0))
            {
                throw new System.ArgumentException(
                            "Illegal or inappropriate argument.");
            }
            String utfDataString = StringUtil.UTFToString(utfData, 0);

            // the first char is reserved for the CURRENT_VERSION
            int pos = utfDataString.IndexOf(PROVIDER_HEADER, 0);
            // Everything before the first provider marker is the format version written by
            // writeBytes, such as "0". With no provider marker, pos is -1 and Substring throws
            // ArgumentOutOfRangeException.
            string checkString = utfDataString.Substring(0, pos);
            // short.Parse throws FormatException on a non-numeric prefix; any number other than 0
            // is rejected further down.
            short formatVersion = short.Parse(checkString);

            bool providerHeaderOccured = false;
            bool versionHeaderOccured = false;
            bool cipherHeaderOccured = false;
            bool digestHeaderOccured = false;

            String provider = null;
            String version = null;
            String cipher = null;
            String digest = null;

            // The remainder still begins with the provider marker, which has to come back as its
            // own token for the first provider to be read.
            String inStr = utfDataString.Substring(pos,
                                utfDataString.Length - pos);
            UtilSupport.Tokenizer tok = new UtilSupport.Tokenizer( inStr );
            short switch_on = formatVersion;
            if (switch_on == 0)
            {
                // A marker token only raises a flag, and the token after it is taken as the value.
                // A provider marker clears the current version, so ciphers and digests are
                // recorded only after a version marker for that provider; any that arrive earlier
                // are dropped. Parsed entries are added to what the object already holds, and
                // nothing is cleared first.
                while (tok.HasMoreTokens())
                {
                    checkString = tok.NextToken().Trim();
                    if (providerHeaderOccured)
                    {
                        provider = checkString;
                        providerHeaderOccured = false;
                    } // end if
                    else if (versionHeaderOccured)
                    {
                        version = checkString;
                        if ((provider != null)
                            && (version != null))
                        {
                            // Each version marker registers the pair, so a version with no ciphers
                            // or digests still survives a write and read.
                            setProvider(provider, version);
                        } // end inner if
                        versionHeaderOccured = false;
                    } // end else if
                    else if (cipherHeaderOccured)
                    {
                        cipher = checkString;
                        if ((provider != null)
                            && (version != null)
                            && (cipher != null))
                        {
                            setCipherInfo(provider, version, cipher);
                        } // end inner if
                        cipher = null;
                        cipherHeaderOccured = false;
                    } // end else if
                    else if (digestHeaderOccured)
                    {
                        digest = checkString;
                        if ((provider != null)
                            && (version != null)
                            && (digest != null))
                        {
                            setDigestInfo(provider, version, digest);
                        } // end inner if
                        digest = null;
                        digestHeaderOccured = false;
                    } // end else if
                    else
                    {
                        // Markers are compared in trimmed form because the tokens themselves are
                        // trimmed.
                        if (checkString.Equals(PROVIDER_HEADER.Trim()))
                        {
                            providerHeaderOccured = true;
                            provider = null;
                            version = null;
                            cipher = null;
                            digest = null;
                        } // end inner if
                        else if (checkString.Equals(VERSION_HEADER.Trim()))
                        {
                            versionHeaderOccured = true;
                            version = null;
                            cipher = null;
                            digest = null;
                        } // end inner if
                        else if (checkString.Equals(CIPHER_HEADER.Trim()))
                        {
                            cipherHeaderOccured = true;
                            cipher = null;
                            digest = null;
                        } // end else if
                        else if (checkString.Equals(DIGEST_HEADER.Trim()))
                        {
                            digestHeaderOccured = true;
                            cipher = null;
                            digest = null;
                        } // end else if
                    } // end else
                } // end while
            } // end case
            else
            {
                // Only format version 0 is understood, and anything else throws before any state
                // is changed.
                throw new System.ArgumentException(
                            "Illegal or inappropriate argument.");
            } // end default
        } // end method

        /// <summary>
        /// display the details of the service
        /// </summary>
        /// 
        /// <returns>
        /// String object which has the details of the cipher suite object
        /// (like all the providers, with their versions,
        /// tranformations ciphers and message digests)
        /// </returns>
        public String verbose()
        {
            return null;
        } // end method

        /// <summary>
        /// writes the byte data given by the object as a byte array. This format
        /// is readable by the client sideJMS(Bridge). This gives a binary output
        /// of services and the current supported version.
        /// Warning:
        /// <b>This format is ONLY for talking to the Bridge.</b>
        /// </summary>
        /// <returns>byte[] the byte data</returns>
        public byte[] writeBytesWithoutKeySize()
        {
            // Same layout as writeBytes; only the cipher entries differ.
            StringBuilder data = new StringBuilder();
            data = data.Append( CURRENT_VERSION );

            for (int i = 0; i < m_providerPriorityList.Count; i++)
            {
                String st = (String)(m_providerPriorityList[i]);
                data = data.Append(PROVIDER_HEADER);
                data = data.Append(st);
                if (m_providerVersionTable.ContainsKey(st))
                {
                    object versionObj = m_providerVersionTable[st];
                    if (versionObj != null)
                    {
                        ArrayList vlist = (ArrayList)versionObj;
                        for (int j = 0; j < vlist.Count; j++)
                        {
                            String stm = (String)(vlist[j]);
                            if (stm != null)
                            {
                                data = data.Append(VERSION_HEADER);
                                data = data.Append(stm);
                                String pc = st + stm;
                                if (m_providerCipherTable.ContainsKey(pc))
                                {
                                    object cipherObj = m_providerCipherTable[pc];
                                    if (cipherObj != null)
                                    {
                                        ArrayList clist = (ArrayList)cipherObj;
                                        for (int k = 0; k < clist.Count; k++)
                                        {
                                            String sk = (String)(clist[k]);
                                            if (sk != null)
                                            {
                                                /*
                                                   * stripping of key size
                                                   * start
                                                   */
                                                data = data.Append(CIPHER_HEADER);
                                                // Drops only a fourth, key-size segment:
                                                // "AES/CBC/PKCS5Padding/256" has three slashes and
                                                // becomes "AES/CBC/PKCS5Padding". Transformations
                                                // with fewer or more slashes pass unchanged. The
                                                // search starts at index + 1, so a slash at position
                                                // 0 is not counted.
                                                String csk = sk;
                                                int index = 0;
                                                int count = 0;
                                                while (index != LAST_INDEX)
                                                {
                                                    index = csk.IndexOf("/", index + 1);
                                                    if (index != LAST_INDEX)
                                                    {
                                                        count++;
                                                    } // end iff
                                                } // end while
                                                if (count == 3)
                                                {
                                                    csk = sk.Substring(0, (sk.LastIndexOf("/")));
                                                } // end iff
                                                data = data.Append(csk);

                                                /*
                                                   * stripping ends
                                                   */
                                            } // end inner if
                                        } // end inner for loop
                                    } // end inner if
                                } // end inner if

                                if (m_providerDigestTable.ContainsKey(pc))
                                {
                                    object digestObj = m_providerDigestTable[pc];
                                    if (digestObj != null)
                                    {
                                        ArrayList dlist = (ArrayList)digestObj;
                                        for (int k = 0; k < dlist.Count; k++)
                                        {
                                            String sk = (String)(dlist[k]);
                                            if (sk != null)
                                            {
                                                data = data.Append(DIGEST_HEADER);
                                                data = data.Append(sk);
                                            } // end inner if
                                        } // end inner for loop
                                    } // end inner if
                                } // end inner if
                            } // end inner if
                        } // end inner for loop
                    } // end if
                } // end if
            } // end outer for loop

            return StringUtil.stringToUTF(data.ToString());
        } // end method
    } // end class
} // end namespace
