using System;
using System.Collections;
using System.Threading;
using Welrano.Client.Jms.IO;
using Welrano.Client.Mgram;
using Welrano.Client.SonicSystem;
using Welrano.Client.Util;
using Welrano.Jms;
using Welrano.Jms.Ext;
using Welrano.Client.Jms.Impl.Parser;
using ConsumerInterface = Welrano.Jms.MessageConsumer;
using MessageConsumerExtInterface = Welrano.Jms.Ext.MessageConsumer;
using MessageInterface = Welrano.Jms.Message;


namespace Welrano.Client.Jms.Impl
{
	/// <summary>
	/// Base for concrete consumers: subclasses supply acknowledgement, the pending-ack list and
	/// filtering, while this class handles start, stop, closing and the synchronous receive path.
	/// </summary>
	public abstract class MessageConsumer : MessageConsumerExtInterface, ConsumerInterface
	{
		internal Session m_jsession = null;
		internal Session m_jimplSession = null;
		internal Connection m_jconnection = null;
		internal MessageListener m_jlistener = null;
		internal String m_selectorString = null;
		internal int m_ackMode = AckMode.AUTO_ACKNOWLEDGE;
		
		internal bool m_started = false;
		internal bool m_closing = false;

		internal JIOChannel m_ioChannel = null;
		internal IJIOChannelMgramEnqueueListener m_ioChannelMgramEnqueueListener = null;
        protected internal Object m_closeSyncObject;
        
		protected ArrayList m_pendingAckList = null; // all unacknowledgedMsgs
		internal bool m_pendingClose = false;

		internal IMessageSelector m_selector = null;
		internal IJIOChannelMgramPreEnqueueListener m_ioChannelMgramPreEnqueueListener = null;
		
		public MessageConsumer(Session session)
		{
			m_jsession = session;
			
			if (m_jsession != null)
			{                
				m_jimplSession = m_jsession;
				// Sharing the session's monitor lets start() and close() wake every thread blocked
				// in receiveInternal with one PulseAll.
				m_closeSyncObject = session.getCloseSyncObject();
				m_ackMode = m_jsession.getAcknowledgeMode();
			}
		}
		
		public virtual String getMessageSelector()
		{
			checkIfClosingAndThrowException();
			
			return m_selectorString;
		}

		public virtual MessageListener getMessageListener()
		{
			checkIfClosingAndThrowException();
			
			return m_jlistener;
		}
		
		public virtual void  setMessageListener(MessageListener listener)
		{
			checkIfClosingAndThrowException();
            m_jimplSession.checkSessionDeliveryMode(Session.SESSION_DELIVERYMODE_ASYNC);
	
            

            if (m_jlistener == null && listener != null)
            {
                // listener setting from null to not null indicates
                // we need to dispatch messages in receive queue to 
                // final listener. 
                // Notify session to dispatch number of messages in
                // our receive queue thru final listener.
                for (int i = 0; i < m_ioChannel.getReceiveQueueSize(); i++)
                    m_jimplSession.notifyOnEnqueue();
            }
            else if (m_jlistener != null && listener == null)
            {
                // listener setting from not null to null indicates
                // we need to skip dispatching messages in receive queue to 
                // final listener.

                // Notify session that we don't need the listener 
                // to dispatch certain number of messages anymore.
                for (int i = 0; i < m_ioChannel.getReceiveQueueSize(); i++)
                    m_jimplSession.notifyOnDequeue();
            }

			m_jlistener = listener;		
		}

        public virtual MessageInterface receive()
        {
            return receiveInternal(-1);
        }

        public virtual MessageInterface receive(long timeout)
        {
            return receiveInternal(timeout);
        }

        public virtual MessageInterface receiveNoWait()
        {
            return receiveInternal(0);
        }

