/*
 * Manages a set of connections for one client and flushes them on a separate flusher thread,
 * adjusting each connection's flush interval as it goes. addConnection starts the flusher thread
 * on the first connection, and in detached mode also an owner thread that runs the client's own
 * dispatcher. Each new connection is then registered with the flusher, which gives it a
 * FlushContext with its own timer. Writers report activity through flushHints, and the timer
 * events that follow flush pending writes and widen or narrow that connection's interval. Other
 * threads hand work to the flusher as DPC actions posted to its dispatcher, and can wait for them
 * to finish. removeConnection unregisters a connection and stops the threads once the list is
 * empty.
 */
using System;
using System.Threading;
using System.Collections;

using Welrano.Client.IO;
using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs;
using Welrano.Client.Sys;

namespace Welrano.Client.Lwc.IO
{
	public sealed class LwcClient:LwcObject, ILwcClient
	{
		/// <summary>
		/// Counters shared by the client and its flusher thread. The *Last fields hold a snapshot
		/// taken at each dump, so the next dump can print how much each counter grew since then.
		/// </summary>
		private class Statistics:SysStatistics, ILwcClientStatistics
		{
			private SysTrace trace;

			internal int connectionCount = 0;

			/// <summary>
			/// totalFlushIntervals and numFlushIntervalChanges add up every interval set at
			/// registration or at a timer reset; avgFlushInt is their quotient.
			/// </summary>
			internal long totalFlushIntervals = 0;
			internal int numFlushIntervalChanges = 0;
			internal int numFlushIntervalIncreased = 0;
			internal int numFlushIntervalDecreased = 0;
			internal int numFlushIntervalUnchanged = 0;

			internal long numTimerFlushes = 0;
			private long numTimerFlushesLast = 0;
			internal long numNonTimerFlushes = 0;
			private long numNonTimerFlushesLast = 0;
			private int numFlushIntervalIncreasedLast = 0;
			private int numFlushIntervalDecreasedLast = 0;
			private int numFlushIntervalUnchangedLast = 0;

			internal Statistics(SysTrace trace)
			{
				this.trace = trace;
			}

			private void stampLast()
			{
				numTimerFlushesLast = numTimerFlushes;
				numNonTimerFlushesLast = numNonTimerFlushes;
				numFlushIntervalIncreasedLast = numFlushIntervalIncreased;
				numFlushIntervalDecreasedLast = numFlushIntervalDecreased;
				numFlushIntervalUnchangedLast = numFlushIntervalUnchanged;
			}

			protected override void init()
			{
				stampLast();
			}

			protected override void dump()
			{
				String msg;
				long numFlushes = numTimerFlushes + numNonTimerFlushes;
				// Integer percentages of all flushes: 30 timer flushes and 10 non-timer flushes
				// give 75 and 25. With no flushes, both are 0.
				long percentTimer = (numFlushes > 0) ? (numTimerFlushes * 100) / numFlushes : 0;
				long percentNonTimer = (numFlushes > 0) ? (numNonTimerFlushes * 100) / numFlushes : 0;

				msg = "[<LWCClient> STATS]\n";
				msg += " connCount " + connectionCount;
				msg += " avgFlushInt " + (totalFlushIntervals / numFlushIntervalChanges);
				msg += " flushes{ " + numTimerFlushes + "(" + (numTimerFlushes - numTimerFlushesLast) + "=" + percentTimer + "%) ";
				msg += numNonTimerFlushes + "(" + (numNonTimerFlushes - numNonTimerFlushesLast) + "=" + percentNonTimer + "%) ";
				msg += "}";
				msg += " flushIntChngs{ " + numFlushIntervalIncreased + "(" + (numFlushIntervalIncreased - numFlushIntervalIncreasedLast) + ") ";
				msg += numFlushIntervalDecreased + "(" + (numFlushIntervalDecreased - numFlushIntervalDecreasedLast) + ") ";
				msg += numFlushIntervalUnchanged + "(" + (numFlushIntervalUnchanged - numFlushIntervalUnchangedLast) + ") ";
				msg += (totalFlushIntervals / numFlushIntervalChanges);
				msg += "}\n";

				trace.writeln(msg, SysConfig.TRACE_LEVEL_INFO);
				// Re-stamped after writing, so the bracketed deltas in the next dump cover only
				// the period since this one.
				stampLast();
			}
		}

