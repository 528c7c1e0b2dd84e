/*
 * Describes an event that can be chained both ways through next and prev links and carries a
 * sequence number and a count of sequence numbers. It is logged through startLog and write2log or
 * written with writeToStream, and exec runs it. A set of boolean queries reports how it is
 * handled: delayed, buffered, by the action processor, or with the client registry or subscription
 * table.
 */
namespace Welrano.Client.Mgram
{
    public interface IStateEvent
    {
        long getSeqNo ();
        void setSeqNo (long val);

        int getNumSeqNos ();

        /// <summary>
        /// The next and prev links have separate setters, so a caller that links or unlinks an
        /// event must set both sides itself.
        /// </summary>
        IStateEvent getNext ();
        void setNext (IStateEvent val);

        IStateEvent getPrev ();
        void setPrev (IStateEvent val);

        bool getInQueue ();
        void setInQueue (bool val);

	    void setSubmittedToLog(bool val);

        bool getAction ();
        void setAction (bool val);

        long getClientID ();

        long getActionTrackingNum ();

        void setActionTrackingNum (long val);

        short type ();

	    bool hasValidSeqNo ();

	    bool canBeDelayed ();

        bool startLog ();

        /// <summary>
        /// write2log takes a maxbytes cap, whereas writeToStream takes the tteTTLConvert flag also
        /// used by the IMgram write methods.
        /// </summary>
        void write2log (System.IO.Stream output, long maxbytes);

        void writeToStream (System.IO.Stream os, bool tteTTLConvert);

        int memsize ();

        int length ();

        void exec ();

        bool utilizeActionProcessor ();

        bool usesClientRegistry ();

        bool usesSubscriptionTable ();

        bool mustBeBuffered ();
    }
}
