/*
 * Runs a single-owner event loop that delivers user, timer and network-readiness events to the
 * sinks of the events. Callers add events through the internal schedule methods: user events go
 * straight into the shared scheduler, timers into a timer heap, and network events into a
 * channel-interest heap. On the owner thread, dispatch repeatedly drains the scheduler, runs a
 * select over registered channels, moves expired timers and selected network events into the
 * scheduler, and hands each ready event to its sink. In threaded mode the scheduler object is both
 * the lock and the monitor, so other threads can add user events while the owner dispatches. When
 * a ready-event limit is configured, user events are throttled with high and low watermarks. Event
 * classes are numbered 0 user, 1 timer, 2 accept, 3 connect, 4 read and 5 write.
 */
namespace Welrano.Client.Evs.Cs
{
    using System;
    using System.Text;
    using System.Threading;
    using Welrano.Client.Sys;

    /// <summary>
    /// Only the owner thread may dispatch or touch timers and network interests when checks are on;
    /// other threads may add only user events. The Statistics object also holds
    /// scheduledEventCount, which isHot and acquire use to decide whether ownership may change.
    /// </summary>
    public sealed class EvsDispatcher : EvsObject, IEvsDispatcher
    {
        /// <summary>
        /// Process-wide counter used only to build default names for dispatchers created without
        /// one.
        /// </summary>
        private static SysAtomicInteger nameIndex;
        private string name;
        private EvsDispatcher.Parameters parameters;
        private EvsSelector selector;
        private EvsScheduler scheduler;
        private EvsTimerHeap timerHeap;
        private EvsChannelInterestHeap interestHeap;
        /// <summary>
        /// Volatile because dispatchReadyEvents replaces this reference with the list returned by
        /// the scheduler, and getReadyEventCount may read it from another thread.
        /// </summary>
        private volatile EvsListHead readyEventList;
        /// <summary>
        /// Scratch list reused on every pass to collect expired timers before they are handed to
        /// the scheduler.
        /// </summary>
        private EvsListHead expiredTimerEventList;
        /// <summary>
        /// Scratch list reused on every pass to collect events whose channels were reported ready
        /// by select.
        /// </summary>
        private EvsListHead selectedNetworkEventList;
        /// <summary>
        /// When true, every access to the scheduler is wrapped in lock(scheduler), and scheduler is
        /// also the monitor for flow-control waits.
        /// </summary>
        private bool threaded;
        /// <summary>
        /// Volatile so that acquire on one thread and the owner checks on others see the latest
        /// owner.
        /// </summary>
        private volatile Thread owner;
        /// <summary>
        /// Set only for the duration of dispatch; other threads read it to decide whether to wake a
        /// blocked select, and acquire reads it to refuse a change of owner.
        /// </summary>
        private volatile bool inDispatch;
        /// <summary>
        /// Sticky flow-control flag, read and written only under the scheduler lock; once set it
        /// stays set until dispatchReadyEvents sees the backlog at or below the low watermark.
        /// </summary>
        private bool inFlowControl;
        private Statistics statistics;
        /// <summary>
        /// Outstanding critical network events; while above zero, dispatch polls the selector even
        /// on passes that already delivered events.
        /// </summary>
        private int numCriticalNetworkEventsScheduled;
        private object attachment;

        static EvsDispatcher()
        {
            EvsDispatcher.nameIndex = SysAtomicInteger.create(true, 0);
        }

        private EvsDispatcher(string name, bool threaded, EvsDispatcher.Parameters parameters)
            : base()
        {
            this.trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_DISP_TRACE_LEVEL);
            // A null name yields "EVSDispatcher#" plus the next counter value, e.g. 1 for the
            // first unnamed dispatcher.
            this.name = name == null ? "EVSDispatcher#" + EvsDispatcher.nameIndex.increment().value : new StringBuilder(name).ToString();
            // Keeps its own copy of the parameters, so later changes to the caller's object do not
            // alter watermarks; null gives flow control off and no timestamps.
            this.parameters = parameters == null ? EvsDispatcher.Parameters.create() : (EvsDispatcher.Parameters)parameters.Clone();
            this.selector = EvsSelector.create();
            this.scheduler = EvsScheduler.create();
            this.timerHeap = EvsTimerHeap.create();
            this.interestHeap = EvsChannelInterestHeap.create(this.selector);
            this.readyEventList = EvsListHead.create();
            this.expiredTimerEventList = EvsListHead.create();
            this.selectedNetworkEventList = EvsListHead.create();
            this.statistics = new EvsDispatcher.Statistics(this.name, SysTrace.create(SysConfigParams.PARAM_EVS_DISP_STATS_TRACE_LEVEL), threaded);
            this.threaded = threaded;
            // The creating thread is the first owner; acquire can move ownership later.
            this.owner = Thread.CurrentThread;
        }

