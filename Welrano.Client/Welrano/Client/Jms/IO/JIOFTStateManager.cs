using System;
using System.Threading;
using System.Collections;
using Welrano.Client.Sys;
using Welrano.Client.Util;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;

using Welrano.Client.Evs;
using Welrano.Client.Evs.Cs;
using Welrano.Client.SonicSystem;

namespace Welrano.Client.Jms.IO 
{
    /// <summary>
    /// The FT state machine.
    /// <p>
    /// This class handles most of the JIOConnection functionality related with
    /// fault tolerance. The JIOConnection class delegates to this class for handling
    /// the FT recovery logic.
    /// <p> 
    /// THREAD-SAFETY COMMENT: This class is thread-safe and does not need client synchronization.
    /// </summary>
    public sealed class JIOFTStateManager : JIOObject, IEvsPortEventHandler
    {
        /// <summary>
        /// The normal path runs INIT, SYNC_MGRAM_WAIT_RESPONSE, CHANNEL_IDRS_WAIT_RESPONSE,
        /// POST_IDR_PROC_WAIT_COMPLETE, NOTIFY_COMPLETION, DONE. ABORT moves any unfinished state
        /// to ABORTED, where all later events are ignored.
        /// </summary>
        private int m_state;
        private JIOConnection m_jioConnection;
        private AutoVec       m_channelsToResolve;
        /// <summary>
        /// Slot i holds the sync data sent for channel id i; slots the broker answers are cleared.
        /// </summary>
        private AutoVec       m_syncData;
        /// <summary>
        /// Ids of channels whose IDR response is still awaited; recovery moves on when the list is
        /// empty.
        /// </summary>
        private ArrayList     m_channelsExpectingIDRs;
        private ArrayList     m_channelIDRMgramContextList;
        /// <summary>
        /// The recovery thread in place before postIDRProc took over, restored when post processing
        /// reports back.
        /// </summary>
        private Thread        m_oldRecoveryThread;
        /// <summary>
        /// Set by postIDRProc when it is done; an abort during post processing waits on it.
        /// </summary>
        private bool          flgPostIDRProcDone;

        private const int STATE_INIT                          = 0;
        private const int STATE_SYNC_MGRAM_WAIT_RESPONSE      = 1;
        private const int STATE_CHANNEL_IDRS_WAIT_RESPONSE    = 2;
        private const int STATE_POST_IDR_PROC_WAIT_COMPLETE   = 3;
        private const int STATE_NOTIFY_COMPLETION             = 4;
        private const int STATE_DONE                          = 5;
        private const int STATE_ABORTED                       = 6;

        private const int STATE_TRANSITION_EVENT_START                  = 0;
        private const int STATE_TRANSITION_EVENT_SYNC_MGRAM_RCV         = 1;
        private const int STATE_TRANSITION_EVENT_CHANNEL_IDR_MGRAM_RCV  = 2;
        private const int STATE_TRANSITION_EVENT_POST_IDR_PROC_DONE     = 3;
        private const int STATE_TRANSITION_EVENT_ABORT                  = 4;
        private const int STATE_TRANSITION_EVENT_FINISH                 = 5;

        internal JIOFTStateManager(JIOConnection jioConnection)
        {
            trace.updateLevelFromConfigParam(SysConfigParams.PARAM_JIO_CONN_FT_TRACE_LEVEL);
            trace.updatePrefix("JIO Connection (" + jioConnection.getId() + ") FT Manager");
            m_state = STATE_INIT;
            m_jioConnection = jioConnection;
            m_channelsToResolve = null;
            m_syncData = new AutoVec();
            m_channelsExpectingIDRs = new ArrayList();
            m_channelIDRMgramContextList = new ArrayList();
        }

        /// <summary>
        /// Index i stays aligned with channel id i: empty channel slots send null entries. Network
        /// failures on the write are ignored.
        /// </summary>
        private void sendConnectionSyncMgram(AutoVec channelList)
        {
            for (int i = 0; i < channelList.size(); i++)
            {
                JIOChannel channel = (JIOChannel)channelList.elementAt(i);
                if (channel != null)
                    m_syncData.setElementAt(channel.getSyncData(), i);
                else
                    m_syncData.setElementAt(null, i);
            }
            IMgram mgram = MgramFactory.getMgramFactory().buildConnectionSyncMgram(m_syncData);
            m_jioConnection.getDefaultChannel().writeIgnoreNetworkFailure(mgram, false);
        }

