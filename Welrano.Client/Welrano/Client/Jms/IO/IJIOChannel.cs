/*
 * Declares the contract of a client I/O channel, the callback interfaces it accepts, and a set of
 * fixed buffer and queue sizing constants. An implementation reports its identifiers, writes
 * mgrams and requests, manages subject subscriptions, and hands received mgrams out through a
 * receive queue. Callers plug behaviour in through setters: subject dispatchers, enqueue listeners
 * and handlers, and state-change, application, transaction and storage-ack resolvers. A separate
 * internal interface groups the reconnect, resend and tracking-number operations a channel exposes
 * for recovery.
 */
using System;
using System.Collections;

using Welrano.Client.IO;
using Welrano.Client.Lwc;
using Welrano.Client.Util;
using Welrano.Client.Mgram;
using Welrano.Client.Mgram.V26;
using Welrano.Client.Security.Misc;

namespace Welrano.Client.Jms.IO
{
  public sealed class JIOChannelConfigParms
  {
    public const int OUTPUT_BUFFER_SIZE = 250000;

    public const int MIN_BUFFER_SIZE_PER_USER_PRIORITY = 5000;

    public const int PRIORITY_OUTPUT_BUFFER_SIZE = 50000;

    public const int INPUT_QUEUE_SIZE  = 1000000;

    public const int PRIORITY_INPUT_QUEUE_SIZE   = 100000;

    /// <summary>
    /// Same value as the gap between stop and start sizes in JIOPrioQueueLimiter, which writes that
    /// gap as a literal 1000.
    /// </summary>
    public const int FLOW_CONTROL_RESTART_THRESHOLD  = 1000;
  }
    
  public interface IJIOChannel
  {
    int getChannelId();
      
    string getUid();
      
    long getClientId();
      
    string getAppId();
      
    string getAdminPrefix();
      
    bool isFaultTolerant();
      
    void setFlowControlDisabled(bool flowControlDisabled);
      
    void setAckMode(int ackMode);
    
    void registerSubjectDispatcher(string subject, IJIOChannelSubjectDispatcher subjectDispatcher);
    
    /// <summary>
    /// Three enqueue hooks: the pre-enqueue listener answers with a bool from checkAndEnqueue,
    /// while the enqueue listener and post-enqueue handler return nothing.
    /// </summary>
    void setMgramPreEnqueueListener(IJIOChannelMgramPreEnqueueListener listener);
    
    void setMgramEnqueueListener(IJIOChannelMgramEnqueueListener listener);
	
    void setPostEnqueueHandler(IJIOChannelPostEnqueueHandler handler);
  
    void setStateChangeListener(IJIOChannelStateChangeHandler stateChangeListener);

    void setApplicationResolver(IJIOChannelApplicationResolver applicationResolver);

    void setTxnResolver(IJIOChannelTxnResolver txnResolver);

    /// <summary>
    /// setStorageAckResolver.
    /// </summary>
    void setStorageAckResolver(IJIOChannelStorageAckHandler handler);

    void setDeliveryStarted(bool started);
    
    void deliveryStart();

    long generateTrackingNumber();

    void write(JIOChannelRequest request, IMgram mgram, bool securityCheck);

    /// <summary>
    /// write Ignore Network Failure.
    /// </summary>
    void writeIgnoreNetworkFailure(IMgram mgram, bool securityCheck);
    
    /// <summary>
    /// writeNoSubjectCheck and sendRequestNoSubject are the variants of write and sendRequest
    /// without the subject check.
    /// </summary>
    void writeNoSubjectCheck(JIOChannelRequest request, IMgram mgram);
    
    JIOChannelRequest createRequest(IMgram mgram, bool ackExpected, bool replyExpected);
    
    void checkAndSetupSecurity(IMgram mgram);

    void addRequest(JIOChannelRequest request, long replyTracking);
    