        /// <summary>
        /// Collects network events that are ready, appends them to the scheduler, and returns true
        /// if any were selected. The wait is bounded by both the caller's timeout and the earliest
        /// timer expiry, so a pending timer is never delayed by a long select.
        /// </summary>
        private bool scheduleReadyNetworkEvents(int timeout)
        {
            EvsDispatcherEvent event_ = null;
            int num;
            int num2;
            EvsSelector.SelectedList selectedList = null;
            bool result = false;
            // Pending channel closes are processed before selecting, so closed channels are not
            // part of this select.
            if (this.interestHeap.getCloseQueueSize() > 0)
            {
                this.interestHeap.flushCloseQueue();
            }
            num = this.timerHeap.getMinExpiryTime();
            // Example: timeout 500 and the nearest timer due in 20 gives a select of at most 20.
            num2 = Math.Min(timeout, num);
            // A zero wait polls only when some channel interest is registered; with no interests
            // and nothing to wait for, select is skipped entirely.
            if (num2 == 0 && this.interestHeap.getSize() > 0)
            {
                this.statistics.numSelectsNow += 1L;
                selectedList = this.selector.select(0);
            }
            else if (num2 > 0)
            {
                this.statistics.numSelects += 1L;
                selectedList = this.selector.select(num2);
            }
            else
            {
                selectedList = null;
            }
            if (selectedList != null)
            {
                // Each selected handle can yield up to four events, appended in the order accept,
                // read, connect, write. Every event taken is also removed from the interest heap,
                // so a registration fires at most once and must be scheduled again to be selected
                // again.
                for (int i = selectedList.minIndex; i < selectedList.handles.Length; i++)
                {
                    EvsChannelInterestHeap.Interest interest = this.interestHeap.lookupInterest(selectedList.handles[i]);
                    if (interest.isAcceptReady())
                    {
                        event_ = interest.getAcceptEvent();
                        this.interestHeap.removeInterest(interest.getChannel(), event_);
                        this.selectedNetworkEventList.append(event_);
                        this.statistics.numAcceptReadyEvSchedForDispatch += 1L;
                    }
                    if (interest.isReadReady())
                    {
                        event_ = interest.getReadEvent();
                        this.interestHeap.removeInterest(interest.getChannel(), event_);
                        this.selectedNetworkEventList.append(event_);
                        this.statistics.numReadReadyEvSchedForDispatch += 1L;
                    }
                    if (interest.isConnectReady())
                    {
                        event_ = interest.getConnectEvent();
                        this.interestHeap.removeInterest(interest.getChannel(), event_);
                        this.selectedNetworkEventList.append(event_);
                        this.statistics.numConnectReadyEvSchedForDispatch += 1L;
                    }
                    if (interest.isWriteReady())
                    {
                        event_ = interest.getWriteEvent();
                        this.interestHeap.removeInterest(interest.getChannel(), event_);
                        this.selectedNetworkEventList.append(event_);
                        this.statistics.numWriteReadyEvSchedForDispatch += 1L;
                    }
                }
            }
            // The result is taken before the list is handed to the scheduler.
            if (this.selectedNetworkEventList.getListSize() > 0)
            {
                result = true;
            }
            if (this.threaded)
            {
                lock (this.scheduler)
                {
                    this.scheduler.addEvents(this.selectedNetworkEventList);
                }
            }
            else
            {
                this.scheduler.addEvents(this.selectedNetworkEventList);
            }
            return result;
        }

        /// <summary>
        /// Moves every expired timer into the scheduler and returns true if there was at least one.
        /// </summary>
        private bool scheduleReadyTimerEvents()
        {
            EvsDispatcherEvent event_ = null;
            while ((event_ = this.timerHeap.getExpired()) != null)
            {
                this.statistics.numTimerEvSchedForDispatch += 1L;
                this.expiredTimerEventList.append(event_);
            }
            if (this.expiredTimerEventList.getListSize() > 0)
            {
                event_ = (EvsDispatcherEvent)this.expiredTimerEventList.getNext();
                while (event_ != null)
                {
                    // Each expired timer is added back to the timer heap with an interval of 0
                    // before the list goes to the scheduler.
                    this.timerHeap.addTimer(0, event_);
                    event_ = (EvsDispatcherEvent)event_.getNext();
                }
                if (this.threaded)
                {
                    lock (this.scheduler)
                    {
                        this.scheduler.addEvents(this.expiredTimerEventList);
                    }
                }
                else
                {
                    this.scheduler.addEvents(this.expiredTimerEventList);
                }
                return true;
            }
            return false;
        }

        public static IEvsDispatcher create(string name, bool threaded, EvsDispatcher.Parameters parameters)
        {
            return new EvsDispatcher(name, threaded, parameters);
        }

