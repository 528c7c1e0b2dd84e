using System;
using System.Collections;

using Welrano.Client.Xa;
using Welrano.Client.Util;
using Welrano.Jms;         // connection exceptions
using Welrano.Jms.Xa;
using Welrano.Jms.Ext;
using Welrano.Client.SonicSystem;

namespace Welrano.Client.Jms.Impl
{
    /// <summary>
    /// Association states: start moves to T1, TMSUSPEND moves to T2, and TMSUCCESS, TMFAIL, commit
    /// and rollback cleanup return to T0. Branches are kept in m_transBranches, keyed by Xid.
    /// </summary>
    public class XAResource : Welrano.Jms.Xa.XAResource
    {
        // XA Resource manager transaction states
        private const int T0_NOT_ASSOCIATED = 0;
        private const int T1_ASSOCIATED = 1;
        private const int T2_ASSOC_SUSPENDED = 2;

        // XA Resource flags and return values
        public const int TMNOFLAGS = 0x00000000;
        public const int TMENDRSCAN = 0x00800000;
        public const int TMSTARTRSCAN = 0x01000000;
        public const int TMJOIN = 0x00200000;
        public const int TMSUSPEND = 0x02000000;
        public const int TMSUCCESS = 0x04000000;
        public const int TMRESUME = 0x08000000;
        public const int TMFAIL = 0x20000000;
        public const int TMONEPHASE = 0x40000000;
        public const int XA_OK = 0;

        /// <summary>
        /// After close, m_xaSession is null and every caller gets XAER_OUTSIDE. Any JMSException
        /// while fetching the session is reported as an XAException.
        /// </summary>
        internal virtual Session getJsession() {
            if (m_xaSession == null)
                throw new XAException(XAException.XAER_OUTSIDE);
  
            Session jSess = null;
  
            try {
                if (m_xaSession is XAQueueSession) {
                    jSess = (Session)((XAQueueSession)m_xaSession).getQueueSession();
                } else if (m_xaSession is XATopicSession) {
                    jSess = (Session)((XATopicSession)m_xaSession).getTopicSession();
                }
  
                if (m_xaSession != null)
                    jSess = (Session)((Welrano.Jms.XASession)m_xaSession).getSession();
                else
                    throw new XAException("m_xaSession is a wrong type: " + m_xaSession.GetType().FullName);
  
            } catch (JMSException jmse) {
                throw new XAException("fail to get jSession because of the JMSException");
            }
  
            return jSess;
        }

        private XASession m_xaSession = null;
        private Session m_jSession = null;
        private Hashtable m_transBranches;  // (Xid -> TXn_Branch)
        private bool m_recoveryScanStarted = false;

        /**
        * The state of the resource: associated with current thread/not associated.
        */
        private int m_XAResourceTransactionState;

        private void InitBlock() {
            m_transBranches = new Hashtable();
            m_XAResourceTransactionState = T0_NOT_ASSOCIATED;
        }


        internal XAResource(XASession xaSession) {
            InitBlock();
  
            m_xaSession = xaSession;
        }

    
    