		/// <summary>
		/// Base for threads that run their own dispatch loop. Other threads hand work to it by
		/// posting DPCAction events to its dispatcher, and those events reach handleEvent on the
		/// loop thread.
		/// </summary>
		private abstract class LwcClientThread:LwcObject, IEvsPortEventHandler
		{
			/// <summary>
			/// One queued request: opcode picks the operation and opdata is its argument. When sync
			/// is set, the poster blocks on this object until complete becomes true.
			/// </summary>
			protected internal class DPCAction
			{
				internal int opcode;
				internal Object opdata;
				internal bool sync;
				internal bool complete = false;

				internal DPCAction(int opcode, Object opdata, bool sync)
				{
					this.opcode = opcode;
					this.opdata = opdata;
					this.sync = sync;
				}
			}

			private volatile bool flgRunning = false;
			protected internal String name = null;
			protected internal ILwcClient client = null;
			protected internal Thread thread = null;
			protected internal IEvsDispatcher dispatcher = null;

			internal LwcClientThread(String name, ILwcClient client, IEvsDispatcher dispatcher, SysTrace trace)
			{
				this.trace = trace;
				
				this.name = name;
				this.client = client;
				this.dispatcher = dispatcher;
				// A null dispatcher gives the thread a private one. OwnerThread passes the
				// client's dispatcher; FlushThread passes null.
				if (this.dispatcher == null)
				{
					this.dispatcher = EvsDispatcher.create("LWCClientThread-" + name, true, null);
				}
			}

			private void threadEntry()
			{
				// The loop thread acquires its dispatcher before dispatching. For the owner thread
				// this is the client's dispatcher, which is why LwcClient.acquire throws in
				// detached mode.
				dispatcher.acquire();

				// Wakes start(), which waits for flgRunning under the same lock, so start returns
				// only once the loop is about to run.
				lock(this)
				{
					flgRunning = true;
					Monitor.Pulse(this);
				}

				while(flgRunning)
				{
					try
					{
						// Blocks with -1 until an event arrives. Exceptions from handlers are
						// logged and the loop carries on, so one failing event does not end the
						// thread.
						dispatcher.dispatch(-1);
					}
					catch(Exception exception)
					{
						trace.writeln("Thread (" + name + ") - Received exception from dispatch [" + exception.Message + "] Ignoring...", SysConfig.TRACE_LEVEL_WARN);
					}
				}
			}

			internal void start()
			{
				// A second start while a thread exists does nothing.
				if (thread == null)
				{
					thread = new Thread(new ThreadStart(threadEntry));
					thread.Start();
					lock(this)
					{
						// If the flag was set before this wait began, the loop never waits, so an
						// early Pulse is not missed; the re-check also covers spurious wake-ups.
						while(flgRunning == false)
						{
							Monitor.Wait(this);
						}
					}
				}
			}

			internal void stop()
			{
				if (thread != null)
				{
					flgRunning = false;
					// Stopping from the loop thread itself only clears the flag, since joining the
					// current thread would never return; the loop exits after the current event.
					if (thread != Thread.CurrentThread)
					{
						// Posting an action with null data wakes the blocking dispatch(-1) call,
						// so the loop re-reads flgRunning and ends, and Join returns.
						EvsDPCPort.create(true).post(dispatcher, 15, this, null);
						thread.Join();
					}
					thread = null;
				}
			}

			protected internal void executeDPCAction(int opcode, Object opdata, bool sync)
			{
				DPCAction dpcAction = new DPCAction(opcode, opdata, sync);

				// handleEvent runs the action later on the loop thread and then calls
				// completeDPCAction.
				EvsDPCPort.create(true).post(dispatcher, 15, this, dpcAction);

				if (sync)
				{
					lock(dpcAction)
					{
						// complete is read under the lock, so a completion that happens before
						// Wait is still seen and the caller does not block.
						while(dpcAction.complete == false)
						{
							Monitor.Wait(dpcAction);
						}
					}
				}
			}

			protected internal void completeDPCAction(DPCAction dpcAction)
			{
				lock(dpcAction)
				{
					dpcAction.complete = true;
					// Only sync actions have a waiter; async ones are just marked done.
					if (dpcAction.sync)
					{
						Monitor.PulseAll(dpcAction);
					}
				}
			}

			public virtual void handleEvent(IEvsPortEvent portEvent)
			{
			}
		}

		/// <summary>
		/// Runs the dispatch loop of the client's own dispatcher; it is created only in detached
		/// mode.
		/// </summary>
		private class OwnerThread:LwcClientThread
		{
			internal OwnerThread(ILwcClient client, SysTrace trace)
				: base("owner", client, client.getDispatcher(), trace)
			{
			}
		}

