/*
 * Waits on a set of wait handles and reports which one was signalled. Index 0 always holds an
 * internal wakeup event, so a wakeup call from another thread ends select without reporting any
 * registered handle. register allows at most 63 further handles, which makes 64 in all, the most
 * WaitHandle.WaitAny accepts.
 */
using System;
using System.Collections;
using Welrano.Client.Evs;
namespace Welrano.Client.Evs.Cs
{
	internal sealed class EvsSelector:EvsObject
	{
		public const int MaxHandles = 63;
		private System.Threading.AutoResetEvent wakeupHandle;
		private System.Collections.ArrayList waitHandlesList;

		internal class SelectedList
		{
			internal System.Threading.WaitHandle[] handles;

			/// <summary>
			/// Index of the signalled handle within handles; always at least 1, since index 0 is
			/// the wakeup event.
			/// </summary>
			internal int minIndex;

			internal SelectedList(System.Threading.WaitHandle[] handles, int minIndex)
			{
				this.handles = handles;
				this.minIndex = minIndex;
			}
		}

		private EvsSelector()
		{
			wakeupHandle = new System.Threading.AutoResetEvent(false);
			waitHandlesList = new System.Collections.ArrayList(MaxHandles + 1);
			waitHandlesList.Add(wakeupHandle);
		}

		internal static EvsSelector create()
		{
			return new EvsSelector();
		}

		internal void  register(System.Threading.WaitHandle handle)
		{
			if (isChecked && handle == null)
			{
				throw new System.ArgumentException("wait handle cannot be null");
			}

			if (waitHandlesList.Count == MaxHandles + 1)
			{
				throw new System.SystemException("Maximum handle count exceeded");
			}

			waitHandlesList.Add(handle);
		}

		internal void  unregister(System.Threading.WaitHandle handle)
		{
			if (isChecked && handle == null)
			{
				throw new System.ArgumentException("wait handle cannot be null");
			}

			int n = waitHandlesList.IndexOf(handle);
			if (n == - 1)
			{
				throw new System.ArgumentException("Handle not present");
			}

			waitHandlesList.RemoveAt(n);
		}

		internal int getHandleCount()
		{
			// The wakeup event is left out, so only registered handles are counted.
			return waitHandlesList.Count - 1;
		}

		internal SelectedList select(int timeout)
		{
			System.Threading.WaitHandle[] waitHandles = new System.Threading.WaitHandle[waitHandlesList.Count];

			int n;
			for (n = 0; n < waitHandlesList.Count; n++)
			{
				waitHandles[n] = ((System.Threading.WaitHandle) waitHandlesList[n]);
			}

			// Int32.MaxValue means wait forever; WaitAny takes -1 as an infinite timeout.
			if (timeout == System.Int32.MaxValue)
				timeout = - 1;

			int ret = 0;
			SelectedList selectedList = null;

			try
			{
				ret = System.Threading.WaitHandle.WaitAny(waitHandles, timeout, false);
				if (ret == System.Threading.WaitHandle.WaitTimeout)
				{
					ret = 0;
				}
			}
			catch (System.Threading.ThreadInterruptedException)
			{
			}

			// A timeout, an interruption or the wakeup event at index 0 each leave ret at 0, and
			// in those cases select returns null.
			if (ret > 0)
			{
				selectedList = new SelectedList(waitHandles, ret);
			}

			return selectedList;
		}

		internal void  wakeup()
		{
			wakeupHandle.Set();
		}
	}
}
