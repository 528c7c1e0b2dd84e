namespace Welrano.Jms.Xa
{
    /**
     * The resource manager interface driven by a transaction manager.
     * The TM* flags and XA_OK are constants of the implementation class.
     */
    public interface XAResource
    {
        void start(Xid xid, int flags);
        void end(Xid xid, int flags);
        int prepare(Xid xid);
        void commit(Xid xid, bool onePhase);
        void rollback(Xid xid);
        void forget(Xid xid);
        Xid[] recover(int flag);
        bool isSameRM(XAResource xares);
        bool setTransactionTimeout(int seconds);
        int getTransactionTimeout();
    }
}
