/*
 * Implements the JMS producer on top of the broker's mgram transport. Each send converts a JMS
 * message into an mgram, stamps the ID, delivery mode, priority, expiry and reply-to routing into
 * it, and then hands it to the session's I/O channel. That hand-off is either a synchronous
 * request, a non-waiting request, a direct write, or a transaction batch. A producer is bound when
 * it gets a destination at construction; queues also need an open-sender handshake with the broker
 * first. Otherwise it is unbound, and every send must name its destination. The public send
 * overloads check the binding and the DISCARDABLE mode, then route topics to internalPublish and
 * all other destinations to internalSend; both share the static mgram helpers and the default
 * settings held in fields.
 */
using System;
using System.Collections;
using Welrano.Client.Jms.Impl;
using Welrano.Client;
using Welrano.Client.IO.Broker;
using Welrano.Jms;
using Welrano.Client.Mgram;
using Welrano.Client.Jms.IO;
using Welrano.Client.SonicSystem;
using Welrano.Client.Jms.Impl.Ext;

namespace Welrano.Client.Jms.Impl 
{
    
    /// <summary>
    /// This class is the internal representation to JMS MessageProducer interface as defined by WelranoMQ.
    /// </summary>
    public class MessageProducer : Welrano.Jms.MessageProducer 
    {
        /// <summary>
        /// Priority used until setPriority is called. It lies inside the inclusive 0..9 range that
        /// setPriority and internalSend enforce.
        /// </summary>
        internal const int DEFAULT_PRIORITY = 4;

        /// <summary>
        /// Suffix appended to the admin subject built in sendOpenQueueSenderRequest, giving
        /// ADMIN_PREFIX.uid.appId.openSender.
        /// </summary>
        private const string OPENSENDER = ".openSender";

        //---
        // private instance variables for quick reference within the implementation
        //---
        internal Session m_jsession = null;
        /// <summary>
        /// Destination fixed at construction. When it is non-null, only the send overloads without
        /// a destination work and the others throw DEST_D_ALREADY_SET. When it is null, it is the
        /// other way round and the overloads without a destination throw DEST_D_NULL.
        /// </summary>
        internal Welrano.Jms.Destination m_jdest = null;

        /// <summary>
        /// Default time to live in milliseconds. Zero or less makes setExpiration remove the expiry
        /// from the mgram instead of computing one.
        /// </summary>
        internal long m_timeToLive = 0;
        /// <summary>
        /// Default mode for the overloads that take no mode. setDeliveryMode stores any int, and an
        /// unknown value is only rejected when a send reaches the sync/async decision.
        /// </summary>
        internal int m_deliveryMode = (int)(DeliveryMode.NON_PERSISTENT);
        internal int m_priority = DEFAULT_PRIORITY;

        /// <summary>
        /// When true, the send paths leave the message's existing JMS ID in place instead of
        /// clearing it and writing a fresh broker-side ID into the sideband data.
        /// </summary>
        internal Boolean m_disableMessageID = false;
        internal Boolean m_disableTimestamp = false;
        /// <summary>
        /// Copied from the connection at construction. When true, NON_PERSISTENT sends become
        /// synchronous and every send records the per-message encryption property on the mgram's
        /// client handle.
        /// </summary>
        protected internal Boolean m_isSecure = false;
        /// <summary>
        /// Set by close and never cleared, so a closed producer cannot be reopened. The guard
        /// checks it together with the session's own closing state.
        /// </summary>
        internal Boolean m_closing = false;
        /// <summary>
        /// Broker ID read once from the connection at construction. It seeds both the sideband
        /// message ID and the string ID built after the send returns.
        /// </summary>
        long m_brokerID;
        /// <summary>
        /// Passed to setMessageID with every generated ID; the constructor sets it to an empty
        /// string.
        /// </summary>
        string m_brokerMIDPrefix;
        /// <summary>
        /// Mirrors whether a destination was given at construction. setDeliveryMode only rejects
        /// DISCARDABLE for bound producers, and a NON_PERSISTENT queue send is asynchronous only
        /// when bound.
        /// </summary>
        private Boolean m_isBound = true;


        /// <summary>
        /// Reads the broker ID and security flag from the session's connection, performs the
        /// open-sender handshake for queue destinations, then registers with the session. Because
        /// the handshake comes before AddProducer, a failed handshake throws out of the constructor
        /// and the producer is never registered with the session.
        /// </summary>
        public MessageProducer(Session session, Welrano.Jms.Destination dest) 
        {

            m_jsession = session;
            m_jdest = dest;
            m_brokerID = m_jsession.m_jconnection.getBrokerID();            
            m_isSecure = m_jsession.m_jconnection.isSecure();
            m_brokerMIDPrefix = "";
            // Only queue destinations need the handshake. Topics skip it, and a null destination
            // fails the type test and skips it too.
            if (dest is Welrano.Jms.Queue)
            {
                //---
                // need to send an MOOPENSENDER request to be able to publish to this
                // queue/route over the i/o channel
                sendOpenQueueSenderRequest();
            }
            if (null != dest) 
            {
                m_isBound = true;
            } 
            else 
            {
                m_isBound = false;
            }
            // Registration lets the session track this producer; close undoes it through
            // RemoveProducer.
            session.AddProducer(this);
        } //end constructor
        

        /// <summary>
        /// Guard shared by the accessors and both internal send paths. The exception object comes
        /// from the session, so a closed producer and a closed session are reported the same way.
        /// </summary>
        private void checkIfClosingAndThrowException () 
        {
            if (this.isClosing() || m_jsession.isClosing()) 
            {
                throw m_jsession.getJMSObjectClosedException();
            }
        }

