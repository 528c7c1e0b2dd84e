/*
 * Defines integer-backed enums for JMS header fields, acknowledgement modes, producer or consumer
 * role, queue or topic destination, flow-to-disk choice and message body type.
 */
using System;

namespace mirador.garnovex.sqlserver.procedures
{
	class Constants
	{
	}

	[Flags]
	public enum JMSHeaderProps : int
	{
		/// <summary>
		/// Being zero, JMSDestination holds no bit of its own, so HasFlag on it returns true for
		/// any value.
		/// </summary>
		JMSDestination = 0,
		JMSDeliveryMode = 1,
		JMSMessageID = 2,
		JMSTimestamp = 4,
		JMSCorreleationID = 8,
		JMSReplyTo = 16,
		JMSRedelivered = 32,
		JMSType = 64,
		JMSExpiration = 128,
		JMSPriority = 256
	}

	public enum JMSAckMode : int
	{
		AUTO_ACKNOWLEDGE = 1,
		CLIENT_ACKNOWLEDGE = 2,
		DUPS_OK_ACKNOWLEDGE = 3,
		SESSION_TRANSACTED = 0,
		SINGLE_MESSAGE_ACKNOWLEDGE = 1004
	};

	public enum JMSCommType : int
	{
		PRODUCER = 0,
		CONUSMER = 1
	}

	public enum JMSDestType : int
	{
		QUEUE = 0,
		TOPIC = 1
	}

	public enum FlowToDisk : int
	{
		USE_BROKER_SETTING = 0,
		FLOW_TO_DISK_ON = 1,
		FLOW_TO_DISK_OFF = 2
	}

	[Flags]
	public enum JMSMessageType : int
	{
		/// <summary>
		/// These values run in sequence rather than as bits, so combining them collides: MAP |
		/// OBJECT gives 3, the same as BYTES.
		/// </summary>
		TEXT = 0,
		MAP = 1,
		OBJECT = 2,
		BYTES = 3,
		STREAM = 4,
		XML = 5,
		MULTIPART = 6
	};
}
