/*
 * Event-system exception fixed to code E_NOT_OWNER and its description.
 */
namespace Welrano.Client.Evs
{
	public class EEvsNotOwnerException:EEvsException
	{
		public EEvsNotOwnerException():base(E_NOT_OWNER)
		{
		}
	}
}
