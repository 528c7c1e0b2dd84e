/*
 * Runs the shared chat scenario against a broker over its TLS listener and over its HTTP
 * tunnelling listener, finding each port in the broker's printed output.
 */
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Xunit;

namespace Welrano.Client.Tests
{
	public class TransportTests
	{
		[Fact]
		public void twoChatsSeeEachOthersLinesOverSsl()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				// Group 1 is the TLS port and group 2 the certificate file path.
				Match tls = Regex.Match(broker.getOutput(), @"TLS on 127\.0\.0\.1:(\d+), certificate CN=localhost in (\S+)");
				using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
				using (X509Certificate2 certificate = X509CertificateLoader.LoadCertificateFromFile(tls.Groups[2].Value))
				{
					store.Open(OpenFlags.ReadWrite);
					// The certificate is trusted as a root for the current user so the TLS
					// handshake accepts it, and is removed in finally even if the chat fails.
					store.Add(certificate);
					try
					{
						ChatTests.chat(broker, "ssl://localhost:" + tls.Groups[1].Value);
					}
					finally
					{
						store.Remove(certificate);
					}
				}
			}
		}

		[Fact]
		public void twoChatsSeeEachOthersLinesOverHttp()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
				ChatTests.chat(broker, "http://localhost:" + Regex.Match(broker.getOutput(), @"HTTP tunnelling on 127\.0\.0\.1:(\d+)").Groups[1].Value);
		}
	}
}
