using System;
namespace Welrano.Client.Evs.Cs
{
	/// <summary>
	/// A timer port is hot from start until stop and holds at most one scheduled event. Each firing
	/// leaves it hot.
	/// </summary>
	public sealed class EvsTimerPort:EvsPort, IEvsTimerPort
	{
		private EvsDispatcherEvent evnt;

		private EvsTimerPort(bool threaded):base(0, threaded)
		{
		}

		private void  startInternal(EvsDispatcher dispatcher, byte priority, int interval,
		                            IEvsPortEventHandler handler, System.Object data)
		{
			if (evnt == null)
			{
				// A null event on a hot port means the heat was raised some other way than through
				// start.
				if (!isHot())
				{
					setHot();
					// The event is stored so that reset and stop can find it again.
					dispatcher.scheduleTimerEvent(interval, this.evnt = EvsTimerPortEvent.create(this, dispatcher, priority, handler, data));
				}
				else
				{
					// This indicates that this method was not called through
					// the start method - probably due to a missing overridden
					// method and a superclass call within that overridden method
					throw new System.SystemException("Internal error - Port shows to be hot when it should not be!");
				}
			}
			else
			{
				// Starting a port that has already been started is rejected.
				throw new EEvsObjectHotException();
			}
		}

		private void  resetInternal(long lastDispatchTime)
		{
			// Calling reset or stop on a port that was never started does nothing.
			if (evnt != null)
			{
				if (isHot())
				{
					// In checked mode, only the dispatcher's owner thread may touch its timer
					// schedule.
					if (isChecked && evnt.getSource().getOwner() != System.Threading.Thread.CurrentThread)
					{
						throw new System.SystemException("calling thread is not dispatcher owner");
					}

					evnt.getSource().resetTimerEvent(evnt, lastDispatchTime);
				}
				else
				{
					// This indicates that this method was not called through
					// the reset method - probably due to a missing overridden
					// method and a superclass call within that overridden method
					throw new System.SystemException("Internal error - Port shows to be cold when it should not be!");
				}
			}
		}

		private void  stopInternal()
		{
			if (evnt != null)
			{
				if (isHot())
				{
					if (isChecked && evnt.getSource().getOwner() != System.Threading.Thread.CurrentThread)
					{
						throw new System.SystemException("calling thread is not dispatcher owner");
					}

					// The order is unschedule, clear the event, then go cold. After that, start is
					// accepted again.
					evnt.getSource().unscheduleTimerEvent(evnt);
					evnt = null;
					setCold();
				}
				else
				{
					// This indicates that this method was not called through
					// the stop method - probably due to a missing overridden
					// method and a superclass call within that overridden method
					throw new System.SystemException("Internal error - Port shows to be cold when it should not be!");
				}
			}
		}

		public static IEvsTimerPort create(bool threaded)
		{
			return new EvsTimerPort(threaded);
		}

		internal override void  handleEvent(EvsDispatcherEvent evnt)
		{
			// Uses dispatch rather than setColdAndDispatch, so the port stays hot across firings.
			dispatch((EvsPortEvent) evnt);
		}

		public void  start(IEvsDispatcher dispatcher, byte priority, int interval, IEvsPortEventHandler handler, System.Object data)
		{
			if (isChecked)
			{
				if (dispatcher == null)
				{
					throw new System.ArgumentException("null dispatcher");
				}

				if (interval < 0)
				{
					throw new System.ArgumentException("interval cannot be less than zero");
				}

				// The limit of 31 matches the scheduler's 32 priority queues.
				if (priority < 0 || priority > 31)
				{
					throw new System.ArgumentException("Invalid priority");
				}

				if (handler == null)
				{
					throw new System.ArgumentException("null event handler");
				}

				if (dispatcher.getOwner() != System.Threading.Thread.CurrentThread)
				{
					throw new System.ArgumentException("calling thread is not dispatcher owner");
				}
			}

			// Only threaded ports take the lock. Non-threaded ports are used from a single thread.
			if (isThreaded())
			{
				lock (this)
				{
					startInternal((EvsDispatcher) dispatcher, priority, interval, handler, data);
				}
			}
			else
			{
				startInternal((EvsDispatcher) dispatcher, priority, interval, handler, data);
			}
		}

		public void  reset(long lastDispatchTime)
		{
			if (isThreaded())
			{
				lock (this)
				{
					resetInternal(lastDispatchTime);
				}
			}
			else
			{
				resetInternal(lastDispatchTime);
			}
		}

		public void  stop()
		{
			if (isThreaded())
			{
				lock (this)
				{
					stopInternal();
				}
			}
			else
			{
				stopInternal();
			}
		}
	}
}