        /// <summary>
        /// Queues a class 0 event for the next drain of the scheduler. It may be called from any
        /// thread; in threaded mode non-owner callers can be blocked by flow control.
        /// </summary>
        internal void scheduleUserEvent(EvsDispatcherEvent evnt)
        {
            // Argument checks run only when checking is enabled on this object; otherwise bad
            // input goes straight to the scheduler.
            if (this.isChecked)
            {
                if (evnt == null)
                {
                    throw new ArgumentException("Null event");
                }
                if (evnt.getClazz() != 0)
                {
                    throw new ArgumentException("Invalid event class");
                }
                if (this != evnt.getSource())
                {
                    throw new ArgumentException("Event is not owned by dispatcher");
                }
            }
            this.statistics.numUserEvSchedByUser += 1L;
            if (this.parameters.tsNonTimerEvents)
            {
                evnt.setScheduleTime();
            }
            if (this.threaded)
            {
                lock (this.scheduler)
                {
                    // The assignment keeps inFlowControl set once the backlog reaches HWM (only
                    // when MAX > 0). Example: MAX 100, HWM 80, LWM 20 means callers block at 80
                    // queued events and resume only after the owner drains the scheduler to 20 or
                    // fewer. The owner thread never waits here, since it is the only thread that
                    // drains the queue and waiting would stall dispatch.
                    while ((this.inFlowControl = this.inFlowControl || this.parameters.readyEventCountMAX > 0 && this.scheduler.getSize() >= this.parameters.readyEventCountHWM) && Thread.CurrentThread != this.owner)
                    {
                        try
                        {
                            this.statistics.numUserEvSchedFCWaits += 1L;
                            // Released by PulseAll in dispatchReadyEvents when the backlog falls
                            // to the low watermark; the loop re-tests the condition after every
                            // wake.
                            Monitor.Wait(this.scheduler);
                        }
                        catch (ThreadInterruptedException)
                        {
                        }
                    }
                    this.statistics.scheduledEventCount.increment();
                    this.statistics.numUserEvSchedForDispatch += 1L;
                    this.scheduler.addEvent(evnt);
                }
                // A select already blocked in dispatch would not notice the new event until its
                // timeout, so it is woken to return early.
                if (this.inDispatch)
                {
                    this.statistics.numSelectWakeups += 1L;
                    this.selector.wakeup();
                }
            }
            else
            {
                this.statistics.scheduledEventCount.increment();
                this.statistics.numUserEvSchedForDispatch += 1L;
                this.scheduler.addEvent(evnt);
            }
        }

        /// <summary>
        /// Adds a class 1 event to the timer heap to expire after interval; it enters the scheduler
        /// only when scheduleReadyTimerEvents finds it expired. The scheduled count rises here and
        /// is lowered only by unscheduleTimerEvent, not on dispatch.
        /// </summary>
        internal void scheduleTimerEvent(int interval, EvsDispatcherEvent evnt)
        {
            if (this.isChecked)
            {
                if (interval < 0)
                {
                    throw new ArgumentException("Interval cannot be negative");
                }
                if (evnt == null)
                {
                    throw new ArgumentException("Null event");
                }
                if (1 != evnt.getClazz())
                {
                    throw new ArgumentException("Invalid event class");
                }
                if (this != evnt.getSource())
                {
                    throw new ArgumentException("Event is not owned by dispatcher");
                }
                if (Thread.CurrentThread != this.owner)
                {
                    throw new SystemException("Calling thread is not dispatcher owner");
                }
            }
            this.statistics.numTimerEvSchedByUser += 1L;
            this.statistics.scheduledEventCount.increment();
            this.timerHeap.addTimer(interval, evnt);
        }

        /// <summary>
        /// Asks the timer heap to reset the timer relative to lastDispatchTime. When the heap
        /// reports success, the event is also removed from the scheduler, so an expiry already
        /// queued for it is not delivered. The scheduled count is left unchanged.
        /// </summary>
        internal void resetTimerEvent(EvsDispatcherEvent evnt, long lastDispatchTime)
        {
            if (this.isChecked)
            {
                if (Thread.CurrentThread != this.owner)
                {
                    throw new SystemException("Calling thread is not dispatcher owner");
                }
                if (evnt == null)
                {
                    throw new ArgumentException("Null event");
                }
                if (1 != evnt.getClazz())
                {
                    throw new ArgumentException("Invalid event class");
                }
                if (this != evnt.getSource())
                {
                    throw new ArgumentException("Event is not owned by dispatcher");
                }
            }
            if (this.timerHeap.resetTimer(evnt, lastDispatchTime))
            {
                if (this.threaded)
                {
                    lock (this.scheduler)
                    {
                        this.scheduler.removeEvent(evnt);
                    }
                }
                else
                {
                    this.scheduler.removeEvent(evnt);
                }
            }
        }

        /// <summary>
        /// Removes the timer from the heap and, if it was present, from the scheduler, and only
        /// then lowers the scheduled count, so removing the same timer twice lowers it only once.
        /// </summary>
        internal void unscheduleTimerEvent(EvsDispatcherEvent evnt)
        {
            if (this.isChecked)
            {
                if (Thread.CurrentThread != this.owner)
                {
                    throw new SystemException("Calling thread is not dispatcher owner");
                }
                if (evnt == null)
                {
                    throw new ArgumentException("Null event");
                }
                if (1 != evnt.getClazz())
                {
                    throw new ArgumentException("Invalid event class");
                }
                if (this != evnt.getSource())
                {
                    throw new ArgumentException("Event is not owned by dispatcher");
                }
            }
            if (this.timerHeap.removeTimer(evnt))
            {
                if (this.threaded)
                {
                    lock (this.scheduler)
                    {
                        this.scheduler.removeEvent(evnt);
                        this.statistics.scheduledEventCount.decrement();
                    }
                }
                else
                {
                    this.scheduler.removeEvent(evnt);
                    this.statistics.scheduledEventCount.decrement();
                }
            }
        }