        /// <summary>
        /// Like the other accessors, this throws once the producer or its session is closing, even
        /// though it only reads a field.
        /// </summary>
        public virtual Boolean getDisableMessageID () 
        {
            checkIfClosingAndThrowException();
            return m_disableMessageID;
        }

        public virtual void setDisableMessageID (Boolean disableMessageID) 
        {
            checkIfClosingAndThrowException();                
            m_disableMessageID = disableMessageID;
        }

        public virtual Boolean getDisableMessageTimestamp () 
        {
            checkIfClosingAndThrowException();                   
            return m_disableTimestamp;
        }

        public virtual void setDisableMessageTimestamp (Boolean disableMessageTimestamp) 
        {
            checkIfClosingAndThrowException();                   
            m_disableTimestamp = disableMessageTimestamp;
        }

        /// <summary>
        /// DISCARDABLE is refused up front for a bound queue producer, and for a bound topic
        /// producer in a transacted session. An unbound producer can store it, and the checks then
        /// happen per send. The mode test runs before the closing check, so a closed bound queue
        /// producer given DISCARDABLE reports DISCARDABLE_INVALID rather than the closed error.
        /// </summary>
        public void setDeliveryMode (int deliveryMode) 
        {
            if (m_isBound && deliveryMode == Welrano.Jms.Ext.DeliveryMode.DISCARDABLE) {
                if (m_jdest is Welrano.Jms.Queue) {
                    throw new IllegalStateException(SonicSystem.prAccessor.getString("DISCARDABLE_INVALID"));
                } else if ((m_jdest is Welrano.Jms.Topic) && m_jsession.getTransactedFlag()) {
                    throw new IllegalStateException(SonicSystem.prAccessor.getString("DISCARDABLE_INVALID"));
                }
            }
            checkIfClosingAndThrowException();                   
            m_deliveryMode = deliveryMode;
        }

        public virtual int getDeliveryMode () 
        {
            checkIfClosingAndThrowException();
            return m_deliveryMode;
        }

        public virtual int getPriority () 
        {
            checkIfClosingAndThrowException();                   
            return m_priority;
        }

        public virtual long getTimeToLive () 
        {
            checkIfClosingAndThrowException();                   
            return m_timeToLive;
        }

        /// <summary>
        /// Any long is accepted here. Zero or negative values mean no expiry once setExpiration
        /// runs during a send.
        /// </summary>
        public virtual void setTimeToLive (long ttl) 
        {
            checkIfClosingAndThrowException();                   
            m_timeToLive = ttl;
        }

        /// <summary>
        /// Only marks the producer as closing and unregisters it from the session; nothing is sent
        /// to the broker. A second call repeats RemoveProducer.
        /// </summary>
        public virtual void close() 
        {
            m_closing = true;
            m_jsession.RemoveProducer(this);
        }

        internal virtual Boolean isClosing()
        {
            return m_closing;
        }

        /// <summary>
        /// Writes the routing name and the subject just before a non-batched send. Topics use their
        /// plain name; any other destination gets the "$Q." prefix, so a queue named orders yields
        /// the subject "$Q.orders". An InvalidCastException during the name lookup is reported as
        /// InvalidDestinationException with MSG_DEST_NOT_Q.
        /// </summary>
        protected static void setJMSDestination(Welrano.Jms.Destination destination, Welrano.Client.Mgram.IMgram mgram)
        {            
            String rn = DestUtil.getRoutingName(destination);
            mgram.getRoutingHandle().setRouting(rn);

            try {
                if (destination is Welrano.Jms.Topic) 
                {                   
                    mgram.setSubject(DestUtil.getDestinationName(destination));

                } 
                else 
                {                   
                    mgram.setSubject("$Q." + DestUtil.getDestinationName(destination));
                }
            } 
            catch (System.InvalidCastException e) 
            {
                throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("MSG_DEST_NOT_Q"));
            }
        }

