using System;
using System.Collections;
using Welrano.Client.Security.Cs;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram
{
    /// <summary>
    /// Core message type; the get*Handle methods return typed views over it, such as the broker,
    /// ack, routing and operation handles.
    /// </summary>
    public interface IMgram : IContains
    {
        bool getSecure ();
        IMessageProtection getMessageProtection ();
        int getRequestReplyFieldType ();
        bool getSend ();

        IJMSClientHandle getJMSClientHandle ();
        IBrokerHandle getBrokerHandle ();
        bool isPubSub ();
        bool isPTP ();
        byte getSessionVersion ();

        /// <summary> It is advised to get the status all at once, 10.7 arch change. But it is still
        /// gettable.
        /// 
        /// </summary>
        int getStatus();
        void setStatus (int val);
        bool getPostSV22 ();
        bool getEnqueuedSizeSet ();

        Object Clone();

        Object shallowClone();

        Object protectedClone();

        void protect ();

        void unprotectSuccessor ();

        /// <summary>
        /// 
        /// </summary>
        /// <returns>the security attribute of the dynamic header</returns>
        byte getSecurity ();

        int getMessagePad ();

        void setSecurityAttribute (byte value);

        void setMessageKey (byte[] key);

        byte[] getMessageKey ();

        void setMgramSecure (IMessageProtection mp);

        void setMgramNonSecure();

        bool isGuarenteed ();
        /// <summary>
        /// Meaningful after setGuarenteed(tracking); check isGuarenteed first.
        /// </summary>
        long getGuarenteedTrackingNum ();

        /// <summary> Is value iSuccessor? </summary>
        /// <param name="value">Sets value in iSuccessor, true or false.
        /// </param>
        void setSuccessor (bool value);

        int getMessageLength();

        int getBodyLength ();

        /// <summary>
        /// 
        /// </summary>
        /// <returns>retrieves Destination Address</returns>
        byte[] getDestinationAddress();

        /// <summary>
        /// 
        /// </summary>
        /// <returns>destination address format</returns>
        int getDestinationAddressFormat();

        /// <summary>
        /// 
        /// </summary>
        /// <param name="address">Sets Destination address (byte[] address).</param>
        void setDestinationAddress(byte[] address);

        /// <summary>
        /// 
        /// </summary>
        /// <param name="daf">Sets Destination address format</param>
        void setDestinationAddressFormat(int daf);

        /// <summary>
        /// Type is sbyte while priority, version and security are byte, so compare against
        /// constants with an explicit cast.
        /// </summary>
        sbyte getType();

        void setType(sbyte type);

        int getChannel();

        void setChannel(int channel);

        bool isReply ();

        bool isRequest ();

        ISonicDataInput getPayloadInputStreamHandle();

        /// <summary> Gets Payload Output Stream of the mgram.
        /// 
        /// </summary>
        /// <returns>Payload Output Stream.
        /// </returns>
        ISonicDataOutput getPayloadOutputStreamHandle ();

        /// <summary> Returns the Queue Flow Control Handle.
        /// 
        /// </summary>
        IQueueFlowControlHandle getQueueFlowControlHandle ();

        /// <summary> Returns the Flow Control Handle.
        /// 
        /// </summary>
        IFlowControlHandle getFlowControlHandle ();

        /// <summary> Returns the Ack Handle.
        /// 
        /// </summary>
        IAckHandle getAckHandle ();

        IAckListHandle getAckListHandle ();

        /// <summary> Returns the Window Ack Handle.
        /// 
        /// </summary>
        IWindowAckHandle getWindowAckHandle ();

        IFailoverStatusNotificationHandle getFailoverStatusNotificationHandle ();

        IIDRHandle getIDRHandle ();

        IConnectionSyncHandle getConnectionSyncHandle ();

        ITXNRequestHandle getTXNRequestHandle ();

        IExtendedTXNRequestHandle getExtendedTXNRequestHandle ();

        /// <summary> Returns the Error message Handle.
        /// 
        /// </summary>
        IErrorHandle getErrorHandle ();

        /// <summary> Returns the MgramConverter Handle of the mgram.
        /// 
        /// </summary>
        IMgramConverterHandle getMgramConverterHandle ();

        IStateEventHandle getStateEventHandle ();

        /// <summary> Returns the OperationHandle of the mgram. </summary>
        IOperationHandle getOperationHandle ();

        /// <summary> Returns the Batch Operation handle of the mgram.
        /// 
        /// </summary>
        IBatchHandle getBatchHandle ();

        /// <summary> Returns the Routing Handle of the mgram. This handle
        /// contains all the routing info in a single handle.
        /// 
        /// </summary>
        IRoutingHandle getRoutingHandle ();

        IReplicatedMgramHandle getReplicatedMgramHandle ();

        /// <summary>
        /// Query supportsRouting and supportsOperationHandle before relying on getRoutingHandle or
        /// getOperationHandle.
        /// </summary>
        bool supportsRouting ();

        bool supportsOperationHandle ();

        ISaverOpHandle getSaverOpHandle ();

        int getRouteLimit ();
        void setRouteLimit (int routeLimit);

        bool isSuccessor ();

        bool isJMSPersistent ();

        int getReplyPriority ();

        void setRequestReplyType (int type);

        void setReplyPriority (int priority);

        bool isTTE ();

        /// <summary>
        /// Only meaningful while isTTE() is true; removeTTE takes the value away again.
        /// </summary>
        long getTTE ();

        void setTTE (long time);

        void removeTTE ();

        /// <summary> Sets the JMS Persistent bit on/off.
        /// 
        /// </summary>
        /// <param name="value">True if set.
        /// </param>
        void setJMSPersistent (bool value);

        void setDiscardable (bool value);

        bool isDiscardable ();

        /// <summary> Returns the message Priority.
        /// <summary>read from the static header</summary>
        /// </summary>
        /// <returns>the message priority.
        /// </returns>
        byte getPriority();

        /// <summary> Sets the message Priority.</summary>
        void setPriority (byte value);

        bool hasSubject ();

        String getSubject();

        void setSubject (String subject);

        bool hasBody ();

        void setBody (byte[] body);

        /// <summary>
        /// Overload with an explicit length, so only the first length bytes of body are taken and a
        /// longer buffer may be passed.
        /// </summary>
        void setBody (byte[] body, int length);

        int getPayloadLength ();

        /// <summary>Sets the ISidebandData of this message.</summary>
        /// 
        /// <param name="sd">Sideband Data.
        /// </param>
        void setSidebandData (ISidebandData sd);

        /// <summary>Gets the ISidebandData of this message.</summary>
        /// 
        /// <returns>Sideband Data.
        /// </returns>
        ISidebandData getSidebandData ();

        /// <summary>Gets the ISidebandData of this message</summary>
        /// 
        /// <returns> <code>ISidebandData</code> read-only version of represenataion of this mgram</returns>
        ISidebandData getSidebandDataReadOnly();

        /// <summary>Returns true if mgram has allocated sidebandData</summary>
        /// 
        /// <returns>boolean true if mgram has allocated ISidebandData
        /// </returns>
        /// <throws>  Exception </throws>
        bool hasSidebandData ();

        /// <summary>
        /// hasSidebandData reports whether the data already exists; this call is the one that
        /// allocates it when it does not.
        /// </summary>
        void createSidebandDataIfNeeded();

        /// <summary>
        /// Returns the destinationAddress from the routing subfield
        /// of the static header. In other words it returns the current
        /// routing address (destination address) of the mgram.  All
        /// messages are initialized to have a null or zero length
        /// routing value.
        /// starting in v10.7 a single routing subfield is used to
        /// hold either the QCF_SLOT or ROUTING values.  If the
        /// enhanced routing loader property is set to true then
        /// the multi-hop routing field will be returned
        /// </summary>
        /// <returns>
        ///	 multihop string if it exsits
        /// </returns>
        string getRouting();
    
	    /// <summary>
	    /// Returns true if 
	    /// 1. routing is not null and routing value is not empty string and last node/target of routing path is not local node, or 
	    /// 2. no routing exists(routing is null or routing value is empty string) but subject is not null
	    /// </summary>
	    /// <param name="localNodeName">Local broker node's name</param>
        bool forRemoteNode (string localNodeName);

        byte[] getRawBody();

        /// <summary>Check if the message ID bit is set.</summary>
        bool hasID ();

        /// <summary>
        /// Sets the broker address field of the static header.
        /// The broker address field is used to store a globally
        /// unique message id for the mgram.
        /// </summary>
        /// <param name="id">the message id byte[]</param>
        void setID(byte[] id);

        /// <summary>
        /// returns the broker address field of the static header.
        /// The broker address field is used to store a globally
        /// unique message id for the mgram.
        /// If the field is empty a null value is returned.
        /// </summary>
        /// <returns>id</returns>
        byte[] getID();

        void clearID();

        void clearAddresses();

        void setRequestReplySend();

        void setRequestReplyReply();

        void setGuarenteed(long tracking);

        void setReliable();

        /// <summary>
        /// setTxn, getTxnId, removeTxn and hasTxn work on one transaction id; test hasTxn before
        /// reading getTxnId.
        /// </summary>
        void setTxn(int tid);

        int getTxnId ();

        void removeTxn ();

        bool hasTxn ();

        void setRequest(long tracking, byte[] clientAddrPrefix, String subject);

        /// <summary>
        /// serializedLength, memoryLength and networkLength are separate measures; do not
        /// substitute one for another when sizing buffers or accounting.
        /// </summary>
        int serializedLength();

        int memoryLength();

        void saveMemory();

        int networkLength();

        byte[] getReplyToAddress();

        int getReplyToAddressFormat();

        String getReplyToAddressString();

        void setReplyToString(String value);

        void setReply(IMgram nm);

        int getReplyTracking ();

        int getReplyToAddressTracking();

        byte[] toByteArray();

        byte getVersion();

        void sync();

        bool hasSessionVer ();

        void setSessionVer(byte version);

        /// <summary>
        /// getEnqueuedSizeSet tells whether this was called and removeEnqueuedSize undoes it, so a
        /// stored 0 and no value stay distinguishable.
        /// </summary>
        void setEnqueuedSize(int size);

        int getEnqueuedSize();

        void removeEnqueuedSize ();

        void dump();

        void writeMgramToNetworkStream(System.IO.Stream os, SecurityContext csc, ISecureOutputStream sos, IMessageProtection mp);

        void writeMgramToNetworkStream(System.IO.Stream os, int channel, SecurityContext csc, ISecureOutputStream sos, IMessageProtection mp);

        /// <summary>
        /// The same tteTTLConvert flag is taken by initMgramFromStream,
        /// initMgramFromStreamNonSecure and IBrokerHandle.serialize.
        /// </summary>
        void writeMgramToStreamNonSecure(System.IO.Stream os, bool tteTTLConvert);

        void writeMgramToStreamNonSecure(System.IO.Stream os, int channel, bool tteTTLConvert);

        void writeMgramToStream(System.IO.Stream os);

        /// <summary> writes an mgram of the current version to stream</summary>
        void writeMgramToStream(System.IO.Stream os, bool tteTTLConvert);

        void writeMgramToStream(System.IO.Stream os, SecurityContext csc, ISecureOutputStream sos, IMessageProtection mp, bool tteTTLConvert);

        void initMgramFromStream(System.IO.Stream inputStream);

        void initMgramFromStream(System.IO.Stream inputStream, ISecureInputStream sis, IMessageProtection mp, SecurityContext csc, bool tteTTLConvert, StreamUtilCounter sc);

        /// <summary>
        /// The version is sbyte here but byte in IMgramConverter.createMgram and getVersion, so
        /// convert explicitly.
        /// </summary>
        void initMgramFromStreamNonSecure(sbyte version, System.IO.Stream inputStream, bool tteTTLConvert, StreamUtilCounter sc);

        /// <summary> Writes the static portion of the mgram to the Stream(used for both secure and
        /// non-secure)
        /// 
        /// </summary>
        void writeStaticHeaderToStream(System.IO.Stream os, bool tteTTLConvert);

        /// <summary>
        /// Unlike the static header, the dynamic header writer takes the security context and
        /// message protection.
        /// </summary>
        void writeDynamicHeaderToStream(System.IO.Stream os, SecurityContext csc, IMessageProtection mp);

        void writePayloadToStream(System.IO.Stream os, ISecureOutputStream sos);
    }
}
