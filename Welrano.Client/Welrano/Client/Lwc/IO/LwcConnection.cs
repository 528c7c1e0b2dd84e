using System;
using System.Collections;
using Welrano.Client.IO;
using Welrano.Client.Mgram;
using Welrano.Client;
using Welrano.Client.Sys;
using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs;

namespace Welrano.Client.Lwc.IO
{
    /// <summary>
    /// Maintains information for a connection in the LWC.
    /// </summary>
    public class LwcConnection : LwcObject, ILwcConnection, IIOConnectionMgramHandler, IEvsPortEventHandler
    {
        // The id passed to LwcClient.addConnection()
        private string        id;

        // The client that maintains the connection
        private LwcClient     client;

        // Underlying I/O connection
        private IIOConnection    ioConnection;

        // Drop handler
        private ILwcConnectionDropHandler dropHandler;

        // Connection state
        private volatile int  state = ILwcConnectionState.STATE_STOPPED;

        // Table of channels maintained by the connection
        private Hashtable     channelTable;

        // Connection attachment
        object attachment;

        // QOD = Quality of delivery
        private int QOD_DISCARDABLE = 1;
        private int QOD_SYNCHRONOUS = 2;
        private int QOD_PERSISTENT = 4;

        // Used in ping processing
        private class Timer
        {
            internal IEvsTimerPort port;
            internal int  interval;

            internal Timer()
            {
                port = EvsTimerPort.create(true /* hot */);
            }
        }

        // Ping related information
        private class PingContext
        {
            internal const int STATE_STOPPED                  = 0;
            internal const int STATE_STARTING                 = 1;
            internal const int STATE_SEND_TIMER_EXPIRY_WAIT   = 2;
            internal const int STATE_REPLY_TIMER_EXPIRY_WAIT  = 3;

            internal const int STATE_EVENT_START              = 0;
            internal const int STATE_EVENT_START_DPC          = 1;
            internal const int STATE_EVENT_TIMER_EXPIRED      = 2;
            internal const int STATE_EVENT_DATA_RCVD          = 3;
            internal const int STATE_EVENT_PING_REPLY_RCVD    = 4;
            internal const int STATE_EVENT_STOP               = 98;
            internal const int STATE_EVENT_STOP_DPC           = 99;

            internal int   state              = STATE_STOPPED;
            internal Timer timer              = new Timer();
            internal int   trackingNum;
        }

        // Ping start event context
        private class PingStartContext
        {
        }

        // Ping timer context
        private class PingTimerContext
        {
        }

        // Ping stop context
        private class PingStopContext
        {
        }

        // Ping information
        private PingContext pingContext;

        // Close context
        private class CloseContext
        {
            /// <summary>
            /// This carries the failure status from shutdown to the drop handler through the
            /// CloseContext DPC.
            /// </summary>
            internal Exception status = null;

            internal CloseContext(Exception status)
            {
                this.status = status;
            }
        }

        // Used to artificially fail connection
        private class RandomFailureGovernor : LwcObject
        {
            internal bool enable;
            internal int  writeFailPct;
            internal int  readFailPct;
            internal int  timerFailPct;
            internal Random writeRandom;
            internal Random readRandom;
            internal Random timerRandom;
            internal IEvsTimerPort timer;

            internal RandomFailureGovernor()
            {
                trace.updateLevelFromConfigParam(SysConfigParams.PARAM_LWC_CONN_TRACE_LEVEL);

                enable = SysConfig.getConfigValue(SysConfigParams.PARAM_LWC_CONN_RANDFAIL_ENABLE, false);
                if (enable)
                {
                    // The config values are percentages. Multiplying by 100 gives hundredths of a
                    // percent, which is compared against Next(10000). For example, 0.1 becomes 10,
                    // a 10 in 10000 chance (0.1%). 1.0 becomes 100, a 1% chance. The result is
                    // clamped to 0..10000, so 100% or more always fails.
                    writeFailPct = ((int)(SysConfig.getConfigValue(SysConfigParams.PARAM_LWC_CONN_RANDFAIL_WRITEFAILPCT, 0.1) * 100));
                    writeFailPct = Math.Max(Math.Min(writeFailPct, 10000), 0);
                    readFailPct  = ((int)(SysConfig.getConfigValue(SysConfigParams.PARAM_LWC_CONN_RANDFAIL_READFAILPCT, 0.1) * 100));
                    readFailPct  = Math.Max(Math.Min(readFailPct, 10000), 0);
                    timerFailPct = ((int)(SysConfig.getConfigValue(SysConfigParams.PARAM_LWC_CONN_RANDFAIL_TIMERFAILPCT, 1.0) * 100));
                    timerFailPct = Math.Max(Math.Min(timerFailPct, 10000), 0);

                    writeRandom = new Random((int)(System.DateTime.Now.Ticks));
                    // Each generator's seed adds a draw from the previous one. Generators created
                    // within the same clock tick therefore still get different seeds.
                    readRandom  = new Random((int)(System.DateTime.Now.Ticks) + writeRandom.Next(System.Int32.MaxValue));
                    timerRandom = new Random((int)(System.DateTime.Now.Ticks) + readRandom.Next(System.Int32.MaxValue));

                    timer = EvsTimerPort.create(true /* hot */);
                }
            }

