/*
 * Binds a broker IO connection to an LWC client connection and keeps the JIO channels built on it,
 * indexed by channel id, with the default channel at id 0. LWC start and stop and monitor-timer
 * changes must run on the LWC dispatcher thread. Other threads post an op context through a DPC
 * port, and handleEvent carries it out there; a synchronous open blocks on the context's monitor
 * until handleEvent marks it complete. When the connection drops and fault tolerance is on,
 * recovery closes the FT barrier, tells each channel, reconnects through the orchestrator and
 * hands the work to a JIOFTStateManager; onFTRecoveryComplete later reopens the barrier.
 * connect(false) must run before setFaultTolerant, createChannel, fail or a positive ping or
 * monitor interval, because those need the LWC connection or the default channel.
 */
using System;
using System.Threading;
using System.Collections;
using Welrano.Client.Util;
using Welrano.Client.Sys;
using Welrano.Client.Evs;
using Welrano.Client.Lwc;
using Welrano.Client.Mgram;
using Welrano.Client.Jms.Impl;
using Welrano.Client.IO;
using Welrano.Client.IO.Broker;
using Welrano.Client.Evs.Cs;
using Welrano.Client.Lwc.IO;
using Welrano.Client.SonicSystem;

namespace Welrano.Client.Jms.IO {
	
	/// <summary>
	/// Acts as the LWC drop handler, as the dispatcher for the acceptor-change subject, and as the
	/// handler for posted op contexts and monitor events.
	/// </summary>
	public class JIOConnection : JIOObject, IJIOChannelSubjectDispatcher, ILwcConnectionDropHandler, IEvsPortEventHandler  {
		private string               id;
		private Hashtable            m_properties;
		private ILwcClient           m_lwcClient                   = null;
		private ILwcConnection       m_lwcConnection               = null;
		/// <summary>
		/// Indexed by channel id, with slot 0 for the default channel; removed channels leave a
		/// null slot, and FirstEmpty lets createChannel reuse that id.
		/// </summary>
		private AutoVec              m_channelSet;
		private JIOFTStateManager    m_ftStateManager              = null;
		private FTConnectOrchestrator
		                             m_ftConnectOrchestrator       = null;
		/// <summary>
		/// Set only when a drop starts a new recovery, not when an earlier recovery is aborted.
		/// </summary>
		private long                 m_ftRecoveryStartTime;
		/// <summary>
		/// Closed for the whole of a recovery; other threads cross and leave it around their work,
		/// so they wait until recovery ends.
		/// </summary>
		private SysBarrier           m_ftBarrier;
		/// <summary>
		/// The thread running recovery is exempt from the barrier, so it cannot block on the
		/// barrier it closed.
		/// </summary>
		private Thread               m_ftRecoveryThread            = null;
		/// <summary>
		/// Held in seconds so that recovery can apply it again to the new LWC connection.
		/// </summary>
		private long                 m_pingInterval                       = 0;
		private IEvsTimerPort        m_channelMonitorTimer;
		/// <summary>
		/// In seconds, and written only on the dispatcher thread; a value above zero means the
		/// monitor timer is running.
		/// </summary>
		private int                  m_channelMonitorInterval;
		/// <summary>
		/// Set when the default channel is destroyed, so a drop caused by that teardown is treated
		/// as expected and does not start recovery.
		/// </summary>
		private volatile bool        m_initiatedClose              = false;
		