        /// <summary>
        /// From the XAResource interface: Starts work on behalf of a transaction 
        /// branch for a specified XID
        /// </summary>
        public virtual void start(Welrano.Jms.Xa.Xid theXid, int flags) {
            // Each call wraps the caller's Xid in a new XidImpl, so lookups in m_transBranches
            // rely on XidImpl comparing by value.
            XidImpl sXID = new XidImpl(theXid);
            TxnBranch txnBranch = null;
   
            // Flags are compared as whole values, so any combination such as TMJOIN | TMRESUME
            // falls to XAER_INVAL.
            switch (flags) {
            case TMNOFLAGS:
                // start a new association
                if (m_XAResourceTransactionState != T0_NOT_ASSOCIATED) {
                    // Note, for some unknown reason, this XAResource as well as Xidcreator classes are
                    // both trying to flow two XIDs with the same Xid.gtrid but different Xid.bqual
                    // HOWEVER, the Xid.toString() method returns the same String, so it's pointless to output the Xid
                    throw new XAException("TMNOFLAGS: XAResource.start is invoked " +
                                          "on a connection that is currently associated with a different transaction. " +
                                          "XAResource Transaction State is T" + m_XAResourceTransactionState);
                }

                // An Xid already registered here cannot be started again with TMNOFLAGS.
                if (hasXid(sXID))
                    throw new XAException(XAException.XAER_DUPID);

                // start an new branch with NOFLAGS
                txnBranch = new TxnBranch(sXID, TMNOFLAGS, m_jSession = getJsession(), this);
                try {
                    txnBranch.start();
                    // Registration happens after the branch has started, so a duplicate closes
                    // that branch before XAER_DUPID is thrown.
                    registerTxnBranch(sXID, txnBranch);
                } catch (EXADuplicateXidException e) {
                    txnBranch.close();
                    throw new XAException(XAException.XAER_DUPID);
                }
  
                // The state changes only after the branch succeeded; a failure leaves it at T0.
                m_XAResourceTransactionState = T1_ASSOCIATED;
                break;
            case TMJOIN:
                // join the existing work on behalf of a transaction branch
                if (m_XAResourceTransactionState != T0_NOT_ASSOCIATED) {
                    throw new XAException("TMJOIN: XAResource.start is invoked " +
                                          "on a connection that is currently associated with a different transaction. " +
                                          "XAResource Transaction State is T" + m_XAResourceTransactionState);
                }

                // TMJOIN needs an unassociated resource and an Xid that is already registered.
                if (!hasXid(sXID))
                    throw new XAException(XAException.XAER_NOTA);

                // get the branch
                txnBranch = getTxnBranch(sXID);
                if (txnBranch==null)
                    throw new XAException(XAException.XAER_PROTO);

                try {
                    // join the txnBranch
                    txnBranch.join();
                } catch (EXAThereIsNoXidException e) {
                    txnBranch.close();
                    throw new XAException(XAException.XAER_NOTA);
                }
                m_XAResourceTransactionState = T1_ASSOCIATED;
                break;
      
            case TMRESUME:
                // resume the association
                if (m_XAResourceTransactionState != T2_ASSOC_SUSPENDED) {
                    // TMRESUME is accepted only from T2, the suspended state.
                    throw new XAException("TMJOIN: XAResource.start is not invoked " +
                                          "on a Suspended Association. " +
                                          "XAResource Transaction State is T" + m_XAResourceTransactionState);
                }

                if (!hasXid(sXID))
                    throw new XAException(XAException.XAER_NOTA);

                // get the branch
                txnBranch = getTxnBranch(sXID);
                if (txnBranch==null)
                    throw new XAException(XAException.XAER_PROTO);

                // resume the work 
                try {
                    txnBranch.resume();
                } catch (EXAThereIsNoXidException e) {
                    txnBranch.close();
                    throw new XAException(XAException.XAER_NOTA);
                }
                m_XAResourceTransactionState = T1_ASSOCIATED;
                break;
    
            default:
                throw new XAException(XAException.XAER_INVAL);
            }
        }


        /// <summary>
        /// From the XAResource interface: End work on behalf of a transaction 
        /// branch for a specified xid
        /// </summary>
        /// <param name="theXid"></param>
        /// <param name="flags"></param>
        public virtual void end(Welrano.Jms.Xa.Xid theXid, int flags) {      
            // The Xid must be registered. TMSUCCESS and TMFAIL accept T1 or T2 and reject only T0;
            // TMSUSPEND requires T1.
            XidImpl sXID = new XidImpl(theXid);
  
            if (!hasXid(sXID))
                throw new XAException(XAException.XAER_NOTA);
  
            TxnBranch txnBranch = getTxnBranch(sXID);
            if (txnBranch==null)
                throw new XAException(XAException.XAER_PROTO);
  
            try {
                switch (flags) {

                case TMSUCCESS:
                // end the work normally
                    if (m_XAResourceTransactionState == T0_NOT_ASSOCIATED)
                        throw new XAException("TMSUCCESS: XAResource.end is invoked " +
                                              "when transaction is not Associated. " +
                                              "XAResource Transaction State is T0.");
                    txnBranch.end();
                    m_XAResourceTransactionState = T0_NOT_ASSOCIATED;
                    break;
                case TMSUSPEND:
                    // suspend this association
                    if (m_XAResourceTransactionState != T1_ASSOCIATED)
                        throw new XAException("TMSUSPEND: XAResource.end is invoked " +
                                              "when transaction is not Associated or Association Suspended. " +
                                              "XAResource Transaction State is T" + m_XAResourceTransactionState);
                    txnBranch.suspend();
                    m_XAResourceTransactionState = T2_ASSOC_SUSPENDED;
                    break;
    
                case TMFAIL:
                    // end the work and mark the txnBranch as suspended
                    if (m_XAResourceTransactionState == T0_NOT_ASSOCIATED)
                        throw new XAException("TMFAIL: XAResource.end is invoked " +
                                              "when transaction is not Associated. " +
                                              "XAResource Transaction State is T0.");

                    txnBranch.fail();
                    m_XAResourceTransactionState = T0_NOT_ASSOCIATED;
                    break;
                default:
                    throw new XAException(XAException.XAER_INVAL);
                }
            } catch (EXAThereIsNoXidException e) {
                throw new XAException(XAException.XAER_NOTA);
            }
        }


