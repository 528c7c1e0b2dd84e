namespace Welrano.Jms
{
    using Welrano.Jms.Xa;

    /**
     * This is the main XA interface.  It extends the normal Session interface.
     * Users would use getXAResource() to get the XAResource for the session.
     */
    public interface XASession : Session
    {
        Session getSession();
        /// <summary>
        /// getXAResource is what a transaction manager enlists. Commit and rollback belong to that
        /// manager, not to the session.
        /// </summary>
        XAResource getXAResource();
        bool getTransacted();
        void commit();
        void rollback();
    }
}
