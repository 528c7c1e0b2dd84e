/*
 * Pairs a copy of an Xid with an integer tid and a short status. All three are set once at
 * construction and read back through getters.
 */
using Welrano.Client.Mgram;
using Welrano.Jms.Xa;

namespace Welrano.Client.Xa
{
    public class TxnInfo : XidImpl
    {
        private int 			m_tid;
        private short 			m_status;
    
        public virtual int getTid()
        {
            return m_tid;
        }
    
        public virtual short getStatus()
        {
            return m_status;
        }
    
        public TxnInfo(int tid, XidImpl xid, short status)
            : base(xid)
        {
            m_tid = tid;
            m_status = status;
        }
    }
}
