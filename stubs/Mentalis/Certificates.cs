// Replacement for the Mentalis.org Security Library (no package registry serves it):
// certificates, stores and chains on top of X509Certificate2, X509Store and X509Chain.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace Org.Mentalis.Security.Certificates
{
	public enum StoreLocation { CurrentService, CurrentUser, LocalMachine, LocalMachineEnterprise }
	public enum HashType { SHA1 }
	public enum AuthType { Client, Server }
	public enum VerificationFlags { None }
	public enum CertificateStatus { ValidCertificate, NoCNMatch, InvalidChain }

	public class CertificateException : Exception
	{
		public CertificateException(string message, Exception inner = null) : base(message, inner) {}
	}

	/// <summary>Issuer names a peer accepts (passed to a certificate request handler).</summary>
	public class DistinguishedNameList : List<string>
	{
	}

	public class Certificate
	{
		public X509Certificate2 X509 { get; private set; }

		public Certificate(X509Certificate2 cert)
		{
			X509 = cert;
		}

		public string GetName() { return X509.Subject; }
		public bool HasPrivateKey() { return X509.HasPrivateKey; }
		public string ToString(bool verbose) { return X509.ToString(verbose); }

		/// <summary>Takes the private key from a PKCS#12 key file that holds this same certificate.</summary>
		public void AssociateWithPrivateKey(string keyFile, string password, bool exportable)
		{
			X509Certificate2Collection c = new X509Certificate2Collection();
			c.Import(keyFile, password, exportable ? X509KeyStorageFlags.Exportable : X509KeyStorageFlags.DefaultKeySet);
			foreach (X509Certificate2 k in c)
				if (k.HasPrivateKey && k.Thumbprint == X509.Thumbprint)
				{
					X509 = k;
					return;
				}
			throw new CertificateException("no private key for " + X509.Subject + " in " + keyFile);
		}
	}

	public class CertificateChain
	{
		private readonly X509Certificate2 cert;

		public CertificateChain(X509Certificate2 cert)
		{
			this.cert = cert;
		}

		public CertificateStatus VerifyChain(string commonName, AuthType type, VerificationFlags flags)
		{
			if (commonName != null && !string.Equals(cert.GetNameInfo(X509NameType.SimpleName, false), commonName, StringComparison.OrdinalIgnoreCase))
				return CertificateStatus.NoCNMatch;
			return new X509Chain().Build(cert) ? CertificateStatus.ValidCertificate : CertificateStatus.InvalidChain;
		}
	}

	public class CertificateStore
	{
		private readonly X509Certificate2Collection certs;

		private CertificateStore(X509Certificate2Collection certs)
		{
			this.certs = certs;
		}

		public CertificateStore(StoreLocation location, string name)
		{
			// CurrentService and LocalMachineEnterprise open the LocalMachine store in this stub,
			// while the Mentalis library opens the system store that matches each location.
			X509Store store = new X509Store(name, location == StoreLocation.CurrentUser
				? System.Security.Cryptography.X509Certificates.StoreLocation.CurrentUser
				: System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
			try
			{
				store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
				certs = new X509Certificate2Collection(store.Certificates);
			}
			catch (System.Security.Cryptography.CryptographicException e)
			{
				throw new CertificateException("cannot open store " + name, e);
			}
			finally
			{
				store.Close();
			}
		}

		public static CertificateStore CreateFromCerFile(string file)
		{
			return new CertificateStore(new X509Certificate2Collection(new X509Certificate2(file)));
		}

		public static CertificateStore CreateFromPfxFile(string file, string password)
		{
			X509Certificate2Collection c = new X509Certificate2Collection();
			c.Import(file, password, X509KeyStorageFlags.DefaultKeySet);
			return new CertificateStore(c);
		}

		public Certificate FindCertificate() { return first(certs); }

		public Certificate FindCertificateBySubjectName(string name)
		{
			return first(certs.Find(X509FindType.FindBySubjectName, name, false));
		}

		public Certificate FindCertificateByKeyIdentifier(byte[] keyId)
		{
			return first(certs.Find(X509FindType.FindBySubjectKeyIdentifier, BitConverter.ToString(keyId).Replace("-", ""), false));
		}

		public Certificate FindCertificateByHash(byte[] hash, HashType type)
		{
			return first(certs.Find(X509FindType.FindByThumbprint, BitConverter.ToString(hash).Replace("-", ""), false));
		}

		private static Certificate first(X509Certificate2Collection c)
		{
			return c.Count > 0 ? new Certificate(c[0]) : null;
		}
	}
}
