namespace Welrano.Client.Sys
{
	using System;
	
	
	/// <summary> Provides a central monitor enforceable "barrier".
	/// It will open/close on high and low demand, respectively.
	/// </summary>
	public sealed class SysBarrier:SysObject
	{
		private const int STATE_OPEN = 0;
		private const int STATE_CLOSING = 1;
		private const int STATE_CLOSED = 2;
		/// <summary>
		/// State moves OPEN to CLOSING to CLOSED, or straight from OPEN to CLOSED when nobody is
		/// inside. open() then returns it to OPEN.
		/// </summary>
		private int state = STATE_OPEN;
		private int passcount = 0;
		private System.Collections.ArrayList objectList = null;
		
		public SysBarrier(SysConfig.PackageConfig config):base(config)
		{
			state = STATE_OPEN;
			passcount = 0;
			objectList = new System.Collections.ArrayList();
		}
		
		/// <summary> Used to monitor threads passing through a "barrier" into a critical section.</summary>
		/// <param name="obj">
		/// </param>
		public void  cross(System.Object obj)
		{
			lock (this)
			{
				// Wait releases the lock so that leave() and close() can run. The loop rechecks
				// because PulseAll wakes every waiter.
				while (state != STATE_OPEN)
				{
					System.Threading.Monitor.Wait(this);
				}
				
				passcount++;
				
				// Only non-null objects are registered for pulsing by close(). A thread that
				// passes null is counted but never pulsed.
				if (obj != null)
					objectList.Add(obj);
			}
		}
		
		/// <summary> Used to monitor threads leaving the critical section.
		/// <br>Should be used in the "finally" clause to guarantee that the
		/// the critical section will be closed off.
		/// </summary>
		/// <param name="obj">
		/// </param>
		public void  leave(System.Object obj)
		{
			lock (this)
			{
				// Each leave() must pair with a cross(). close() only reaches CLOSED once
				// passcount drops to 0.
				if (state == STATE_CLOSED)
					throw new System.SystemException("Internal error : Barrier state = CLOSED in entry to leave()");
				
				if (obj != null)
					objectList.Remove(obj);
				// The last thread out during a close sets CLOSED and wakes the closer waiting in
				// close().
				if ((--passcount) == 0 && state == STATE_CLOSING)
				{
					state = STATE_CLOSED;
					System.Threading.Monitor.PulseAll(this);
				}
			}
		}
		
		/// <summary> Used when a thread elects to "close" the critical section.
		/// <br>In the mean time, new threads who invoke "cross()" will get
		/// blocked until the close operation is complete and a call to
		/// open() is made.
		/// </summary>
		public void  close()
		{
			lock (this)
			{
				if (state != STATE_CLOSED)
				{
					if (state == STATE_CLOSING)
						throw new System.SystemException("Internal error : Barrier state = CLOSING in entry to close()");
					state = STATE_CLOSING;
					
					if (passcount > 0)
					{
						
						System.Collections.IEnumerator it = objectList.GetEnumerator();
						
						// fire a pulse at all potential lockers
						while (it.MoveNext() == true)
						{
							// make sure that the object is really locked
							// by this thread before we attempt to fire
							// the pulse, or we'll have errors thrown
							System.Object syncObject;
							// Monitor.Pulse throws SynchronizationLockException unless the caller
							// owns the object's monitor. This thread then holds both the barrier
							// and that object.
							System.Threading.Monitor.Enter(syncObject = it.Current);
							try
							{
								System.Threading.Monitor.Pulse(it.Current);
							}
							finally
							{
								System.Threading.Monitor.Exit(syncObject);
							}
						}
						
						// Waiting releases the barrier lock so that leave() can run and finish the
						// close.
						while (state == STATE_CLOSING)
						{
							System.Threading.Monitor.Wait(this);
						}
					}
					else
						state = STATE_CLOSED;
				}
			}
		}
		
		public void  open()
		{
			lock (this)
			{
				if (state != STATE_OPEN)
				{
					if (state == STATE_CLOSING)
						throw new System.SystemException("Internal error : Barrier state = CLOSING in entry to open()");
					state = STATE_OPEN;
					
					// Wakes the threads blocked in cross() so they can recheck the state.
					System.Threading.Monitor.PulseAll(this);
				}
			}
		}
	}
}