        /// <summary>
        /// Registers interest in a channel for an accept, connect, read or write event; the event
        /// becomes ready when a later select reports that channel's handle.
        /// </summary>
        internal void scheduleNetworkEvent(object channel, EvsDispatcherEvent evnt, IAsyncResult result)
        {
            if (this.isChecked)
            {
                if (channel == null)
                {
                    throw new ArgumentException("Null channel");
                }
                if (evnt == null)
                {
                    throw new ArgumentException("Null event");
                }
                if (result == null)
                {
                    throw new ArgumentException("Null result");
                }
                if (this != evnt.getSource())
                {
                    throw new ArgumentException("Event is not owned by dispatcher");
                }
                if (Thread.CurrentThread != this.owner)
                {
                    throw new SystemException("Calling thread is not dispatcher owner");
                }
            }
            // This switch runs even when checks are off, so an event of class 0, 1 or above 5 is
            // rejected before any count or interest is changed.
            switch (evnt.getClazz())
            {
                case 2:
                    {
                        this.statistics.numAcceptReadyEvSchedByUser += 1L;
                        break;
                    }
                case 3:
                    {
                        this.statistics.numConnectReadyEvSchedByUser += 1L;
                        break;
                    }
                case 4:
                    {
                        this.statistics.numReadReadyEvSchedByUser += 1L;
                        break;
                    }
                case 5:
                    {
                        this.statistics.numWriteReadyEvSchedByUser += 1L;
                        break;
                    }
                default:
                    {
                        throw new ArgumentException("Invalid event class!");
                    }
            }
            if (evnt.getCritical())
            {
                this.statistics.numCriticalNetworkEventsScheduled += 1L;
            }
            if (this.parameters.tsNonTimerEvents)
            {
                evnt.setScheduleTime();
            }
            this.statistics.scheduledEventCount.increment();
            this.interestHeap.addInterest(channel, evnt, result);
            if (evnt.getCritical())
            {
                // Lowered again in dispatchReadyEvents when a critical event of class 2 to 5 is
                // delivered.
                this.numCriticalNetworkEventsScheduled++;
            }
        }

        /// <summary>
        /// Removes a registered network interest; the scheduler and the scheduled count are touched
        /// only if the interest heap reports it was still present.
        /// </summary>
        internal void unscheduleNetworkEvent(object channel, EvsDispatcherEvent evnt)
        {
            if (this.isChecked)
            {
                if (Thread.CurrentThread != this.owner)
                {
                    throw new SystemException("Calling thread is not dispatcher owner");
                }
                if (channel == null)
                {
                    throw new ArgumentException("Null channel");
                }
                if (evnt == null)
                {
                    throw new ArgumentException("Null event");
                }
                if (this != evnt.getSource())
                {
                    throw new ArgumentException("Event is not owned by dispatcher");
                }
            }
            if (this.interestHeap.removeInterest(channel, evnt))
            {
                if (this.threaded)
                {
                    lock (this.scheduler)
                    {
                        this.scheduler.removeEvent(evnt);
                        this.statistics.scheduledEventCount.decrement();
                    }
                }
                else
                {
                    this.scheduler.removeEvent(evnt);
                    this.statistics.scheduledEventCount.decrement();
                }
            }
        }

        internal int getScheduledEventCount()
        {
            return this.statistics.scheduledEventCount.value;
        }

        /// <summary>
        /// Read without the scheduler lock, so in threaded mode the sum can be out of date by the
        /// time the caller uses it.
        /// </summary>
        internal int getReadyEventCount()
        {
            return this.scheduler.getSize() + this.readyEventList.getListSize();
        }

