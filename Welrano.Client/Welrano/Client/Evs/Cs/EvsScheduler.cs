/*
 * Holds pending dispatcher events in one list per priority and hands out the whole list of the
 * highest priority that has events. A bitmask records which priority lists hold events, and size
 * counts the queued events; addEvent, removeEvent and getReadyList keep both up to date.
 * getReadyList puts the caller's empty list head in place of the list it returns, so the caller
 * takes over that list.
 */
using System;
using Welrano.Client.Sys;
namespace Welrano.Client.Evs.Cs
{
	internal sealed class EvsScheduler:EvsObject
	{
		private EvsListHead[] prioQueues;
		/// <summary>
		/// Bit i is set while prioQueues[i] holds events; for example, events at priorities 2 and 5
		/// give 0x24.
		/// </summary>
		private int prioQueuesMask;
		private int size;

		private EvsScheduler()
		{
			// The mask is a 32-bit int with one bit per priority, so priorities above 31 cannot be
			// represented.
			if (EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY <= 31)
			{
				prioQueues = new EvsListHead[EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY + 1];
				for (int i = 0; i < prioQueues.Length; i++)
				{
					prioQueues[i] = EvsListHead.create();
				}
			}
			else
			{
				throw new System.SystemException("This implementation does not support priority values > 31");
			}
		}

		internal static EvsScheduler create()
		{
			return new EvsScheduler();
		}

		internal void  addEvent(EvsDispatcherEvent evnt)
		{
			if (isChecked && evnt == null)
			{
				throw new System.ArgumentException("null event");
			}

			byte priority = evnt.getPriority();

			if (isChecked)
			{
				if (priority > EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY || priority < EvsDispatcherEvent.MINIMUM_EVENT_PRIORITY)
				{
					throw new System.ArgumentException("Invalid priority");
				}
			}

			// Unlinking first means an event that is already on a list is moved rather than linked
			// twice.
			evnt.remove();
			prioQueues[priority].append(evnt);
			prioQueuesMask |= (1 << priority);
			size++;
		}

		internal void  addEvents(EvsListHead head)
		{
			if (isChecked && head == null)
			{
				throw new System.ArgumentException("null event list head");
			}

			SysListElement element;

			while ((element = head.getNext()) != null)
			{
				element.remove();
				addEvent((EvsDispatcherEvent) element);
			}
		}

		internal void  removeEvent(EvsDispatcherEvent evnt)
		{
			if (isChecked && evnt == null)
			{
				throw new System.ArgumentException("null event");
			}

			byte priority = evnt.getPriority();

			if (isChecked)
			{
				if (priority > EvsDispatcherEvent.MAXIMUM_EVENT_PRIORITY || priority < EvsDispatcherEvent.MINIMUM_EVENT_PRIORITY)
				{
					throw new System.ArgumentException("Invalid priority");
				}
			}

			// Size changes by how much this queue's length changes, so removing an event that was
			// not in this queue leaves size as it was.
			int tmp = prioQueues[priority].getListSize();
			evnt.remove();

			if (prioQueues[priority].getListSize() == 0)
			{
				prioQueuesMask &= ~ (1 << priority);
			}
			size = size - tmp + prioQueues[priority].getListSize();
		}

		internal EvsListHead getReadyList(EvsListHead head)
		{
			EvsListHead readyList = head;

			if (isChecked)
			{
				if (head == null)
				{
					throw new System.ArgumentException("null event list head");
				}

				if (head.getListSize() != 0)
				{
					throw new System.ArgumentException("non-empty event list head");
				}
			}

			if (prioQueuesMask != 0)
			{
				// There are queues with one or more events

				for (int i = 31; i >= 0; i--)
				{
					if ((prioQueuesMask & (1 << i)) != 0)
					{
						// Select this queue

						readyList = prioQueues[i];
						prioQueues[i] = head;
						prioQueuesMask &= ~ (1 << i);
						break;
					}
				}
			}

			// When no queue holds events, the caller's empty head comes back and size does not
			// change.
			size -= readyList.getListSize();
			return readyList;
		}

		internal int getSize()
		{
			return size;
		}
	}
}
