using System;
using Welrano.Client.Security.Cs;
using Welrano.Client.Xa;
using Welrano.Client.Util;



namespace Welrano.Client.Mgram
{
    /// <summary>
    /// Broker-side fields of an IMgram, reached through IMgram.getBrokerHandle().
    /// </summary>
    public interface IBrokerHandle
    {
        bool getTranswelmezoPublish ();

        /// <summary>
        /// Returns the next message following this message in the transaction. 
        /// Returns null if this is the last message in the transaction.
        /// </summary>
        IMgram getNextInTxn ();

        /// <summary>Set the next message in the publishTxn list. </summary>
        void setNextInTxn (IMgram val);

        /// <summary>
        /// Returns whether the EOF marker for this transaction 
        /// has been read from storage.
        /// </summary>
        bool getTxnEOFMarker ();

        /// <summary> Returns true if this represents a savepoint marker.
        /// 
        /// </summary>
        /// <since>  6.3
        /// </since>
        bool getTxnSavePointMarker ();

        object getLogEvent ();

        void setLogEvent (object val);

        bool getFromLog ();

        long getSenderID ();

        void setSenderID (long val);

        bool getTargeted ();

        void setTargeted (bool val);

        
        long getRedirectAckTarget ();

        
        void setRedirectAckTarget (long val);

        LongHashTable getProxyRecipsTable ();

        /// <summary>
        /// Set the table that contains clientid -> tracking numbers 
        /// used to evaluate operation </summary>
        void setProxyRecipsTable (LongHashTable val);

        /// <summary>
        /// Indicates whether this message was retrieved from the DB.
        /// </summary>
        /// <since>  4.0 </since>
        bool getFromDB ();

        /// <summary>
        /// This flag is for use by the broker to record that a message is going to be saved
        /// to the database.
        /// Use getDBSaved()/setDBSaved() to indicate whether or not the save operation
        /// actually completed.
        /// <see cref="setDBSaved()" /> <see cref="getDBSaved()" />
        /// </summary>
        /// <since> 4.0 </since>
        void setFromDB (bool val);

        /// <summary>
        /// This flag is for use by the broker to record that a message is going to be saved
        /// to the database.
        /// Use getDBSaved()/setDBSaved() to indicate whether or not the save operation
        /// actually completed.
        /// <see cref="setDBSaved()" /> <see cref="getDBSaved()" />
        /// This will be a false positive when the broker is running in 5.0 or later
        /// config mode(AllowableOrders) .
        /// </summary>
        /// <since> 4.0 </since>
        bool getDBSaveRequested ();

        /// <summary>
        /// Mark the save as requested before it runs; getDBSaved is only to be relied on while this
        /// flag is true.
        /// </summary>
        void setDBSaveRequested (bool val);

        /// <summary>
        /// This flag should only be trusted when getDBSaveRequested is true.
        /// <see cref="getDBSaveRequested()" /> <see cref="setDBSaveRequested()" />
        /// Otherwise this is a false positive when the broker is running in
        /// 5.0 or later config mode(AllowableOrders).
        /// <see cref="setDBSaved()" /> <see cref="getDBSaved()" />
        /// </summary>
        /// <since> 4.0 </since>
        bool getDBSaved();
        /// <summary>
        /// Records whether the save completed. Pair it with setDBSaveRequested(true), or readers of
        /// getDBSaved cannot trust the value.
        /// </summary>
        void setDBSaved(bool val);

        /// <summary>
        /// Get whether the Ack for this message should be responded to.
        /// <p> This getter is meant for use by client processes.
        /// This field is only used after a Mgram is sent via network,
        /// all operations are finished and read back from network.
        /// </summary>
        ///	 whether client should send Ack reply to broker.
        bool getAckNoReply();

        void setAckNoReply(bool val);

        /// <summary>
        /// Both values are set together by setTxnPublish(tid, txnseq), so read them as one pair.
        /// </summary>
        int getTxnPublishTid();

        int getTxnPublishTidSeqNo();

        
        bool getFromRemoteBroker();

        
        void setFromRemoteBroker(bool val);

        
        String getLocalQueueName();

        
        void setLocalQueueName(String val);

        bool getTxnPublishFromLog();

        void setTxnPublishFromLog(bool val);

