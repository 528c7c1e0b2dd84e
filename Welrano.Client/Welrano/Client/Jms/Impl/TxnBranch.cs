/*
 * Tracks one XA transaction branch on a client session. It moves the branch through a small status
 * state machine and turns session-level transaction exceptions into XAException errors. start,
 * join and resume open the branch on the session and bind its unacknowledged-message queue and
 * global context to the session. end and suspend first acknowledge the last asynchronously
 * received message and flush batched acks and messages, then detach the branch. prepare, commit
 * and rollback check the current status before calling the session, and record the new status only
 * after that call returns without throwing. TxnGlobalTxnCtx carries the tid and Xid pair that
 * start obtains from the session.
 */
namespace Welrano.Client.Jms.Impl
{
   using System;
   using System.Collections;
   using Welrano.Jms;
   using Welrano.Jms.Xa;
   using Welrano.Client.Xa;   
   using Welrano.Client;

	/// <summary>
	/// Holds three things for the branch: its status, which is one of the six constants below, the
	/// last XA flag applied, and its own queue of messages received but not yet acknowledged.
	/// </summary>
	internal class TxnBranch
	{
		/// <summary>
		/// These status values are stored in m_status and matched directly in the switch statements
		/// of commit, rollback and close, so adding a value means revisiting all three.
		/// </summary>
		public const int NOT_ASSOCIATED = 0;
		public const int ASSOCIATED = 1;	
		public const int SUSPENDED = 2;			
		public const int PREPARED = 3;
		public const int COMMITED = 4;
		public const int ROLLBACKED = 5;						
		
		// the Xid for this transaction
		private XidImpl m_xid;
		
		/// <summary>
		/// Starts at NOT_ASSOCIATED. In start, resume, join, end, suspend, prepare, commit and
		/// rollback it changes only after the session call succeeds, so a thrown exception leaves
		/// it as it was.
		/// </summary>
		private int m_status;
		/// <summary>
		/// Last XAResource flag applied: TMNOFLAGS after start, then TMRESUME, TMJOIN, TMSUCCESS,
		/// TMSUSPEND or TMFAIL, or whatever value recover is given.
		/// </summary>
		private int m_flags;
		
		internal virtual int getFlag()
		{
			return m_flags;
		}
		
		internal virtual void  setFlag(int val)
		{
			m_flags = val;
		}
		
		internal virtual int getStatus()
		{
			return m_status;
		}

		internal virtual UnacknowledgedMessagesQueue getUnacknowledgedMessagesQueue()
		{
			return m_unackQueue;
		}
      
		internal virtual bool getRollbackOnly()
		{
			return m_rollbackOnly;
		}	
	
      /// <summary>
      /// Only stores references and creates a fresh queue for this branch; nothing reaches the
      /// session until start, resume or join is called.
      /// </summary>
      internal TxnBranch(XidImpl xid, int flag, Session session, XAResource xaResource)
      {
         m_xid			= xid;
         m_flags			= flag;
         m_jSession		= session;
         m_xaRes			= xaResource;

		m_unackQueue	= new UnacknowledgedMessagesQueue();
         
         m_status		= NOT_ASSOCIATED;
      }
      
		internal virtual void start()
		{
			// The null checks run before any session call, so a missing session or Xid fails with
			// a numeric XA error without touching the connection.
			if (m_jSession == null)
				throw new Welrano.Jms.Xa.XAException(-3);
				
			if (m_xid == null)
				throw new Welrano.Jms.Xa.XAException(-4);
				
			try
			{
				// The returned context is kept and reused by resume and join, which do not get a
				// new one from the session.
				m_globalTxnCtx = m_jSession.beginGlobalTransaction(m_xid);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.EAlreadyInTransaction)
			{
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.EXADuplicateXidException e)
			{
				// Duplicate-Xid exceptions are rethrown unchanged instead of being mapped to a
				// numeric code.
				throw e;
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}


			// Association happens only after the session has accepted the Xid, so a failed begin
			// leaves the session unbound.
			associateToSession(m_globalTxnCtx);
				
			setFlag(XAResource.TMNOFLAGS);
			m_status = ASSOCIATED;	
		}
		
