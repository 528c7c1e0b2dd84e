/*
 * Event-system exception fixed to code E_OBJECT_BUSY and its description.
 */
namespace Welrano.Client.Evs
{
	public class EEvsObjectBusyException:EEvsException
	{
		public EEvsObjectBusyException():base(E_OBJECT_BUSY)
		{
		}
	}
}
