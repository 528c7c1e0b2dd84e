/*
 * Checks that naming a login SPI class that cannot be loaded makes createConnection throw a
 * JMSException.
 */
using Welrano.Jms;
using Xunit;

namespace Welrano.Client.Tests
{
	public class ConnectionFactoryTests
	{
		[Fact]
		public void aLoginSPIClassThatCannotBeLoadedIsAJMSException()
		{
			Welrano.Jms.Cf.Impl.ConnectionFactory factory = new Welrano.Jms.Cf.Impl.ConnectionFactory("localhost:1");
			factory.setLoginSPI("Welrano.Samples.NoSuchLogin");
			Assert.Throws<JMSException>(() => factory.createConnection("user", "password"));
		}
	}
}