		/// <summary>
		/// Owns a private dispatcher that receives both the per-connection flush timers and the DPC
		/// actions. As a result, timer start, reset and stop all run on this thread.
		/// </summary>
		private class FlushThread:LwcClientThread
		{
			/// <summary>
			/// Bit flags, combined with OR in the hints passed to procFlushHints.
			/// </summary>
			internal static readonly int FLUSH_HINT_JUST_WRITTEN = 1;
			internal static readonly int FLUSH_HINT_JUST_FLUSHED = 2;
			internal static readonly int FLUSH_HINT_IMMEDIATE_FLUSH = 4;

			private const int DPC_ACTION_OPCODE_CONNECTION_REGISTER = 0;
			private const int DPC_ACTION_OPCODE_CONNECTION_UNREGISTER = 1;
			private const int DPC_ACTION_OPCODE_PROC_JUST_FLUSHED = 2;

			private const int FLUSH_TIMER_INTERVAL_SAME = 0;
			private const int FLUSH_TIMER_INTERVAL_INCREASE = 1;
			private const int FLUSH_TIMER_INTERVAL_DECREASE = 2;

			internal FlushThread(ILwcClient client, SysTrace trace)
				: base("flusher", client, null, trace)
			{
			}

			/// <summary>
			/// Changes currentInterval and restarts the timer. INCREASE moves the interval toward
			/// maxLatency by lambda: with maxLatency 1000, lambda 0.01 and an interval of 500,
			/// 0.01*1000 + 0.99*500 = 505. DECREASE scales it by beta: 500*0.60 = 300. SAME keeps
			/// it as it is.
			/// </summary>
			private void resetFlushTimer(long currentTime, FlushContext flushContext, int direction)
			{
				if (direction == FLUSH_TIMER_INTERVAL_SAME)
				{
					((Statistics) client.getStatistics()).numFlushIntervalUnchanged++;
				}
				else if (direction == FLUSH_TIMER_INTERVAL_INCREASE)
				{
					flushContext.currentInterval = (int) ((flushContext.flushIntervalIncreaseLambda * flushContext.maxLatency) + ((1.0 - flushContext.flushIntervalIncreaseLambda) * flushContext.currentInterval));
					((Statistics) client.getStatistics()).numFlushIntervalIncreased++;
				}
				else
				{
					flushContext.currentInterval = (int) (flushContext.flushIntervalDecreaseBeta * flushContext.currentInterval);
					((Statistics) client.getStatistics()).numFlushIntervalDecreased++;
				}
				((Statistics) client.getStatistics()).totalFlushIntervals += flushContext.currentInterval;
				((Statistics) client.getStatistics()).numFlushIntervalChanges++;
				// The reset time is moved back by maxLatency - currentInterval: for an interval of
				// 300 it is currentTime - 700. Measured from that point, the maxLatency period the
				// timer started with ends 300 after currentTime.
				flushContext.flushTimer.reset(currentTime - (flushContext.maxLatency - flushContext.currentInterval));
			}

			private void procJustFlushedHint(FlushContext flushContext)
			{
				// Callers outside the flusher thread post an async action, so procFlushHints does
				// not wait while it holds the FlushContext lock. The reset then runs on the
				// flusher thread.
				if (thread != Thread.CurrentThread)
				{
					executeDPCAction(DPC_ACTION_OPCODE_PROC_JUST_FLUSHED, flushContext, false);
				}
				else
				{
					// The reset uses lastFlushTime rather than the time the action is handled, and
					// a write-driven flush always widens the interval.
					resetFlushTimer(flushContext.lastFlushTime, flushContext, FLUSH_TIMER_INTERVAL_INCREASE);
				}
			}

			internal void registerConnection(LwcConnection lwcConnection)
			{
				if (thread != Thread.CurrentThread)
				{
					// Sync, so that on return the FlushContext is attached and procFlushHints can
					// read it.
					executeDPCAction(DPC_ACTION_OPCODE_CONNECTION_REGISTER, lwcConnection, true);
				}
				else
				{
					// Sets minLatency 30, maxLatency 1000, an increase lambda of 0.01 and a
					// decrease beta of 0.60. The first interval is maxLatency.
					FlushContext flushContext = new FlushContext(lwcConnection, 30, 1000, 0.01, 0.60);

					flushContext.currentInterval = flushContext.maxLatency;
					flushContext.flushTimer.start(dispatcher, 15, flushContext.currentInterval, this, flushContext);

					lwcConnection.setAttachment(flushContext);

					((Statistics) client.getStatistics()).totalFlushIntervals += flushContext.currentInterval;
					((Statistics) client.getStatistics()).numFlushIntervalChanges++;
				}
			}
			
