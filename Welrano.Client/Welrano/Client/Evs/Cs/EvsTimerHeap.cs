/*
 * Keeps timers in a list sorted by next dispatch time, so the earliest timer is always first.
 * Times are milliseconds counted from 1970 on the local clock. Each timer is attached to its
 * dispatcher event, and resetTimer, removeTimer and getExpired find it through that attachment.
 * addTimer creates a timer on first use and reschedules the existing one otherwise.
 * getMinExpiryTime says how long a caller may wait; getExpired unlinks the first timer once it is
 * due and returns its event, leaving the attachment in place so the event can be reset.
 */
using System;
using Welrano.Client.Sys;
namespace Welrano.Client.Evs.Cs
{
	internal sealed class EvsTimerHeap:EvsObject
	{
		private class Timer:EvsListElement
		{
			/// <summary>
			/// Time of the most recent insertion; removeInternal passes it to the event through
			/// setScheduleTime.
			/// </summary>
			internal long addTime;
			internal int interval;
			internal long nextDispatchTime;
			internal EvsDispatcherEvent evnt;

			internal Timer(int interval, long initDispatchTime, EvsDispatcherEvent evnt)
			{
				this.interval = interval;
				nextDispatchTime = initDispatchTime;
				this.evnt = evnt;
			}
		}

		private EvsListHead timerList;

		private EvsTimerHeap()
		{
			timerList = EvsListHead.create();
		}

		private void  addInternal(Timer timer, long currentTime)
		{
			if (currentTime == 0)
			{
				currentTime = ((System.DateTime.Now.Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond);
			}

			SysListElement element = timerList;
			bool added = false;

			while ((element = element.getNext()) != null)
			{
				// Because the test is <=, a new timer goes ahead of existing timers with the same
				// time; inserting 100 into 50, 100, 200 places it before the old 100.
				if (timer.nextDispatchTime <= ((Timer) element).nextDispatchTime)
				{
					element.insertBefore(timer);
					added = true;
					break;
				}
			}

			if (!added)
			{
				timerList.append(timer);
			}

			timer.addTime = currentTime;
		}

		private void  removeInternal(Timer timer)
		{
			timer.remove();
		}

		private Timer removeInternal(EvsDispatcherEvent evnt)
		{
			Timer timer;

			// A null attachment means the event has no timer, and its schedule time is then left
			// alone.
			if ((timer = (Timer) evnt.getAttachement()) != null)
			{
				removeInternal(timer);
				evnt.setScheduleTime(timer.addTime);
			}

			return timer;
		}

		internal static EvsTimerHeap create()
		{
			return new EvsTimerHeap();
		}

		internal void  addTimer(int interval, EvsDispatcherEvent evnt)
		{
			if (isChecked)
			{
				if (evnt == null)
				{
					throw new System.ArgumentException("Null event");
				}

				if (1 != evnt.getClazz())
				{
					throw new System.ArgumentException("Invalid event class");
				}

				if (interval < 0)
				{
					throw new System.ArgumentException("Interval cannot be negative");
				}
			}

			Timer timer;
			long currentTime = ((System.DateTime.Now.Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond);

			if ((timer = (Timer) evnt.getAttachement()) == null)
			{
				// The first dispatch is interval milliseconds from now; interval 500 at time 1000
				// gives 1500.
				timer = new Timer(interval, interval + currentTime, evnt);
				timer.evnt.setAttachement(timer);
				addInternal(timer, currentTime);
			}
			else
			{
				resetTimer(evnt, currentTime);
			}
		}

		internal bool resetTimer(EvsDispatcherEvent evnt, long lastDispatchTime)
		{
			if (isChecked)
			{
				if (evnt == null)
				{
					throw new System.ArgumentException("Invalid event");
				}

				if (1 != evnt.getClazz())
				{
					throw new System.ArgumentException("Invalid event class");
				}
			}

			if (lastDispatchTime == 0)
			{
				lastDispatchTime = ((System.DateTime.Now.Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond);
			}

			Timer timer;

			if ((timer = removeInternal(evnt)) != null)
			{
				// The next time is counted from the given last dispatch time, not from now;
				// passing 0 uses the current time.
				timer.nextDispatchTime = lastDispatchTime + timer.interval;
				addInternal(timer, lastDispatchTime);
			}

			return (timer != null)?true:false;
		}

		internal int getMinExpiryTime()
		{
			long currentTime = ((System.DateTime.Now.Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond);
			SysListElement firstNode = timerList.getNext();

			// With no timers the result is Int32.MaxValue, which EvsSelector.select turns into an
			// infinite wait, and an overdue timer gives 0. A timer due at 1500 checked at 1200
			// gives 300.
			return (int) System.Math.Max((firstNode == null)?System.Int32.MaxValue:((Timer) firstNode).nextDispatchTime - currentTime, 0);
		}

		internal int getSize()
		{
			return timerList.getListSize();
		}

		internal EvsDispatcherEvent getExpired()
		{
			Timer timer;

			if ((timer = (Timer) timerList.getNext()) != null)
			{
				long currentTime = ((System.DateTime.Now.Ticks - 621355968000000000) / TimeSpan.TicksPerMillisecond);

				if (currentTime >= timer.nextDispatchTime)
				{
					// at least this timer is expired
					if (isChecked)
					{
						if (timer != removeInternal(timer.evnt))
						{
							throw new System.SystemException("Internal error : Invalid timer bound to event");
						}
					}
					else
					{
						removeInternal(timer);
					}
				}
				else
				{
					timer = null;
				}
			}

			return (timer == null)?null:timer.evnt;
		}

		internal bool removeTimer(EvsDispatcherEvent evnt)
		{
			if (isChecked)
			{
				if (evnt == null)
				{
					throw new System.ArgumentException("Invalid event");
				}

				if (1 != evnt.getClazz())
				{
					throw new System.ArgumentException("Invalid event class");
				}
			}

			Timer timer;

			if ((timer = removeInternal(evnt)) != null)
			{
				// Clearing the attachment makes a later addTimer create a new timer instead of
				// resetting the old one.
				evnt.setAttachement(null);
			}

			return (timer != null)?true:false;
		}
	}
}
