/*
 * The event that a timer port schedules with its dispatcher. It passes 1 as the first base
 * argument, which matches the class value 1 that EvsTimerHeap requires of every event it accepts.
 */
using System;
namespace Welrano.Client.Evs.Cs
{
	internal sealed class EvsTimerPortEvent:EvsPortEvent, IEvsTimerPortEvent
	{
		private EvsTimerPortEvent(EvsPort port, EvsDispatcher dispatcher, byte priority, IEvsPortEventHandler eventHandler, System.Object data)
			:base(1, 0, port, dispatcher, priority, eventHandler, data)
		{
		}

		internal static EvsTimerPortEvent create(EvsPort port, EvsDispatcher dispatcher, byte priority, IEvsPortEventHandler eventHandler, System.Object data)
		{
			return new EvsTimerPortEvent(port, dispatcher, priority, eventHandler, data);
		}

		public override int getElapsedTime()
		{
			return base.getElapsedTime();
		}
	}
}