			/// <summary>
			/// Runs on the caller's thread and locks the FlushContext, so it does not interleave
			/// with the timer handler's use of lastWriteTime and lastFlushTime. The connection must
			/// already be registered, or the attachment is null. For example, hints 5
			/// (JUST_WRITTEN|IMMEDIATE_FLUSH) records the write time, flushes, turns hints into 7,
			/// counts a non-timer flush and schedules an interval increase.
			/// </summary>
			internal void procFlushHints(LwcConnection lwcConnection, int hints)
			{
				FlushContext flushContext = (FlushContext) lwcConnection.getAttachment();
				long currentTime;
				DateTime dateTime = DateTime.Now;

				// Milliseconds counted from a fixed tick offset. These values are only compared
				// and subtracted, never used as absolute times.
				currentTime = (dateTime.Ticks - 0x089f7ff5f7b58000L) / TimeSpan.TicksPerMillisecond;

				lock(flushContext)
				{
					if ((hints & FLUSH_HINT_JUST_WRITTEN) > 0)
					{
						flushContext.lastWriteTime = currentTime;
					}
					if ((hints & FLUSH_HINT_IMMEDIATE_FLUSH) > 0)
					{
						// If flush throws EIOFlushPendingException, JUST_FLUSHED is not added, so
						// only the write time is updated.
						try
						{
							flushContext.lwcConnection.getUnderlyingConnection().flush(null);
							hints |= FLUSH_HINT_JUST_FLUSHED;
						}
						catch (EIOFlushPendingException)
						{
						}
					}
					if ((hints & FLUSH_HINT_JUST_FLUSHED) > 0)
					{
						((Statistics) client.getStatistics()).numNonTimerFlushes++;
						flushContext.lastFlushTime = currentTime;
						procJustFlushedHint(flushContext);
					}
				}
			}

			internal void unregisterConnection(LwcConnection lwcConnection)
			{
				if (thread != Thread.CurrentThread)
				{
					// Sync, so the timer is stopped before removeConnection takes the connection
					// out of the list and possibly stops this thread.
					executeDPCAction(DPC_ACTION_OPCODE_CONNECTION_UNREGISTER, lwcConnection, true);
				}
				else
				{
					FlushContext flushContext = (FlushContext) lwcConnection.getAttachment();

					lwcConnection.setAttachment(null);

					flushContext.flushTimer.stop();
				}
			}

			public override void handleEvent(IEvsPortEvent portEvent)
			{
				// Type 0 events carry a FlushContext from a connection's timer; type 1 events
				// carry DPCAction objects.
				if (portEvent.getType() == 0)
				{
					if (portEvent.getData() is FlushContext)
					{
						FlushContext flushContext = (FlushContext) portEvent.getData();
						long currentTime;
						DateTime dateTime = DateTime.Now;

						currentTime = (dateTime.Ticks - 0x089f7ff5f7b58000L) / TimeSpan.TicksPerMillisecond;

						lock(flushContext)
						{
							// Flushes only when a write came at or after the last flush. Otherwise
							// the interval is kept and nothing is flushed.
							if (flushContext.lastWriteTime >= flushContext.lastFlushTime)
							{
								try
								{
									flushContext.lwcConnection.getUnderlyingConnection().flush(null);
									((Statistics) client.getStatistics()).numTimerFlushes++;
									flushContext.lastFlushTime = currentTime;
									// A recent last write widens the interval and an older one
									// narrows it: with minLatency 30, a write 20 before this flush
									// causes an increase, while one 200 before causes a decrease
									// by beta.
									if ((currentTime - flushContext.lastWriteTime) <= flushContext.minLatency)
									{
										resetFlushTimer(currentTime, flushContext, FLUSH_TIMER_INTERVAL_INCREASE);
									}
									else
									{
										resetFlushTimer(currentTime, flushContext, FLUSH_TIMER_INTERVAL_DECREASE);
									}
								}
								catch(Exception exception)
								{
									trace.writeln("Thread (" + name + ") - Error on flush [" + exception.Message + "] Ignoring...", SysConfig.TRACE_LEVEL_WARN);
								}
							}
							else
							{
								resetFlushTimer(currentTime, flushContext, FLUSH_TIMER_INTERVAL_SAME);
							}
						}
					}
					else
					{
						throw new SystemException("LWC client thread (" + name + ") - Internal error : Received an invalid timer event!");
					}
				}
				else if (portEvent.getType() == 1)
				{
					if (portEvent.getData() is DPCAction)
					{
						DPCAction dpcAction = (DPCAction) portEvent.getData();

						switch (dpcAction.opcode)
						{
							case DPC_ACTION_OPCODE_CONNECTION_REGISTER:
								registerConnection((LwcConnection) dpcAction.opdata);
								break;
							case DPC_ACTION_OPCODE_CONNECTION_UNREGISTER:
								unregisterConnection((LwcConnection) dpcAction.opdata);
								break;
							case DPC_ACTION_OPCODE_PROC_JUST_FLUSHED:
								procJustFlushedHint((FlushContext) dpcAction.opdata);
								break;
							default:
								throw new SystemException("LWC client thread (" + name + ") - Internal error : Received an INVALID DPC action opcode!");
						}
						// Marked done only after the operation returns, which releases a sync
						// caller.
						completeDPCAction(dpcAction);
					}
				}
			}

