using System.Collections;


namespace Welrano.Client.Mgram
{
    /// <summary>
    /// Acks are read back through two separate lists, one for PubSub and one for PTP. Every addAck
    /// overload takes a channel.
    /// </summary>
    public interface IAckListHandle
    {
	    System.Collections.ArrayList getPubSubList();
	    System.Collections.ArrayList getPtpList();

		/// <summary> Add an ack for a message on the PubSub list.
		/// 
		/// </summary>
		/// <param name="tracking">message tracking number being acknowledged
		/// </param>
		/// <param name="clientID">client ID to acknowledge
		/// </param>
        void addAck(long tracking, long clientID, int channel);
        /// <summary>
        /// Same as the overload above, but without a client ID.
        /// </summary>
        void addAck(long tracking, int channel);

		/// <summary> add an ack message into the list
		/// 
		/// </summary>
		/// <param name="msgTracking">message tracking number sent from the client  ack the message to
		/// </param>
		/// <param name="clientID">client ID of the client to ack
		/// </param>
		/// <param name="guaranteed">true if the message sent was a guaranteed message or false if not
		/// </param>
		/// <param name="ackTracking">tracking number of the message an ack is generated for
		/// </param>
		/// <param name="txn">true if the message sent was txn
		/// </param>
		/// <param name="tid">txn id of the current on going transaction
		/// </param>
		/// <param name="channel">
		/// </param>
        void addAck(long msgTracking, bool guaranteed, long ackTracking, bool txn, int tid, int channel);
        /// <summary>
        /// Same as the overload above, with clientID inserted before guaranteed. Keep the argument
        /// order: msgTracking, clientID and ackTracking are all long, so a swap still compiles.
        /// </summary>
        void addAck(long msgTracking, long clientID, bool guaranteed, long ackTracking, bool txn, int tid, int channel);


        void addQAck(long msgTracking, int channel);
        void addQAck(long msgTracking, long clientID, bool guaranteed, long ackTracking, bool txn, int tid, int channel);
        string summaryString();

    }
}
