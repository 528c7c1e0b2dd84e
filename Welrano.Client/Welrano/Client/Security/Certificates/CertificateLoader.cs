namespace Welrano.Client.Security.Certificates
{
	using System;
	
	public sealed class CertificateLoader
	{
		/* locator types */
		public const int STORE_TYPE_SYSTEM = 0;
		public const int STORE_TYPE_FILE = 1;
		/// <summary>
		/// No store type 2 is defined, so passing 2 reaches the default case of GetCertificate and
		/// throws.
		/// </summary>
		public const int STORE_TYPE_PFXFILE = 3;
		/* locator policies */
		public const int SEARCH_CERT_FIRST = 0;
		public const int SEARCH_CERT_BY_SUBJECT_NAME = 1;
		public const int SEARCH_CERT_BY_KEY_ID = 2;
		public const int SEARCH_CERT_BY_SHA1_HASH = 3;
		/// <summary> 
		/// The certificate loader will try to find and load the certificate identified
		/// by <c>certSearchPolicy</c> and <c>certSearchData</c>.
		/// The search is conducted in the certificate store specified
		/// by <c>certStoreType</c> and by <c>certStoreName</c> and
		/// <c>certStoreLocation</c>.
		/// If the certificate is found in the certificate store, it is checked to
		/// see if it has an associated private key. If a private key is already
		/// associated with this certificate, it is returned to the caller. If the
		/// certificate does not have a private key associated with it, an attempt
		/// is made to associate the private key from <c>certPvkKeyFile</c> with
		/// this certificate. If a valid private key can be associated
		/// with the certificate, it is returned to the caller.
		/// In all other cases, GetCertificate() will return a null object.
		/// Note that <c>certSearchData</c> is a <c>String</c> (common name) for
		/// <c>certSearchPolicy</c> == <c>SEARCH_CERT_BY_SUBJECT_NAME</c>,
		/// <c>certSearchData</c> is a <c>byte[]</c> (key identifier) for
		/// <c>certSearchPolicy</c> == <c>SEARCH_CERT_BY_KEY_ID</c> and
		/// <c>certSearchData</c> is a <c>byte[]</c> (SHA1Hash) for
		/// <c>certSearchPolicy</c> == <c>SEARCH_CERT_BY_SHA1_HASH</c>.
		/// </summary>
		/// <param name="certStoreType">type of store (system, file or pfx file)
		/// </param>
		/// <param name="certStoreName">name of store (could be a file name or CA name for system store types)
		/// </param>
		/// <param name="certStoreLocation">system store location where certStoreName can be found (e.g. currentuser)
		/// </param>
		/// <param name="certPfxFilePass">pkcs#12 pfx file password
		/// </param>
		/// <param name="certSearchPolicy">defines certSearchData type and how to search for the particular certificate in the store
		/// </param>
		/// <param name="certSearchData">defines certificate data as defined by certSearchPolicy
		/// </param>
		/// <param name="certPvkKeyFile">private key file to associate with the certificate
		/// </param>
		/// <param name="certPvkKeyFilePass">private key file password
		/// </param>
		/// <param name="trace">trace used for progress messages
		/// </param>
		/// <returns> valid <c>Certificate</c> object with a private key or a null
		/// object
		/// </returns>
		public static Org.Mentalis.Security.Certificates.Certificate GetCertificate(int certStoreType, System.String certStoreName, System.String certStoreLocation, System.String certPfxFilePass, int certSearchPolicy, System.Object certSearchData, System.String certPvkKeyFile, System.String certPvkKeyFilePass, Welrano.Client.Sys.SysTrace trace)
		{
			// certStore stays null when the store name is null or the file is missing. That is
			// only traced, and the method then returns null rather than throwing.
			Org.Mentalis.Security.Certificates.CertificateStore certStore = null;
			Org.Mentalis.Security.Certificates.Certificate retCert = null;
			
			try
			{
				switch (certStoreType)
				{
					
					case STORE_TYPE_SYSTEM: 
						if (certStoreName != null)
						{
							trace.writeln("Opening system store ('" + certStoreName + "', '" + certStoreLocation + "')...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
							
							// The location match ignores case, so "currentUser" and "CURRENTUSER"
							// select the same store. A null or unrecognised location falls through
							// to the throw.
							if (String.Compare(certStoreLocation, "CURRENTSERVICE", true) == 0)
								certStore = new Org.Mentalis.Security.Certificates.CertificateStore(Org.Mentalis.Security.Certificates.StoreLocation.CurrentService, certStoreName);
							
							else if (String.Compare(certStoreLocation, "CURRENTUSER", true) == 0)
								certStore = new Org.Mentalis.Security.Certificates.CertificateStore(Org.Mentalis.Security.Certificates.StoreLocation.CurrentUser, certStoreName);
							
							else if (String.Compare(certStoreLocation, "LOCALMACHINE", true) == 0)
								certStore = new Org.Mentalis.Security.Certificates.CertificateStore(Org.Mentalis.Security.Certificates.StoreLocation.LocalMachine, certStoreName);
							
							else if (String.Compare(certStoreLocation, "LOCALMACHINEENTERPRISE", true) == 0)
								certStore = new Org.Mentalis.Security.Certificates.CertificateStore(Org.Mentalis.Security.Certificates.StoreLocation.LocalMachineEnterprise, certStoreName);
							
							else
								throw new ECertificateLoaderException("unknown store location");
						}
						break;
					
					case STORE_TYPE_FILE: 
						// A missing file is only traced, not thrown, and leads to a null result.
						if (certStoreName != null && System.IO.File.Exists(certStoreName))
						{
							trace.writeln("Opening file store '" + certStoreName + "'...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
							
							certStore = Org.Mentalis.Security.Certificates.CertificateStore.CreateFromCerFile(certStoreName);
						}
						else
							trace.writeln("File store '" + certStoreName + "' does not exist", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
						
						break;
					
					case STORE_TYPE_PFXFILE: 
						if (certStoreName != null && System.IO.File.Exists(certStoreName))
						{
							trace.writeln("Opening PFX file store '" + certStoreName + "'...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);

                            // certPfxFilePass is used only here. The file and system branches
                            // ignore it.
                            certStore = Org.Mentalis.Security.Certificates.CertificateStore.
                                            CreateFromPfxFile(certStoreName, certPfxFilePass);
                            

                        }
                        else
							trace.writeln("PFX file store '" + certStoreName + "' does not exist", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
						
						break;
					
					default: 
						throw new ECertificateLoaderException("invalid store type");
					
				}
				
				if (certStore != null)
				{
					switch (certSearchPolicy)
					{
						
						// With SEARCH_CERT_FIRST, certSearchData is ignored and may be null.
						case SEARCH_CERT_FIRST: 
							// get first cert
							trace.writeln("Finding first certificate in store...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
							
							retCert = certStore.FindCertificate();
							break;
						
						case SEARCH_CERT_BY_SUBJECT_NAME: 
							trace.writeln("Finding first certificate by subject name '" + ((System.String) certSearchData) + "'...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
							
							retCert = certStore.FindCertificateBySubjectName((System.String) certSearchData);
							break;

                        case SEARCH_CERT_BY_KEY_ID:
                            trace.writeln("Finding certificate by key identifier '" + (System.Byte[])certSearchData + "'...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);

                            retCert = certStore.FindCertificateByKeyIdentifier((System.Byte[])certSearchData);
		                 	break;
						
						case SEARCH_CERT_BY_SHA1_HASH: 
							trace.writeln("Finding certificate by hash code '" + (System.Byte[]) certSearchData + "'...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
							
							retCert = certStore.FindCertificateByHash((System.Byte[]) certSearchData, Org.Mentalis.Security.Certificates.HashType.SHA1);
							break;
						
						default: 
							throw new ECertificateLoaderException("unknown certificate locator policy");
						
					}
					
					if (retCert != null)
					{
						if (!retCert.HasPrivateKey())
						{
							// Association is attempted only when the key file exists. Without it,
							// the certificate is returned as found, with no private key.
							if (certPvkKeyFile != null && System.IO.File.Exists(certPvkKeyFile))
							{
								trace.writeln("Associating certificate with private key...", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
								
								// try it without a password first
								try
								{
									// The null password is tried first so that an unprotected key
									// file needs no password. Any exception here, not only a wrong
									// password, leads to the second attempt.
									retCert.AssociateWithPrivateKey(certPvkKeyFile, (System.String) null, true);
								}
								catch (System.Exception)
								{
									// try it with a password
									try
									{
										retCert.AssociateWithPrivateKey(certPvkKeyFile, certPvkKeyFilePass, true);
									}
									catch (System.Exception ex)
									{
										// Clearing retCert makes the method return null and skips
										// the HasPrivateKey check below.
										retCert = null;
										
										trace.writeln("Failed to associated private key with certificate - " + ex.Message, Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
									}
								}

                                // Even when no exception was thrown, the certificate is kept only
                                // if it now reports a private key.
                                if (retCert != null)
                                {
                                    if (!retCert.HasPrivateKey())
                                    {
                                        retCert = null;

                                        trace.writeln("Failed to associated private key with certificate", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
                                    }
                                    else
                                    {
                                        trace.writeln("Certificate successfully associated with provided private key", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
                                    }
                                }
							}
							else
								trace.writeln("Certificate not associated with private key and key not provided", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
						}
						else
							trace.writeln("Certificate loaded from store already has associated private key", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
					}
					else
						trace.writeln("Cannot find certificate in store", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
					
				}
				else
					trace.writeln("Failed to open certificate store.", Welrano.Client.Sys.SysConfig.TRACE_LEVEL_INFO);
			}
			catch (Org.Mentalis.Security.Certificates.CertificateException ex)
			{
				// Only CertificateException is converted here, and only its message is kept.
				// ECertificateLoaderException raised in the try passes through unchanged.
				throw new ECertificateLoaderException(ex.Message);
			}
			
			return retCert;
		}
	}
}