		internal virtual void  resume()
		{
			try
			{
				m_jSession.resumeGlobalTransaction(m_xid);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.EXAThereIsNoXidException e)
			{
				throw e;
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}


			// Reuses the context saved by the earlier start; the resume call itself returns none.
			associateToSession(m_globalTxnCtx);

			setFlag(XAResource.TMRESUME);
			m_status = ASSOCIATED;	
		}
		
		internal virtual void  join()
		{
			try
			{
				m_jSession.joinGlobalTransaction(m_xid);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.EXAThereIsNoXidException e)
			{
				throw e;
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}

			// As in resume, the context bound to the session is the one saved by start.
			associateToSession(m_globalTxnCtx);
			
			setFlag(XAResource.TMJOIN);
			m_status = ASSOCIATED;	
		}
		
		internal virtual void  end()
		{
			if (m_jSession == null)
				throw new Welrano.Jms.Xa.XAException(-3);
				
			if (m_xid == null)
				throw new Welrano.Jms.Xa.XAException(-4);
				
         // The last asynchronously delivered message is acknowledged only when the branch is
         // associated. From any other status this step is skipped, but batched work is still
         // flushed below.
         if (m_status == ASSOCIATED)
         {
            try
            {
               m_jSession.acknowledgeLastAsyncMsg();
            }
            catch(JMSException)
            {
               throw new Welrano.Jms.Xa.XAException("error when acknowledge last asyncronus received message.");
            }
         }
         // Flushing before endGlobalTransaction sends batched acks and messages while the branch
         // is still open on the session.
         sendJimplSessionBatchedMsgs();			

			try
			{
				m_jSession.endGlobalTransaction(m_xid);
			}
			catch (Welrano.Client.SonicSystem.EParameterIsNull )
			{
				throw new Welrano.Jms.Xa.XAException(-4);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.EXAThereIsNoXidException e)
			{
				throw e;
		    }
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
		
			// Checked again because end can follow suspend, which has already dissociated the
			// branch; this avoids dissociating twice.
			if (m_status == ASSOCIATED)
				dissociateFromSession();
				
			setFlag(XAResource.TMSUCCESS);
			m_status = NOT_ASSOCIATED;	
		}

		/// <summary>
		/// Follows the same acknowledge, flush, then session-call order as end. The branch keeps
		/// its saved context and becomes SUSPENDED, so resume can bind it again.
		/// </summary>
		internal virtual void suspend()
		{
			if (m_jSession == null)
				throw new Welrano.Jms.Xa.XAException(-3);
				
			if (m_xid == null)
				throw new Welrano.Jms.Xa.XAException(-4);
							
			try
			{
				if(m_jSession == null)
				{
					throw new Welrano.Jms.Xa.XAException("Session not exist");
		      	}
		      	else
		      	{	
					m_jSession.acknowledgeLastAsyncMsg();
					sendJimplSessionBatchedMsgs();
	
					m_jSession.suspendGlobalTransaction(m_xid);
				}
			}
			catch (Welrano.Client.SonicSystem.EParameterIsNull)
			{
				throw new Welrano.Jms.Xa.XAException(-4);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.EXAThereIsNoXidException e)
			{
				throw e;
		    }
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
			catch (Welrano.Jms.JMSException )
			{
				throw new Welrano.Jms.Xa.XAException("error when acknowledge last asyncronus received message.");
			}

			// Unlike end, dissociation here does not depend on the status.
			dissociateFromSession();
				
			setFlag(XAResource.TMSUSPEND);
			m_status = SUSPENDED;	
		}

		// called when client failed before xa end().
		internal virtual void fail()
		{
			// Dissociates only when associated, because suspend or end may already have detached
			// the session.
			if (m_status == ASSOCIATED)
				dissociateFromSession();

			setFlag(XAResource.TMFAIL);
			m_status = NOT_ASSOCIATED;
			// reject all messages in this transaction
			rollback();
			m_rollbackOnly = true;
		}
		