        /// <summary>
        /// From the XAResource interface:  commits the global trans. identified by the Xid
        /// </summary>
        /// <param name="theXid"></param>
        /// <param name="onePhase"></param>
        public virtual void commit(Welrano.Jms.Xa.Xid theXid, bool onePhase) {      
            // EXAThereIsNoXidException is swallowed and the branch is still cleaned up. XA_RDONLY
            // counts as success. On XA_RBROLLBACK a one-phase commit cleans up before rethrowing,
            // while two-phase keeps the branch registered. Any other error leaves the branch
            // registered.
            XidImpl sXID = new XidImpl(theXid);
  
            if (!hasXid(sXID))
                throw new XAException(XAException.XAER_NOTA);

            try {
                TxnBranch txnBranch = getTxnBranch(sXID);
                if (txnBranch==null)
                    throw new XAException(XAException.XAER_PROTO);
                txnBranch.commit(onePhase);
            } catch (EXAThereIsNoXidException e) {
                // The subordinate branch cannot be committed because the branch has not been put
                // in the prepared state
            } catch (XAException e) {
                switch (e.errorCode) {
                case XAException.XA_RDONLY:     // read only, nothing to commit
                    break;
                case XAException.XA_RBROLLBACK: // rolled back
                    if (onePhase==true) {
                        cleanupResources(sXID);
                        throw e;
                    }
                    throw e;
                default:
                    throw e;
                }
            }

            cleanupResources(sXID);
        }


        /// <summary>
        /// From the XAResource interface:  prepare the global trans. 
        /// identified by the Xid for commit
        /// </summary>
        /// <param name="theXid"></param>
        /// <returns></returns>
        public virtual int prepare(Welrano.Jms.Xa.Xid theXid) {      
            // The result is XA_OK or XA_RDONLY. A read-only branch is unregistered at once,
            // because a read-only vote gets no commit or rollback call under XA.
            XidImpl sXID = new XidImpl(theXid);
  
            if (!hasXid(sXID))
                throw new XAException(XAException.XAER_NOTA);
  
            try {
                TxnBranch txnBranch = getTxnBranch(sXID);
                if (txnBranch==null)
                    throw new XAException(XAException.XAER_PROTO);
                txnBranch.prepare();
            } catch (EXAThereIsNoXidException e) {
                // The subordinate has finished doing its job and it is now waiting
                // for the transaction to commit or roll back
            } catch (XAException e) {
                if (e.errorCode==XAException.XA_RDONLY) {
                    cleanupResources(sXID);
                    return XAException.XA_RDONLY;
                }
                throw e;
            }

            return XA_OK;
        }

        
    
        /// <summary>
        /// From the XAResource interface:  rolls back the work for the Xid given
        /// </summary>
        /// <param name="theXid"></param>
        public virtual void rollback(Welrano.Jms.Xa.Xid theXid) {      
            // XA_RDONLY and XA_RBROLLBACK count as rolled back and reach cleanup. Other errors
            // propagate with the branch still registered.
            XidImpl sXID = new XidImpl(theXid);
  
            if (!hasXid(sXID))
                throw new XAException(XAException.XAER_NOTA);
        
            TxnBranch txnBranch = getTxnBranch(sXID);
            if (txnBranch==null)
                throw new XAException(XAException.XAER_PROTO);
            try {
                txnBranch.rollback();
            } catch (EXAThereIsNoXidException e) {
                // The transaction is not in prepared state yet.
            } catch (XAException e) {
                switch (e.errorCode) {
                case XAException.XA_RDONLY:     // read only
                case XAException.XA_RBROLLBACK: // already rolled back
                    break;
                default:
                    throw e;
                }
            }

            cleanupResources(sXID);
        }

        

        /// <summary>
        /// From the XAResource interface:   Means of a resource manager initiating the forgetting of a particular 
        /// transaction branch
        /// </summary>
        /// <param name="theXid"/>
        public virtual void forget(Welrano.Jms.Xa.Xid theXid) {
            XidImpl sXID = new XidImpl(theXid);
            // forget always throws.
            throw new XAException("forget() not supported yet");
        }