		// Receive the next message produced for this message consumer, 
		// or until the given timeout expires. 
		private MessageInterface receiveInternal(long timeout)
		{	
			Message msg = null;
			IMgram mgram = null;
	
            checkIfClosingAndThrowException();
			m_jsession.checkSessionDeliveryMode(Session.SESSION_DELIVERYMODE_SYNC);
            // msg and mgram are both still null here; the received message is handed to
            // setDelayedAcknowledgeMessage only later, in processMessage.
            m_jsession.setDelayedAcknowledgeMessage(msg, mgram);
			
			// This method should block if the Consumer is not started, 
			//but allow the application to set the MessageListener.

			int       relativeWaitTime = (int)timeout;
			// Deadline in milliseconds; e.g. timeout 5000 gives now + 5000 ms. For a negative
			// timeout it is never read, because the wait falls back to Int32.MaxValue.
			long      waitDeadline = DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond + timeout;

			lock (m_closeSyncObject)
			{
				// A timeout of 0 (receiveNoWait) never waits for start: it returns null at once if
				// the consumer is stopped or closing.
				if (0 != relativeWaitTime)
				{
					while (!m_started && !isClosing() && !m_jsession.isClosing())
					{
						try
						{
							// A negative timeout (receive()) waits up to Int32.MaxValue ms per
							// pass; the loop still ends as soon as a pulse finds the consumer
							// started or closing.
							if (relativeWaitTime < 1)
							{
								relativeWaitTime = System.Int32.MaxValue;
							}
							else
							{
								// relative wait time got modified. Recompute it from the time remaining.
								relativeWaitTime = (int)timeout;
								if (relativeWaitTime < 1)
								{
									relativeWaitTime = System.Int32.MaxValue;
								}
								else
								{
									// Remaining time; e.g. timeout 5000 with 3200 ms gone waits
									// 1800 more. Once nothing is left, the call returns null
									// without reading the channel.
									relativeWaitTime = (int)(waitDeadline - DateTime.UtcNow.Ticks / TimeSpan.TicksPerMillisecond);
									if (relativeWaitTime < 1)
									{
										return null;
									}
								}
							}
							
							// This will either event out or be pulsed
							System.Threading.Monitor.Wait(m_closeSyncObject, relativeWaitTime);
						}
						catch (ThreadInterruptedException e)
						{
							// An interrupted wait surfaces as a JMSException with code -24 and the
							// interrupt as inner exception.
							throw JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("STR006"), 
								"" + (-24), e);
						}
					}

					if (isClosing() || m_jsession.isClosing())
					{
						return null;
					}
				}
				else if ((!m_started) || 
					       isClosing() || 
					       m_jsession.isClosing())
				{
					return null;
				}
			} // end lock m_closeSyncObject
			

			try
			{
				// The channel read happens outside the lock, so a blocking read never holds the
				// monitor that close() and start() need.
				mgram = m_ioChannel.nextMgram((int)timeout);

				// receiveQueue dequeue callback is done in
				// next Mgram. Its here because of optimization
				// for multiple threads trying to get the mgram
				// This is the space management callback
				if (mgram != null)
				{
					m_ioChannel.getReceiveQueue().freeSpace(mgram);
					msg = createJMSMessage(mgram);
				
					// notify of dequeue
					m_jsession.notifyOnDequeue();
				}
			}
			catch (ThreadInterruptedException e)
			{
				throw JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("STR006"), 
					"" + (-24), e);
			}
			catch (System.Exception e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			
			// If the consumer began closing while the read was blocked, processMessage returns
			// null even though the mgram was already dequeued.
			return processMessage(msg, mgram);
		}

		internal MessageInterface processMessage(MessageInterface msg, IMgram mgram)
		{
			if (isClosing() || msg == null || mgram == null)
			{
				return null;
			}
			
			// Used for setting acknowledge only for content
			((Message) msg).setConsumer(this);
			
			if (m_ackMode == AckMode.CLIENT_ACKNOWLEDGE || m_ackMode == AckMode.WELRANO_CLIENT_ACKNOWLEDGE || m_jsession.getTransactedFlag())
			{
				m_jsession.getUnacknowledgedMessagesQueue().addMessage((Message) msg);
			}

			if (m_jsession.getTransactedFlag())
			{
				// In a transacted session every received message gets an ack mgram at once,
				// whatever the ack mode.
				IMgram ackMgram = buildAckMgram(mgram);
				acknowledge(ackMgram, mgram);
			}
			else
			{                
				// In AUTO_ACKNOWLEDGE and DUPS_OK mode messages are not explictily ack'ed.
				if (m_ackMode != AckMode.CLIENT_ACKNOWLEDGE && m_ackMode != AckMode.WELRANO_CLIENT_ACKNOWLEDGE)
				{
                    m_jsession.setDelayedAcknowledgeMessage(msg,mgram);
				} 
			}

			return msg;
		}

		internal abstract void  acknowledge(IMgram ackMgram, IMgram mgram);

		internal abstract IMgram buildAckMgram(IMgram mgram);

		internal abstract void addToPendingAckList(IMgram mgram);

		internal abstract void batchAcknowledge(bool isDupsOkAckMode);

		internal abstract void closeInternalConsumer();

		internal abstract bool checkLocalDeliveryAndDiscardMgram(IMgram mgram);
		internal abstract bool checkWithSelectorAndDiscardMgram(MessageInterface msg, IMgram mgram);
		
		internal abstract bool isClientSelectorEnabled();

		internal Session getSession()
		{
			return m_jsession;
		}
		
		public virtual int getPrefetchCount()
		{
			return -1; // not applicable for Pub/Sub domain - default returned.  
		}

		public virtual void setPrefetchCount(int prefetchCount)
		{
			throw new IllegalStateException("Prefetch Settings are PTP domain specific settings");
		}

		public virtual int getPrefetchThreshold()
		{
			return -1; // not applicable for Pub/Sub domain - default returned.
		}

		public virtual void setPrefetchThreshold(int prefetchThreadhold)
		{
			throw new IllegalStateException("Prefetch Settings are PTP domain specific settings");
		}

