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
				Match tls = Regex.Match(broker.getOutput(), @"TLS on 127\.0\.0\.1:(\d+), certificate CN=localhost in (\S+)");
				using (X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
				using (X509Certificate2 certificate = X509CertificateLoader.LoadCertificateFromFile(tls.Groups[2].Value))
				{
					store.Open(OpenFlags.ReadWrite);
					store.Add(certificate);
					try
					{
						chat(broker, "ssl://localhost:" + tls.Groups[1].Value);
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
				chat(broker, "http://localhost:" + Regex.Match(broker.getOutput(), @"HTTP tunnelling on 127\.0\.0\.1:(\d+)").Groups[1].Value);
		}

		private static void chat(RunningProgram broker, string url)
		{
			using (RunningProgram alice = new RunningProgram("003_CSharp/Chat.csproj", "-u", "alice", "-b", url))
			using (RunningProgram bob = new RunningProgram("003_CSharp/Chat.csproj", "-u", "bob", "-b", url))
			{
				alice.waitFor("Press Enter with no text to exit.");
				bob.waitFor("Press Enter with no text to exit.");
				alice.writeLine("hello from alice");
				bob.waitFor("hello from alice");
				bob.writeLine("hi from bob");
				alice.waitFor("hi from bob");
				alice.closeInput();
				bob.closeInput();
				broker.waitFor("closed, user alice");
			}
		}
	}
}
