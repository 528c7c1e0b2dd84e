using System;

namespace Welrano.Client.Jms.Impl
{
	/////////////////////////////////////////////////////////////////////
	// A client uses a <CODE>QueueSender</CODE> object to send
	// messages to a queue. Normally, you create <tt>QueueSender</tt>s using
	// a <CODE>QueueSession</CODE>.
	/// <summary>
	///@see Welrano.Jms.QueueSession#createSender
	///@see Welrano.Jms.TopicPublisher
	///@see Welrano.Jms.MessageProducer
	/// </summary>
	public class QueueSender : MessageProducer, Welrano.Jms.QueueSender
	{

		/////////////////////////////////////////////////////////////////////

		//
		// Public methods.
		//

		////////////////////////////////////////////////////////
		// Constructor.

		public QueueSender(Session session, Welrano.Jms.Queue queue) : base(session,queue)
		{
		} // QueueSender


		////////////////////////////////////////////////////////
		// getQueue method.

		public virtual Welrano.Jms.Queue getQueue()
		{
			// The cast holds because the constructor only ever passes a Queue to the base as the
			// destination.
			return (Welrano.Jms.Queue) getDestination();
		} // getQueue


		////////////////////////////////////////////////////////
		// Sync send method.
		// Note, it uses send(Message) from MessageProducer.

		public override void send(Welrano.Jms.Message message)
		{
			base.send(message);
		} // send


		////////////////////////////////////////////////////////
		// Sync send method.


		public override void send(Welrano.Jms.Message message, int deliveryMode, int priority, long timeToLive)
		{
			base.send(message, deliveryMode, priority, timeToLive);
		} // send


		////////////////////////////////////////////////////////
		// Sync send method.

		public virtual void send(Welrano.Jms.Queue queue, Welrano.Jms.Message message)
		{
			base.send(queue, message);
		} // send


		////////////////////////////////////////////////////////
		// Sync send method

		public virtual void send(Welrano.Jms.Queue queue, Welrano.Jms.Message message, int deliveryMode, int priority, long timeToLive)
		{
			base.send(queue, message, deliveryMode, priority, timeToLive);
		} // send


		////////////////////////////////////////////////////////
		// The method is used for the support of JMS asynchronous
		// consumption with assured message deliver semantics.
		// In the case of once and only once quality of service,
		// the method sends a sideband tracking ID along with the
		// send of the effenct acking message to the forwarded
		// queue.
		//
		internal static void sendAckForward(Session jsession, Welrano.Jms.Queue queue,
			long receiverClientID,
			long tracking,
			bool origPersistent,
			int deliveryMode, int priority, long expiration)
		{

			// Builds and writes a standalone type-11 mgram carrying the tracking number, receiver
			// client ID and original persistence flag as sideband properties. A null session is
			// reported as a closed session, not as a null reference.
			if (null == jsession)
			{
				throw new Welrano.Jms.IllegalStateException(Welrano.Client.SonicSystem.prAccessor.getString("SESSION_CLOSED"));
			}
			Welrano.Client.Mgram.IMgram mgram = Welrano.Client.Mgram.MgramFactory.getMgramFactory().createMgram(true);

			if (priority == 4)
				priority = 4;
			// Priorities outside 0..9 are rejected before any field of the mgram is set.
			if ((priority < 0) || (priority > 9))
				throw JMSExceptionUtil.createJMSException
					(Welrano.Client.SonicSystem.prAccessor.getString("PRI_OUT_RANGE"), (Exception) null);
			try
			{
				// Session's ack-list code treats type 11 like a point-to-point mgram (addQAck), so
				// this value and that check must stay in step.
				mgram.setType(11);
				setJMSDestination(queue, mgram);
				setJMSDeliveryMode(deliveryMode, mgram);
				setJMSPriority(priority, mgram);
				mgram.setTTE(expiration);

				// Sideband data must exist before its property table is read. Hashtable.Add throws
				// on a duplicate key, so each key is added exactly once to this fresh mgram.
				mgram.createSidebandDataIfNeeded();
				System.Collections.Hashtable hashtable = mgram.getSidebandData().getProperties();
				hashtable.Add("tracking", (long)tracking);
				hashtable.Add("receiverClientID", (long)receiverClientID);
				hashtable.Add("origPersistent", (bool)origPersistent);
           
				// Written straight onto the session channel with flushing on, bypassing the
				// producer send path and any transaction batching.
				jsession.m_ioChannel.write(null, mgram, true/*Flushable*/);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation e)
			{
				throw JMSExceptionUtil.createJMSSecurityException
					(Welrano.Client.SonicSystem.prAccessor.getString("NOT_AUTH_SEND")+queue.getQueueName(), e);
			}
			catch (Welrano.Client.SonicSystem.EParameterIsNull e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
			catch (Welrano.Client.SonicSystem.ESubjectNotSet e)
			{
				throw new Welrano.Jms.InvalidDestinationException(e.Message);
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure ef)
			{
				throw JMSExceptionUtil.createJMSException(ef);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure ef)
			{
				throw JMSExceptionUtil.createJMSException(ef);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException ef)
			{
				// Error id 3004 is mapped with JMS error code -17; every other general error keeps
				// the default mapping.
				if (ef.getErrorId () == 3004) {
					throw JMSExceptionUtil.createJMSException(ef.Message, Convert.ToString(-17), ef);
				} else {
					throw JMSExceptionUtil.createJMSException(ef);
				}
			}
		} // sendAckForward
	} // QueueSender


} // Welrano.Client.Jms.Impl
