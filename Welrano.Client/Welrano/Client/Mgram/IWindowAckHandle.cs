/*
 * Holds a window ack's transaction id, receipt and storage tracking numbers and a short error
 * value, with a text summary. The transaction setter is setTxn while its getter is getTxnId.
 */
using Welrano.Client.Security.Cs;

namespace Welrano.Client.Mgram
{
    public interface IWindowAckHandle
    {
        int getTxnId ();

        void setTxn (int tid);

        long getReceiptTrackingNumber ();

        void setReceiptTrackingNumber (long number);

        long getStorageTrackingNumber ();
        void setStorageTrackingNumber (long number);
	    short getErr ();
        void setErr (short number);
	    string windowAckSummaryString ();
    }
}
