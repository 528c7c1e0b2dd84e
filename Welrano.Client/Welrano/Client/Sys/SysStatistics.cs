using System;
using System.Threading;

namespace Welrano.Client.Sys {
	/// <summary>
	/// Base class for all component statistics
	/// </summary>
	public abstract class SysStatistics {
		private StatsThread thread = null;

		/// <summary>
		/// Initialize client specific statistics
		/// </summary>
		protected abstract void init ();
		/// <summary>
		/// Dump client specific statistics
		/// </summary>
		protected abstract void dump ();

		/// <summary>
		/// Start dumping statistics in background thread
		/// </summary>
		/// <param name="interval">dump interval in seconds</param>
		public void startDump (int interval) {
			// Each instance allows one dumping thread. A second start without stopDump throws, and
			// after stopDump the dump can be started again.
			if (thread == null) {
				thread = new StatsThread (interval, this);
				thread.start ();
			} else
				throw new InvalidOperationException
						("Background thread already started");
		}

		/// <summary>
		/// Stop dumping statistics in background thread
		/// </summary>
		public void stopDump () {
			if (thread != null) {
				// Blocks until the background thread has exited, so dump() is not running when
				// this returns.
				thread.stop ();
				thread = null;
			}
		}

		private class StatsThread {
			SysStatistics stats;
			volatile int interval;
			Thread thread = null;

			internal StatsThread (int interval, SysStatistics stats) {
				this.interval = interval;
				this.stats = stats;
				thread = new Thread (new ThreadStart (run));
				// A background thread does not keep the process alive if stopDump is never called.
				thread.IsBackground = true;
			}

			internal void start () {
				thread.Start ();
			}

			internal void stop () {
				// Interval is zeroed before Interrupt so the loop also exits when the interrupt
				// arrives during dump() rather than during Sleep.
				interval = 0;
				thread.Interrupt ();
				thread.Join ();
			}

			#region Runnable Implementation

			internal void run () {

				// Runs once on the background thread, before the first interval elapses.
				stats.init ();
				while (interval > 0) {
					try {
						// The interval is in seconds, so 5 sleeps 5000 ms. A value of 0 or less
						// ends the loop right after init.
						Thread.Sleep (interval * 1000);
						stats.dump ();
					} catch (ThreadInterruptedException) {
						interval = 0;
					}
				}
			}

			#endregion

		}
	};
}