        /// <summary>
        /// Delivers every event in the local ready list and returns true if at least one was
        /// handled. New events are pulled from the scheduler only when the local list is empty, so
        /// events scheduled during delivery wait for the next call.
        /// </summary>
        public bool dispatchReadyEvents()
        {
            int num = 0;
            if (this.readyEventList.getListSize() == 0)
            {
                if (this.threaded)
                {
                    lock (this.scheduler)
                    {
                        // The scheduler hands back its ready events as the new local list, so
                        // delivery below runs outside the lock while other threads keep adding
                        // events.
                        this.readyEventList = this.scheduler.getReadyList(this.readyEventList);
                        // Flow control ends only at or below the low watermark, not just below the
                        // high one, which stops waiting callers from waking on every single event.
                        if (this.inFlowControl && this.scheduler.getSize() <= this.parameters.readyEventCountLWM)
                        {
                            this.inFlowControl = false;
                            this.statistics.numUserEvSchedFCNotifies += 1L;
                            Monitor.PulseAll(this.scheduler);
                        }
                    }
                }
                else
                {
                    this.readyEventList = this.scheduler.getReadyList(this.readyEventList);
                }
            }
            EvsDispatcherEvent evsDispatcherEvent;
            while ((evsDispatcherEvent = (EvsDispatcherEvent)this.readyEventList.getNext()) != null)
            {
                // Unlinked before delivery so the handler can schedule the same event again
                // without corrupting the list.
                evsDispatcherEvent.remove();
                int clazz = evsDispatcherEvent.getClazz();
                // Timers stay in the scheduled count after delivery; every other class leaves it
                // here.
                if (clazz != 1)
                {
                    this.statistics.scheduledEventCount.decrement();
                }
                // Timers are always stamped with a dispatch time; other classes only when
                // tsNonTimerEvents is set.
                if (this.parameters.tsNonTimerEvents || clazz == 1)
                {
                    evsDispatcherEvent.setDispatchTime();
                }
                switch (clazz)
                {
                    case 0:
                        {
                            this.statistics.numUserEvDispatched += 1L;
                            break;
                        }
                    case 1:
                        {
                            this.statistics.numTimerEvDispatched += 1L;
                            break;
                        }
                    case 2:
                        {
                            this.statistics.numAcceptReadyEvDispatched += 1L;
                            break;
                        }
                    case 3:
                        {
                            this.statistics.numConnectReadyEvDispatched += 1L;
                            break;
                        }
                    case 4:
                        {
                            this.statistics.numReadReadyEvDispatched += 1L;
                            break;
                        }
                    case 5:
                        {
                            this.statistics.numWriteReadyEvDispatched += 1L;
                            break;
                        }
                    default:
                        {
                            // An unknown class ends the pass with an exception; dispatch wraps it
                            // in a SystemException.
                            throw new Exception("Event class not supported!");
                        }
                }
                if (evsDispatcherEvent.getCritical() && clazz != 0 && clazz != 1)
                {
                    this.numCriticalNetworkEventsScheduled--;
                }
                // An event with no sink is still counted and consumed, but nothing handles it.
                EvsPort port = evsDispatcherEvent.getSink();
                if (port != null)
                {
                    port.handleEvent(evsDispatcherEvent);
                }
                num++;
            }
            return num > 0;
        }

        /// <summary>
        /// True while any scheduled event has not been delivered or removed; registered timers keep
        /// this true until unscheduled.
        /// </summary>
        public bool isHot()
        {
            return this.statistics.scheduledEventCount.value > 0;
        }

        public bool isThreaded()
        {
            return this.threaded;
        }

        public Thread getOwner()
        {
            return this.owner;
        }

        public IEvsDispatcherStatistics getStatistics()
        {
            return this.statistics;
        }

        public void setAttachment(object attachment)
        {
            this.attachment = attachment;
        }

        public object getAttachment()
        {
            return this.attachment;
        }

        /// <summary>
        /// Makes the calling thread the owner. It does nothing if the caller already owns it,
        /// throws busy while a dispatch is running, and throws hot while events are still
        /// scheduled, since those may belong to the current owner's work.
        /// </summary>
        public void acquire()
        {
            if (this.owner != Thread.CurrentThread)
            {
                if (!this.inDispatch)
                {
                    if (!this.isHot())
                    {
                        this.owner = Thread.CurrentThread;
                        return;
                    }
                    throw new EEvsObjectHotException();
                }
                else
                {
                    throw new EEvsObjectBusyException();
                }
            }
        }

