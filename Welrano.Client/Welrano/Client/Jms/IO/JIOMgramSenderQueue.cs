using System;
using System.Collections;
using Welrano.Client.Mgram;
using Welrano.Client.Util;

namespace Welrano.Client.Jms.IO
{
    /*
     * Monitors order of synchronous delivery for the PrioQ portion.
     * Monitors order of asynchronous deliveryh for the DeliveryPipe portion.
     * Monitors order of nack, resume, unblock for both subqueues.
     */
    internal sealed class JIOMgramSenderQueue
    {
        // from channel
        private JIOChannelSendQueue  m_outQueue;            // to keep track of delivery order
        private JIOPrioQueueLimiter  m_outLimiter;          // keeps track of what's in the outQueue for SendOnly
        private Hashtable          m_blocked;              // blocked destinations, nack, resume, unblock
        private IndexedList        m_pendingMsgs;    // for msgs to resend onOpen
        private JIOPrioQueueLimiter  m_pendingMsgsLimiter;  // memory limit that controls when sender blocks
        private String              m_localNodeName = null; // local node name
     
        internal JIOMgramSenderQueue(JIOChannelSendQueue oq,
                                     JIOPrioQueueLimiter outLimiter,
                                     IndexedList pendingQmsgs,
                                     JIOPrioQueueLimiter pendingQmsgsLimiter,
                                     String localNodeName)
        {
            m_outQueue = oq;
            m_outLimiter = outLimiter;
            m_pendingMsgs = pendingQmsgs;
            m_pendingMsgsLimiter = pendingQmsgsLimiter;
          m_localNodeName = localNodeName;
            m_blocked = new Hashtable();
        }

        // checks for blocked destinations
        internal bool checkForBlockedMsgs()
        {
            // m_outQueue is the single monitor for the out queue, m_blocked, the pending list and
            // both limiters.
            lock (m_outQueue) 
            {
                 if (m_blocked.Count > 0) 
                 {
                     return true;
                 }
                 else 
                 {
                     return false;
                 }
            }
        }

        internal void enqueue(IMgram mgram, int prio)
        {
            lock (m_outQueue) 
            {
                enqueue(mgram, prio, 0, 0, null, false);
            }
        }

        // used to enqueue outgoing msgs
        internal void enqueue(IMgram mgram, int prio, long tracking, long expTm, String dest, bool asyncDelivery)
        {
            lock (m_outQueue) 
            {
                JIOMgramWrapper wrapper = new JIOMgramWrapper(mgram, prio, tracking, expTm, dest, asyncDelivery,m_localNodeName);
                // The key is the wrapper's derived destination, not the caller's dest, so it
                // matches the keys that onBlock compares against.
                dest = wrapper.getDestination();
                if ((dest != null) && (m_blocked.ContainsKey(dest)))
                {
                    if (wrapper.isDiscardable()) 
                    {
                        // discardable messages to a blocked destination are dropped.
                      return;
                    } 
                    else 
                    {
                        JIOBlockedDestList currentDestinationNackQueue = 
                            (JIOBlockedDestList)m_blocked[dest];
                        currentDestinationNackQueue.addUnsent(wrapper);
                    }
                } 
                else 
                {
                    m_outQueue.enqueue(wrapper, wrapper.getPriority());
                }
                
                // Charged whether the message went to the out queue or to a blocked list, so every
                // dequeue or nack that subtracts has a matching add.
                m_outLimiter.Add(wrapper.getLength(), wrapper.getPriority());
                        
                //Add outgoing queue and TOPIC messages to pending queue
                //for retransmission in the event of a reconnect
                if (wrapper.isNackable()) 
                {
                    // Nackable messages are always kept for resend, and appendNoDup keeps a
                    // repeated tracking number from being stored twice.
                    m_pendingMsgs.appendNoDup(wrapper.getTrackingNum(), wrapper);
                    // Transacted messages are kept for resend but not counted toward the limit
                    // that blocks the sender.
                    if(! wrapper.isTransacted())
                    {
                        m_pendingMsgsLimiter.Add(wrapper.getLength(), wrapper.getPriority());
                    }
                } 
                else if (m_outQueue.getChannel().isFaultTolerant()) 
                {
                    // On a fault-tolerant channel, persistent or transacted messages are also kept
                    // for resend after a reconnect, unless they are discardable or the recipient
                    // uses async delivery.
                    if((wrapper.isPersistent())||(wrapper.isTransacted()))
                    {
                        if (! wrapper.isDiscardable() && ! wrapper.isAsyncDelivery()) 
                        {
                            m_pendingMsgs.appendNoDup(wrapper.getTrackingNum(), wrapper);
                        if(! wrapper.isTransacted())
                        {
                            m_pendingMsgsLimiter.Add(wrapper.getLength(), wrapper.getPriority());
                        }
                    }
                }
            } // IMP ! FT Related.
            } // synchronized
        } // enqueue        