		internal void checkIfClosingAndThrowException()
		{
			if (isClosing() || m_jsession.isClosing())
			{
				throw m_jsession.getJMSObjectClosedException();
			}
		}

		public virtual void close()
		{
			lock (m_closeSyncObject)
			{
				// A second close() does not repeat the shutdown; it only waits for a delivery in
				// progress. A pending close runs the full path again.
				if (isClosing() && !isClosePending())
				{
					m_jsession.waitForDeliveringMessage();
					return ;
				}

				try
				{
				    // The transacted batch is flushed before the consumer is marked closing; a
				    // JMSException from the flush is ignored so close still completes.
				    if (m_jsession.m_transacted && m_jsession.getAckListEnabled())
				    {
				        m_jsession.sendBatch(true);
				    }
				}
				catch (JMSException)
				{}
				
				// The flag is set before waiting and pulsing, so a receive() woken by PulseAll
				// sees the consumer closing and returns null.
				m_closing = true;
				m_jsession.waitForDeliveringMessage();
				System.Threading.Monitor.PulseAll(m_closeSyncObject);
				closeInternalConsumer();
			}
		}

		/// <summary>
		/// Unlike close(), this takes no lock, flushes no batch and does not wait for a delivery in
		/// progress. Monitor.PulseAll throws SynchronizationLockException unless the calling thread
		/// already holds m_closeSyncObject.
		/// </summary>
		internal void closeInternal()
		{
			if (isClosing() && !isClosePending())
			{
				return ;
			}

			m_closing = true;
			System.Threading.Monitor.PulseAll(m_closeSyncObject);
			closeInternalConsumer();
		}

		internal bool isClosing()
		{
			// this is very important that this doesn't not block
			// This can potentially block forever, causing a deadlock

			// We should not call synchronized method .close() from here
			// It's impossible to do both of the following at the same time, 
			// and have consistant behavior.
			// 
			// close() can also be called asynchronous (i.e OutOfBandException)

			return m_closing;
		}

		internal bool isClosePending()
		{
			return m_pendingClose;
		}

		// Called asynchronously by the Session object
		// who is in the message suckers thread

		internal virtual void  start()
		{
			try
			{
				// m_started is set only after deliveryStart succeeds; if it throws, blocked
				// receivers keep waiting.
				m_ioChannel.deliveryStart();
			}
			catch (EUnusableConnection e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (ENetworkFailure e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (ESecurityPolicyViolation e)
			{
				throw JMSExceptionUtil.createJMSSecurityException(e);
			}
			catch (EGeneralException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}

			lock (m_closeSyncObject)
			{
				m_started = true;
				System.Threading.Monitor.PulseAll(m_closeSyncObject);
			}
		}

		// Called asynchronously by the Session object
		// who is in the message suckers thread

		internal void  stop()
		{
			// No lock and no pulse here; m_started stays true if deliveryStop throws.
			if (m_started == false)
				return ;
			try
			{
				if (m_ioChannel != null)
					m_ioChannel.deliveryStop();
			}
			catch (EUnusableConnection e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (ENetworkFailure e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (ESecurityPolicyViolation e)
			{
				throw JMSExceptionUtil.createJMSSecurityException(e);
			}
			catch (EGeneralException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}

			m_started = false;
		}

		internal Message createJMSMessage(IMgram mgram)
		{
			Message msg = null;
			msg = Message.createMessage(mgram);
			msg.setPropertiesReadOnly(true);
			msg.setBodyReadOnly(true);
			return msg;
		}

		internal class MessageConsumerPreEnqueueListener : IJIOChannelMgramPreEnqueueListener
		{
			private Session m_session;
			private MessageConsumer m_consumer;
			private JIOChannel m_ioChannel;

			internal MessageConsumerPreEnqueueListener(Session session, MessageConsumer consumer, JIOChannel ioChannel)
			{
				m_session = session;
				m_consumer = consumer;
				m_ioChannel = ioChannel;
			}

            /// <summary>
            /// Returning false keeps the mgram out of the receive queue. Local-delivery filtering
            /// runs first; the client selector only sees mgrams that pass it.
            /// </summary>
            public bool checkAndEnqueue(IMgram mgram, JIOChannel m_ioChannel)
            {
                bool discard = false;

                // client does local filtering of selectorkeys
                discard = m_consumer.checkLocalDeliveryAndDiscardMgram(mgram);
                if (discard)
                    return false;
                
                
                // client side selector

                if (m_consumer.isClientSelectorEnabled())
                {
                    // This message exists only to evaluate the selector and is then dropped;
                    // receive builds its own with createJMSMessage.
                    Message msg = m_consumer.createJMSMessage(mgram);

                    // Perform client side Selector evaluation if necesary 
                    bool clientDiscard = false;
                    clientDiscard = m_consumer.checkWithSelectorAndDiscardMgram(msg, mgram);
                    if (clientDiscard)
                    {
                        msg = null;
                        return false;
                    }
                }

                return true;
            }
		}
	}
}
