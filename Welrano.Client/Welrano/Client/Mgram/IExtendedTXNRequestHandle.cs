/*
 * Carries a transaction request's chained and Xonce flags, an operation code, reply tracking,
 * transaction id, client id and an XidImpl. It has a text summary and an operation string.
 */
using Welrano.Client.Util;
using Welrano.Client.Xa;


namespace Welrano.Client.Mgram
{
    public interface IExtendedTXNRequestHandle
    {
        bool getChained();

        void setChained(bool val);

        bool getXonce();
        void setXonce(bool val);

        /// <summary>
        /// ITXNRequestHandle names the same kind of value getType; here it is getOp.
        /// </summary>
        int getOp();
        void setOp(int val);

        int getReplyTracking();

        void setReplyTracking(int val);

        int getTID();
        void setTID(int val);

        long getClientId();
        void setClientId(long val);

        XidImpl getXid();
        void setXid(XidImpl val);
        string summaryString();

        string opStr();
    }
}