        // used for prio queue only
        internal IMgram dequeueAtOrAbove(int prio)
        {
            lock (m_outQueue)
            {
                JIOMgramWrapper wrapper = (JIOMgramWrapper)m_outQueue.dequeueAtOrAbove(prio);
                if (wrapper == null)
                {
                    return null;
                }
                IMgram mgram = wrapper.getMgram();
                // Credits the limiter at the wrapper's own priority, which may be above the
                // requested minimum.
                m_outLimiter.Add(-wrapper.getLength(),
                                 wrapper.getPriority());
                return mgram;
            }
        }

        internal IMgram dequeue(int prio)
        {
            lock (m_outQueue) 
            {
                JIOMgramWrapper wrapper = (JIOMgramWrapper)m_outQueue.dequeue(prio);
                if (wrapper == null) 
                {
                    return null;
                }
                IMgram mgram = wrapper.getMgram();
                // Credits at the requested prio, the level the message was taken from.
                m_outLimiter.Add(-wrapper.getLength(), prio);
                return mgram;
            }
        }

        // Pause added
       /* It is quite possible that a nack or a await destination could arrive 
         * AFTER we have processed the block. Or afterwards when we are processing the nack or the await. 
         * This will continue to keep blocking new messages in our sendqueue. We wait till the Await destination arrives and 
         * we process all queued nack/await and discard the retrieved messages (due to Ack, message already delivered)(queue browse).
         * Then only we finally start sending out queued messages.
        */
        internal void onBlock(String blockedDest, bool forRoutingQueue) 
        {
            lock (m_outQueue) 
            {
                // look for a previous one.
                JIOBlockedDestList currentDestinationNackQueue = (JIOBlockedDestList)m_blocked[blockedDest];
                // A repeated block for the same destination reuses its list, so messages already
                // parked there are kept.
                if (currentDestinationNackQueue == null) 
                {
                    currentDestinationNackQueue = new JIOBlockedDestList(blockedDest);
                    m_blocked.Add(blockedDest, currentDestinationNackQueue);
                }

                if (forRoutingQueue) 
                {
                    currentDestinationNackQueue.setForRoutingQueue();
                }

                PriorityQueue tempQ = new PriorityQueue(m_outQueue.getNumPriorities());
                String thisDest = null;
                JIOMgramWrapper wrapper = null;
                                
                //go through sendQueue and collect all messages
                //to the blocked destination
                while (!m_outQueue.Empty) 
                {
                    wrapper = (JIOMgramWrapper)m_outQueue.dequeue();
                    thisDest = wrapper.getDestination();

                    if ((thisDest != null) && (thisDest.Equals(blockedDest))) 
                    {
                        if (! wrapper.isDiscardable()) 
                        {
                            currentDestinationNackQueue.addUnsent(wrapper);
                        }
                    } 
                    else 
                    {
                        tempQ.enqueue(wrapper, wrapper.getPriority());
                    }
                }

                // go through tempQ and reorder in original q
                wrapper = null;
                // Puts the remaining messages back by priority, so other destinations keep their
                // order.
                while (!tempQ.Empty) 
                {
                    wrapper = (JIOMgramWrapper)tempQ.dequeue();
                    m_outQueue.enqueue(wrapper, wrapper.getPriority());
                }
            }   // synchronized
        }

        internal void onResumeBegin(String dest, bool forRoutingQueue) 
        {
            lock (m_outQueue) 
            {
                JIOBlockedDestList currentDestinationNackQueue = (JIOBlockedDestList)m_blocked[dest];
                if (currentDestinationNackQueue != null) 
                {
                    // Lock order is m_outQueue, then the list, as in nack and onResumeComplete.
                    // Once resuming is set, nack sends straight to the out queue instead of adding
                    // to the list being drained.
                    lock (currentDestinationNackQueue) // so nak() cannot addNacked until buildOrderedNackStack called
                    {
                        currentDestinationNackQueue.setResuming(true);
                        Stack orderedNackStack = currentDestinationNackQueue.buildOrderedNackStack();
                        
                        // The destination stays in m_blocked, so new enqueues keep parking as
                        // unsent until onResumeComplete.
                        while (orderedNackStack.Count > 0)  /// enqueue the first messages. The remaining will come onResumeComplete
                        {
                            JIOMgramWrapper wrapper = (JIOMgramWrapper)orderedNackStack.Pop();
                            m_outQueue.enqueue(wrapper, wrapper.getPriority());
                        }
                    } // synchronized, currentDestinationNackQueue
                }
            } // synchronized
        }