        /// <summary>
        /// From the XAResource interface:  gets a list of the XIDs currently "in-doubt"
        /// </summary>
        /// <param name="flag"></param>
        /// <returns></returns>
        public virtual Welrano.Jms.Xa.Xid[] recover(int flag) {      
            // Inside a scan, TMNOFLAGS returns nothing more because the whole list was returned
            // when the scan started. TMENDRSCAN during a scan ends it without querying the broker.
            if (m_recoveryScanStarted && flag == TMNOFLAGS)
                return new XidImpl[0];

            if (m_recoveryScanStarted && flag == TMENDRSCAN) {
                m_recoveryScanStarted = false;
                return new XidImpl[0];
            }

            ArrayList preparedTxns;
            try {
                // Broker transaction failure maps to XAER_RMERR; network or connection failure
                // maps to XAER_RMFAIL.
                preparedTxns = (m_jSession = getJsession()).getPreparedGlobalTransactions();
            }
            catch (ETransactionFailure e)
            {
                // couldn't get get the list of txns from the server
                throw new XAException(XAException.XAER_RMERR);
            }
            catch (EUnusableConnection e)
            {
                throw new XAException(XAException.XAER_RMFAIL);
            }
            catch (ENetworkFailure e)
            {
                throw new XAException(XAException.XAER_RMFAIL);
            }


            XidImpl[] returnList = null;
            // if all null return size 0 array
            if (preparedTxns == null)
                 returnList = new XidImpl[0];
            else
            {
                // found all prepared txns, now add in the ones of interest to the list
                int txnsSize = preparedTxns.Count;
                for (int i=0; i < txnsSize; i++)
                {
                    TxnInfo txnInfo = (TxnInfo) preparedTxns[i];
                    // Only prepared transactions not yet known here get a new branch. TxnInfo is
                    // passed where an XidImpl is expected, so each element copies into the XidImpl
                    // array.
                    if (!hasXid(txnInfo))
                    {
                        TxnBranch txnBranch = new TxnBranch(txnInfo, flag, m_jSession,this);
                        txnBranch.recover(flag);

                        try
                        {
                            registerTxnBranch(txnInfo, txnBranch);
                        }
                        catch (EXADuplicateXidException e)
                        {
                            txnBranch.close();
                            throw new XAException(XAException.XAER_DUPID);
                        }
                    }
                }
                // The returned array holds every prepared transaction, including ones that were
                // already registered.
                returnList = new XidImpl[txnsSize];
                preparedTxns.CopyTo((System.Array)returnList);
            }


            // A single-call scan with TMSTARTRSCAN | TMENDRSCAN (0x01800000) fails the equality
            // test, so it never leaves a scan marked open.
            if (flag == TMSTARTRSCAN)
                m_recoveryScanStarted = true;
            if ((flag & TMENDRSCAN) == TMENDRSCAN)
                m_recoveryScanStarted = false;

            return returnList;
        }
    
    
    
        /// <summary>
        /// From the XAResource interface:  Determines if two resources are talking 
        /// to the same transaction manager
        /// </summary>
        /// <param name="xares"></param>
        /// <returns></returns>
        public virtual bool isSameRM(Welrano.Jms.Xa.XAResource xares) {
            // Equals is not overridden in this class, so only the same instance counts as the same
            // resource manager. A null argument throws NullReferenceException.
            return xares.Equals(this);
        }
    
    
        /// <summary>
        /// From the XAResource interface:  Sets the current transaction<p>
        /// timeout value for this XAResorce <p>
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public virtual bool setTransactionTimeout(int seconds) {
            // Transaction timeouts are not supported: setting reports false and the timeout reads
            // 0.
            return false;
        }
    
    
        /// <summary>
        /// From the XAResource interface:  Gets the current transaction timeout value 
        /// for this XAResorce <p>
        /// </summary>
        /// <returns></returns>
        public virtual int getTransactionTimeout() {
            return 0;
        }


        /// <summary>
        /// Closes the txnbranches
        /// </summary>
        internal virtual void close() {
            // The branches are closed before the session is detached; afterwards getJsession
            // throws XAER_OUTSIDE.
            closeTxnBranches();
            m_xaSession = null;
        }