        /// <summary>
        /// Runs passes until at least one event is delivered or the timeout runs out; a negative
        /// timeout means wait with no limit. Only the owner may call it; other threads get
        /// EEvsNotOwnerException.
        /// </summary>
        public void dispatch(int timeout)
        {
            if (this.owner == Thread.CurrentThread)
            {
                bool flag = false;
                bool flag2 = false;
                long num = 0L;
                // Set before the try so the finally always clears it, even when a pass throws.
                this.inDispatch = true;
                try
                {
                    // int.MaxValue marks no deadline: elapsed time is then never measured and the
                    // loop ends only when something is delivered.
                    timeout = ((timeout < 0) ? int.MaxValue : timeout);
                    do
                    {
                        if (timeout != int.MaxValue)
                        {
                            // Millisecond timestamp of the start of the pass; only the difference
                            // of two readings is used, so the fixed offset subtracted cancels out.
                            num = (DateTime.Now.Ticks - 621355968000000000L) / System.TimeSpan.TicksPerMillisecond;
                        }
                        flag = this.dispatchReadyEvents();
                        // The selector is skipped when ready events were just delivered, unless
                        // critical network events are outstanding; then it is only polled with 0
                        // so delivery is not held up.
                        if (!flag || this.numCriticalNetworkEventsScheduled > 0)
                        {
                            flag2 = this.scheduleReadyNetworkEvents(flag ? 0 : timeout);
                        }
                        else
                        {
                            flag2 = false;
                        }
                        // Timers are checked on every pass, whether or not select ran.
                        flag2 |= this.scheduleReadyTimerEvents();
                        if (flag2)
                        {
                            // Events that became ready in this pass are delivered at once rather
                            // than waiting for the next pass.
                            flag |= this.dispatchReadyEvents();
                        }
                        if (flag)
                        {
                            break;
                        }
                        if (timeout != int.MaxValue)
                        {
                            // Example: timeout 100 and a pass that took 30 ms leaves 70 for the
                            // next pass; at 0 or below the loop ends. A timeout of 0 therefore
                            // gives exactly one pass.
                            timeout = (int)(timeout - ((DateTime.Now.Ticks - 621355968000000000L) / System.TimeSpan.TicksPerMillisecond - num));
                        }
                    }
                    while (timeout > 0);
                    if (!flag)
                    {
                        // Reached only when no pass delivered anything before the time ran out.
                        throw new EEvsTimeoutException();
                    }
                }
                catch (Exception ex)
                {
                    // Timeouts pass through unchanged; any other failure, including one thrown by
                    // a sink, is rethrown as a SystemException carrying the original message.
                    if (ex is EEvsTimeoutException)
                    {
                        throw (EEvsTimeoutException)ex;
                    }
                    throw new SystemException("Dispatch error [" + ex.Message + "]");
                }
                finally
                {
                    this.inDispatch = false;
                }
            }
            else
            {
                throw new EEvsNotOwnerException();
            }
        }

        /// <summary>
        /// Statistics
        /// </summary>
        private class Statistics : SysStatistics, IEvsDispatcherStatistics, IEvsStatistics, ISysStatistics
        {
            private string name;
            private SysTrace trace;
            /// <summary>
            /// Each field ending in Last holds its counter's value at the previous dump, so dump
            /// can print a change per interval.
            /// </summary>
            private long numUserEvSchedByUserLast;
            private long numUserEvSchedFCWaitsLast;
            private long numUserEvSchedFCNotifiesLast;
            private long numUserEvSchedForDispatchLast;
            private long numUserEvDispatchedLast;
            private long numTimerEvSchedByUserLast;
            private long numTimerEvSchedForDispatchLast;
            private long numTimerEvDispatchedLast;
            private long numAcceptReadyEvSchedByUserLast;
            private long numAcceptReadyEvSchedForDispatchLast;
            private long numAcceptReadyEvDispatchedLast;
            private long numConnectReadyEvSchedByUserLast;
            private long numConnectReadyEvSchedForDispatchLast;
            private long numConnectReadyEvDispatchedLast;
            private long numReadReadyEvSchedByUserLast;
            private long numReadReadyEvSchedForDispatchLast;
            private long numReadReadyEvDispatchedLast;
            private long numWriteReadyEvSchedByUserLast;
            private long numWriteReadyEvSchedForDispatchLast;
            private long numWriteReadyEvDispatchedLast;
            private long numSelectsLast;
            private long numSelectsNowLast;
            private long numSelectWakeupsLast;
            private long numCriticalNetworkEventsScheduledLast;
            internal SysAtomicInteger scheduledEventCount;
            internal long numUserEvSchedByUser;
            internal long numUserEvSchedFCWaits;
            internal long numUserEvSchedFCNotifies;
            internal long numUserEvSchedForDispatch;
            internal long numUserEvDispatched;
            internal long numTimerEvSchedByUser;
            internal long numTimerEvSchedForDispatch;
            internal long numTimerEvDispatched;
            internal long numAcceptReadyEvSchedByUser;
            internal long numAcceptReadyEvSchedForDispatch;
            internal long numAcceptReadyEvDispatched;
            internal long numConnectReadyEvSchedByUser;
            internal long numConnectReadyEvSchedForDispatch;
            internal long numConnectReadyEvDispatched;
            internal long numReadReadyEvSchedByUser;
            internal long numReadReadyEvSchedForDispatch;
            internal long numReadReadyEvDispatched;
            internal long numWriteReadyEvSchedByUser;
            internal long numWriteReadyEvSchedForDispatch;
            internal long numWriteReadyEvDispatched;
            internal long numSelects;
            internal long numSelectsNow;
            internal long numSelectWakeups;
            internal long numCriticalNetworkEventsScheduled;

            internal Statistics(string name, SysTrace trace, bool threaded)
                : base()
            {
                this.name = name;
                this.trace = trace;
                this.scheduledEventCount = SysAtomicInteger.create(threaded, 0);
            }