        /// <summary>
        /// The loop starts at 1, so channel 0 is never resumed here. Each slot the broker answers
        /// is cleared in m_syncData and, with state 0, its channel is reconnected with that data. A
        /// slot still holding our state 0 entry afterwards was not answered, so the connection
        /// cannot be resumed and the throw ends recovery with an error.
        /// </summary>
        private void processConnectionSyncMgram(IMgram mgram)
        {
            IConnectionSyncHandle csh = mgram.getConnectionSyncHandle();
            AutoVec csData = csh.getConnectionSyncData();

            // We can assume that we will always get data for at least the message 
            // and bes channels.
            for (int i = 1; i < csData.size(); i++)
            {
                ConnectionSyncData data = (ConnectionSyncData) csData.elementAt(i);
                if (data != null)
                {
                    m_syncData.setElementAt(null, i);
                    JIOChannel channel = (JIOChannel)m_channelsToResolve.elementAt(i);
                    if (channel != null && data.getState() == 0)
                    {
                        // connect channel could fail if the txn related to the connectiion has been aborted/discarded.
                        channel.connectInternally(data);
                    }
                }
            }
            
            for (int i = 1; i < m_syncData.size(); i++)
            {
                ConnectionSyncData data = (ConnectionSyncData)m_syncData.elementAt(i);
                if (data != null && data.getState() == 0)
                {
                    // Non-null here, since a sync slot is only filled for a present channel.
                    JIOChannel resCh = (JIOChannel)m_channelsToResolve.elementAt(i);
                    String tmp = "CONNECTION_PART_RESUMABLE FOR = " + resCh.getAppId();
                    throw new EConnectionNotResumable("CONNECTION_UNRESUMABLE", new EBrokerStateDiscarded(tmp));
                }
            }
        } //processConnectionSyncMgram()

        /// <summary>
        /// Only channels with guaranteed messages or XOnce requests pending expect an IDR reply and
        /// are tracked; the others are not waited for.
        /// </summary>
        private void createAndSendChannelIDRMgram(JIOChannel channel)
        {
            // Are there any gauranteed messages pending on this channel, so a receive is expected.
            ArrayList xonceList = null;
            bool flgReceiveExpected = false;
            int xonceListSize = 0;

            xonceList = channel.getPendingXOnceRequestsList();
            if (xonceList != null) xonceListSize = xonceList.Count;
            
            flgReceiveExpected = channel.hasGuaranteedMessagesPending()
                              || xonceListSize > 0;

            // if there is a receive expected, save the channel object in an array
            // so that if the receive is not recvd, a resolveTxn() can be attempted
            // because in that case we need to check if there is a need to resolve the txn (eg.
            // if we are the last one of a multiple Others for a partitioned Queue txn),
            // so that the txn log can be cleaned up.
            if (flgReceiveExpected) m_channelsExpectingIDRs.Add(channel.getChannelId());

            ArrayList mgramList = MgramFactory.getMgramFactory().buildIDRMgramList(true,
                flgReceiveExpected, flgReceiveExpected, channel.getPubSubDoNotResendList(),
                channel.getPTPDoNotResendList(), new ArrayList(), new ArrayList(), xonceList,
                new ArrayList());

            IEnumerator idrIterator = mgramList.GetEnumerator();
            while (idrIterator.MoveNext())
            {
                IMgram mgram = (IMgram)(idrIterator.Current);
                // Each IDR message is addressed to its own channel.
                mgram.setChannel(channel.getChannelId());
                
                // Deal with possible failures (exceptions) due to network being down. Call with stateCheck = false.
                channel.writeIgnoreNetworkFailure(mgram, false);
            }
        } //createAndSendChannelIDRMgram()

