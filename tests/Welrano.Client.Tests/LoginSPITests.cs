/*
 * Checks that the connection factory loads a login SPI class from the AdvancedSecurity sample
 * library, that the class runs during createConnection, and that the broker sees the user connect.
 */
using System;
using System.IO;
using Welrano.Jms;
using Xunit;

namespace Welrano.Client.Tests
{
	public class LoginSPITests
	{
		[Fact]
		public void theFactoryLoadsThePlugInAndConnectsUnderItsCredential()
		{
			using (RunningProgram broker = RunningProgram.startBroker(out int port))
			{
				Welrano.Jms.Cf.Impl.ConnectionFactory factory = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:" + port);
				factory.setLoginSPI("Welrano.Samples.AdvancedSecurity.LoginSpiImpl");
				factory.setLoginSPILibrary(RunningProgram.assemblyOf("Samples/AdvancedSecurity/LoginSPI.csproj", "netstandard2.0"));
				TextWriter console = Console.Out;
				StringWriter printed = new StringWriter();
				// Console output is captured only around createConnection, where the plug-in
				// prints. It is restored in finally, so a failed connection still leaves the
				// console as it was.
				Console.SetOut(printed);
				Connection connection;
				try
				{
					connection = factory.createConnection("carol", "secret");
				}
				finally
				{
					Console.SetOut(console);
				}
				Assert.Contains("LoginSpi: User logging in", printed.ToString());
				// The broker log shows the connection opened under the user passed to
				// createConnection.
				broker.waitFor("opened, user carol");
				connection.close();
			}
		}
	}
}
