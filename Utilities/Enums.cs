using System;

namespace mirador.garnovex.utilities
{
    /// <summary>
    /// JMS Acknowledge mode values.
    /// </summary>
    public enum JMSAckMode
    {
        /// <summary>
        /// AUTO_ACKNOWLEDGE is 1, the same bare value SharedSubscriptions passes to createSession.
        /// </summary>
        AUTO_ACKNOWLEDGE = 1,
        CLIENT_ACKNOWLEDGE = 2,
        DUPS_OK_ACKNOWLEDGE = 3,
        /// <summary>
        /// SESSION_TRANSACTED is 0, so it is also the value of a JMSAckMode that was never
        /// assigned.
        /// </summary>
        SESSION_TRANSACTED = 0,
        SINGLE_MESSAGE_ACKNOWLEDGE = 1004
    }

    /// <summary>
    /// JMS Destination type.
    /// </summary>
    public enum JMSDestType
    {
        /// <summary>
        /// QUEUE is 0, so it is the value of a JMSDestType that was never assigned.
        /// </summary>
        QUEUE = 0,
        TOPIC = 1
    }

    /// <summary>
    /// Enumerator for the two roles a JMS client can play: PRODUCER/CONSUMER.
    /// </summary>
    public enum JMSCommType
    {
        /// <summary>
        /// These members are declared without values, so PRODUCER is 0 and CONUSMER is 1.
        /// </summary>
        PRODUCER,
        CONUSMER
    }

    /// <summary>
    /// An enumeration of bit values representing the set of JMS header properties.
    /// </summary>
    [Flags()]
    public enum JMSHeaderProps
    {
        /// <summary>
        /// JMSDestination Header
        /// </summary>
        JMSDestination = 0x0,
        /// <summary>
        /// JMSDeliveryMode Header
        /// </summary>
        JMSDeliveryMode = 0x01,
        /// <summary>
        /// JMSMessageID Header
        /// </summary>
        JMSMessageID = 0x02,
        /// <summary>
        /// JMSTimestamp Header
        /// </summary>
        JMSTimestamp = 0x04,
        /// <summary>
        /// JMSCorrelationID Header
        /// </summary>
        JMSCorrelationID = 0x08,
        /// <summary>
        /// JMSReplyTo Header
        /// </summary>
        JMSReplyTo = 0x10,
        /// <summary>
        /// JMSRedelivered Header
        /// </summary>
        JMSRedelivered = 0x20,
        /// <summary>
        /// JMSType Header
        /// </summary>
        JMSType = 0x40,
        /// <summary>
        /// JMSExpiration Header
        /// </summary>
        JMSExpiration = 0x80,
        /// <summary>
        /// JMSPriority Header
        /// </summary>
        JMSPriority = 0x100
    }

    [Flags()]
    public enum JMSMessageType
    {
        /// <summary>
        /// Message type of Text Message.
        /// </summary>
        TEXT = 0x0,
        /// <summary>
        /// Message type of Map Message.
        /// </summary>
        MAP = 0x01,
        /// <summary>
        /// Message type of Object Message.
        /// </summary>
        OBJECT = 0x02,
        /// <summary>
        /// Message type of Bytes Message.
        /// </summary>
        BYTES = 0x03,
        /// <summary>
        /// Message type of Stream Message.
        /// </summary>
        STREAM = 0x04,
        /// <summary>
        /// Message type is XML.
        /// </summary>
        XML = 0x05,
        /// <summary>
        /// Message type is MIME.
        /// </summary>
        MULTIPART = 0x06
    }

    /// <summary>
    /// Flow to disk setting for the <code>Sonic.Jms.Ext.ConnectionFactory</code>.
    /// </summary>
    public enum FlowToDisk
    {
        /// <summary>
        /// The setting that results in using the broker settings
        /// </summary>
        USE_BROKER_SETTING = 0,
        /// <summary>
        /// The setting that results in flow to disk being on for this client.
        /// </summary>
        FLOW_TO_DISK_ON = 1,
        /// <summary>
        /// The setting that results in flow to disk not being used.
        /// </summary>
        FLOW_TO_DISK_OFF = 2,
        /// <summary>
        /// The setting that results in this client using the default flow to disk setting. 
        /// In the current release, the default flow to disk seting is USE_BROKER_SETTING.
        /// </summary>
        DEFAULT_FLOW_TO_DISK = 0
    }

    /// <summary>
    /// An enumeration of connection state.
    /// </summary>
    public enum JmsConnectionStates
    {
        /// <summary>
        /// The connection is active.
        /// </summary>
        ACTIVE = 0,
        /// <summary>
        /// The connection is not active. And the framework is trying to reconnect.
        /// </summary>
        RECONNECTING = 1,
        /// <summary>
        /// The connection is in fail state. 
        /// This can occur when fault tolerance is disabled.
        /// </summary>
        FAILED = 2,
        /// <summary>
        /// The connection has been closed.
        /// </summary>
        CLOSED = 3,
        // the names MessageGeneratorForm compares with, for the same states
        Connecting = RECONNECTING,
        /// <summary>
        /// These aliases share values with RECONNECTING, FAILED and CLOSED. A comparison gives the
        /// same result under either name, and ToString() on such a value may return either name.
        /// </summary>
        DisConnecting = FAILED,
        Disconnected = CLOSED
    }
}