        /// <summary>
        /// The payload is a type byte, then the more flag and two skipped flags, then 9-byte
        /// entries of a flag byte and an int64 tracking number, read until the stream ends; 27
        /// bytes of entries give 3 tracking numbers. The category bit picks queue or topic, and the
        /// list type bits pick the DNR, UGA or PREP handler.
        /// </summary>
        private void processChannelIDRMgram(IMgram mgram, JIOChannel channel)
        {
            ISonicDataInput bodyIn = mgram.getPayloadInputStreamHandle();
            
            byte type = bodyIn.ReadByte();

            // if NACK, return
            if (type == 3) return;
                
            bool more = bodyIn.ReadBoolean(); // should be false always
            bodyIn.ReadBoolean(); // sequential delivery byte
            bodyIn.ReadBoolean(); // has remaining state byte

            int count = 0;

            try
            {
                // EndOfStreamException is the only end marker for the list.
                while (true)
                {
                    byte conLOB = bodyIn.ReadByte();
                    long trackingN = bodyIn.ReadInt64();
                    
                    // 0 = queue, 1 = topic
                    int category;
                    if ((conLOB & MgramConstants.MASK_CATEGORY) == MgramConstants.MASK_PTP_VAL)  category = 0;
                    else category = 1;
                        
                    if ((conLOB & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_DNR_VAL)
                    {
                        if (category == 1)
                        {
                                channel.receivedPSDoNotResendTrackingNumber(trackingN);
                        }
                        else if (category == 0)
                        {
                            channel.receivedPTPDoNotResendTrackingNumber(trackingN);
                        }
                    } //if DNR
                    else if ((conLOB & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_UGA_VAL)
                    {
                        channel.receivedUnconfirmedGuarAckTrackingNumber(trackingN);
                    } //if ugack
                    else if ((conLOB & MgramConstants.MASK_LIST_TYPE) == MgramConstants.MASK_PREP_VAL)
                    {
                        channel.receivedPendingReplyTrackingNumber(trackingN);
                    } //if preply                                        
                    count++;
                } //while true
            }
            catch (System.IO.EndOfStreamException)
            {
                // end of the list.
            }

            // if more == true, wait for next one, before deciding what to receive/discard
            if (!more && type == 2)
            {
                // Lists are acted on and acknowledged only for type 2 with nothing more to follow.
                channel.processIDRLists();
                IMgram mgramToSend = MgramFactory.getMgramFactory().buildIDRAckMgram();

                // Deal with possible failures (exceptions) due to network being down. Call with stateCheck = false.
                channel.writeIgnoreNetworkFailure(mgramToSend, false);
            }
            
        } //processChannelIDRMgram

        /// <summary>
        /// We need to do this serially. So we don't need to synchronize the processing.
        /// processIDRLists needs to be called on all channels (even before the resolveTxns). 
        /// Otherwise we might end up sending the Same Others again via resolveTxn call.
        /// We need to resend the subscriptions on all channels, after the resolveTxn calls
        /// are completed, otherwise we might receive the resent Others before the QBrowse 
        /// ForResent info sent by the concat channel resolveTxn. This will result in a 
        /// duplicate if the QBrowse ForResent message which success the seqid of the concat queue
        /// is lost before it arrived on the client side.
        /// </summary>
        private void postIDRProc()
        {
            // Any exception stops the remaining passes and is passed on as the post processing
            // result.
            Exception ex = null;
            try
            {
                // now resolve the txn.
                for (int i = 0; i < m_channelsToResolve.size(); i++)
                {
                    JIOChannel con = (JIOChannel)m_channelsToResolve.elementAt(i);
                    if (con != null)
                    {
                        // we are resuming. We need to resolve transaction.
                        con.resolveTxn(); // this method ignore transactions if there are none.
                    }
                }

                for (int i = 0; i < m_channelsToResolve.size(); i++)
                {
                    JIOChannel con = (JIOChannel)m_channelsToResolve.elementAt(i);
                    if (con != null)
                    {
                        // we need to handle any remaining requests before we resend them.
                        // since we dont want any new responses after the resend, we ignore all those requests of the 
                        // Requestor/QBrowser that don't have a response receiver.
                        con.resendRequests();
                    }
                }

                for (int i = 0; i < m_channelsToResolve.size(); i++)
                {
                    JIOChannel con = (JIOChannel)m_channelsToResolve.elementAt(i);
                    if (con != null)
                    {
                        // FT Recovery happens in a background systemThread, so there is no need to use a new thread to notify application resolution.
                        con.notifyApplicationResolution();
                    } //if
                } //for

                // Only after the resolution is done, we should resend our subscriptions.
                for (int i = 0; i < m_channelsToResolve.size(); i++)
                {
                    JIOChannel con = (JIOChannel)m_channelsToResolve.elementAt(i);
                    if (con != null)
                    {
                        // now resend the subscriptions
                        con.resendSubscriptions();
                    } //if
                } //for
            }
            catch (Exception e)
            {
                trace.writeln("Post IDR processing completed with exception [" + e.Message + "].", 
                    SysConfig.TRACE_LEVEL_ERROR);
                ex = e;
            }
            // The flag is set and waiters woken before reporting, so an abort waiting in the
            // POST_IDR state is released first; the report then finds ABORTED and does nothing.
            lock(this)
            {
                // signal that processing is now complete, so that the notification thread
                // can exit.
                flgPostIDRProcDone = true;
                Monitor.PulseAll(this);
            }
            handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_POST_IDR_PROC_DONE, ex);
        } // postIDRProc

        /// <summary>
        /// SYNC method.
        /// We need to do all the processing, which might include outside calls (eg. IDR Ack etc.)
        /// in the state machine. Otherwise, we can end up with race conditions, where we move into one
        /// state, before processing is complete. 
        /// The state machine is a serial state machine when called for each channel. This means
        /// that the method should happen when we are the only ones using the state machine to make changes.
        /// The state machine object is shared between multiple channels, and this function gives us the 
        /// flexibility to make changes to the state machine as we need.
        /// </summary>
        private void handleFTStateTransitionEvent(int evnt, object data)
        {
            // All events go through this lock, and re-entry from the same thread is allowed; the
            // internal IDR event and the error path use that. Any exception moves straight to
            // NOTIFY_COMPLETION and raises FINISH with it, so the connection learns of the
            // failure.
            lock (this)
            {
                try
                {
                    switch (m_state)
                    {
                        case STATE_INIT:
                        {
                            switch (evnt)
                            {
                                case STATE_TRANSITION_EVENT_START:
                                {
                                    // start ft processing; update syncData etc.
                                    m_channelsToResolve = (AutoVec)data;
                                    // The sync request goes out before the state moves on; the
                                    // reply arrives as SYNC_MGRAM_RCV.
                                    sendConnectionSyncMgram(m_channelsToResolve);
                                    m_state = STATE_SYNC_MGRAM_WAIT_RESPONSE;
                                    break;
                                }
                                case STATE_TRANSITION_EVENT_ABORT:
                                {
                                    // move to aborted state (no need to notify - initial state when nothing happened).
                                    m_state = STATE_ABORTED;
                                    break;
                                }
                                default:
                                    throw new InvalidOperationException("FT state machine error - Illegal event for current state. State=" + 
                                        m_state + " event=" + evnt);
                            }
                            break;
                        }
                        case STATE_SYNC_MGRAM_WAIT_RESPONSE:
                        {
                            switch (evnt)
                            {
                                case STATE_TRANSITION_EVENT_SYNC_MGRAM_RCV:
                                {
                                    // process sync mgram.
                                    // send all channel idr mgram.
                                    // if responses are expected, continue; else, call channel_idr_mgram_rcv event internally.
                                  processConnectionSyncMgram((IMgram)data);

                                    for (int i = 0; i < m_channelsToResolve.size(); i++)
                                    {
                                        JIOChannel channel = (JIOChannel)m_channelsToResolve.elementAt(i);
                                        if (channel != null)
                                            createAndSendChannelIDRMgram(channel);
                                    }


                                    // The state must change before the internal event below, which
                                    // is illegal in the previous state.
                                    m_state = STATE_CHANNEL_IDRS_WAIT_RESPONSE;

                                    // Otherwise, there are no Idr responses expected; so handle that event.
                                    if (m_channelsExpectingIDRs.Count == 0) handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_CHANNEL_IDR_MGRAM_RCV, null);
                                    break;
                                }
                                case STATE_TRANSITION_EVENT_ABORT:
                                {
                                    // move to aborted state.
                                    m_state = STATE_ABORTED;
                                    break;
                                }
                                default:
                                    throw new InvalidOperationException("FT state machine error - Illegal event for current state. State=" + 
                                        m_state + " event=" + evnt);
                            }
                            break;
                        }
                        case STATE_CHANNEL_IDRS_WAIT_RESPONSE:
                        {
                            switch (evnt)
                            {
                                case STATE_TRANSITION_EVENT_CHANNEL_IDR_MGRAM_RCV:
                                {
                                    // any order of receipt.
                                    // process mgram only after all events are rcvd; so that 
                                    // no stray remaining messages use the resumed state before the Primary channel is up.
                                    // so save all events in this of table, and keep track of remaining responses.
                                    JIOFTStateManager.ChannelIDRMgramContext context 
                                        = (JIOFTStateManager.ChannelIDRMgramContext)data;
                                    // data is null for the internal event raised when no channel
                                    // expects a reply.
                                    if (data != null)
                                    {
                                        // Replies are stored, not processed, until every expected
                                        // channel has answered.
                                        m_channelIDRMgramContextList.Add(context);

                                        // Remove the channel from the expected list.
                                        if (m_channelsExpectingIDRs.Contains(context.m_jioChannel.getChannelId())) 
                                            m_channelsExpectingIDRs.Remove(context.m_jioChannel.getChannelId());
                                    }

                                    // if no remaining responses, post processing.
                                    if (m_channelsExpectingIDRs.Count == 0)
                                    {
                                        // First process all idr responses.
                                        // We need to wait to do this till we receive all IDR responses (before post processing in case
                                        // we end up receiving more IDR requests)
                                        for (int i = 0; i < m_channelIDRMgramContextList.Count; i++)
                                        {
                                            // Processed in arrival order, all before post
                                            // processing starts.
                                            context = (JIOFTStateManager.ChannelIDRMgramContext)m_channelIDRMgramContextList[i];
                                            processChannelIDRMgram(context.m_mgram, context.m_jioChannel);
                                        }

                                        m_channelIDRMgramContextList.Clear();

                                        // run the post processing in its own thread.
                                        Thread postIDR = new Thread(new ThreadStart(postIDRProc));
                                        // The post processing thread becomes the recovery thread
                                        // so it passes the FT barrier; the previous one is kept to
                                        // restore later.
                                        m_oldRecoveryThread = m_jioConnection.setFTRecoveryThread(postIDR);
                                        m_state = STATE_POST_IDR_PROC_WAIT_COMPLETE;
                                        // Reset before Start so the thread's own completion flag
                                        // is never overwritten.
                                        flgPostIDRProcDone = false;
                                        postIDR.Start();
                                    }
                                    break;
                                }
                                case STATE_TRANSITION_EVENT_ABORT:
                                {
                                    // move to aborted state.
                                    m_state = STATE_ABORTED;
                                    break;
                                }
                                default:
                                    throw new InvalidOperationException("FT state machine error - Illegal event for current state. State=" + 
                                        m_state + " event=" + evnt);
                            }
                            break;
                        }
                        case STATE_POST_IDR_PROC_WAIT_COMPLETE:
                        {
                            switch (evnt)
                            {
                                case STATE_TRANSITION_EVENT_POST_IDR_PROC_DONE:
                                {
                                    // this post processing is for all channels.
                                    // if processing done, notify completion.

                                    // restore back the old thread.
                                    m_jioConnection.setFTRecoveryThread(m_oldRecoveryThread);
                                    //there is network exception then do not do anything
                                    if (data is ENetworkFailure || m_jioConnection.getConnection() == null)
                                    {
                                        // No completion is posted and the state stays put; ending
                                        // recovery is left to abort, which handleConnectionDrop
                                        // calls for an existing manager.
                                        break;
                                    }
                                    m_state = STATE_NOTIFY_COMPLETION;

                                    // do not fire application resolution here because it gets fired in the post IDR processing
                                    // thread for each channel.
                                    IEvsDPCPort port = EvsDPCPort.create(true);
                                    // Completion is posted to the client dispatcher and finished
                                    // in handleEvent, so onFTRecoveryComplete and the listener
                                    // calls run on that thread.
                                    port.post(m_jioConnection.getConnection().getClient().getDispatcher(),
                                        15, (IEvsPortEventHandler)this, data);
                                    break;
                                }
                                case STATE_TRANSITION_EVENT_ABORT:
                                {
                                    // move to aborted state.
                                    m_state = STATE_ABORTED;
                                    int size = m_channelsToResolve.size();
                                    for (int i = 0; i < size; i++)
                                    {
                                        JIOChannel jioChannel = (JIOChannel)m_channelsToResolve.elementAt(i);
                                        if (jioChannel != null)
                                        {
                                            jioChannel.notifyRecoveryAbort();
                                        } 
                                    }
                                    // Monitor.Wait releases the lock so postIDRProc can finish and
                                    // signal; abort returns only after post processing has
                                    // stopped.
                                    if (!flgPostIDRProcDone) Monitor.Wait(this);
                                    break;
                                }
                                default:
                                    throw new InvalidOperationException("FT state machine error - Illegal event for current state. State=" + 
                                        m_state + " event=" + evnt);
                            }
                            break;
                        }
                        case STATE_NOTIFY_COMPLETION:
                        {
                            switch (evnt)
                            {
                                case STATE_TRANSITION_EVENT_FINISH:
                                {
                                    // call completion on the connection object with the Exception.
                                    // exception could be null. The connection knows what to do. its calling method
                                    // could be waiting....so connection should know what to do.
                                    m_jioConnection.onFTRecoveryComplete(m_channelsToResolve, (Exception)data, true);
                                    m_state = STATE_DONE;
                                    break;
                                }
                                case STATE_TRANSITION_EVENT_ABORT:
                                {
                                    // move to aborted state.
                                    m_state = STATE_ABORTED;
                                    break;
                                }
                                default:
                                    throw new InvalidOperationException("FT state machine error - Illegal event for current state. State=" + 
                                        m_state + " event=" + evnt);
                            }
                            break;
                        }
                        case STATE_DONE:
                        {
                            switch (evnt)
                            {
                                default:
                                    throw new InvalidOperationException("FT state machine error - Illegal event for current state. State=" + 
                                        m_state + " event=" + evnt);
                            }
                        }
                        // Late events after an abort, such as a post processing report, end here.
                        case STATE_ABORTED:
                        {
                            // return - nothing to do.
                            break;
                        }
                        default:
                            throw new InvalidOperationException("FT state machine error - Reached illegal state. State=" + 
                                m_state);
                    }
                }
                catch (Exception e)
                {
                    trace.writeln("Received exception while processing FT State event [" + e.Message + "].", 
                        SysConfig.TRACE_LEVEL_ERROR);
                    // This state is forced so the FINISH below is accepted whatever state failed.
                    m_state = STATE_NOTIFY_COMPLETION;
                    handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_FINISH, e);
                }
            } //lock serialize state transitions
        } // handleFTStateTransitionEvent