			/// <summary>
			/// Per-connection flush state, attached to its LwcConnection. The times it holds use
			/// the millisecond clock computed in procFlushHints and handleEvent.
			/// </summary>
			private class FlushContext:LwcObject
			{
				internal LwcConnection lwcConnection;
				internal IEvsTimerPort flushTimer;
				
				internal int minLatency;
				internal int maxLatency;
				
				internal long lastWriteTime;
				internal long lastFlushTime;
				
				internal double flushIntervalIncreaseLambda;
				internal double flushIntervalDecreaseBeta;

				internal int currentInterval;

				internal FlushContext(LwcConnection lwcConnection, int minLatency, int maxLatency, double flushIntervalIncreaseLambda, double flushIntervalDecreaseBeta)
				{
					this.lwcConnection = lwcConnection;
					flushTimer = EvsTimerPort.create(true);
					this.minLatency = minLatency;
					this.maxLatency = maxLatency;
					this.flushIntervalIncreaseLambda = flushIntervalIncreaseLambda;
					this.flushIntervalDecreaseBeta = flushIntervalDecreaseBeta;
				}
			}
		}

		/// <summary>
		/// Same values as FlushThread's flags, exposed at client level for callers of flushHints.
		/// </summary>
		internal static readonly int FLUSH_HINT_JUST_WRITTEN = FlushThread.FLUSH_HINT_JUST_WRITTEN;
		internal static readonly int FLUSH_HINT_JUST_FLUSHED = FlushThread.FLUSH_HINT_JUST_FLUSHED;
		internal static readonly int FLUSH_HINT_IMMEDIATE_FLUSH = FlushThread.FLUSH_HINT_IMMEDIATE_FLUSH;

		private String id = null;
		private IEvsDispatcher dispatcher = null;
		private ArrayList connectionList = null;
		private bool flgDetached;
		private OwnerThread owner = null;
		private FlushThread flusher = null;
		private Statistics statistics = null;

		private LwcClient(bool flgDetached)
		{
			// id is the current time in milliseconds as text and appears in the trace prefix.
			id = (System.DateTime.Now.Ticks / TimeSpan.TicksPerMillisecond).ToString();

			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_LWC_CLIENT_TRACE_LEVEL);
			trace.updatePrefix("Lwc Client (" + id + ")");
			
			dispatcher = EvsDispatcher.create("LWCClient", true, null);
			connectionList = new ArrayList(4);
			this.flgDetached = flgDetached;
			// The statistics trace takes its level from its own parameter, separate from the
			// client trace.
			statistics = new Statistics(SysTrace.create(SysConfigParams.PARAM_LWC_CLIENT_STATS_TRACE_LEVEL));
		}

		public static ILwcClient create(bool flgDetached)
		{
			return new LwcClient(flgDetached);
		}

		internal void flushHints(LwcConnection lwcConnection, int hints)
		{
			// Needs a started flusher, which exists only while at least one connection is
			// registered.
			flusher.procFlushHints(lwcConnection, hints);
		}

		public void acquire()
		{
			// In detached mode the owner thread dispatches the client's dispatcher, so no other
			// thread may take it.
			if (flgDetached)
			{
				trace.writeln("Attempt to acquire a detached LWC.", SysConfig.TRACE_LEVEL_ERROR);
				throw new ELwcException("acquire", "LWC operating in detached mode. Cannot transfer ownership");
			}
			else
			{
				dispatcher.acquire();
			}
		}