            /// <summary>
            /// Copies every live counter into its Last field, starting a new interval for dump.
            /// </summary>
            private void stampLast()
            {
                this.numUserEvSchedByUserLast = this.numUserEvSchedByUser;
                this.numUserEvSchedFCWaitsLast = this.numUserEvSchedFCWaits;
                this.numUserEvSchedFCNotifiesLast = this.numUserEvSchedFCNotifies;
                this.numUserEvSchedForDispatchLast = this.numUserEvSchedForDispatch;
                this.numUserEvDispatchedLast = this.numUserEvDispatched;
                this.numTimerEvSchedByUserLast = this.numTimerEvSchedByUser;
                this.numTimerEvSchedForDispatchLast = this.numTimerEvSchedForDispatch;
                this.numTimerEvDispatchedLast = this.numTimerEvDispatched;
                this.numAcceptReadyEvSchedByUserLast = this.numAcceptReadyEvSchedByUser;
                this.numAcceptReadyEvSchedForDispatchLast = this.numAcceptReadyEvSchedForDispatch;
                this.numAcceptReadyEvDispatchedLast = this.numAcceptReadyEvDispatched;
                this.numConnectReadyEvSchedByUserLast = this.numConnectReadyEvSchedByUser;
                this.numConnectReadyEvSchedForDispatchLast = this.numConnectReadyEvSchedForDispatch;
                this.numConnectReadyEvDispatchedLast = this.numConnectReadyEvDispatched;
                this.numReadReadyEvSchedByUserLast = this.numReadReadyEvSchedByUser;
                this.numReadReadyEvSchedForDispatchLast = this.numReadReadyEvSchedForDispatch;
                this.numReadReadyEvDispatchedLast = this.numReadReadyEvDispatched;
                this.numWriteReadyEvSchedByUserLast = this.numWriteReadyEvSchedByUser;
                this.numWriteReadyEvSchedForDispatchLast = this.numWriteReadyEvSchedForDispatch;
                this.numWriteReadyEvDispatchedLast = this.numWriteReadyEvDispatched;
                this.numSelectsLast = this.numSelects;
                this.numSelectsNowLast = this.numSelectsNow;
                this.numSelectWakeupsLast = this.numSelectWakeups;
                this.numCriticalNetworkEventsScheduledLast = this.numCriticalNetworkEventsScheduled;
            }

            protected override void init()
            {
                this.stampLast();
            }

            /// <summary>
            /// Writes one info-level trace line showing each counter as total(change since the last
            /// dump), then starts a new interval. Example: numSelects was 10 at the previous dump
            /// and is now 25, which prints "sel 25(15)".
            /// </summary>
            protected override void dump()
            {
                string text = "[<EvsDispatcher>-" + this.name + " STATS]\n";
                text = text + " UsrEv{" + this.numUserEvSchedByUser + "(" + (this.numUserEvSchedByUser - this.numUserEvSchedByUserLast) + ") ";
                text = text + this.numUserEvSchedFCWaits + "(" + (this.numUserEvSchedFCWaits - this.numUserEvSchedFCWaitsLast) + ") ";
                text = text + this.numUserEvSchedFCNotifies + "(" + (this.numUserEvSchedFCNotifies - this.numUserEvSchedFCNotifiesLast) + ") ";
                text = text + this.numUserEvSchedForDispatch + "(" + (this.numUserEvSchedForDispatch - this.numUserEvSchedForDispatchLast) + ") ";
                text = text + this.numUserEvDispatched + "(" + (this.numUserEvDispatched - this.numUserEvDispatchedLast) + ")";
                text += "}";
                text = text + " TmrEv{" + this.numTimerEvSchedByUser + "(" + (this.numTimerEvSchedByUser - this.numTimerEvSchedByUserLast) + ") ";
                text = text + this.numTimerEvSchedForDispatch + "(" + (this.numTimerEvSchedForDispatch - this.numTimerEvSchedForDispatchLast) + ") ";
                text = text + this.numTimerEvDispatched + "(" + (this.numTimerEvDispatched - this.numTimerEvDispatchedLast) + ")";
                text += "}";
                text = text + " AcptRdyEv{" + this.numAcceptReadyEvSchedByUser + "(" + (this.numAcceptReadyEvSchedByUser - this.numAcceptReadyEvSchedByUserLast) + ") ";
                text = text + this.numAcceptReadyEvSchedForDispatch + "(" + (this.numAcceptReadyEvSchedForDispatch - this.numAcceptReadyEvSchedForDispatchLast) + ") ";
                text = text + this.numAcceptReadyEvDispatched + "(" + (this.numAcceptReadyEvDispatched - this.numAcceptReadyEvDispatchedLast) + ")";
                text += "}";
                text = text + " CnctRdyEv{" + this.numConnectReadyEvSchedByUser + "(" + (this.numConnectReadyEvSchedByUser - this.numConnectReadyEvSchedByUserLast) + ") ";
                text = text + this.numConnectReadyEvSchedForDispatch + "(" + (this.numConnectReadyEvSchedForDispatch - this.numConnectReadyEvSchedForDispatchLast) + ") ";
                text = text + this.numConnectReadyEvDispatched + "(" + (this.numConnectReadyEvDispatched - this.numConnectReadyEvDispatchedLast) + ")";
                text += "}";
                text = text + " RdRdyEv{" + this.numReadReadyEvSchedByUser + "(" + (this.numReadReadyEvSchedByUser - this.numReadReadyEvSchedByUserLast) + ") ";
                text = text + this.numReadReadyEvSchedForDispatch + "(" + (this.numReadReadyEvSchedForDispatch - this.numReadReadyEvSchedForDispatchLast) + ") ";
                text = text + this.numReadReadyEvDispatched + "(" + (this.numReadReadyEvDispatched - this.numReadReadyEvDispatchedLast) + ")";
                text += "}";
                text = text + " WrtRdy{" + this.numWriteReadyEvSchedByUser + "(" + (this.numWriteReadyEvSchedByUser - this.numWriteReadyEvSchedByUserLast) + ") ";
                text = text + this.numWriteReadyEvSchedForDispatch + "(" + (this.numWriteReadyEvSchedForDispatch - this.numWriteReadyEvSchedForDispatchLast) + ") ";
                text = text + this.numWriteReadyEvDispatched + "(" + (this.numWriteReadyEvDispatched - this.numWriteReadyEvDispatchedLast) + ")";
                text += "}";
                text = text + " sel " + this.numSelects + "(" + (this.numSelects - this.numSelectsLast) + ")";
                text = text + " selNow " + this.numSelectsNow + "(" + (this.numSelectsNow - this.numSelectsNowLast) + ")";
                text = text + " selWk " + this.numSelectWakeups + "(" + (this.numSelectWakeups - this.numSelectWakeupsLast) + ")";
                text = text + " critNWEvSched " + this.numCriticalNetworkEventsScheduled + "(" + (this.numCriticalNetworkEventsScheduled - this.numCriticalNetworkEventsScheduledLast) + ")\n";
                this.trace.writeln(text, SysConfig.TRACE_LEVEL_INFO);
                this.stampLast();
            }
        }

