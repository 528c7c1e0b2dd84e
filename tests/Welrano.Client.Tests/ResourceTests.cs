using Welrano.Client.SonicSystem;
using Xunit;

namespace Welrano.Client.Tests
{
	/// <summary>
	/// Every exception text of the library is looked up in the string bundle, which
	/// prAccessor loads by its class name through reflection.
	/// </summary>
	public class ResourceTests
	{
		[Fact]
		public void getStringFindsTheBundleByItsClassName()
		{
			// The expected text, leading and trailing spaces included, must equal the bundle
			// entry.
			Assert.Equal(" class not found: ", prAccessor.getString("CLASS_NOT_FOUND"));
		}
	}
}