            internal bool failOnWrite(ref bool retSuccess)
            {
                bool retFail = false;

                if (enable)
                {
                    // When a write is chosen to fail, a second 50/50 draw sets retSuccess. In
                    // write this is failOnSend: if true, the connection is still shut down but the
                    // caller gets no exception.
                    if ((retFail = (writeRandom.Next(10000) < writeFailPct)))
                    {
                        retSuccess = (writeRandom.Next(10000) < 5000);
                    }
                }

                return retFail;
            }

            internal bool failOnRead()
            {
                if (!enable)
                {
                    return false;
                }

                return readRandom.Next(10000) < readFailPct;
            }

            internal bool failOnTimer()
            {
                if (!enable)
                {
                    return false;
                }

                return timerRandom.Next(10000) < timerFailPct;
            }
        }

        // Random failure governor
        private RandomFailureGovernor randomFailureGovernor;


        /// <summary>
        /// Initializes a connection with the LWC
        /// </summary>
        /// <param name="id">
        /// Unique identifier of connection. If null, an unique identifier will be generated
        /// </param>
        /// <param name="client">
        /// LWC client handle.
        /// </param>
        /// <param name="ioconnection">
        /// I/O connection.
        /// </param>
        /// <param name="dropHandler">
        /// Connection drop handler. Will be called when connection is dropped.
        /// </param>
        /// <exception cref="ELwcException">
        /// Upon any failures
        /// </exception>
        internal LwcConnection(string id, LwcClient client, IIOConnection ioconnection, ILwcConnectionDropHandler dropHandler)
        {
            // A missing id is replaced by the current time in milliseconds.
            if (id == null)
            {
                id = ((System.DateTime.Now.Ticks)/TimeSpan.TicksPerMillisecond).ToString();
            }
            this.id = id;
            this.client = client;
            this.ioConnection = ioconnection;
            this.dropHandler = dropHandler;

            trace.updateLevelFromConfigParam(SysConfigParams.PARAM_LWC_CONN_TRACE_LEVEL);
            trace.updatePrefix("Lwc Connection (" + id + ")");

            state = ILwcConnectionState.STATE_STOPPED;
            channelTable = new Hashtable();
            // Channel 0 is the default channel. It exists from construction, so createChannel(0)
            // always throws, and destroyChannel never removes it.
            createChannel(0); // Create default channel

            randomFailureGovernor = new RandomFailureGovernor();
            pingContext = new PingContext();
        }

        /// <summary>
        /// Get a channel identified by its id.
        /// </summary>
        /// <param name="channelId">
        /// Channel id.
        /// </param>
        private LwcChannel getChannel(int channelId)
        {
            lock (channelTable)
            {
                // Returns null when no channel has this id.
                return (LwcChannel) channelTable[channelId];
            }
        }

        /// <summary>
        /// Get quality of delivery based on mgram attributes
        /// </summary>
        /// <param name="mgram"></param>
        private int getQod(IMgram mgram)
        {
            // QOD is a bit set built from the three flags. For example, a synchronous persistent
            // mgram gives 2 | 4 = 6, and a discardable asynchronous one gives 1.
            int qod = 0;

            if (!mgram.getJMSClientHandle().getJMSAsynchronous())
            {
                qod |= QOD_SYNCHRONOUS;
            }

            if (mgram.isJMSPersistent())
            {
                qod |= QOD_PERSISTENT;
            }

            if (mgram.isDiscardable())
            {
                qod |= QOD_DISCARDABLE;
            }

            return qod;
        }

        /// <summary>
        /// Handle a ping state machine event of type START
        /// </summary>
        /// <param name="interval">
        /// New interval in milliseconds.
        /// </param>
        /// <exception cref="ELwcException">
        /// Exception thrown in the event of an error.
        /// </exception>
        private void handlePingStateEventStart(int interval)
        {
            pingContext.timer.interval = interval;
            // The interval is stored now, but the timer is started only when the posted START_DPC
            // comes back through the dispatcher. A second START before that DPC runs overwrites
            // the interval, and each DPC then restarts the timer with the latest value.
            EvsDPCPort.create(true /* hot */).post(
                client.getDispatcher(),
                IEvsPortEventConstants.NORMAL_EVENT_PRIORITY,
                this,
                new PingStartContext());
        }