        bool getBatchedPublish();

        
        void setBatchedPublish(bool val);

        
        long getBatchId();

        
        void setBatchId(long val);

        /// <summary>
        /// A long has no null, so check this before getDbTracking to tell a value set through
        /// setDbTracking from an unset one.
        /// </summary>
        bool getDbTrackingSet();

        
        long getDbTracking();

        
        void setDbTracking(long val);

        bool getGuarFormatIncorrect();

        
        void setGuarFormatIncorrect(bool val);

        void clearTransactionPublish();

        void placeMessageKey(IMessageProtection mp, byte[] tempBuffer);

        /// <summary>
        /// Gets applied to the encrypted messages when the broker is re-storing them with md5 using their
        /// session key (pass-through session). The sent message key is placed within the mac. When the new
        /// clients receive these messages, they unencrypt it with their session key, and get the message
        /// key. The old clients unencrypt their message body with their message key as normal.
        void macHeaderWithMessageKey(IMessageProtection mp);

        /// <summary>
        /// Gets applied to the encrypted messages when the broker is re-storing them with md5 using their
        /// session key (pass-through session). The sent message key is placed within the mac. When the new
        /// clients receive these messages, they unencrypt it with their session key, and get the message
        /// key. The old clients unencrypt their message body with their message key as normal.
        void macMessageWithMessageKey(IMessageProtection mp);

        /// <summary>
        /// Lengths are passed apart from the arrays, so buffer and key may be longer than the bytes
        /// to be used.
        /// </summary>
        byte[] macByteArray(byte[] buffer, int bufferLength, byte[] key, int keyLength, IMessageProtection mp);

        /// <summary>
        /// Gets applied to the encrypted messages when the broker is re-storing them with xor using
        /// their session key (pass-through session). The sent message key is placed within the message.
        /// When the new clients receive these messages, they unencrypt it with their session key, and
        /// get the message key. The old clients unencrypt their message body using their message key
        /// as normal.
        void encryptMessageWithMessageKey(IMessageProtection mp);

        /// <summary>
        /// Gets applied to the encrypted messages when the broker is re-storing then with xor using their
        /// session key(pass through session). The sent message keys are placed within the message. When the
        /// new clients receive these messages, they decrypt it with their session key, and get the message key.
        /// The old clients decrypt their message body using their message key as normal.
        void decryptMessageWithMessageKey(IMessageProtection mp);

        bool isEncrypted();

        void encryptMessageKey(byte[] buffer, IMessageProtection mp);


        /// <summary> Forward an Ackwowledge request after being encrypted (saveboth and per-message encryption).
        /// Note: This can only be used for acknowledgments. See acknowledgeAndForward(ackForwardRequest).
        /// </summary>
        void acknowledgeAndForward(IMessageProtection mp, IMgram ackForwardRequest);

        /// <summary>
        /// Overload without an IMessageProtection; encrypted acknowledgments go through the
        /// overload above that takes one.
        /// </summary>
        void acknowledgeAndForward(IMgram ackForwardRequest);
        long getSequenceNumber();
        void setSequenceNumber(long sequence_number);
        bool wasDBSaved();
        /// <summary>
        /// Saved-header state is kept per client id. addMsgHeaderSaved marks one id and
        /// addMsgHeadersSaved marks many. clearMsgHeader unmarks one, and isMsgHeaderSaved queries
        /// one.
        /// </summary>
        void addMsgHeaderSaved(long cid);
        void addMsgHeadersSaved(long[] cids);
        void clearMsgHeader(long cid);
        bool isMsgHeaderSaved(long cid);
        /// <summary>
        /// Sets the values read back by getTxnPublishTid and getTxnPublishTidSeqNo.
        /// </summary>
        void setTxnPublish(int tid, int txnseq);

        void serialize(System.IO.Stream os, bool tteTTLConvert);

        /// <summary>
        /// An int has no null, so isTrackedSizeSet separates a tracked size of 0 from one never
        /// set.
        /// </summary>
        void setTrackedSize(int value);
        int getTrackedSize();
        bool isTrackedSizeSet();

        /// <summary>
        /// Use the returned IMgram rather than the receiver, because makeClone chooses whether a
        /// separate copy is made.
        /// </summary>
        IMgram correctGuarFormat(IMessageProtection mp, IMessageProtection decryptMp, bool makeClone);
    }
}
