/*
 * Message-only error thrown by GetCertificate for bad settings or store failures.
 */
namespace Welrano.Client.Security.Certificates
{
	public class ECertificateLoaderException:System.ApplicationException
	{
		public ECertificateLoaderException(System.String str):base(str)
		{
		}
	}
}