        /// <summary>
        /// Handle a ping state machine event of type STOP
        /// </summary>
        /// <exception cref="ELwcException">
        /// Exception thrown in the event of an error.
        /// </exception>
        private void handlePingStateEventStop()
        {
            // STOP only posts a DPC. The timer is stopped and the state reset when STOP_DPC
            // arrives, so a timer event can still arrive in between.
            EvsDPCPort.create(true /* hot */).post(
                client.getDispatcher(),
                IEvsPortEventConstants.NORMAL_EVENT_PRIORITY,
                this,
                new PingStopContext());
        }

        /// <summary>
        /// Create a ping mgram.
        /// </summary>
        private IMgram createPingRequest()
        {
            IMgram mgram = null;

            // Load tracking id of request
            byte[] payload = new byte[8];
            // trackingNum is an int that is incremented after being read, so the first ping
            // carries 0. After int.MaxValue it wraps to int.MinValue. The value is widened to long
            // and written into the 8-byte payload at offset 0.
            long   trackingNumber;

            // Update tracking number
            trackingNumber = pingContext.trackingNum++;
            Welrano.Client.Util.ArrayUtil.writeLong(payload, 0, trackingNumber);

            // Build ping request mgram
            mgram = MgramFactory.getMgramFactory().buildPingRequest(payload, 0);

            return mgram;
        }