		public IEvsDispatcher getDispatcher()
		{
			return dispatcher;
		}

		public ILwcClientStatistics getStatistics()
		{
			return statistics;
		}

		public ILwcConnection addConnection(String id, IIOConnection ioConnection, ILwcConnectionDropHandler dropHandler)
		{
			LwcConnection lwcConnection = null;

			// The argument checks run only when isChecked is set.
			if (isChecked)
			{
				if (ioConnection == null)
				{
					throw new System.ArgumentException("null I/O connection");
				}
				if (dropHandler == null)
				{
					throw new System.ArgumentException("null connection drop handler");
				}
			}
			try
			{
				// The lock serialises adds and removes with thread start and stop, so the threads
				// are created once for the first connection and stopped once after the last one.
				lock(connectionList)
				{
					lwcConnection = new LwcConnection(id, this, ioConnection, dropHandler);

					connectionList.Add(lwcConnection);
					
					if (flgDetached && owner == null)
					{
						owner = new OwnerThread(this, trace);
						owner.start();
					}

					if (flusher == null)
					{
						flusher = new FlushThread(this, trace);
						flusher.start();
					}
					// Sync registration: this blocks until the flusher thread has attached the
					// FlushContext.
					flusher.registerConnection(lwcConnection);

					statistics.connectionCount++;
					// Statistics dumping starts with the first connection, but only when enabled
					// in config. removeConnection stops it when the list empties.
					if (connectionList.Count == 1 && ((bool) SysConfig.getConfigValue(SysConfigParams.PARAM_LWC_CLIENT_STATS_ENABLE, false)) == true)
					{
						int statsInterval = (int) SysConfig.getConfigValue(SysConfigParams.PARAM_LWC_CLIENT_STATS_INTERVAL, 1.0);

						statistics.startDump(statsInterval);
					}
				}
			}
			catch(Exception exception)
			{
				trace.writeln("Received exception while adding connection - " + exception.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
				// Rolls back a partly added connection; if it was the only one, removeConnection
				// also stops the threads. Failures here are logged, and the original exception is
				// still raised.
				try
				{
					if (lwcConnection != null)
					{
						removeConnection(lwcConnection);
					}
				}
				catch(Exception)
				{
					trace.writeln("Received exception in cleaning up after failing to add connection - " + exception.Message + ". Ignoring...", SysConfig.TRACE_LEVEL_WARN);
				}
				// An ELwcException passes through unchanged; anything else is wrapped with the
				// operation's name.
				if (exception is ELwcException)
				{
					throw exception;
				}
				else
				{
					throw new ELwcException("addConnection", exception);
				}
			}
			return lwcConnection;
		}
	
		public void removeConnection(ILwcConnection lwcConnection)
		{
			if (isChecked && lwcConnection == null)
			{
				throw new System.ArgumentException("null connection");
			}
			try
			{
				lock(connectionList)
				{
					// Unknown or already removed connections are skipped, but the empty-list
					// shutdown below still runs.
					if (connectionList.IndexOf(lwcConnection) != -1)
					{
						// Unregistering comes before stopping the flusher, because it needs the
						// running flusher thread to process the sync action.
						flusher.unregisterConnection((LwcConnection) lwcConnection);
						connectionList.Remove(lwcConnection);

						statistics.connectionCount--;
					}
					if (connectionList.Count == 0)
					{
						if (flgDetached && owner != null)
						{
							owner.stop();
							owner = null;
						}
							
						// The null check covers a second removal after the threads are already
						// stopped.
						if (flusher != null)
						{
							flusher.stop();
							flusher = null;
						}

						statistics.stopDump();
					}
				}
			}
			catch(Exception exception)
			{
				trace.writeln("Received exception while removing connection - " + exception.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
				if (exception is ELwcException)
				{
					throw exception;
				}
				else
				{
					throw new ELwcException("removeConnection", exception);
				}
			}
		}

		public void dispatch(int timeout)
		{
			try
			{
				// Timeouts are swallowed, so a timed dispatch simply returns when no event
				// arrived. Other errors are wrapped as in addConnection.
				dispatcher.dispatch(timeout);
			}
			catch(EEvsTimeoutException)
			{
			}
			catch(Exception exception)
			{
				trace.writeln("Received exception on dispatch - " + exception.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
				if (exception is ELwcException)
				{
					throw exception;
				}
				else
				{
					throw new ELwcException("dispatch", exception);
				}
			}
		}
	}
}