        // This should be the entry point of this class.
        internal void startFTRecovery(AutoVec channelsToResolve)
        {
            // first state transition.
            handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_START, channelsToResolve);
        } 

        // handles sync and idr mgrams.
        internal void processFaultToleranceRelatedMgrams(IMgram mgram, JIOChannel channel)
        {
            // Type 23 is a channel IDR reply and 32 the connection sync reply; any other type
            // during recovery throws.
            switch (mgram.getType())
            {
                case 23:
                {
                    handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_CHANNEL_IDR_MGRAM_RCV, 
                        new JIOFTStateManager.ChannelIDRMgramContext(mgram, channel));
                    break;
                }
                case 32:
                {
                    handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_SYNC_MGRAM_RCV, mgram);
                    break;
                }
                default:
                    throw new SystemException("Received unknown FT mgram type during FT recovery. Type=" 
                        + mgram.getType());
            }
        }

        /// <summary>
        /// Ends recovery from any unfinished state. During post processing it also notifies the
        /// channels of the abort and waits for the post processing thread.
        /// </summary>
        internal void abort()
        {
            // all pending processing will be aborted;
            // this function might call client apps also, if the state
            // is such.
            handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_ABORT, null);
        }

        public void handleEvent(IEvsPortEvent evnt)
        {
            // Type 1 is the completion posted in the POST_IDR state; its data is the post
            // processing exception or null.
            if (evnt.getType() == 1)
            {
                handleFTStateTransitionEvent(STATE_TRANSITION_EVENT_FINISH, 
                    (Exception)evnt.getData());
            }
        }

        // helper
        private class ChannelIDRMgramContext
        {
            internal IMgram   m_mgram;
            internal JIOChannel m_jioChannel;

            public ChannelIDRMgramContext(IMgram mgram, JIOChannel channel)
            {
                m_jioChannel = channel;
                m_mgram = mgram;
            }
        }
    } // JIOFTStateManager
}