		/// <summary>
		/// The default channel (id 0), created by connect(false); its state-change listener
		/// receives all connection-state reports.
		/// </summary>
		internal JIOChannel  m_jioChannel;
		
		
		private JIOConnection(string id, Hashtable properties) {
			if (id == null) {
				// With no id given, the current local time in milliseconds since DateTime's epoch
				// serves as the connection id and trace prefix.
				id = ((DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond)).ToString();
			}
			this.id = id;
			trace.updateLevelFromConfigParam(SysConfigParams.PARAM_JIO_CONN_TRACE_LEVEL);
			// Call setPrefix *after* id is set as trace is derived from a singleton
			// So we could end up overwriting a prefix written by someone else
			trace.updatePrefix("JIO Connection (" + id + ")");

			m_channelSet = new AutoVec();
			m_properties = properties;
			m_ftBarrier = new SysBarrier((SysConfig.PackageConfig) null);
			
			// Created once and reused: setMonitorInterval starts it with this object as handler
			// and stops it with an interval of zero.
			m_channelMonitorTimer = EvsTimerPort.create(true);
		}


		/// <summary>
		/// Carries an open or close request to the dispatcher thread. handleEvent writes m_status
		/// and, for sync requests, sets m_complete under the object's monitor and wakes the waiter.
		/// </summary>
		private class LwcConnectionOpContext {
			internal const int OPCODE_OPEN  = 1;
			internal const int OPCODE_CLOSE = 2;
			
			internal LwcConnectionOpContext(ILwcClient lwcClient, ILwcConnection lwcConnection, int opcode, bool sync) {
				this.m_lwcClient = lwcClient; this.m_lwcConnection = lwcConnection; this.m_opcode = opcode;
				this.m_sync = sync; this.m_complete = false; this.m_status = null;
			}
			
			internal ILwcClient m_lwcClient;
			internal ILwcConnection m_lwcConnection;
			internal int m_opcode;
			internal bool m_sync;
			internal bool m_complete;
			internal Exception m_status;
		}

		private class LwcConnectionOpenContext : LwcConnectionOpContext {
			internal LwcConnectionOpenContext(ILwcClient lwcClient, ILwcConnection lwcConnection, bool sync) :
					base(lwcClient, lwcConnection, OPCODE_OPEN, sync) {}
		}
		
		private class LwcConnectionCloseContext : LwcConnectionOpContext {
			internal LwcConnectionCloseContext(ILwcClient lwcClient, ILwcConnection lwcConnection, bool sync) :
					base(lwcClient, lwcConnection, OPCODE_CLOSE, sync) {}
		}
		
		private class ChannelMonitorTimerOpContext {
			internal ChannelMonitorTimerOpContext(int interval) {
				this.m_interval = interval;
			}
			
			internal int m_interval;
		}


		/// <summary>
		/// Passes a null id, so the constructor builds one from the clock.
		/// </summary>
		public static JIOConnection create(Hashtable properties) {
			return new JIOConnection(null, properties);
		}
		
		/// <summary>
		/// On a foreign thread it posts a sync OPEN context and waits. handleEvent then calls this
		/// method again on the dispatcher thread, where the else branch starts the connection, and
		/// any failure there is rethrown to the caller here.
		/// </summary>
		private void openLwcConnection(ILwcClient lwcClient, ILwcConnection lwcConnection) {
			if (lwcClient.getDispatcher().getOwner() != Thread.CurrentThread) {
				LwcConnectionOpenContext context = new LwcConnectionOpenContext(lwcClient, lwcConnection, true);
				EvsDPCPort.create(true).post(lwcClient.getDispatcher(), (byte) 15, this, context);
				lock (context) {
					// The loop guards against wakeups that come before m_complete is set;
					// handleEvent sets the flag under the same lock before PulseAll, so the signal
					// cannot be missed.
					while (context.m_complete == false) {
						Monitor.Wait(context);
					};
				};
				if (context.m_status != null) {
					throw context.m_status;
				}
			}
			else {
				lwcConnection.start();
			}
		}
		