        // Pause removed
        internal void onResumeComplete(String dest, bool forRoutingQueue) 
        {
            lock (m_outQueue) 
            {
                JIOBlockedDestList currentDestinationNackQueue = (JIOBlockedDestList)m_blocked[dest];
                // Removed before the unsent messages are flushed, so any later enqueue for this
                // destination goes straight to the out queue behind them.
                m_blocked.Remove(dest);
                
               
                // A resume for a destination that was never blocked does nothing.
                if (currentDestinationNackQueue != null) 
                {
                    lock (currentDestinationNackQueue) 
                    {
                        // this is not really needed since once we removed it from here, we won't be using the object
                        currentDestinationNackQueue.setResuming(false);
                                
                        Stack orderedUnsentStack = currentDestinationNackQueue.buildOrderedUnsentStack();
                        JIOMgramWrapper wrapper;

                        // resend messages that have been awaiting for this destination
                        while (orderedUnsentStack.Count > 0)
                        {
                        wrapper = (JIOMgramWrapper)orderedUnsentStack.Pop();
                        m_outQueue.enqueue(wrapper, wrapper.getPriority());
                    }
                    } // synchronized, currentDestinationNackQueue
                }
            } // synchronized, m_outQueue
        }

        internal Object nack(long trackingNum) // nacks an unconfimed msg
        {
            lock (m_outQueue) 
            {
                // Only messages still in the pending list can be nacked. The entry stays there,
                // since the message is still unacknowledged.
                JIOMgramWrapper wrapper = (JIOMgramWrapper)m_pendingMsgs.get(trackingNum); // retain it, since its not ack'd yet..
                if (wrapper == null)
                {
                    // Returns null when the tracking number is unknown, so callers can tell that
                    // nothing was resent.
                    return wrapper;
                }
                String thisDest = wrapper.getDestination();
                JIOBlockedDestList currentDestinationNackQueue = (JIOBlockedDestList)m_blocked[thisDest];
                if (currentDestinationNackQueue != null) 
                {
                    lock (currentDestinationNackQueue) 
                    {
                        if (currentDestinationNackQueue.getResuming()) 
                        {
                            m_outQueue.enqueue(wrapper, wrapper.getPriority());
                            // The resent message is charged again because its earlier dequeue
                            // credited the limiter.
                            m_outLimiter.Add(wrapper.getLength(), wrapper.getPriority());
                            } 
                        else 
                        {
                            // Parked until onResumeBegin builds the nack stack. It is charged now
                            // so the later dequeue balances.
                            currentDestinationNackQueue.addNacked(wrapper);
                            m_outLimiter.Add(wrapper.getLength(), wrapper.getPriority());
                            }
                    }   // synchronized, currentDestinationNackQueue
                } 
                else 
                {
                    m_outQueue.enqueue(wrapper, wrapper.getPriority());
                    m_outLimiter.Add(wrapper.getLength(), wrapper.getPriority());
                }
                return wrapper;
             }  // synchronized
        }

        /**
         * Used to determine if the recipient of a given message is using asynchronous
         * delivery.  Used when converting a Q conventional message to a transport message
         * to determine whether or not JMSXDeliveryTime should be set.
         *<P>
         * @param trkNum the tracking number of the message in question
         *<P>
         * @returns true iff the recipient of the message is using asynchronous delivery
         */
        internal bool isAsyncDelivery(long trkNum) {
            // Reads the pending list without taking m_outQueue. Returns false when the tracking
            // number is not pending.
            bool asyncDelivery = false;
            JIOMgramWrapper wrapper = (JIOMgramWrapper)m_pendingMsgs.get(trkNum);
            if (wrapper != null) {
                asyncDelivery = wrapper.isAsyncDelivery();
            }
            return asyncDelivery;
        }

        internal void dumpOutQueue() 
        {
            lock (m_outQueue) 
            {
                
                // Only the blocked lists are emptied and the map cleared. The out queue and the
                // pending list keep their contents.
                if (m_blocked.Count > 0) 
                {
                    IEnumerator keyIterator = m_blocked.Keys.GetEnumerator();
                    Object destKey = null;
                    JIOBlockedDestList currentDestinationNackQueue = null;

                    while (keyIterator.MoveNext()) 
                    {
                        destKey = keyIterator.Current;
                        currentDestinationNackQueue = (JIOBlockedDestList)m_blocked[destKey];
                        currentDestinationNackQueue.emptyBlockedList();
                    }
                    m_blocked.Clear();
                }
            }   // synchronized
        }

        internal bool isDestinationBlocked(String dest) 
        {
            lock (m_outQueue) 
            {
                if (m_blocked.ContainsKey(dest)) 
                {
                    return true;
                } 
                else 
                {
                    return false;
                }
            }   // synchronized
        }
        
