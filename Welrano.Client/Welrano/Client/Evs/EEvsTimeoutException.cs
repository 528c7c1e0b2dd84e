/*
 * Event-system exception fixed to code E_TIMEOUT and its description.
 */
namespace Welrano.Client.Evs
{
	public class EEvsTimeoutException:EEvsException
	{
		public EEvsTimeoutException():base(E_TIMEOUT)
		{
		}
	}
}