        /// <summary>
        /// Ready-event limits for flow control, and whether non-timer events are timestamped.
        /// Watermarks are stored as counts derived from the percentages.
        /// </summary>
        public class Parameters : EvsObject
        {
            internal int readyEventCountMAX;
            internal int readyEventCountLWMPct;
            internal int readyEventCountLWM;
            internal int readyEventCountHWMPct;
            internal int readyEventCountHWM;
            internal bool tsNonTimerEvents;

            private Parameters(int readyEventCountMAX, int readyEventCountLWMPct, int readyEventCountHWMPct, bool tsNonTimerEvents)
                : base()
            {
                base.trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_DISP_TRACE_LEVEL);
                base.trace.updatePrefix("Dispatcher");
                this.readyEventCountMAX = readyEventCountMAX;
                // A MAX of 0 or less turns flow control off; the percentages are then ignored and
                // not validated.
                if (this.readyEventCountMAX > 0)
                {
                    // The order of LWM and HWM is tested before their ranges, so LWM 120 with HWM
                    // 50 fails on order, not range.
                    if (readyEventCountLWMPct >= readyEventCountHWMPct)
                    {
                        throw new ArgumentException("LWM cannot be greater or equal to the HWM");
                    }
                    if (readyEventCountLWMPct < 0 || readyEventCountLWMPct > 100)
                    {
                        throw new ArgumentException("LWM is a percentage and must be >= 0 and <= 100");
                    }
                    if (readyEventCountHWMPct < 0 || readyEventCountHWMPct > 100)
                    {
                        throw new ArgumentException("HWM is a percentage and must be >= 0 and <= 100");
                    }
                    this.readyEventCountLWMPct = readyEventCountLWMPct;
                    // Integer division truncates: MAX 10 with LWM 25% and HWM 75% gives LWM 2 and
                    // HWM 7.
                    this.readyEventCountLWM = this.readyEventCountLWMPct * this.readyEventCountMAX / 100;
                    this.readyEventCountHWMPct = readyEventCountHWMPct;
                    this.readyEventCountHWM = this.readyEventCountHWMPct * this.readyEventCountMAX / 100;
                }
                else
                {
                    this.readyEventCountLWMPct = 0;
                    this.readyEventCountLWM = 0;
                    this.readyEventCountHWMPct = 0;
                    this.readyEventCountHWM = 0;
                }
                this.tsNonTimerEvents = tsNonTimerEvents;
            }

            public static EvsDispatcher.Parameters create(int readyEventCountMAX, int readyEventCountLWMPct, int readyEventCountHWMPct, bool tsNonTimerEvents)
            {
                return new EvsDispatcher.Parameters(readyEventCountMAX, readyEventCountLWMPct, readyEventCountHWMPct, tsNonTimerEvents);
            }

            public static EvsDispatcher.Parameters create()
            {
                return new EvsDispatcher.Parameters(0, 0, 0, false);
            }

            /// <summary>
            /// Builds a new instance from the stored percentages, so the copy is validated and its
            /// watermarks recomputed the same way as the original.
            /// </summary>
            public virtual object Clone()
            {
                return EvsDispatcher.Parameters.create(this.readyEventCountMAX, this.readyEventCountLWMPct, this.readyEventCountHWMPct, this.tsNonTimerEvents);
            }
        }
    }
}
