/*
 * Contract for a timer port that is started on a dispatcher and can then be reset or stopped.
 */
using System;
namespace Welrano.Client.Evs
{
	public interface IEvsTimerPort:IEvsPort
	{
		void  start(IEvsDispatcher dispatcher, byte priority, int interval, IEvsPortEventHandler handler, System.Object data);
		void  stop();
		void  reset(long lastDispatchTime);
	}
}