    /// <summary>
    /// Returns a JIOChannelReply for the request, whereas sendRequestNoWait returns nothing.
    /// </summary>
    JIOChannelReply sendRequest(JIOChannelRequest request);
    
    JIOChannelReply sendRequestNoSubject(JIOChannelRequest request);
    
    void sendRequestNoWait(JIOChannelRequest request);
    
    /// <summary>
    /// The arguments cover several JIOSubscriptionInfo fields, and getSubscriptionsInfo returns
    /// such records as an array for a subject.
    /// </summary>
    void createSubscription(string subject, bool persistent, string selectorString, bool enforceDurableMessageOrder, bool selectorAtBroker, int flowToDisk, long expirationTime);

    JIOSubscriptionInfo[] getSubscriptionsInfo(string subject);

    void destroySubscription(string subject);

    bool checkIfEnqueued();
    
    IMgram dequeueMgram();
    
    IMgram nextMgram(int timeout);
      
    JIOChannelRecvQueue getReceiveQueue();
    
    int getReceiveQueueSize();
    
    void deliveryStop();
  }
}

namespace Welrano.Client.Jms.IO
{
  /// <summary>
  /// This Interface provides an ability for Mgram Enqueing that can be 
  /// managed by a higher level of proocessing, i.e. the queue tried to
  /// regulate output and buffer sizes and uses callbacks when enqueue occurs.
  /// </summary>
  public interface IJIOChannelMgramPreEnqueueListener
  {
    /// <summary>
    /// Receives the concrete JIOChannel rather than IJIOChannel, as do onEnqueue and dispatchMgram.
    /// </summary>
    bool checkAndEnqueue(IMgram mgram, JIOChannel channel);
  }

  public interface IJIOChannelMgramEnqueueListener
  {
    void onEnqueue(IMgram mgram, JIOChannel channel);
  }

  /// <summary>
  /// This Interface provides a way to poll the InputQueue for availability
  /// of the next message for processing.
  /// </summary>
  public interface IJIOChannelPostEnqueueHandler
  {
    void postEnqueue(IMgram mgram);
  }

  public interface IJIOChannelApplicationResolver
  {
    void applicationResolution();
  }

  public interface IJIOChannelTxnResolver
  {
    void resolveTxn();
  }
  
  public interface IJIOChannelStateChangeHandler
  {
    void channelStateChanged(int state, Exception e);
  }
  
  /// <summary>
  /// Internal to the assembly, unlike the other interfaces in this file.
  /// </summary>
  internal interface IJIOChannelRecovery
  {
    bool notifyRecoveryStart();
    
    void updateOnReconnect(IIOBrokerConnection brokerConnection, ILwcChannel lwcChannel);   
    
    ConnectionSyncData getSyncData();    
    
    void connectInternally(ConnectionSyncData csd);
    
    bool hasGuaranteedMessagesPending();
    
    ArrayList getPendingXOnceRequestsList();
    
    JIOMgramWrapper receivedStorageAck(long trackingNum);
    
    ArrayList getPubSubDoNotResendList();
    
    ArrayList getPTPDoNotResendList();
    
    void receivedPSDoNotResendTrackingNumber(long tracking);
     
    void receivedPTPDoNotResendTrackingNumber(long tracking);
    
    void receivedUnconfirmedGuarAckTrackingNumber(long tracking);
    
    void receivedPendingReplyTrackingNumber(long tracking);
    
    void processIDRLists();
    
    void resolveTxn();    
    
    void notifyApplicationResolution();    
    
    void resendRequests();
    
    void resendSubscriptions();
    
    void notifyRecoveryAbort();
    
    void notifyRecoveryEnd(bool connected);
  }
    
  public interface IJIOChannelStorageAckHandler
  {
    void handleStorageAck(long receiptTracking, long storageAckTracking, int tid);
  }

  public interface IJIOChannelSubjectDispatcher
  {
    void dispatchMgram(string subject, IMgram mgram, JIOChannel channel);
  }
}