        internal String[] getBlockedDestinations()
        {
            lock (m_outQueue)
            {
                // The array is sized and filled under the same lock, so the count cannot change
                // between the two steps.
                int blockedDestinationCount = m_blocked.Count;
                String[] blockedDestinationNames = new String[blockedDestinationCount];
                int index = 0;
                IEnumerator iterator = m_blocked.Keys.GetEnumerator();

                while (iterator.MoveNext())
                {
                    blockedDestinationNames[index++] = (String)(iterator.Current);
                }
                return blockedDestinationNames;
            }   // synchronized
        }


    }   // JIOMgramSenderQueue class



    /// <summary>
    /// Snapshots routing data from the mgram at enqueue time so queue, limiter and pending-list
    /// decisions all use the same values.
    /// </summary>
    public sealed class JIOMgramWrapper
    {
        private IMgram m_mgram;
        private bool m_isNackable;
        private int m_priority;
        private long m_trackingNum;
        private int m_length;
        private long m_expTm;
        private String m_dest;
        private bool m_asyncDelivery;
        private bool m_isQueueMessage;
        private bool m_isDiscardable;
        private bool m_isPersistent;
        private bool m_isTransacted;

        internal JIOMgramWrapper(IMgram mgram, 
            int priority, 
            long trackingNum, 
            long expTm, 
            String dest, 
            bool asyncDelivery, 
            String localNodeName)
        {
            String subject = null;
            m_mgram = mgram;

            // Persistence and transaction flags are read once here and later steer whether the
            // message is kept for resend.
            IMgram imgram = (IMgram)mgram; 
            m_isPersistent = imgram.isJMSPersistent();
                m_isTransacted = imgram.hasTxn(); 

            // Type 11 is handled like a point-to-point message: nackable, a queue message,
            // addressed by subject.
            if ((imgram.isPTP()) || (imgram.getType() == 11))
            {
                m_isNackable = true;
                m_isQueueMessage = true;
                subject = imgram.getSubject(); // getDest
            } 
            else if (imgram.isPubSub()) {
                m_isNackable = true;
                m_isQueueMessage = false;
                subject = imgram.getSubject(); // getDest
            } else {
                m_isQueueMessage = false;
            }
            // these two checks are redundant.
            if (imgram.isDiscardable() || (! imgram.isGuarenteed())) {
                m_isNackable = false;
            }

            m_priority = imgram.getPriority();
            m_isDiscardable = imgram.isDiscardable();

            // set destination for Pubsub as well.
            if (subject == null) {
                m_dest = dest;
            } else {
                String routing = imgram.getRoutingHandle().getRouting();
                // Queue messages with routing become "routing::subject", e.g. routing "R1" and
                // subject "Q" give "R1::Q". Empty routing gives "::Q". Pub/sub, or a null routing,
                // uses the bare subject.
                if ((routing != null) && (! imgram.isPubSub())) {
                    if (routing.Equals("")) {
                        m_dest = ":" + ":" + subject;
                    } else {
                        m_dest = routing + ":" + ":" + subject;
                    }
                } else {
                    m_dest = subject;
                }
            }

            // Guaranteed messages use their own tracking number, which is the key in the pending
            // list.
            if (imgram.isGuarenteed()) {
                m_trackingNum = imgram.getGuarenteedTrackingNum();
            } else {
                m_trackingNum = trackingNum;
            }

            // if expiration time event is enabled, this is used to sort it for deletion
            if (imgram.isTTE()) {
                m_expTm = imgram.getTTE();
            } else {
                m_expTm = expTm;
            }
            
            // this is the async delivery mode of the Recipient..
            m_asyncDelivery = asyncDelivery;

            // memory length of the whole message. Used for JIOChannelSendQueue.
            m_length = imgram.memoryLength();
        } // JIOMgramWrapper

        public IMgram getMgram()
        {
            return m_mgram;
        }

        public int getPriority()
        {
            return m_priority;
        }

        public long getTrackingNum()
        {
            return m_trackingNum;
        }

        public bool isQueueMessage()
        {
            return m_isQueueMessage;
        }

        public bool isDiscardable()
        {
            return m_isDiscardable;
        }

        public bool isPersistent()
        {
            return m_isPersistent;
        }

        public bool isTransacted()
        {
            return m_isTransacted;
        }

        public bool isNackable()
        {
            return m_isNackable;
        }

        public long getExpirationTime()
        {
            return m_expTm;
        }

        public String getDestination()
        {
            return m_dest;
        }

        public int getLength()
        {
            return m_length;
        }

        public bool isAsyncDelivery()
        {
            return m_asyncDelivery;
        }

        public sbyte getType()
        {
            return m_mgram.getType();
        }
    } // JIOMgramWrapper
}