		/// <summary>
		/// Posts an async close and clears the field at once, so only the first caller gets true;
		/// handleConnectionDrop relies on that to run recovery or failure handling once per drop.
		/// </summary>
		private bool closeLwcConnection() {
			if (m_lwcConnection != null) {
				EvsDPCPort.create(true).post(m_lwcClient.getDispatcher(), (byte) 15,
						this, new LwcConnectionCloseContext(m_lwcClient, m_lwcConnection, false));
				m_lwcConnection = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Stops the monitor timer, then calls onFailure on every channel still in the set.
		/// </summary>
		private void notifyOfFailure() {
			setMonitorInterval(0);
			IEnumerator channelEnumerator = m_channelSet.elements();
			while (channelEnumerator.MoveNext()) {
				JIOChannel jioChannel = (JIOChannel) channelEnumerator.Current;
                if (jioChannel != null) {
					jioChannel.onFailure();
				}
			}
		}
		
		/// <summary>
		/// Payload layout: an int count and that many UTF acceptor URLs, then an int count and that
		/// many UTF ids. A count of zero or less leaves that array null; for example, 2 then 0
		/// yields two URLs and null ids.
		/// </summary>
		private void processAcceptorChangeMgram(IMgram mgram, JIOChannel channel) {
			ISonicDataInput inputStream = mgram.getPayloadInputStreamHandle();
			string[] acceptorURLs = null;
			string[] ftUniqueIds = null;
			
			int numURLs = inputStream.ReadInt32();
			if (numURLs > 0) {
				acceptorURLs = new string[numURLs];
				for (int i = 0; i < acceptorURLs.Length; i++) {
					acceptorURLs[i] = inputStream.ReadUTF();
				}
			}
			numURLs = inputStream.ReadInt32();
			if (numURLs > 0) {
                ftUniqueIds = new string[numURLs];
				for (int i = 0; i < ftUniqueIds.Length; i++) {
                    ftUniqueIds[i] = inputStream.ReadUTF();
				}
			}
			// Not null here, because the acceptor subject is registered only in setFaultTolerant,
			// together with the orchestrator.
			m_ftConnectOrchestrator.reloadURLListTable(acceptorURLs, ftUniqueIds);
		}


		internal string getId() {
			return id;
		}
		
		internal ILwcConnection getConnection() {
			return m_lwcConnection;
		}
		
		/// <summary>
		/// This and the other barrier methods do nothing unless fault tolerance has been enabled.
		/// </summary>
		internal void openFTBarrier() {
			if (isFaultTolerant()) {
            	m_ftBarrier.open();
			}
        }
        
        internal void crossFTBarrier(IMgram mgram) {
        	if (isFaultTolerant()) {
				// The condition reduces to "not the recovery thread", so any thread other than the
				// one that closed the barrier waits on it.
				if (m_ftRecoveryThread == null ||
					(m_ftRecoveryThread != null && m_ftRecoveryThread != Thread.CurrentThread)) {
	            	m_ftBarrier.cross(null);
				}
			}
		}

        internal void leaveFTBarrier(IMgram mgram) {
        	if (isFaultTolerant()) {
				if (m_ftRecoveryThread == null ||
					(m_ftRecoveryThread != null && m_ftRecoveryThread != Thread.CurrentThread)) {
	            	m_ftBarrier.leave(null);
				}
			}
        }

		internal void closeFTBarrier() {
			if (isFaultTolerant()) {
            	m_ftBarrier.close();
			}
        }
        
        /// <summary>
        /// Returns the previous recovery thread; without fault tolerance the field is left
        /// unchanged.
        /// </summary>
        internal Thread setFTRecoveryThread(Thread thread) {
        	Thread oldRecoveryThread = m_ftRecoveryThread;
        	if (isFaultTolerant()) {
	        	m_ftRecoveryThread = thread;
        	}
        	return oldRecoveryThread;
        }
        
        internal Thread getFTRecoveryThread() {
        	return m_ftRecoveryThread;
        }
        
        /// <summary>
        /// Under the lock it tells each channel resolved in recovery whether recovery succeeded,
        /// and on failure it fails all channels and closes the LWC connection. It then clears the
        /// state manager and recovery thread, reopens the barrier, and reports CONNECTED or
        /// DISCONNECTED only if notifyStateChange is set; handleConnectionDrop passes false because
        /// it reports the failure itself.
        /// </summary>
        internal void onFTRecoveryComplete(AutoVec channelsResolved, Exception status, bool notifyStateChange) { 
			lock (this) {
				if (channelsResolved != null) {
					for (int i = 0; i < channelsResolved.size(); i++) {
						JIOChannel jioChannel = (JIOChannel) channelsResolved.elementAt(i);
						if (jioChannel != null) {
							jioChannel.notifyRecoveryEnd(status == null);
						}
					}
				}

				if (status != null) {
					notifyOfFailure();
					closeLwcConnection();
				}
				
				m_ftStateManager = null;
				setFTRecoveryThread(null);
			}

			// Runs after the recovery thread is cleared, so threads released by the barrier no
			// longer see a recovery in progress.
			openFTBarrier();
			
			if (notifyStateChange) {
				if (status != null) {
					trace.writeln("Connection failure - " + status.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
				}
				
				if (m_jioChannel.m_stateChangeListener != null) {
					m_jioChannel.m_stateChangeListener.channelStateChanged(((status == null) ? JIOFTState_fields.intf_CONNECTED :
						JIOFTState_fields.intf_DISCONNECTED), status);
				}
			}
		}

        /// <summary>
        /// Needs the default channel, so connect(false) must come first. A second call throws
        /// instead of replacing the orchestrator.
        /// </summary>
        public void setFaultTolerant(FTConnectOrchestrator ftConnectOrchestrator) {
			lock (this) {
				if (m_ftConnectOrchestrator == null) {
					m_jioChannel.registerSubjectDispatcher("$ISYS.acceptor.TCP_ACCEPTOR", this);
					m_ftConnectOrchestrator = ftConnectOrchestrator;
				}
				else {
					throw new InvalidOperationException("Fault tolerance has already been enabled");
				}
			}
        }

        public bool isFaultTolerant() {
        	return (m_ftConnectOrchestrator != null);
        }
        
        public JIOFTStateManager getFTStateManager() {
        	return m_ftStateManager;
        }

        /// <summary>
        /// Opens the broker connection, creates the LWC client once and keeps it across reconnects,
        /// and adds and starts the LWC connection with this object as drop handler. A first connect
        /// builds the default channel and subscribes it to system client subjects. A recovery
        /// connect rebinds each existing channel: id 0 to the new default LWC channel, and others
        /// to a new LWC channel with the same id.
        /// </summary>
        public void connect(bool recovery) {
			try {
				lock (this) {
					if (m_lwcConnection == null) {
						IIOConnection connection = IOBrokerConnection.create(m_properties);
						connection.connect();
						if (m_lwcClient == null) {
							m_lwcClient = LwcClient.create(true);
						}
						m_lwcConnection = m_lwcClient.addConnection(id, connection, this);
						// The dispatcher's OPEN handling takes no lock on this object, so waiting
						// here while holding the lock does not stall it.
						openLwcConnection(m_lwcClient, m_lwcConnection);
					}
					else {
						throw new EAlreadyConnected();
					}
				}
				
				if (recovery == false) {
					m_jioChannel = new JIOChannel(m_lwcConnection.getDefaultChannel(), this, (IIOBrokerConnection) m_lwcConnection.getUnderlyingConnection());
					m_channelSet.setElementAt(m_jioChannel, 0);
					m_jioChannel.createSubscription("$SYS.client.#", false, null, false, false, 0, -1);
				}
				else {
					IEnumerator channelEnumerator = m_channelSet.elements();
					while (channelEnumerator.MoveNext()) {
						JIOChannel jioChannel = (JIOChannel) channelEnumerator.Current;
                        if (jioChannel != null) {
                            if (jioChannel.getChannelId() == 0) {
                                jioChannel.updateOnReconnect((IIOBrokerConnection)m_lwcConnection.getUnderlyingConnection(), m_lwcConnection.getDefaultChannel());
                            } else {
                                jioChannel.updateOnReconnect((IIOBrokerConnection)m_lwcConnection.getUnderlyingConnection(), m_lwcConnection.createChannel(jioChannel.getChannelId()));
                            }
						}
					}
				}
			}
			catch (Exception connectException) {
				trace.writeln("Connection failure - " + connectException.Message, SysConfig.TRACE_LEVEL_ERROR);
				
				lock (this) {
					// EAlreadyConnected means m_lwcConnection belongs to a live connection that
					// must not be torn down; any other failure discards the partly opened
					// connection.
					if (!(connectException is EAlreadyConnected)) {
						closeLwcConnection();
					}
				}
				
				// IO failures reach the caller as ENetworkFailure, and other exceptions are
				// rethrown unchanged.
				if (connectException is Welrano.Client.IO.EIOIOException) {
					throw new Welrano.Client.SonicSystem.ENetworkFailure(154, connectException.Message);
				}
				else {
					throw connectException;
				}
			}
        }
        
        /// <summary>
        /// Interval is in seconds; a positive value needs an open connection and no interval
        /// already set, while zero stops the timer. Off the dispatcher thread it only posts the
        /// request, so a second positive call made before the first is applied passes the check
        /// here, then fails on the dispatcher thread, where handleEvent logs it as a warning.
        /// </summary>
        public void setMonitorInterval(long interval) {
			lock (this) {
				if (interval > 0) {
					if (m_lwcConnection == null) {
						trace.writeln("Attempt to set monitor interval on a closed connection", SysConfig.TRACE_LEVEL_ERROR);
						throw new ENotConnected();
					}
					if (m_channelMonitorInterval > 0) {
						trace.writeln("Duplicate attempt to set monitor interval", SysConfig.TRACE_LEVEL_ERROR);
						throw new ApplicationException("Monitor interval already set");
					}
				}
				if (m_lwcClient.getDispatcher().getOwner() != Thread.CurrentThread) {
					EvsDPCPort.create(true).post(m_lwcClient.getDispatcher(), (byte) 15,
							this, new ChannelMonitorTimerOpContext((int) interval));
				}
				else {
					m_channelMonitorInterval = (int) interval;
					if (m_channelMonitorInterval > 0) {
						// For example, an interval of 30 starts the timer at 30000 ms.
						m_channelMonitorTimer.start(m_lwcClient.getDispatcher(), (byte) 15,
								(int) (interval * 1000), this, null);
					}
					else {
						m_channelMonitorTimer.stop();
					}
				}
			}
        }
        
        /// <summary>
        /// Interval is in seconds (10 becomes 10000 ms). On a closed connection, zero is a quiet
        /// no-op and a positive value throws. The value is stored before setPing runs, so recovery
        /// reapplies it even if this call failed.
        /// </summary>
        public void setPingInterval(long interval) {
			lock (this) {
				if (m_lwcConnection == null) {
					if (interval > 0) {
						trace.writeln("Attempt to start ping on a closed connection", SysConfig.TRACE_LEVEL_ERROR);
						throw new ENotConnected();
					}
					else {
						return;
					}
				}
				
				m_pingInterval = interval;
				
				try {
					m_lwcConnection.setPing((int) (interval * 1000));
				}
				catch (ELwcConnectionClosedException lwcException) {
					if (interval > 0) {
						trace.writeln("Received exception while starting ping on underlying LWC connection - " + lwcException.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
						throw new ENotConnected();
					}
					else {
						trace.writeln("Received exception while stopping ping on underling LWC connection - " + lwcException.Message + ". Ignoring...", SysConfig.TRACE_LEVEL_WARN);
					}
				}
			}
        }
        
        /// <summary>
        /// The channel takes the lowest free slot as its id; with appending, app id "app" and slot
        /// 3 give "app3". The slot is filled under the lock, the broker connect runs outside it,
        /// and a failed connect frees the slot again before rethrowing.
        /// </summary>
        public JIOChannel createChannel(string channelAppId, short ackMode, bool appendChannelIdToAppId) {
			JIOChannel jioChannel;
			lock (this) {
				if (m_lwcConnection == null) {
					trace.writeln("Attempt to create a channel on a closed connection", SysConfig.TRACE_LEVEL_ERROR);
					throw new ENotConnected();
				}
				int channelId = m_channelSet.FirstEmpty;
				if (appendChannelIdToAppId) {
					channelAppId += channelId;
				}
				ILwcChannel lwcChannel = m_lwcConnection.createChannel(channelId);
				jioChannel = new JIOChannel(lwcChannel, this, (IIOBrokerConnection) m_lwcConnection.getUnderlyingConnection());
				m_channelSet.setElementAt(jioChannel, channelId);
			}
			try {
				jioChannel.connect(channelAppId, ackMode);
			}
			catch (Exception connectException) {
				trace.writeln("Failed to create channel - " + connectException.Message, SysConfig.TRACE_LEVEL_ERROR);
				removeChannel(jioChannel);
				throw connectException;
			}

			return jioChannel;
        }
        
        public JIOChannel getDefaultChannel() {
			return m_jioChannel;
        }

        /// <summary>
        /// The LWC channel is destroyed only while the connection is open, but the slot is always
        /// cleared so its id can be reused.
        /// </summary>
        public void removeChannel(JIOChannel channel) {
			if (channel.getConnection() != this) {
				throw new SystemException("Internal error : Channel remove called on invalid connection!");
        	}
			lock (this) {
	      		if (m_lwcConnection != null) {
	      			m_lwcConnection.destroyChannel(channel.m_lwcChannel);
	      		}
	      		m_channelSet.setElementAt(null, channel.getChannelId());
      		}
        }

        /// <summary>
        /// For the default channel it marks the close as initiated before anything else, then stops
        /// ping and monitoring while ignoring errors. After disconnect and removal it closes the
        /// LWC connection, so a drop raised by this teardown only fails the channels.
        /// </summary>
        public void destroyChannel(JIOChannel jioChannel) {
			if (jioChannel.getConnection() != this) {
				throw new SystemException("Internal error : Channel remove called on invalid connection!");
			}
			
			if (jioChannel.getChannelId() == 0) {
				m_initiatedClose = true;
				try {
					setPingInterval(0);
				}
				catch (Exception pingException) {
					trace.writeln("Received exception while stopping ping while closing connection - " + pingException.Message + ". Ignoring...",
							SysConfig.TRACE_LEVEL_WARN);
				}
				try {
					setMonitorInterval(0);
				}
				catch (Exception monitorException) {
					trace.writeln("Received exception while stopping channel monitoring while closing connection - " +
							monitorException.Message + ". Ignoring...", SysConfig.TRACE_LEVEL_WARN);
				}
			}

			try {
				jioChannel.disconnect();
			}
			catch (Exception disconnectException) {
				trace.writeln("Received exception while disconnecting default channel while closing connection - " + disconnectException.Message + ". Ignoring...",
						SysConfig.TRACE_LEVEL_WARN);
			}

			removeChannel(jioChannel);
			
			if (jioChannel.getChannelId() == 0) {
				lock (this) {
					closeLwcConnection();
				}
			}
        }
        
        public void disconnect() {
			destroyChannel(m_jioChannel);
        }
        
		public void fail() {
			lock (this) {
				if (m_lwcConnection == null) {
					trace.writeln("Attempt to fail a closed connection", SysConfig.TRACE_LEVEL_ERROR);
					throw new ENotConnected();
				}
				m_lwcConnection.fail();
			}
        }

        /// <summary>
        /// The connection lock guards the decision, and only the caller whose closeLwcConnection
        /// returns true goes on. With fault tolerance, an earlier recovery is aborted, and this
        /// thread becomes the recovery thread and closes the barrier. The channels are told
        /// recovery started, RESEQUENCING is reported, and the orchestrator reconnects, after which
        /// a new state manager takes the remaining channels and ping is restored. Any exception
        /// ends recovery as a failure. Without fault tolerance, the channels fail and the drop
        /// exception is reported.
        /// </summary>
        public void handleConnectionDrop(ILwcConnection lwcConnection, Exception e) {
        	Exception errorStatus = null;
			lock (this) {
				if (m_initiatedClose) {
					notifyOfFailure();
				}
				else if (closeLwcConnection() == true) {
					if (isFaultTolerant()) {
						Exception ftRecoverFailureStatus = null;
						AutoVec channelsResolved = null;
						if (m_ftStateManager == null) {
							m_ftRecoveryStartTime = DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;
						}
						else {
							m_ftStateManager.abort();
							m_ftStateManager = null;
						}
						
						try {
							setFTRecoveryThread(Thread.CurrentThread);
							closeFTBarrier();
							
							// The copy can have entries nulled out without touching m_channelSet.
							channelsResolved = (AutoVec) m_channelSet.Clone();
							for (int i = 0; i < channelsResolved.size(); i++) {
								JIOChannel jioChannel = (JIOChannel) channelsResolved.elementAt(i);
								if (jioChannel != null) {
									// A true return leaves that channel out of the set handed to
									// the state manager and to onFTRecoveryComplete.
									if (jioChannel.notifyRecoveryStart()) {
										channelsResolved.setElementAt(null, i);
									}
								}
							}

							if (m_jioChannel.m_stateChangeListener != null) {
								m_jioChannel.m_stateChangeListener.channelStateChanged(JIOFTState_fields.intf_RESEQUENCING, null);
							}

							m_ftConnectOrchestrator.connect(true);
							m_ftStateManager = new JIOFTStateManager(this);
							m_ftStateManager.startFTRecovery(channelsResolved);
							setPingInterval(m_pingInterval);
						}
						catch (Exception ftRecoverException) {
							ftRecoverFailureStatus = ftRecoverException;
						}
						if (ftRecoverFailureStatus != null) {
							onFTRecoveryComplete(channelsResolved, ftRecoverFailureStatus, false);
							errorStatus = ftRecoverFailureStatus;
						}
					}
					else {
						notifyOfFailure();
						errorStatus = e;
					}
				}
			}
        	// The listener is called only after the lock is released.
        	if (errorStatus != null) {
				trace.writeln("Connection failure - " + errorStatus.Message + ".", SysConfig.TRACE_LEVEL_ERROR);
				if (m_jioChannel.m_stateChangeListener != null) {
					m_jioChannel.m_stateChangeListener.channelStateChanged(JIOFTState_fields.intf_DISCONNECTED, errorStatus);
				}
			}
        }
        
		/// <summary>
		/// Only the acceptor subject is registered with this dispatcher, so every mgram it receives
		/// is read as an acceptor list update.
		/// </summary>
		public void dispatchMgram(string subject, IMgram mgram, JIOChannel channel) {
			processAcceptorChangeMgram(mgram, channel);
		}


		/// <summary>
		/// Type 1 events carry posted op contexts; type 0 events make every channel send its
		/// monitor info. An op failure is stored in m_status for a sync waiter, and for an async
		/// close it is only logged.
		/// </summary>
		public void handleEvent(IEvsPortEvent evnt) {
			if (evnt.getType() == 1) {
				if (evnt.getData() is LwcConnectionOpContext) {
					LwcConnectionOpContext context = (LwcConnectionOpContext) evnt.getData();
					try {
						context.m_status = null;
						switch (context.m_opcode) {
							case LwcConnectionOpContext.OPCODE_OPEN :
								// On the dispatcher thread, openLwcConnection takes the branch
								// that calls start directly.
								openLwcConnection(context.m_lwcClient, context.m_lwcConnection);
								break;
							case LwcConnectionOpContext.OPCODE_CLOSE :
								// Each close step has its own guard, so a failed stop still lets
								// the broker connection close and the LWC client drop it.
								try {
									context.m_lwcConnection.stop();
								}
								catch (Exception stopException) {
									trace.writeln("Received exception on stopping LWC read - " + stopException.Message + ". Ignoring...", SysConfig.TRACE_LEVEL_WARN);
								}
								try {
									context.m_lwcConnection.getUnderlyingConnection().close();
								}
								catch (Exception closeException) {
									trace.writeln("Received exception on closing broker connection - " + closeException.Message + ". Ignoring...", SysConfig.TRACE_LEVEL_WARN);
								}
								try {
									context.m_lwcClient.removeConnection(context.m_lwcConnection);
								}
								catch (Exception removeException) {
									trace.writeln("Received exception on removing LWC connection - " + removeException.Message + ". Ignoring...", SysConfig.TRACE_LEVEL_WARN);
								}
								break;
							default :
								throw new SystemException("Internal error : Invalid LWC connection opcode");
						}
					}
					catch (Exception e) {
						trace.writeln("Received exception while processing LWC operation request (start/stop) - " + e.Message + ". Ignoring...",
								SysConfig.TRACE_LEVEL_ERROR);
						context.m_status = e;
					}
					// Only sync requests have a thread waiting on the context.
					if (context.m_sync) {
						lock (context) {
							context.m_complete = true;
							Monitor.PulseAll(context);
						};
					}
				}
				else if (evnt.getData() is ChannelMonitorTimerOpContext) {
					ChannelMonitorTimerOpContext context = (ChannelMonitorTimerOpContext) evnt.getData();
					try {
						// Now on the dispatcher thread, so the call applies the interval directly
						// instead of posting again.
						setMonitorInterval(context.m_interval);
					}
					catch (Exception e) {
						trace.writeln("Received exception on setting monitor interval - " + e.Message + ". Ignoring...",
								SysConfig.TRACE_LEVEL_WARN);
					}
				}
			}
			else if (evnt.getType() == 0) {
					try {
						// The connection lock keeps channels from being added or removed during
						// the walk.
						lock (this) {
							IEnumerator channelEnumerator = m_channelSet.elements();
							while (channelEnumerator.MoveNext()) {
								JIOChannel channel = (JIOChannel) channelEnumerator.Current;
		                        if (channel != null) {
		                        	channel.checkAndSendMonitorInfo();
								}
							}
						}
					}
					catch (Exception e) {
						trace.writeln("Received exception while sending channel monitor info - " + e.Message + ". Ignoring...",
								SysConfig.TRACE_LEVEL_WARN);
					}
			}
		}

		/**
		 *  This class handles IEvsPortEvents by sending monitor info on each channel of the connection.
		 */
		private class MonitorIntervalEventDispatcher : IEvsPortEventHandler {
			JIOConnection m_jioConnection;
		
			internal MonitorIntervalEventDispatcher(JIOConnection connection) {
				m_jioConnection = connection;
			}
		
			/// <summary>
			/// Locks the connection object, the same lock its channel-set changes use, while
			/// calling checkAndSendMonitorInfo on each channel.
			/// </summary>
			public void handleEvent(IEvsPortEvent portEvent) {
				lock (m_jioConnection) {
					IEnumerator channelEnumerator = m_jioConnection.m_channelSet.elements();
					while (channelEnumerator.MoveNext()) {
						JIOChannel channel = (JIOChannel) channelEnumerator.Current;
                        if (channel != null) {
                        	channel.checkAndSendMonitorInfo();
						}
					}
				}
			}
		}
	}

}