        /// <summary>
        /// Closes the txnbranches
        /// </summary>
        private void closeTxnBranches() {
            if (m_transBranches == null)
                return;

            lock (m_transBranches) {
                // The loop iterates over a clone because removing entries from a Hashtable while
                // enumerating it throws InvalidOperationException.
                Hashtable tmpTransBranches = (Hashtable) m_transBranches.Clone();
                foreach (Xid xid in tmpTransBranches.Keys) {
                    ((TxnBranch)m_transBranches[xid]).close();
                    m_transBranches.Remove(xid);
                }
            }
        }

    

        /// <summary>
        /// get a txnBranch based on its XID
        /// </summary>
        private TxnBranch getTxnBranch(Xid xid) {
            // this will return null if none found
            return (TxnBranch)m_transBranches[xid];
        }

    

        /// <summary>
        /// check to see if XID is part of this XAResource
        /// </summary>
        private bool hasXid(XidImpl xid) {
            return m_transBranches.ContainsKey(xid);
        }

    

        /// <summary>
        /// register a new txnBranch
        /// </summary>
        private void registerTxnBranch(XidImpl xid, TxnBranch txnBranch) {

            // A duplicate is reported as EXADuplicateXidException rather than the
            // ArgumentException Hashtable.Add would throw.
            if (m_transBranches.ContainsKey(xid)) {
                throw new EXADuplicateXidException("registerTxnBranch: " + xid.ToString());
            }
            m_transBranches.Add(xid, txnBranch);
        }
    
    
        /// <summary>
        /// unregister a txnBranch
        /// </summary>
        private void unregisterTxnBranch(Xid xid) {
            // The Xid must be registered, or getTxnBranch returns null. Callers check hasXid
            // first.
            getTxnBranch(xid).close();
            m_transBranches.Remove(xid);
        }

    
        /// <summary>
        /// gets the association flag for this XID, when the XID is found
        /// </summary>
        /// <param name="xid"></param>
        /// <returns></returns>
        private int getFlag(XidImpl xid) {
            TxnBranch txnBranch = getTxnBranch(xid);
            if (txnBranch == null)
                throw new XAException("null txnBranch for existing xid");
            
            return txnBranch.getFlag();
        }

    

        /// <summary>
        /// gets the UnacknowledgedMessagesQueue for this XID, when the XID is found
        /// </summary>
        /// <param name="xid"></param>
        /// <returns></returns>
        private UnacknowledgedMessagesQueue getUnacknowledgedMessagesQueue(Xid xid) {
            TxnBranch txnBranch = getTxnBranch(xid);
            if (txnBranch == null)
                throw new XAException("null txnBranch for existing xid");
            return txnBranch.getUnacknowledgedMessagesQueue();
        }


        private void cleanupResources(XidImpl xid) {            
            // The state returns to T0 whatever it was before.
            unregisterTxnBranch(xid); // this will close all resources as well
            m_XAResourceTransactionState = T0_NOT_ASSOCIATED;
        }



        /// <summary>
        /// This writes debug output to the console.
        /// </summary>
        internal static void printXid(Welrano.Jms.Xa.Xid theXid, string comment)
        {
            String gid = System.Convert.ToString(theXid.getGlobalTransactionId());
            int gsize = theXid.getGlobalTransactionId().Length;
            String bid = System.Convert.ToString(theXid.getBranchQualifier());
            int bsize = theXid.getBranchQualifier().Length;
            String retData = new System.Text.StringBuilder("{Xid: formatID=" + theXid.getFormatId() +
                                                           ", gtrid[" + gsize + "] = " + gid + 
                                                           ", brid[" + bsize + "] = " + bid + "}").ToString();
            Console.Out.WriteLine("========> " + comment + " Xid = " + retData);
        }

        internal static void printFlag(int flag)
        {
            switch (flag) {
            case TMFAIL:
                Console.Out.WriteLine("flag = TMFAIL");
                break;
            case TMJOIN:
                Console.Out.WriteLine("flag = TMJOIN");
                break;
            case TMNOFLAGS:
                Console.Out.WriteLine("flag = TMNOFLAGS");
                break;
            case TMONEPHASE:
                Console.Out.WriteLine("flag = TMONEPHASE");
                break;
            case TMRESUME:
                Console.Out.WriteLine("flag = TMRESUME");
                break;
            case TMSTARTRSCAN:
                Console.Out.WriteLine("flag = TMSTARTRSCAN");
                break;
            case TMSUCCESS:
                Console.Out.WriteLine("flag = TMSUCCESS");
                break;
            case TMSUSPEND:
                Console.Out.WriteLine("flag = TMSUSPEND");
                break;
            default:
                Console.Out.WriteLine("flag is unknown");
                break;
            }
        }

    }
}
