/*
 * Marker interface, with no members of its own, for timer port events.
 */
namespace Welrano.Client.Evs
{
	public interface IEvsTimerPortEvent:IEvsPortEvent
	{
	}
}
