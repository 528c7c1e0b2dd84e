// Part of the stand-in Welrano broker (no registry serves the broker; see Program.cs): the TLS listener.
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Welrano.Broker
{
	/// <summary>Accepts ssl:// connections: TLS with a self-signed certificate (CN=localhost) made at start,
	/// written to a PEM file named on the console for clients to trust.</summary>
	internal static class TlsListener
	{
		internal static void start(int port, Router router, Queues queues)
		{
			X509Certificate2 certificate = makeCertificate();
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			port = ((IPEndPoint) listener.LocalEndpoint).Port;
			string file = Path.Combine(Path.GetTempPath(), "welrano-broker-" + port + ".pem");
			File.WriteAllText(file, certificate.ExportCertificatePem());
			Console.WriteLine("TLS on 127.0.0.1:" + port + ", certificate CN=localhost in " + file);
			new Thread(() =>
			{
				while (true)
				{
					TcpClient client = listener.AcceptTcpClient();
					new Thread(() => serve(client, certificate, router, queues)) { IsBackground = true }.Start();
				}
			}) { IsBackground = true }.Start();
		}

		private static void serve(TcpClient client, X509Certificate2 certificate, Router router, Queues queues)
		{
			SslStream ssl = new SslStream(client.GetStream(), false);
			try
			{
				ssl.AuthenticateAsServer(certificate);
			}
			catch (Exception e)
			{
				Console.WriteLine("TLS handshake failed: " + e.Message);
				client.Close();
				return;
			}
			client.NoDelay = true;
			new BrokerConnection(ssl, router, queues, () => client.Client.Shutdown(SocketShutdown.Send)).run();
		}

		private static X509Certificate2 makeCertificate()
		{
			using (RSA key = RSA.Create(2048))
			{
				// a subject of its own: a machine's CN=localhost certificate among the trusted roots (ssl-cert's
				// snakeoil) would otherwise be taken for its issuer, and the chain fail
				CertificateRequest request = new CertificateRequest("CN=localhost, O=Welrano stand-in broker", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
				using (X509Certificate2 certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1)))
					return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
			}
		}
	}
}