        /// <summary>
        /// Handle ping state machine event.
        /// </summary>
        /// <param name="evnt">
        /// One of the PingContext.STATE_EVENT_*
        /// </param>
        /// <param name="data">
        /// Optional data.
        /// </param>
        /// <exception cref="ELwcException">
        /// Exception thrown in the event of an error.
        /// </exception>
        private void handlePingStateEvent(int evnt, object data)
        {
            try
            {
                // All ping state changes happen under this lock. Events that are not listed for
                // the current state fall through to the default case and throw
                // InvalidOperationException. For example, TIMER_EXPIRED while STOPPED throws.
                lock (this)
                {
                    switch (pingContext.state)
                    {
                        case PingContext.STATE_STOPPED:
                            switch (evnt)
                            {
                                case PingContext.STATE_EVENT_START:
                                    handlePingStateEventStart((int) data);
                                    break;

                                case PingContext.STATE_EVENT_START_DPC:
                                    // From STOPPED the timer is simply started. In the waiting
                                    // states START_DPC stops the timer and restarts it with the
                                    // new interval.
                                    pingContext.timer.port.start(
                                        client.getDispatcher(),
                                        IEvsPortEventConstants.NORMAL_EVENT_PRIORITY,
                                        pingContext.timer.interval,
                                        this,
                                        new PingTimerContext());

                                    pingContext.state = PingContext.STATE_SEND_TIMER_EXPIRY_WAIT;
                                    break;

                                case PingContext.STATE_EVENT_STOP:
                                    handlePingStateEventStop();
                                    break;

                                case PingContext.STATE_EVENT_STOP_DPC:
                                    break;

                                case PingContext.STATE_EVENT_PING_REPLY_RCVD:
                                    break;

                                case PingContext.STATE_EVENT_DATA_RCVD:
                                    break;

                                default:
                                    throw new System.InvalidOperationException("Illegal event for current ping state. State=" + pingContext.state + " event=" + evnt);
                            }
                            break;
                            
                        case PingContext.STATE_SEND_TIMER_EXPIRY_WAIT:
                            switch (evnt)
                            {
                                case PingContext.STATE_EVENT_START:
                                    handlePingStateEventStart((int) data);
                                    break;

                                case PingContext.STATE_EVENT_START_DPC:
                                    pingContext.timer.port.stop();
                                    pingContext.timer.port.start(
                                        client.getDispatcher(),
                                        IEvsPortEventConstants.NORMAL_EVENT_PRIORITY,
                                        pingContext.timer.interval,
                                        this,
                                        new PingTimerContext());
                                    break;

                                case PingContext.STATE_EVENT_DATA_RCVD:
                                    break;

                                // On expiry a ping is sent and the machine waits for a reply with
                                // the timer still running. A failed send only stops pinging,
                                // because the write path has already started shutdown.
                                case PingContext.STATE_EVENT_TIMER_EXPIRED:
                                    try
                                    {
                                        getDefaultChannel().write(createPingRequest());
                                        pingContext.state = PingContext.STATE_REPLY_TIMER_EXPIRY_WAIT;
                                    }
                                    catch (ELwcException)
                                    {
                                        trace.writeln("Received exception on sending ping. Expect connection to be shut down. Stopping ping...", SysConfig.TRACE_LEVEL_ERROR);

                                        // Stop ping state machine
                                        pingContext.timer.port.stop();
                                        pingContext.state = PingContext.STATE_STOPPED;
                                    }
                                    break;

                                case PingContext.STATE_EVENT_STOP:
                                    handlePingStateEventStop();
                                    break;

                                case PingContext.STATE_EVENT_STOP_DPC:
                                    pingContext.timer.port.stop();
                                    pingContext.state = PingContext.STATE_STOPPED;
                                    break;

                                default:
                                    throw new System.InvalidOperationException("Illegal event for current ping state. State=" + pingContext.state + " event=" + evnt);
                            }
                            break;

                        case PingContext.STATE_REPLY_TIMER_EXPIRY_WAIT:
                            switch (evnt)
                            {
                                case PingContext.STATE_EVENT_START:
                                    handlePingStateEventStart((int) data);
                                    break;

                                case PingContext.STATE_EVENT_START_DPC:
                                    pingContext.timer.port.stop();
                                    pingContext.timer.port.start(
                                        client.getDispatcher(),
                                        IEvsPortEventConstants.NORMAL_EVENT_PRIORITY,
                                        pingContext.timer.interval,
                                        this,
                                        new PingTimerContext());
                                    break;

                                case PingContext.STATE_EVENT_DATA_RCVD:
                                    // Any inbound data while waiting for a reply restarts the
                                    // timer without changing state. Live traffic therefore
                                    // postpones the failure, and only a full silent interval leads
                                    // to shutdown.
                                    pingContext.timer.port.reset((System.DateTime.Now.Ticks-621355968000000000) / TimeSpan.TicksPerMillisecond);
                                    break;

                                case PingContext.STATE_EVENT_PING_REPLY_RCVD:
                                    pingContext.timer.port.reset((System.DateTime.Now.Ticks-621355968000000000) / TimeSpan.TicksPerMillisecond);
                                    pingContext.state = PingContext.STATE_SEND_TIMER_EXPIRY_WAIT;
                                    break;

                                // The same timer that triggered the ping send is now acting as the
                                // reply timeout. A second expiry with no reply and no data stops
                                // the machine and shuts the connection down.
                                case PingContext.STATE_EVENT_TIMER_EXPIRED:
                                    pingContext.timer.port.stop();
                                    pingContext.state = PingContext.STATE_STOPPED;

                                    shutdown(new ELwcException("ping", "failure"));
                                    break;

                                case PingContext.STATE_EVENT_STOP:
                                    handlePingStateEventStop();
                                    break;

                                case PingContext.STATE_EVENT_STOP_DPC:
                                    pingContext.timer.port.stop();
                                    pingContext.state = PingContext.STATE_STOPPED;
                                    break;

                                default:
                                    throw new System.InvalidOperationException("Illegal event for current ping state. State=" + pingContext.state + " event=" + evnt);
                            }
                            break;

                        default:
                            throw new System.InvalidOperationException("Illegal ping state. State=" + pingContext.state);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Every error, including the InvalidOperationException for an illegal event, is
                // traced here and then propagated to the caller.
                trace.writeln("Ping state machine error - " + e.Message, SysConfig.TRACE_LEVEL_ERROR);
                throw e;
            }
        }

        /// <summary>
        /// Shutdown the connection after being notified that connection is no longer good.
        /// </summary>
        /// <param name="status">
        /// Status delivery to drop handler.
        /// </param>
        private void shutdown(Exception status)
        {
            // Shutdown has two phases. The state becomes CLOSING at once, so start, write and
            // setPing reject further use, because they only accept STOPPED or STARTED. The real
            // stop runs later on the dispatcher thread through a CloseContext DPC. Several calls
            // before phase 2 each post a CloseContext; the CLOSED check in phase 2 makes every one
            // after the first a no-op.
            if (state != ILwcConnectionState.STATE_CLOSED)
            {
                state = ILwcConnectionState.STATE_CLOSING;

                // Defer close of underlying connection to dispatcher thread in the event
                // we are still not running on the dispatcher thread. The connection normally 
                // is stopped in phase 2, but if we are being interrupted by a SEND or RECV
                // error, we are not be the dispatcher thread so we cannot call back the
                // underlying connection.
                EvsDPCPort.create(true /* hot */).post(
                    client.getDispatcher(),
                    IEvsPortEventConstants.NORMAL_EVENT_PRIORITY,
                    this,
                    new CloseContext(status));
            }
        }

        private void shutdownPhase2(Exception status)
        {
            if (state != ILwcConnectionState.STATE_CLOSED)
            {
                // In checked mode, reaching phase 2 in any state other than CLOSING is treated as
                // an internal error.
                if (isChecked)
                {
                    if (state != ILwcConnectionState.STATE_CLOSING)
                    {
                        throw new System.SystemException("Internal error : Invalid state during shutdown phase 2. Expected=" + ILwcConnectionState.STATE_CLOSING + " Actual=" + state + "!");
                    }
                }

                // Errors from stop are only traced, so the drop handler is still notified.
                try
                {
                    stop();
                }
                catch (ELwcException e)
                {
                    trace.writeln("Received exception while trying to stop connection during shutdown - " + e.Message + ". Ignoring...", SysConfig.TRACE_LEVEL_WARN);
                }

                // The state is set to CLOSED before the drop handler runs, so a handler that calls
                // back into this connection sees it closed. Clearing dropHandler afterwards means
                // the handler is called at most once.
                state = ILwcConnectionState.STATE_CLOSED;
                if (dropHandler != null)
                {
                    dropHandler.handleConnectionDrop(this, status);
                    dropHandler = null;
                }
            }
        }

        /// <summary>
        /// Returns the connection id.
        /// </summary>
        internal string getId()
        {
            return id;
        }

        /// <summary>
        /// Set attachment to this connection.
        /// </summary>
        /// <param name="attachment">
        /// Optional object to attach to this connection.
        /// </param>
        internal void setAttachment(object attachment)
        {
            this.attachment = attachment;
        }

        /// <summary>
        /// Get attachment to this connection.
        /// </summary>
        internal object getAttachment()
        {
            return attachment;
        }

        /// <summary>
        /// Retrieve handle to this connection's parent client.
        /// </summary>
        /// <returns> Handle to the client. </returns>
        public ILwcClient getClient()
        {
            return client;
        }

        /// <summary>
        /// Initiate data flow through the connection and all its channels.
        /// </summary>
        /// <exception cref="ELwcConnectionClosedException">
        /// Thrown if attempt to start a closed connection.
        /// </exception>
        /// <exception cref="ELwcException">
        /// Exception thrown in the event of an error.
        /// </exception>
        public void start()
        {
            if (isChecked)
            {
                // In checked mode, a call from any thread other than the dispatcher's owner is
                // rejected.
                if (!Object.ReferenceEquals(client.getDispatcher().getOwner(), System.Threading.Thread.CurrentThread))
                {
                    // Check here to ensure that the user knows with certainity that
                    // all LWC calls must be made on dispatch thread
                    throw new System.InvalidOperationException("calling thread is not LWC owner");
                }
            }

            // Starting an already STARTED connection does nothing. The state becomes STARTED only
            // after the read and the governor timer are both set up; on failure it stays STOPPED.
            if ((state == ILwcConnectionState.STATE_STOPPED) || (state == ILwcConnectionState.STATE_STARTED))
            {
                if (state == ILwcConnectionState.STATE_STOPPED)
                {
                    try 
                    {
                        ioConnection.read(client.getDispatcher(), this);
                        if (randomFailureGovernor.enable)
                        {
                            // The governor timer uses a 1000 ms interval. On each expiry,
                            // handleEvent may fail the connection with timerFailPct odds.
                            randomFailureGovernor.timer.start(
                                client.getDispatcher(), 
                                IEvsPortEventConstants.NORMAL_EVENT_PRIORITY,
                                1000,
                                this,
                                randomFailureGovernor);
                        }

                        state = ILwcConnectionState.STATE_STARTED;
                    }
                    catch (Exception e)
                    {
                        trace.writeln("Received exception while starting connection - " + e.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
                        throw new ELwcException("start", e);
                    }
                }
            }
            else
            {
                trace.writeln("Attempt to start a closed connection.", SysConfig.TRACE_LEVEL_ERROR);
                throw new ELwcConnectionClosedException("start");
            }
        }

        /// <summary>
        /// Retrieve handle to the connection's default channel. There is no requirement to
        /// start the connection in order to retrieve its default channel.
        /// </summary>
        public ILwcChannel getDefaultChannel()
        {
            return getChannel(0);
        }

        /// <summary>
        /// Create a channel.
        /// </summary>
        /// <param name="channelId">
        /// Channel identifier. Must be a non-zero, positive integer.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown if attempt to create a channel with a channel id that's already in use.
        /// </exception>
        /// <returns> Handle to the created channel </returns>
        public ILwcChannel createChannel(int channelId)
        {
            LwcChannel channel;
            // The channel is built outside the lock. If the id is taken, it is discarded and
            // ArgumentException is thrown. The indexer returns null for an absent key, which is
            // what the check relies on.
            channel = new LwcChannel(this, channelId);
            lock (channelTable)
            {
                if (channelTable[channelId] == null)
                {
                    channelTable.Add(channelId, channel);
                }
                else
                {
                    throw new System.ArgumentException("LWC Connection - Channel with provided id already exists");
                }
            }
            return channel;
        }

        /// <summary>
        /// Destroy a channel.
        /// </summary>
        /// <param name="channel">
        /// Handle to channel.
        /// </param>
        public void destroyChannel(ILwcChannel channel)
        {
            // Destroying the default channel or an unknown id does nothing.
            if (channel.getId() != 0)
            {
                lock (channelTable)
                {
                    if (channelTable.Contains(channel.getId()))
                    {
                        channelTable.Remove(channel.getId());
                    }
                }
            }
        }

        /// <summary>
        /// Start/stop ping using a user specified ping interval.
        /// </summary>
        /// <param name="interval">
        /// Interval of Ping- 0 turns off ping functionality, while -1 results in connection-specific default.
        /// </param>
        /// <exception cref="ELwcException">
        /// Exception thrown in the event of an error.
        /// </exception>
        /// <exception cref="ELwcConnectionNotStartedException">
        /// Thrown if attempt to set ping on a stopped connection.
        /// </exception>
        /// <exception cref="ELwcConnectionClosedException">
        /// Thrown if attempt to set ping on a closed connection.
        /// </exception>
        public void setPing(int interval)
        {
            if ((state == ILwcConnectionState.STATE_STOPPED) || (state == ILwcConnectionState.STATE_STARTED))
            {
                if (state == ILwcConnectionState.STATE_STARTED)
                {
                    // Only a positive interval starts or restarts ping. Zero and every negative
                    // value, including -1, send STOP.
                    if (interval > 0)
                    {
                        handlePingStateEvent(PingContext.STATE_EVENT_START, interval);
                    }
                    else
                    {
                        // Disable ping

                        handlePingStateEvent(PingContext.STATE_EVENT_STOP, null);
                    }
                }
                else
                {
                    trace.writeln("Attempt to start/stop ping on a stopped connection.", SysConfig.TRACE_LEVEL_ERROR);
                    throw new ELwcConnectionNotStartedException("set ping");
                }
            }
            else
            {
                trace.writeln("Attempt to start/stop ping on a closed connection.", SysConfig.TRACE_LEVEL_ERROR);
                throw new ELwcConnectionClosedException("set ping");
            }
        }

        /// <summary>
        /// Retrieve underlying protocol specific connection. For instance, if the LWC is running over IIOS,
        /// returned value can be cast to ILwcConnection.
        /// </summary>
        public IIOConnection getUnderlyingConnection()
        {
            return ioConnection;
        }

        /// <summary>
        /// Retrieve connection statistics.
        /// </summary>
        /// <returns> ILwcConnectionStatistics </returns>
        public ILwcConnectionStatistics getStatistics()
        {
            return null; // not implemented for 1.0
        }

        /// <summary>
        /// Retrieve connection state.
        /// </summary>
        /// <returns> One of ILwcConnectionState </returns>
        public int getState()
        {
            return state;
        }

        /// <summary>
        /// Write (i.e. send) a mgram on the connection.
        /// </summary>
        /// <param name="mgram">
        /// An instance of an MGram.
        /// </param>
        /// <exception cref="ELwcConnectionNotStartedException">
        /// Thrown if attempting to write while connection is not started.
        /// </exception>
        /// <exception cref="ELwcConnectionClosedException">
        /// Thrown if attempting to write on a closed connection.
        /// </exception>
        /// <exception cref="ELwcException">
        /// Lwc exception upon I/O error.
        /// </exception>
        public void write(IMgram mgram)
        {
            if (isChecked)
            {
                if (mgram == null)
                {
                    throw new System.ArgumentException("mgram is null");
                }
            }

            if ((state == ILwcConnectionState.STATE_STOPPED) || (state == ILwcConnectionState.STATE_STARTED))
            {
                if (state == ILwcConnectionState.STATE_STARTED)
                {
                    int qod = getQod(mgram);
                    bool failOnSend = false; // Intentionally fail?
                    try
                    {
                        // The random write failure is raised before anything reaches ioConnection,
                        // so nothing is sent. It goes through the same catch block as a real I/O
                        // error.
                        int flushHint = 0;

                        // Governor to artificially cause send failures.
                        if (randomFailureGovernor.failOnWrite(ref failOnSend))
                        {
                            trace.writeln("Intentionally failing connection (random on write)...", SysConfig.TRACE_LEVEL_WARN);
                            throw new System.ApplicationException("Random fail on write");
                        }

                        // A flush-pending exception means the write did not go through. The write
                        // is retried at once, with no limit or delay, until ioConnection accepts
                        // it or throws something else.
                        while (true)
                        {
                            try
                            {
                                ioConnection.write(mgram, null);
                                flushHint |= LwcClient.FLUSH_HINT_JUST_WRITTEN;
                                break;
                            }
                            catch (EIOFlushPendingException)
                            {
                            }
                        }

                        // Synchronous delivery, or the JNI test mode, asks the client to flush
                        // immediately. Otherwise only JUST_WRITTEN is hinted, and the client
                        // decides when to flush.
                        if ((SysConfig.TESTMODE_JNI == testMode) || ((qod & QOD_SYNCHRONOUS) > 0))
                        {
                            flushHint |= LwcClient.FLUSH_HINT_IMMEDIATE_FLUSH;
                        }
                        client.flushHints(this, flushHint);
                    }
                    catch (Exception e)
                    {
                        trace.writeln("Received exception while writing through connection - " + e.Message + ".", SysConfig.TRACE_LEVEL_ERROR);

                        // Any write failure shuts the connection down. The exception is then
                        // wrapped and rethrown, except for a random failure whose second draw
                        // chose silent success.
                        shutdown(e);

                        if (!failOnSend)
                        {
                            throw new ELwcException("write", e);
                        }
                    }
                }
                else
                {
                    trace.writeln("Attempt to write through a stopped connection.", SysConfig.TRACE_LEVEL_ERROR);
                    throw new ELwcConnectionNotStartedException("write");
                }
            }
            else
            {
                trace.writeln("Attempt to write through a closed connection.", SysConfig.TRACE_LEVEL_ERROR);
                throw new ELwcConnectionClosedException("write");
            }
        }

        /// <summary>
        /// Stop data flow through the connection and all its channels.
        /// </summary>
        /// <exception cref="ELwcException">
        /// Exception thrown in the event of an error.
        /// </exception>
        public void stop()
        {
            if (isChecked)
            {
                if (!Object.ReferenceEquals(client.getDispatcher().getOwner(), System.Threading.Thread.CurrentThread))
                {
                    // Check here to ensure that the user knows with certainity that
                    // all LWC calls must be made on dispatch thread
                    throw new System.InvalidOperationException("calling thread is not LWC owner");
                }
            }

            // Accepts CLOSING as well as STARTED so that shutdownPhase2 can reuse this path. Only
            // STARTED is turned into STOPPED below; CLOSING is left for shutdownPhase2 to set to
            // CLOSED.
            if ((state == ILwcConnectionState.STATE_STARTED) || (state == ILwcConnectionState.STATE_CLOSING))
            {
                try
                {
                    // Stop governor
                    if (randomFailureGovernor.enable)
                    {
                        randomFailureGovernor.timer.stop();
                    }

                    // Stop ping state machine
                    handlePingStateEvent(PingContext.STATE_EVENT_STOP, null);

                    // The order matters. The governor timer and the ping machine are stopped first
                    // so neither can fire a failure while the read is torn down. Ping STOP only
                    // posts a DPC, which the loop below may run. read(dispatcher, null) cancels
                    // the pending read. The dispatcher is then pumped with no timeout until the
                    // inbound stream reports closed, so this call blocks. Other handlers,
                    // including handleMgram and handleEvent, may run nested inside it.
                    if (ioConnection.isInboundStreamOpen())
                    {
                        ioConnection.read(client.getDispatcher(), null);
                        while (ioConnection.isInboundStreamOpen())
                        {
                            client.getDispatcher().dispatch(System.Threading.Timeout.Infinite);
                        }
                    }

                    if (state == ILwcConnectionState.STATE_STARTED)
                    {
                        state = ILwcConnectionState.STATE_STOPPED;
                    }
                }
                catch (Exception e)
                {
                    trace.writeln("Received exception while stopping connection- " + e.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
                    throw new ELwcException("stop", e);
                }
            }
        }

        /// <summary>
        /// Call this method to deliberately fail the connection.
        /// </summary>
        public void fail()
        {
            trace.writeln("Intentionally failing connection (fail by caller)...", SysConfig.TRACE_LEVEL_WARN);
            
            // The failure goes through the same deferred shutdown, so the drop handler receives
            // this exception as the status.
            shutdown(new System.ApplicationException("Force failed"));
        }

        /// <summary>
        /// Evs Port event handler.
        /// </summary>
        /// <param name="portEvent">
        /// An event structure.
        /// </param>
        public void handleEvent(IEvsPortEvent portEvent)
        {
            object data = portEvent.getData();
            switch(portEvent.getType())
            {
                case IEvsPortEventConstants.PORT_EVENT_TYPE_TIMER:
                    if (data is PingTimerContext)
                    {
                        handlePingStateEvent(PingContext.STATE_EVENT_TIMER_EXPIRED, null);
                    }
                    else if ((data is RandomFailureGovernor) && randomFailureGovernor.failOnTimer())
                    {
                        trace.writeln("Intentionally failing connection (random on timer)...", SysConfig.TRACE_LEVEL_WARN);
                        shutdown(new System.ApplicationException("Random fail on timer"));
                    }
                    break;
                case IEvsPortEventConstants.PORT_EVENT_TYPE_DPC:
                    if (data is CloseContext)
                    {
                        shutdownPhase2(((CloseContext) data).status);
                    }
                    else if (data is PingStartContext)
                    {
                        handlePingStateEvent(PingContext.STATE_EVENT_START_DPC, null);
                    }
                    else if (data is PingStopContext)
                    {
                        handlePingStateEvent(PingContext.STATE_EVENT_STOP_DPC, null);
                    }
                    break;
            }
        }

        /// <summary>
        /// Handler for reception of an mgram.
        /// </summary>
        /// <param name="status"> I/O exception status. </param>
        /// <param name="mgram"> An instance of MGram. If status is a reference, then mgram will be null. </param>
        public void handleMgram(EIOIOException status, IMgram mgram)
        {
            // Random read failures are injected only on successful reads. They are then handled
            // exactly like a real I/O failure below.
            if ((status == null) && randomFailureGovernor.failOnRead())
            {
                trace.writeln("Intentionally failing connection (random on read)...", SysConfig.TRACE_LEVEL_WARN);
                status = new EIOIOException("Random fail on read");
            }

            if (status == null)
            {
                if (state == ILwcConnectionState.STATE_STARTED)
                {
                    // Pending ping processing?
                    if (pingContext.state == PingContext.STATE_REPLY_TIMER_EXPIRY_WAIT)
                    {
                        // DATA_RCVD is raised for every mgram read while a reply is awaited,
                        // including the ping reply itself, before PING_REPLY_RCVD is handled.
                        handlePingStateEvent(PingContext.STATE_EVENT_DATA_RCVD, null);
                    }

                    // Type 0 is the ping mgram type
                    if  (mgram.getType() == 0)
                    {
                        // Ping mgrams are intercepted and generate a reply
                        // based on the ping request
                        if (!mgram.isReply())
                        {
                            // If client fails it will return an error, but that error will be communicated through
                            // a subsequent read failure
                            try
                            {
                                // Incoming ping requests are answered here on the default channel.
                                // They never reach a channel handler. A failed reply is only
                                // traced, because the write has already started shutdown.
                                getDefaultChannel().write(MgramFactory.getMgramFactory().buildPingReply(mgram));
                            }
                            catch (ELwcException)
                            {
                                trace.writeln("Received exception on sending ping reply. Expect connection will be shut down.", SysConfig.TRACE_LEVEL_ERROR);
                            }
                        }
                        else
                        {
                            handlePingStateEvent(PingContext.STATE_EVENT_PING_REPLY_RCVD, mgram);
                        }
                    }
                    else
                    {
                        LwcChannel channel = getChannel(mgram.getChannel());
                        if (channel != null)
                        {
                            channel.handleMgram(mgram);
                        }
                        else
                        {
                            trace.writeln("Discarding mgram - Unknown channel", SysConfig.TRACE_LEVEL_WARN);
                            mgram.dump();
                        }
                    }
                }
                else
                {
                    // Mgrams that arrive while the connection is not STARTED, including while it
                    // is CLOSING, are dropped.
                    trace.writeln("Discarding mgram - Invalid state", SysConfig.TRACE_LEVEL_WARN);
                }
            }
            else
            {
                trace.writeln("Connection failure - '" + status.Message + "'. Shutting down connection...", SysConfig.TRACE_LEVEL_ERROR);

                // Read failures arrive off the dispatcher thread, so they go through the deferred
                // shutdown.
                shutdown(status);
            }
        }
    }
}