		internal virtual void  prepare()
		{
			// Refuses a rolled-back branch and an associated one, since end must come first;
			// SUSPENDED and NOT_ASSOCIATED branches can be prepared.
			if (m_status == ROLLBACKED)
				throw new Welrano.Jms.Xa.XAException(100);
			
			if (m_status == ASSOCIATED)
				throw new Welrano.Jms.Xa.XAException("XAResource.prepare is invoked before XAResource.end is invoked.");
				
			if (m_jSession == null)
				throw new Welrano.Jms.Xa.XAException(-3);
				
			if (m_xid == null)
				throw new Welrano.Jms.Xa.XAException(-4);
				
			try
			{
				m_jSession.prepareGlobalTransaction(m_xid);
			}
			catch (Welrano.Client.SonicSystem.EXAThereIsNoXidException e)
			{
				throw e;
			}
			catch (Welrano.Client.SonicSystem.ENotInTransaction)
			{
				// not associated yet
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.ETranswelmeZoreadyPrepared)
			{
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.ETransactionRollbackByBroker)
			{
				throw new Welrano.Jms.Xa.XAException(100);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation)
			{
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
	    	// Reached only when the session call did not throw.
	    	m_status = PREPARED;	
    	}
		
		internal virtual void commit(bool onePhase)
		{
			if (m_xid == null)
				throw new Welrano.Jms.Xa.XAException(-4);
				
			// Example: onePhase true on a SUSPENDED branch goes straight to the session, while
			// onePhase false on the same branch throws because it was never prepared; PREPARED
			// requires the reverse.
			switch (m_status)
			{
				case ASSOCIATED: 
					throw new Welrano.Jms.Xa.XAException("XAResource.commit should not be invoked after start method consecutively.");
					
				case NOT_ASSOCIATED:
				case SUSPENDED: 
					if (!onePhase)
						throw new Welrano.Jms.Xa.XAException("Should not do two phase commit before prepare.");
			
					break;
					
				case PREPARED: 
					if (onePhase)
						throw new Welrano.Jms.Xa.XAException("Should not do one phase commit after prepare.");
			
					break;
					
				case COMMITED: 
					//it may be a duplicated commit request
					return;
				
				case ROLLBACKED: 
					throw new Welrano.Jms.Xa.XAException("transaction(" + m_xid + ") was already rolled back.");
			}	

			if (m_jSession == null)
				throw new Welrano.Jms.Xa.XAException(-3);
			
			try
			{
				m_jSession.commitGlobalTransaction(m_xid);
			}
			catch (Welrano.Client.SonicSystem.EXAThereIsNoXidException e)
			{
				throw e;
			}
			catch (Welrano.Client.SonicSystem.ENotInTransaction)
			{
				// not associated yet
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.EUnknownTransaction)
			{
				// when the connection died and re-logged in automatically,
				// the txnctx inside the connection might have been destroyed.
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.ETransactionRollbackByBroker)
			{
				throw new Welrano.Jms.Xa.XAException(100);
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}			
			catch (Welrano.Client.SonicSystem.ENetworkFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation)
			{
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}	

			// Messages held for acknowledgment are dropped only after the commit succeeds; if it
			// fails they stay queued for a later rollback to return to the session.
			m_unackQueue.removeAllMessages();
			m_status = COMMITED;
		}
		
		internal virtual void rollback()
		{
			// After fail has run, rollback does nothing, so the status stays NOT_ASSOCIATED rather
			// than becoming ROLLBACKED.
			if (getRollbackOnly())
			{
				return;
			}
			
			if (m_xid == null)
				throw new Welrano.Jms.Xa.XAException(-4);
				
			switch (m_status)
			{
				case COMMITED:
					throw new Welrano.Jms.Xa.XAException("transaction(" + m_xid + ") has been commited");		
			
				case ROLLBACKED:
	                return;
				
				default: 
					break;
			}
			
			if (m_jSession == null)
				throw new Welrano.Jms.Xa.XAException(-3);

			// The pending unacknowledged messages move into tempList. This empties the queue even
			// when the session is closing and the messages are not handed back.
			ArrayList tempList = new ArrayList();
			m_unackQueue.removeAllMessages(tempList);
			
			// A closing session skips both message recovery and batch rollback, yet the global
			// transaction below is still rolled back.
			if(m_jSession != null && m_jSession.isClosing() == false)
			{
				// put the unacknowledged messages back into the received messages queue
				m_jSession.recoverReceivedMessageQueue(tempList);
			
				try
				{
					m_jSession.rollbackBatch();
				}
				catch (Welrano.Jms.JMSException)
				{
					throw new Welrano.Jms.Xa.XAException(-7);
				}
			}

			try
			{
				m_jSession.rollbackGlobalTransaction(m_xid);
			}
			catch (Welrano.Client.SonicSystem.EXAThereIsNoXidException e)
			{
				throw e;
			}
			catch (Welrano.Client.SonicSystem.EUnusableConnection)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.EUnknownTransaction)
			{
				// when the connection died and re-logged in automatically,
				// the txnctx inside the connection might have been destroyed.
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.ETransactionFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
			catch (Welrano.Client.SonicSystem.ENetworkFailure)
			{
				throw new Welrano.Jms.Xa.XAException(-7);
			}
			catch (Welrano.Client.SonicSystem.ESecurityPolicyViolation)
			{
				throw new Welrano.Jms.Xa.XAException(-6);
			}
			catch (Welrano.Client.SonicSystem.EGeneralException)
			{
				throw new Welrano.Jms.Xa.XAException(-3);
			}
			// Reached only when rollbackGlobalTransaction did not throw.
			m_status = ROLLBACKED;
		}
	
		/// <summary> it's hard to track the actual status of this TxnBranch, it's
		/// not a good idea to rely on the caller's 'flag'.
		/// </summary>
		internal virtual void recover(int flag)
		{
			// Forces PREPARED without contacting the session, so a following commit must be
			// two-phase and prepare is not called.
			setFlag(flag);
			m_status = PREPARED;
		}
		
		internal virtual void close()
		{
			//The current status will be thrown away
			switch (m_status)
			{
				
				// Only an associated branch needs work here: it is dissociated so the session no
				// longer holds this branch's queue and context. Every other status is left as it
				// is.
				case ASSOCIATED: 
					// but it's allowd to close a TxnBranch after fail
					dissociateFromSession();
					
					break;
				
				case NOT_ASSOCIATED: 
					// normal case
					
					break;

		        case SUSPENDED: 
					
					break;

		        case PREPARED: 
					
					break;

		        case COMMITED: 
					
					break;

		        case ROLLBACKED: 
					
					break;
				}
				
				// Drops only the XAResource reference; the session reference and the status are
				// kept.
				m_xaRes = null;
	    	}
		
		
		private void  associateToSession (TxnGlobalTxnCtx ctx)
		{
			// Binds the session to this branch's queue and context until dissociateFromSession is
			// called.
			m_jSession.associateToXATxn(getUnacknowledgedMessagesQueue(), ctx);
		}
		
		private void dissociateFromSession()
		{
			m_jSession.dissociateFromXATxn();
		}
		
      private void sendJimplSessionBatchedMsgs()
      {
         // Skipped when the session is null or closing. A failure is rethrown as a JMSException
         // built from the code -3 and the original exception.
         if (m_jSession != null && m_jSession.isClosing() == false)
         {
         	try
         	{
            	   m_jSession.sendBatchAcksAndBatchedMsgsForXA();
            	}
         	catch (Welrano.Jms.JMSException jmsEx)
         	{
	            throw JMSExceptionUtil.createJMSException(System.Convert.ToString(-3), jmsEx);
	         }
         }
      }

      private Session            m_jSession               = null;
	private UnacknowledgedMessagesQueue m_unackQueue	= null;
	
      private XAResource         m_xaRes                  = null;
      /// <summary>
      /// Set only by fail; once it is true, rollback returns at once.
      /// </summary>
      private bool             m_rollbackOnly           = false;

      // global transaction context which contain the tid and xid
      private TxnGlobalTxnCtx    m_globalTxnCtx           = null;
	}

	// A global transaction context which contains the tid and xid
	public class TxnGlobalTxnCtx
	{
		public int m_tid = -1;
		public Xid m_xid = null;
		
		/// <summary>
		/// Pairs a transaction id with its Xid; both fields are public and can be changed after
		/// construction.
		/// </summary>
		public TxnGlobalTxnCtx(int tid, Xid xid)
		{
			m_tid = tid;
			m_xid = xid;
		}
	}
}
