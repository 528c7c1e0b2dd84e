/*
 * Security exception with an empty message, so its error id is 2000.
 */
namespace Welrano.Client.Mgram
{
	public class ESecurityInvalidLogistics : Welrano.Client.SonicSystem.ESecurityGeneralException
	{
		public ESecurityInvalidLogistics() : base("")
		{
		}
	}
}
