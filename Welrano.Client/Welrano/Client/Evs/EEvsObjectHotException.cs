/*
 * Event-system exception fixed to code E_OBJECT_HOT and its description.
 */
namespace Welrano.Client.Evs
{
	public class EEvsObjectHotException:EEvsException
	{
		public EEvsObjectHotException():base(E_OBJECT_HOT)
		{
		}
	}
}