        /// <summary>
        /// Same subject rule as setJMSDestination, but the subject is returned instead of written.
        /// The batched paths use it to hand the subject to the session together with the mgram.
        /// </summary>
        internal static String getSubjectFromDestination(Welrano.Jms.Destination destination)
        {
            try {
                if (destination is Welrano.Jms.Topic) {
                    return DestUtil.getDestinationName(destination);
                }
                return "$Q." + DestUtil.getDestinationName(destination);                
            }
            catch (System.InvalidCastException e) 
            {
                throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("MSG_DEST_NOT_Q"));
            }
        }

        /// <summary>
        /// Rewrites the sideband reply-to so replies can come back across routing nodes. A null
        /// reply-to or a temporary queue is left untouched, and a temporary topic with a routing
        /// node is written as node::topic. Any other reply-to is only changed when the target
        /// destination names a routing node that differs from the connection's node.
        /// </summary>
        private void adjustJMSReplyTo(Welrano.Jms.Destination destination, Session session, Welrano.Jms.Destination replyTo, Welrano.Client.Mgram.IMgram mgram) {
            if (replyTo == null) {
                return;
            }
            if (replyTo is TemporaryQueue) {
                return;
            }
            String result = null;

            if (replyTo is TemporaryTopic) {
                TemporaryTopic tmp = (TemporaryTopic)replyTo;
                result = tmp.getRoutingNodeName();
                if (result != null) {
                    mgram.getSidebandData().setReplyTo(result
                                                       + "::" + tmp.getTopicName());
                }
                return;
            }

            // Example: the destination is on routing node B, the connection is on node A, and the
            // reply-to queue replies has no node of its own. The queue branch below then writes
            // "$Q.A::replies". A destination with no routing node, or one already on A, returns
            // here unchanged.
            String destRoutingNode = DestUtil.getRoutingName(destination);
            String sessionRoutingNode = session.m_jconnection.getRoutingNodeName();

            if (destRoutingNode == null || destRoutingNode.Equals(sessionRoutingNode)) {
                // DEST_ROUTINGNODENAME && CONNFACTORY_ROUTINGNODENAME are null or DEST_ROUTINGNODENAME == CONNFACTORY_ROUTINGNODENAME
                return;
            }
            // DEST_ROUTINGNODENAME != null && DEST_ROUTINGNODENAME != CONNFACTORY_ROUTINGNODENAME
            // The JMSReplyTo must be set to the Queue/Topic on the local routing node because
            // the reply message may reside on the remote routing node on which the request
            // message has been published.
            if (replyTo is Welrano.Jms.Queue) {
                Welrano.Jms.Queue que = (Welrano.Jms.Queue)replyTo;
                // A reply-to name that already carries a routing node is kept as given. Only
                // unqualified names get the connection's node, and only when the connection has
                // one.
                if (DestUtil.getRoutingName(que.getQueueName()) == null && sessionRoutingNode!= null) {
                    result = sessionRoutingNode;
                    if (result != null)
                    {
                        mgram.createSidebandDataIfNeeded();
                        mgram.getSidebandData().setReplyTo("$Q."
                                                          + result
                                                          + "::" + que.getQueueName());
                    }          
                }
                return;
            }
            // Topic reply-to names get the node prefix without "$Q.": node A and topic updates
            // give "A::updates". Reply-to objects that are neither queue nor topic fall through
            // unchanged.
            if (replyTo is Welrano.Jms.Topic) {
                Welrano.Jms.Topic topic = (Welrano.Jms.Topic)replyTo;
                if (DestUtil.getRoutingName(topic.getTopicName()) == null && sessionRoutingNode != null) {
                    result = sessionRoutingNode;
                    if (result != null) {
                        mgram.createSidebandDataIfNeeded();
                        mgram.getSidebandData().setReplyTo(result
                                                           + "::" + topic.getTopicName());
                    }                    
                }
                return;
            }
        }
        /// <summary>
        /// Maps the mode onto two independent mgram flags. PERSISTENT sets only the persistent bit,
        /// DISCARDABLE sets only the discardable bit, and every other mode clears both.
        /// </summary>
        protected static void setJMSDeliveryMode(int deliveryMode, Welrano.Client.Mgram.IMgram mgram)
        {                        
            Boolean bits = ((deliveryMode == DeliveryMode.PERSISTENT) ? true : false);
            mgram.setJMSPersistent(bits);
            bits = ((deliveryMode == Welrano.Jms.Ext.DeliveryMode.DISCARDABLE) ? true : false);
            mgram.setDiscardable(bits);
        }
        /// <summary>
        /// internalSend and setPriority keep values within 0..9, so for those values the mask
        /// changes nothing; priority 4 is stored as byte 4.
        /// </summary>
        protected static void setJMSPriority(int priority, Welrano.Client.Mgram.IMgram mgram)
        {
            mgram.setPriority((byte)(priority & 0xff));
        }
        /// <summary>
        /// Turns a relative time to live into an absolute expiry: the current UTC time in
        /// milliseconds since the Unix epoch, plus the TTL. With a TTL of 60000 the TTE becomes now
        /// plus 60000 ms. With 0 or less the TTE is removed, so the message carries no expiry.
        /// </summary>
        protected static void setExpiration(long timeToLive, Welrano.Client.Mgram.IMgram mgram)
        {            

            long expiration = (timeToLive > 0 ? 
                    ((DateTime.UtcNow.Ticks - 621355968000000000L) / TimeSpan.TicksPerMillisecond) + timeToLive : 0);
            if (expiration > 0) 
            {                
                mgram.setTTE(expiration);
            } 
            else 
            {                
                mgram.removeTTE();
            }
        }

        /// <summary>
        /// Queue send path, and the order of its steps matters. The timestamp goes on the message
        /// before conversion, and the reply-to is adjusted before the message ID is assigned. The
        /// JMS header fields are copied back onto the message only after the transport call
        /// returns, so a failed send leaves those headers as they were.
        /// </summary>
        private void internalSend(Welrano.Jms.Queue queue, Welrano.Jms.Message message, int deliveryMode, int priority, long timeToLive) 
        {
        
            checkIfClosingAndThrowException();      
               
            // A null queue reaches here from the overloads that take a destination. A null
            // destination fails the Topic test and casts to Queue without error.
            if (queue == null) {                
                throw new NotSupportedException(SonicSystem.prAccessor.getString("DEST_Q_NULL"));
            }

            // The range is inclusive: 0 and 9 pass, while -1 or 10 throw PRI_OUT_RANGE before
            // anything is converted or sent.
            if(priority < 0 || priority > 9) 
            {              
                throw JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("PRI_OUT_RANGE"), null);                
            }

            // Declared outside the try because setJMSMessageID reads it after the try block
            // completes.
            IMgram _mgram = null;            

            // Building and sending the mgram sit inside this try, so transport exceptions are
            // translated into JMS exceptions by the catch blocks. The message's own header updates
            // follow the try.
            try 
            {
                //---
                // Recreating a message always requires a JMSTimestamp to be set.
                // This is implied by the fact that the basic mgram->mq conversion
                // process assumes that if an object is not recreated then it was
                // sent over from a different VM and already contains a valid JMS Timestamp.

                //---
                // set the JMS timestamp in the JMS Message 
                // (this must be done before building the mgram)
                ((Message)message).setJMSTimestamp((DateTime.UtcNow.Ticks - 621355968000000000L)
                                        / TimeSpan.TicksPerMillisecond, true, false);
                
                //---          
                // convert message to mgram          
                _mgram = convertJMSMessageToMgram(message);

                //---
                // Forcibly set the JMSReplyTo before MessageID is set (because the conn and msgid portion of
                //   the JMSMessageID should be the same in the replied message.
                // If raw mgram was sent, the jms message cannot be constructed.
                adjustJMSReplyTo(queue, m_jsession, message.getJMSReplyTo(), _mgram);

                // Unless IDs are disabled, the message's own ID is cleared and a new one is
                // written into the sideband from the broker ID and the connection's next message
                // ID. setJMSMessageID turns it into the visible string ID after the send.
                if (!m_disableMessageID) {
                    try {                


                        // Ensure user doesn't know about ID we are setting
                        message.setJMSMessageID(null);               

                        //---
                        // get this connection's next id              
                        _mgram.createSidebandDataIfNeeded();

                        //---
                        // set the messageId in the mgram's JMS sideband data

                        _mgram.getSidebandData().setMessageID(
                            m_brokerID, m_jsession.m_jconnection.getNextMessageID(), m_brokerMIDPrefix);

                    } 
                    catch (Welrano.Client.SonicSystem.EGeneralException e) 
                    {
                        throw JMSExceptionUtil.createJMSException(e);
                    }
                    catch (System.IO.IOException e) 
                    {                        
                        throw JMSExceptionUtil.createJMSException(e);
                    }

                }

                //-------
                // set the JMS values in the _mgram's JMS sideband data.
                //-------                

                setJMSDeliveryMode(deliveryMode, _mgram);

                //-------    
                // set the priority in the _mgram's JMS sideband data.
                //-------                

                setJMSPriority(priority, _mgram);

                //------
                // is this a gsa publication request?  For GSA, we are using the send
                // for publication and reply messages therefore, this is false for all
                // sends
                _mgram.getRoutingHandle().setGSAPublication(false);

                //-------                
                // compute and set the TTE value - based on time to LIVE.
                //-------                

                setExpiration(timeToLive, _mgram);

                // Type code stamped on queue sends; internalPublish stamps a different code.
                _mgram.setType(12);
            
                //--
                //-- determine whether or not the messages should be sent syncronously
                //   based on jms spec defined requirements
                Boolean syncSend = false;           
            
                //--

                if (m_jsession.getTransactedFlag()) {      // in a transacted session
                    //-- sync                    
                    syncSend = true;                            

                } else if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.NON_PERSISTENT_ASYNC) {    

                    //-- non-sync                 
                    syncSend = false;                            
                
                } else if (deliveryMode == Welrano.Jms.DeliveryMode.NON_PERSISTENT){
                    // NON_PERSISTENT is asynchronous only for a bound producer on an insecure
                    // connection; an unbound or secure producer waits for the reply.
                    if (m_isBound && !m_isSecure) {
                        //-- non-sync
                        syncSend = false;
                    } else {
                        //-- sync
                        syncSend = true;
                    }
                } else if (deliveryMode == Welrano.Jms.DeliveryMode.PERSISTENT) {     

                    //-- sync              
                    syncSend = true;                          
                
                } else if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.NON_PERSISTENT_SYNC) {     

                    //-- sync                    
                    syncSend = true;                            
                
                } else {                

                    // This chain has no DISCARDABLE branch. So outside a transacted session, a
                    // DISCARDABLE default stored on an unbound producer and sent to a queue ends
                    // in this exception.
                    throw new Welrano.Jms.JMSException("UNKNOWN DELIVERY MODE " + deliveryMode);           
                }

                // The client handle records the inverse of the choice above, so a send in a
                // transacted session is always marked synchronous.
                _mgram.getJMSClientHandle().setJMSAsynchronous(!syncSend);
                //--

                if (m_isSecure) {
                    // Only for secure connections. The mgram is flagged for per-message encryption
                    // when the property JMS_WelranoMQ_perMessageEncryption converts to true, for
                    // example boolean true or the string "true". A missing property, or one
                    // Convert.ToBoolean cannot handle, leaves the flag false because the exception
                    // is swallowed.
                    Boolean isPerMessageEncrypted = false;
                    Object o = null;
                    Hashtable p = _mgram.getSidebandData().getProperties();
                    o = p["JMS_WelranoMQ_perMessageEncryption"];
                    if (o != null) {
                        try {
                            isPerMessageEncrypted = Convert.ToBoolean(o);
                        }
                        catch (Exception e) {
                        }
                    }
                    _mgram.getJMSClientHandle().setPerMsgEncrypted(isPerMessageEncrypted);
                }

                //--
                // Finally, send the message

                if (m_jsession.isTxnBatchable()) {             

                    // In a batchable transaction the session takes the mgram and its subject. The
                    // routing update, transaction ID and channel send in the else branch are not
                    // performed here.
                    m_jsession.batch(queue, _mgram, getSubjectFromDestination(queue));

                } else {

                    // Update the JMSDestination before _mgram is sent (because the _mgram might be
                    // shared by other threads within the VM.
                    setJMSDestination(queue, _mgram);

                    // Finally, send the message
                    if (m_jsession.getTransactedFlag()){
                        // Outside batching, a transacted send carries the session's transaction ID
                        // on the mgram.
                        _mgram.setTxn(m_jsession.m_tid);
                    }                

                    // Both branches build the same request. sendRequest waits on the channel,
                    // while sendRequestNoWait returns without waiting.
                    if (syncSend) 
                    {                    
                        //-- sync
                        //handle the sync operation
                        JIOChannelRequest _req = m_jsession.m_ioChannel.createRequest(_mgram, true, false);
                        m_jsession.m_ioChannel.sendRequest(_req);
                        //-- sync
                    }
                    else {                       
                        //-- non-sync                       
                        JIOChannelRequest _req = m_jsession.m_ioChannel.createRequest(_mgram, true, false);                                   
                        m_jsession.m_ioChannel.sendRequestNoWait(_req);                    
                    }           
                }                   
                //--

            } catch (ESecurityPolicyViolation _se) {
                // The security message names the queue whose send was refused.
                throw JMSExceptionUtil.createJMSSecurityException(SonicSystem.prAccessor.getString("NOT_AUTH_SEND")
                    + queue.getQueueName(), _se);

            } catch (EParameterIsNull _se) {
                throw JMSExceptionUtil.createJMSException(_se);

            } catch (ESubjectNotSet _se) {
                throw new InvalidDestinationException(_se.Message);

            } catch (ETransactionFailure _te) {                
                throw JMSExceptionUtil.createJMSException(_te);

            } catch (ENetworkFailure _ne) {
                // indicates that send failed because of network failure                
                throw JMSExceptionUtil.createJMSException(_ne);

            } catch (EFlowControlException _ex) {

                // Flow-control failures carry the error code string "-16", which keeps them
                // distinguishable from other send failures.
                throw JMSExceptionUtil.createJMSException(_ex.Message,
                                                            Convert.ToString(-16),
                                                            _ex);

            } catch (EGeneralException _ex) {

                // Broker error id 3005 becomes InvalidDestinationException, and 3004 becomes a
                // JMSException with code "-17". Any other id becomes a generic JMSException
                // wrapping the original.
                int _errCode = _ex.getErrorId();
                JMSException _jex = null;

                switch (_errCode)
                {
                    case 3005: 
                        _jex = new InvalidDestinationException(_ex.Message);
                        break;
                    case 3004: 
                        _jex = JMSExceptionUtil.createJMSException(_ex.Message,
                                                                    Convert.ToString(-17),
                                                                    _ex);                        
                        break;
                    default:
                    {
                        _jex = JMSExceptionUtil.createJMSException(_ex);
                        break;
                    }
                }

                throw _jex;
            }

            //-- -------------
            // After this point all JMS related internal processes have been called.  
            // Methods before this point have successfully completed. 
            // Methods after this point are exposed to the application code 
            // and may throw exceptions caused by the application coding.
            // No methods before this point should throw exceptions outside the Broker.JMSEXceptions class.

            //--set JMS Message ID            

            // set jms mesage id after send

            setJMSMessageID(_mgram, message);
            
            //--set delivery mode
            message.setJMSDeliveryMode(deliveryMode);
            //--
            //--set expiration
            message.setJMSExpiration(timeToLive);
            //--
            //--set priority
            message.setJMSPriority(priority);
            //--
            //--set jms destination
            message.setJMSDestination(queue);
            //--

        }

        /// <summary>
        /// Dispatches on the concrete type so each message kind writes its own payload.
        /// ObjectMessage, for example, declares convertToMgram without override, so a call through
        /// Message would skip the object body. ObjectMessage derives from Message, so the base test
        /// must come last. A message matching none of these types returns an mgram with nothing
        /// converted into it.
        /// </summary>
        internal Welrano.Client.Mgram.IMgram convertJMSMessageToMgram(Welrano.Jms.Message message) 
        {                                   

            // A new mgram is created for every send, so a message object can be sent repeatedly
            // without reusing earlier transport state.
            Welrano.Client.Mgram.IMgram mgram = Welrano.Client.Mgram.MgramFactory.getMgramFactory().createMgram(true);
            if (message is TextMessage) {
                ((TextMessage)message).convertToMgram(mgram);
            } else if (message is BytesMessage) {
                ((BytesMessage)message).convertToMgram(mgram);
            } else if (message is ObjectMessage) {
                ((ObjectMessage)message).convertToMgram(mgram);
            } else if (message is StreamMessage) {
                ((StreamMessage)message).convertToMgram(mgram);
            } else if (message is MapMessage) {
                ((MapMessage)message).convertToMgram(mgram);
            } else if (message is Welrano.Jms.Ext.XMLMessage) {
                ((Welrano.Client.Jms.Impl.Ext.XMLMessage)message).convertToMgram(mgram);
            } else if (message is Welrano.Jms.Ext.MultipartMessage) {
                ((Welrano.Client.Jms.Impl.Ext.MultipartMessage)message).convertToMgram(mgram);
            } else if (message is Message) {
                ((Message)message).convertToMgram(mgram);
            } 
            return mgram;
        }

        /// <summary>
        /// Topic publish path. It follows the same step order as internalSend, but first validates
        /// the topic itself. It also treats DISCARDABLE as an asynchronous mode and writes
        /// asynchronous publishes straight to the channel.
        /// </summary>
        internal void internalPublish(Welrano.Jms.Topic topic, Welrano.Jms.Message message, int deliveryMode, int priority, long timeToLive) 
        {                       

            checkIfClosingAndThrowException();            

            if (topic == null) {       
                throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("TOP_PUB_UNIDENT_TOPIC"));
            }

            // Topic names beginning with a group prefix are refused for publishing.
            if (DestUtil.hasGroupPrefix(topic.getTopicName(), 0)) {
                throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("TOP_PUB_INVALID_GROUP_PREFIX"));
            }

            // A temporary topic that has already been deleted is rejected before any conversion
            // work.
            if (topic is TemporaryTopic && ((TemporaryTopic)topic).isDeleted()) 
            {
                throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("TOP_PUB_DELETED_TEMPORARY_TOPIC"));
            }
                
            String destName = (topic == null ? null : topic.getTopicName());
            if (null != destName) 
            {
                // A name containing * or #, such as prices.* or prices.#, is refused with
                // TOP_PUB_INVALID_CHARS.
                if ((destName.IndexOf("*") != -1) || (destName.IndexOf("#") != -1)) 
                {
                    throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("TOP_PUB_INVALID_CHARS"));
                }
            }            

            // Kept outside the try so setJMSMessageID can read the sideband data after the publish
            // returns.
            IMgram mgram = null;
            
            try 
            {
                //---
                // Recreating a message always requires a JMSTimestamp to be set.
                // This is implied by the fact that the basic mgram->mq conversion
                // process assumes that if an object is not recreated then it was
                // sent over from a different VM and already contains a valid JMS
                // Timestamp.

                //---
                // set the JMS timestamp in the JMS Message
                // (this must be done before building the mgram)
                ((Message)message).setJMSTimestamp((DateTime.UtcNow.Ticks - 621355968000000000L)
                                        / TimeSpan.TicksPerMillisecond, true, false);

	            //---
                // convert jms message to welrano message (mgram)
                mgram = convertJMSMessageToMgram(message);

                //---
                // Forcibly set the JMSReplyTo before MessageID is set (because the conn and msgid portion of
                //   the JMSMessageID should be the same in the replied message.
                // If raw mgram was sent, the jms message cannot be constructed.
                adjustJMSReplyTo(topic, m_jsession, message.getJMSReplyTo(), mgram);

                // Same ID assignment as the queue path. Its general exceptions are translated by
                // the outer catch blocks here rather than by an inner try.
                if (!m_disableMessageID) {
                    //---
                    // Ensure user doesn't know about ID we are setting
                    message.setJMSMessageID(null);
                    
                    //---
                    // get this connection's next id
                    mgram.createSidebandDataIfNeeded();

                    mgram.getSidebandData().setMessageID(
                        m_brokerID, m_jsession.m_jconnection.getNextMessageID(), m_brokerMIDPrefix);
                }

                //-------
                // set the JMS values in the mgram's JMS sideband data.
                //-------

                setJMSDeliveryMode(deliveryMode, mgram);                

                //-------    
                // set the priority in the mgram's JMS sideband data.
                //-------

                setJMSPriority(priority, mgram);

                //------
                // is this a gsa publication request?  For GSA, we are using the send
                // for publication and reply messages therefore, this is false for all sends
                mgram.getRoutingHandle().setGSAPublication(false);

                //-------                
                // compute and set the TTE value - based on time to LIVE.
                setExpiration(timeToLive, mgram);

                // Type code stamped on topic publishes, distinct from the 12 used for queue sends.
                mgram.setType(2);
            
                //--
                //-- determine whether or not the messages should be sent sync or async
                //   based on jms spec requirements
                Boolean syncSend = false;           
            
                //--
                if (m_jsession.getTransactedFlag()) {      // in a transacted session
                    //-- sync                    
                    syncSend = true;                                                
                } else if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.NON_PERSISTENT_ASYNC
                            || deliveryMode == Welrano.Jms.Ext.DeliveryMode.DISCARDABLE) {        

                    //-- non-sync                  
                    syncSend = false;                                                               
                
                } else if (deliveryMode == Welrano.Jms.DeliveryMode.NON_PERSISTENT){
                    // Unlike the queue path, a NON_PERSISTENT publish depends only on whether the
                    // connection is secure, not on whether the producer is bound.
                    if (m_isSecure) {
                        syncSend = true;
                    } else {
                        syncSend = false;
                    }                
                } else if (deliveryMode == Welrano.Jms.DeliveryMode.PERSISTENT) {     

                    //-- sync                    
                    syncSend = true;                                                
                
                } else if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.NON_PERSISTENT_SYNC) {      

                    //-- sync                    
                    syncSend = true;                                                
                
                } else {                    

                    throw new Welrano.Jms.JMSException("UNKNOWN DELIVERY MODE " + deliveryMode);           
                }

                // The same inversion as the queue path: a transacted publish is always marked
                // synchronous.
                mgram.getJMSClientHandle().setJMSAsynchronous(!syncSend);
                //--

                if (m_isSecure) {
                    Boolean isPerMessageEncrypted = false;
                    Object o = null;
                    Hashtable p = mgram.getSidebandData().getProperties();
                    o = p["JMS_WelranoMQ_perMessageEncryption"];
                    if (o != null) {
                        try {
                            isPerMessageEncrypted = Convert.ToBoolean(o);
                        }
                        catch (Exception e) {
                        }
                    }
                    mgram.getJMSClientHandle().setPerMsgEncrypted(isPerMessageEncrypted);
                }

                //--
                // Finally, send the message
                if (m_jsession.isTxnBatchable()) {                    

                    // Batched publishes hand the session the subject computed from the topic, and
                    // skip setJMSDestination, the transaction ID and the channel send.
                    m_jsession.batch(topic, mgram, getSubjectFromDestination(topic));

                } else {

                    setJMSDestination(topic, mgram);

                    // Finally, send the message
                    if (m_jsession.getTransactedFlag()){
                        mgram.setTxn(m_jsession.m_tid);
                    }                

                    // A synchronous publish builds a request and waits through sendRequest. An
                    // asynchronous one is written straight to the channel with no request object,
                    // unlike the queue path's sendRequestNoWait.
                    if (syncSend) 
                    {                        
                        //-- sync
                        JIOChannelRequest _req = m_jsession.m_ioChannel.createRequest(mgram, true, false);
                        m_jsession.m_ioChannel.sendRequest(_req);
                        //-- sync
                    }
                    else {
                        
                        //-- non-sync                        
                        m_jsession.m_ioChannel.write(null, mgram, true);
                    }
                }                   
            } 
            catch (ESecurityPolicyViolation _se)
            {                
                // Unlike the queue path, this security exception is built without adding the topic
                // name to its message.
                throw JMSExceptionUtil.createJMSSecurityException(_se);
            } 
            catch (EParameterIsNull _se) 
            {               
                throw JMSExceptionUtil.createJMSException(_se);
            } 
            catch (ESubjectNotSet _se) 
            {
                throw new Welrano.Jms.InvalidDestinationException(_se.Message);
            } catch (ETransactionFailure _te) {                
                throw JMSExceptionUtil.createJMSException(_te);
            } 
            catch (ENetworkFailure _ne) 
            {                
                throw JMSExceptionUtil.createJMSException(_ne);
            } 
            catch (EFlowControlException _ex) 
            {

                throw JMSExceptionUtil.createJMSException(_ex.Message,
                                                            Convert.ToString(-16),
                                                            _ex);

            } 
            catch (EGeneralException _ex) { 

                int _errCode = _ex.getErrorId();
                JMSException _jex = null;

                // Every general exception becomes a plain JMSException here, without the error-id
                // cases internalSend applies.
                _jex = JMSExceptionUtil.createJMSException(_ex);
   
                throw _jex;
            }

            //-- -------------
            // After this point all JMS related internal processes have been called.  
            // Methods before this point have successfully completed. 
            // Methods after this point are exposed to the application code 
            // and may throw exceptions caused by the application coding.
            // No methods before this point should throw exceptions outside the Broker.JMSEXceptions class.
        
            //--set JMS Message ID            

            //--
            setJMSMessageID(mgram, message);
            //--set JMS Destination
            message.setJMSDestination(topic);
            //--set priority
            message.setJMSPriority(priority);
            //--set expiration
            message.setJMSExpiration(timeToLive);
            
            //--set delivery mode
            message.setJMSDeliveryMode(deliveryMode);
        }

        /// <summary>
        /// Builds the visible JMS message ID only when the message has none, which is the case
        /// after the send paths cleared it. It combines the broker ID with the connection-and-local
        /// ID and the timestamp held in the mgram's sideband data. When IDs are disabled and the
        /// message already has an ID, that ID is kept.
        /// </summary>
        private void setJMSMessageID(Welrano.Client.Mgram.IMgram mgram, Welrano.Jms.Message message) 
        {
            // set jms message id
            if (message.getJMSMessageID() == null) 
            {
                long connAndLocalID = mgram.getSidebandData().getConnectionAndLocalID();
                long ts = mgram.getSidebandData().getTimestamp();
                String msgID = ((Message)message).buildMessageId(m_brokerID, connAndLocalID, ts);
                message.setJMSMessageID(msgID);
            }

        }

        /// <summary>
        /// Open-sender handshake run once at construction for queue producers, and always
        /// synchronous. The payload is the destination name as UTF, a boolean telling whether a
        /// routing name follows, and then that routing name if present. The reply starts with a
        /// success flag; on false, a UTF error text follows and becomes the JMSException message.
        /// </summary>
        private void sendOpenQueueSenderRequest()
        {
            //---
            // need to send an MOOPENSENDER request to be able to publish to this
            // queue/route over the i/o channel
            try
            {
                //---
                // get the recv-side app id
                String clientUID = m_jsession.m_ioChannel.getUid();
                String appID = m_jsession.m_ioChannel.getAppId();

                IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
                // Subject form: ADMIN_PREFIX, the channel uid, the app id and the OPENSENDER
                // suffix, separated by dots.
                mgram.setSubject(IOBrokerConnection.ADMIN_PREFIX + '.'
                                 + clientUID + '.' + appID + OPENSENDER);
                ISonicDataOutput payload = mgram.getPayloadOutputStreamHandle();
                payload.WriteUTF(DestUtil.getDestinationName(m_jdest));
                String route = DestUtil.getRoutingName(m_jdest);
                if (null == route)
                {
                    payload.WriteBoolean(false);
                }
                else
                {
                    payload.WriteBoolean(true);
                    payload.WriteUTF(route);
                }
                // The destination address is computed from the admin subject itself, so the
                // subject must already be set when this runs.
                int[] dvects = Welrano.Client.Mgram.V26.SubjectUtil.computeMatchVector(mgram.getSubject());

                mgram.setDestinationAddress(Welrano.Client.Mgram.V26.SubjectUtil.IntToByte(dvects));
                mgram.setDestinationAddressFormat(3);
                mgram.setPriority(0);
                mgram.setRouteLimit(7);
                mgram.setReplyPriority(0);

                //---
                // send the request
                JIOChannelRequest req = m_jsession.m_ioChannel.createRequest(mgram, true, true);
                // The constructor blocks here until the channel returns a reply or throws.
                JIOChannelReply rep = m_jsession.m_ioChannel.sendRequest(req);

                // A null reply, or a reply without an mgram, is treated as a failed handshake and
                // thrown as a JMSException.
                if (rep != null)
                {
                    IMgram repMgram = rep.getMgram();
                    if(null != repMgram)
                    {
                        ISonicDataInput replyPayload = repMgram.getPayloadInputStreamHandle();
                        // The first payload field of the reply decides success; the error text is
                        // read only when it is false.
                        Boolean success = replyPayload.ReadBoolean();
                        if(!success)
                        {
                            String errMsg = replyPayload.ReadUTF();
                            throw JMSExceptionUtil.createJMSException(errMsg, null);
                        }
                    }
                    else
                    {
                        //---
                        // null reply mgram, throw exception
                        Exception e = new Exception("Failed to get open sender reply");
                        throw JMSExceptionUtil.createJMSException(e);
                    }
                }
                else
                {
                    //---
                    // null reply req, throw exception
                    Exception e = new Exception("Failed to get open sender reply");
                    throw JMSExceptionUtil.createJMSException(e);
                }
            }
            catch(EGeneralException e)
            {
                // General and IO exceptions from building or sending the request are wrapped as
                // JMS exceptions, so the constructor only throws JMS-style errors from the
                // handshake.
                throw JMSExceptionUtil.createJMSException(e);
            }
            catch(System.IO.IOException e)
            {
                throw JMSExceptionUtil.createJMSException(e);
            }
        }

        /// <summary>
        /// Same inclusive 0..9 check as internalSend, so an out-of-range value is never stored as
        /// the default; 9 is accepted and 10 is refused.
        /// </summary>
        public void setPriority (int priority) 
        {      

            // The closing check comes before the range check, so a closed producer reports the
            // closed error even for an invalid priority.
            checkIfClosingAndThrowException();            

            if(priority < 0 || priority > 9) 
            {            
                throw JMSExceptionUtil.createJMSException(SonicSystem.prAccessor.getString("PRI_OUT_RANGE"), null);
            }
            m_priority = priority;
        }


        /// <summary>
        /// For bound producers only: sends with the stored defaults and routes by the bound
        /// destination's type. Any destination that is not a topic is cast to Queue.
        /// </summary>
        public virtual void send(Welrano.Jms.Message message) 
        {         
            if(null == m_jdest)
            {
                throw new NotSupportedException(SonicSystem.prAccessor.getString("DEST_D_NULL"));
            }
            if (m_jdest is Welrano.Jms.Topic) {
                internalPublish((Welrano.Jms.Topic) m_jdest,  message, m_deliveryMode,   m_priority,  m_timeToLive ); 
            } else {
                internalSend ((Welrano.Jms.Queue) m_jdest, message, m_deliveryMode, m_priority, m_timeToLive);
            }
        } //end send


        /// <summary>
        /// Bound-producer send with per-call settings. DISCARDABLE is refused for queues in every
        /// case, and for topics only inside a transacted session. For queues, internalSend then
        /// checks the priority range.
        /// </summary>
        public virtual void send (Welrano.Jms.Message message, 
            int   deliveryMode, 
            int   priority, 
            long  timeToLive) 
        {
            if(null == m_jdest)
            {
                throw new NotSupportedException(SonicSystem.prAccessor.getString("DEST_D_NULL"));
            }

            if (m_jdest is Welrano.Jms.Topic) {
                if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.DISCARDABLE && m_jsession.getTransactedFlag()) {
                    throw new IllegalStateException(SonicSystem.prAccessor.getString("DISCARDABLE_INVALID"));
                }
                internalPublish((Welrano.Jms.Topic)m_jdest, message, deliveryMode, priority, timeToLive);

            } else  { 
                if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.DISCARDABLE) {
                    throw new IllegalStateException(SonicSystem.prAccessor.getString("DISCARDABLE_INVALID"));
                }
                internalSend((Welrano.Jms.Queue)m_jdest, message, deliveryMode, priority, timeToLive);
            }
        }                

        /// <summary>
        /// Unbound-producer send with the stored defaults; a bound producer gets
        /// DEST_D_ALREADY_SET. No DISCARDABLE check happens here, so a stored DISCARDABLE default
        /// reaches the internal paths unchanged.
        /// </summary>
        public virtual void send (Welrano.Jms.Destination destination, Welrano.Jms.Message message) 
        {    
                       
            if(null != m_jdest)
            {
                throw new NotSupportedException(SonicSystem.prAccessor.getString("DEST_D_ALREADY_SET"));
            }

            if (destination is Welrano.Jms.Topic) 
            {
                internalPublish((Welrano.Jms.Topic) destination,  message, m_deliveryMode,   m_priority,  m_timeToLive ); 
            } else {
                internalSend ((Welrano.Jms.Queue) destination, message, m_deliveryMode, m_priority, m_timeToLive);
            }                              
        }

        /// <summary>
        /// Unbound counterpart of the four-argument send, with the same DISCARDABLE rules. A null
        /// destination ends in internalSend's DEST_Q_NULL error.
        /// </summary>
        public virtual void send (Welrano.Jms.Destination destination, 
            Welrano.Jms.Message   message, 
            int     deliveryMode, 
            int     priority,  
            long    timeToLive) 
        {
            if(null != m_jdest)
            {
                throw new NotSupportedException(SonicSystem.prAccessor.getString("DEST_D_ALREADY_SET"));
            }

            if (destination is Welrano.Jms.Topic) {
                if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.DISCARDABLE && m_jsession.getTransactedFlag()) {
                    throw new IllegalStateException(SonicSystem.prAccessor.getString("DISCARDABLE_INVALID"));
                }
                internalPublish((Welrano.Jms.Topic)destination, message, deliveryMode, priority, timeToLive);

            } else  { 
                if (deliveryMode == Welrano.Jms.Ext.DeliveryMode.DISCARDABLE) {
                    throw new IllegalStateException(SonicSystem.prAccessor.getString("DISCARDABLE_INVALID"));
                }
                internalSend((Welrano.Jms.Queue)destination, message, deliveryMode, priority, timeToLive);
            }
        }                                                            
        
        /// <summary>
        /// Returns the destination given at construction, which is null for an unbound producer,
        /// and throws once the producer or session is closing.
        /// </summary>
        public virtual Welrano.Jms.Destination getDestination()
        {
            checkIfClosingAndThrowException();
            return m_jdest;
        }
    }
}
