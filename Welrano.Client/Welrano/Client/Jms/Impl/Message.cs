namespace Welrano.Client.Jms.Impl
{
	using System;
	using Welrano.Client;
	using Welrano.Client.Mgram;
	using Welrano.Client.Security;
	using Welrano.Client.Util;

	/// <summary>
	/// The central JMS concept, a JMS message is used to send information
	/// between clients.  In addition to message headers and properties, the
	/// message body can be in the form of text, map, bytes, object, or stream.
	/// </summary>
	public class Message : Welrano.Jms.Ext.Message, Welrano.Jms.Message
	{
		/// <summary>
		/// '0' is reserved for future expansion, to tag a native message
		/// '1' is for a regular Message
		/// '2' is the BytesMessage type
		/// '3' is the MapMessage type
		/// '4' is the ObjectMessage type
		/// '5' is the StreamMessage type
		/// '6' is the TextMessage type
		/// '7' is the Xml Message type
		/// </summary>
		public const short NATIVE_MESSAGE_TYPE = 0, BASE_MESSAGE_TYPE = 1, BYTES_MESSAGE_TYPE = 2,
						   MAP_MESSAGE_TYPE = 3, OBJECT_MESSAGE_TYPE = 4, STREAM_MESSAGE_TYPE = 5,
						   TEXT_MESSAGE_TYPE = 6, XML_MESSAGE_TYPE = 7;

		public static readonly short TYPE_UNDEFINED = 0;

		public static readonly short TYPE_QUEUE = 1;

		public static readonly short TYPE_TOPIC = 2;


		/// <summary>
		/// Sentinel meaning the timestamp was never set. convertToMgram skips copying the timestamp
		/// when it holds this value, so a real timestamp of -333 would be lost.
		/// </summary>
		private static long UNSET_TIMESTAMP = -333;

		private static readonly string XMESSAGE_FACTORY_CLASS = "Welrano.Client.Jms.Impl.Ext.ExtMessageFactory";

		private static string SEP = ":";

		private int m_jmsDeliveryMode;
		private bool m_jmsRedelivered;
		private string m_jmsMessageID = null;
		private long m_jmsTimestamp = UNSET_TIMESTAMP;
		private byte[] m_jmsCorrelationIDAsBytes;
		private string m_jmsCorrelationID = null;
		private Welrano.Jms.Destination m_jmsReplyTo = null;
		private Welrano.Jms.Destination m_jmsDestination = null;
		private string m_jmsType = null;
		private long m_jmsExpiration;
		private int m_jmsPriority;
		private System.Collections.Hashtable propertiesTable = null;

		protected bool m_bodyReadOnly = false;

		protected bool m_propertiesReadOnly = false;

		/// <summary>
		/// When true, the header getters re-read their value from the mgram on every call and
		/// overwrite whatever a setter stored in the field.
		/// </summary>
		protected bool m_msgConstructedFromMgram = false;

		internal IMgram m_mgram = null;

		private short m_replyToType = Message.TYPE_UNDEFINED;
		private short m_bodyType = Message.BASE_MESSAGE_TYPE;
		private MessageConsumer m_consumer = null;

		protected bool m_bodySizeNotSet = true;

		protected int m_bodySize = -1;

		private JmsHeaders m_jmsHeaders = null;

		public Message()
		{
			propertiesTable = new System.Collections.Hashtable(4);
			m_jmsHeaders = new JmsHeaders();
		}

		public Message(short bodyType)
		{
			m_bodyType = bodyType;
			propertiesTable = new System.Collections.Hashtable(4);
			m_jmsHeaders = new JmsHeaders();
		}

		public Message(short bodyType, IMgram m)
		{
			// A null mgram throws NullReferenceException. Properties are taken from the mgram's
			// sideband data, which is created first if it is missing.
			if (m == null)
				throw new System.NullReferenceException("Mgram is NULL");

			m_bodyType = bodyType;
			m_mgram = m;
			// At some point we should get rid of need for this method call.
			m_mgram.createSidebandDataIfNeeded();
			propertiesTable = m_mgram.getSidebandData().getProperties();
			m_msgConstructedFromMgram = true;
			m_jmsHeaders = new JmsHeaders();
		}

		public Message(IMgram m)
		{
			if (m == null)
				throw new System.NullReferenceException("Mgram is NULL");

			m_mgram = m;
			m_msgConstructedFromMgram = true;

			m_mgram.createSidebandDataIfNeeded();
			propertiesTable = m_mgram.getSidebandData().getProperties();
			m_jmsHeaders = new JmsHeaders();
		}

		/// <summary>
		/// Returns the underlying mgram of this message.  The mgram is still being
		/// used by the message, so the client should not go around and modify
		/// it.
		/// </summary>
		/// <returns> the embedded mgram </returns>
		internal IMgram getMgram()
		{
			return m_mgram;
		}

		/// <summary>
		/// This function takes a mgram and returns a subclass of Message.  If the
		/// bodyType is BASE_MESSAGE_TYPE and the mgram contains a an extended
		/// bodyType then the subclass will be an extended message.
		/// </summary>
		/// <param name="mgram"> </param>
		/// <returns> </returns>
		public static Message createMessage(IMgram mgram)
		{
			if (mgram == null)
				throw new System.NullReferenceException("Mgram is NULL");

			mgram.createSidebandDataIfNeeded();
			// Body type values are persisted in the mgram. A base type whose extended-type
			// property is non-empty is built by the extension factory, and an unrecognised
			// extended type makes this return null. Any value outside 1..7 throws
			// MessageFormatException.
			short bodyType = mgram.getSidebandData().getBodyType();
			switch (bodyType)
			{
				case Message.BASE_MESSAGE_TYPE:
					System.Collections.Hashtable properties = mgram.getSidebandData().getProperties();
					string extendedType = (string) properties["JMS_SonicMQ_ExtendedType"];
					if (extendedType != null && !extendedType.Equals(""))
						return (Message)createExtMessage(extendedType, mgram);
					else
						return new Message(Message.BASE_MESSAGE_TYPE, mgram);

				case Message.BYTES_MESSAGE_TYPE:
					return new BytesMessage(mgram);

				case Message.MAP_MESSAGE_TYPE:
					return new MapMessage(mgram);

				case Message.OBJECT_MESSAGE_TYPE:
					return new ObjectMessage(mgram);

				case Message.STREAM_MESSAGE_TYPE:
					return new StreamMessage(mgram);

				case Message.TEXT_MESSAGE_TYPE:
					return new TextMessage(mgram);

				case Message.XML_MESSAGE_TYPE:
					return (Message)createExtMessage("XMLMessageType", mgram);

				default:
					throw new Welrano.Jms.MessageFormatException("MSG_INVALID_BODY_TYPE");
			}
		}

		internal static Message createExtMessage(string extType, IMgram mgram)
		{
			if (extType == null)
				return null;

			// Only the multipart and XML extended types are recognised; any other value gives null
			// rather than an error.
			if (!extType.Equals("x-sonicmq-multipart") && !extType.Equals("XMLMessageType"))
				return null;

			IXMessageFactory factory = null;
			try
			{
				// The factory is found by name at run time. If Type.GetType returns null,
				// Activator.CreateInstance throws, and that is rethrown as a JMS exception.
				Type typClass = System.Type.GetType(XMESSAGE_FACTORY_CLASS);
				factory = (IXMessageFactory)System.Activator.CreateInstance(typClass);
			}
			catch (Exception t)
			{
				throw JMSExceptionUtil.createJMSException("LOAD_CLASS_FAILED : " + XMESSAGE_FACTORY_CLASS, t);
			}

			if (factory == null)
				return null;

			if (extType.Equals("x-sonicmq-multipart"))
				return (Message)factory.createMultipartMessage(mgram);
			else if (extType.Equals("XMLMessageType"))
				return (Message)factory.createXMLMessage(mgram);

			return null;
		}

		/// <summary>
		/// Currently trivial for any mgram-constructed Message.  For outgoing 
		/// messages, should be more robust, to clear the body and headers.
		/// It's here to keep the JMS API consistent and future compatible.
		/// </summary>
		/// <returns> </returns>
		public System.Object Clone()
		{
			// Returns the same instance, so changes made through the clone also change the
			// original.
			return this;
		}

		// ****** JMS Standard Message Header Methods ******

		/// <summary>
		/// Get the message ID
		/// </summary>
		public string getJMSMessageID()
		{
			// The ID is built once from the sideband broker ID, connection ID and timestamp, then
			// cached. A non-null ID set earlier through setJMSMessageID is kept instead.
			if (m_msgConstructedFromMgram && m_jmsMessageID == null)
			{
				m_jmsMessageID = buildMessageId(m_mgram.getSidebandData().getBrokerID(), m_mgram.getSidebandData().getConnectionAndLocalID(), m_mgram.getSidebandData().getTimestamp());
			}
			return m_jmsMessageID;
		}

		/// <summary>
		/// build message ID string URI
		/// </summary>
		internal string buildMessageId(long brokerID, long connId, long timestamp)
		{
			// Result has the form "ID:" + hex(brokerID) + ":" + hex(connId) + ":" +
			// hex(timestamp).
			string scheme = "ID:";
			System.Text.StringBuilder idStr = new System.Text.StringBuilder(256);
			if (scheme != null && scheme.Length > 0)
				idStr.Append(scheme);

			Hex.longToHexString(brokerID, idStr, false);
			idStr.Append(SEP);

			Hex.longToHexString(connId, idStr, false);
			idStr.Append(SEP);

			Hex.longToHexString(timestamp, idStr, true);
			return idStr.ToString();
		}

		/// <summary>
		/// Set the message ID
		/// </summary>
		public void setJMSMessageID(string messageID)
		{
			m_jmsMessageID = messageID;
		}


		/// <summary>
		/// Get the timestamp associated with this message
		/// </summary>
		public long getJMSTimestamp()
		{
			if (m_msgConstructedFromMgram)
			{
				m_jmsTimestamp = m_mgram.getSidebandData().getTimestamp();
			}
			else
				m_jmsTimestamp = m_jmsHeaders.getJMSTimestamp();
			return m_jmsTimestamp;
		}

		/// <summary>
		/// Set the timestamp associated with this message, called by producer
		/// </summary>
		public void setJMSTimestamp(long timestamp)
		{
			m_jmsTimestamp = timestamp;

			// A public set is recorded as set externally, not internally.
			setJMSTimestamp(timestamp, false, true);
		}

		/// <summary>
		/// Set the timestamp associated with this message
		/// </summary>
		internal void setJMSTimestamp(long timestamp, bool set_internally, bool set_externally)
		{
			m_jmsTimestamp = timestamp;
			m_jmsHeaders.setJMSTimestamp(timestamp, set_internally, set_externally);
		}

		/// <summary>
		/// Set the messageID associated with this message
		/// </summary>
		internal void setJMSMessageID(string messageID, bool set_internally, bool set_externally)
		{
			m_jmsHeaders.setJMSMessageID(messageID, set_internally, set_externally);
		}

		/// <summary>
		/// Get the correlation ID as an array of bytes for the message
		/// </summary>
		public byte[] getJMSCorrelationIDAsBytes()
		{
			string id = null;
			if (m_msgConstructedFromMgram)
			{
				id = m_mgram.getSidebandData().getCorrelationID();
				// Encoding.Default depends on the platform, so only characters that encoding can
				// represent survive the round trip between bytes and string.
				m_jmsCorrelationIDAsBytes = id == null ? null : System.Text.Encoding.Default.GetBytes(id);
			}
			// For messages not built from an mgram, only setJMSCorrelationIDAsBytes fills this
			// field; setJMSCorrelationID leaves it as it is.
			return m_jmsCorrelationIDAsBytes;
		}

		/// <summary>
		/// Set the correlation ID as an array of bytes for the message
		/// </summary>
		public void setJMSCorrelationIDAsBytes(byte[] correlationIDBytes)
		{
			m_jmsCorrelationIDAsBytes = correlationIDBytes;
			m_jmsCorrelationID = correlationIDBytes == null ? null : System.Text.Encoding.Default.GetString(correlationIDBytes);
		}

		/// <summary>
		/// Get the correlation ID for the message
		/// </summary>
		public string getJMSCorrelationID()
		{
			if (m_msgConstructedFromMgram)
			{
				m_jmsCorrelationID = m_mgram.getSidebandDataReadOnly().getCorrelationID();
			}
			return m_jmsCorrelationID;
		}

		/// <summary>
		/// Set the correlation ID for the message
		/// </summary>
		public void setJMSCorrelationID(string correlationID)
		{
			m_jmsCorrelationID = correlationID;
		}

		/// <summary>
		/// Get the Destination object for the message
		/// </summary>
		public Welrano.Jms.Destination getJMSReplyTo()
		{
			string replyToStr = null;

			if (m_msgConstructedFromMgram)
			{
				replyToStr = m_mgram.getSidebandDataReadOnly().getReplyTo();
				getDestinationType(replyToStr);

				m_jmsReplyTo = getReplyTo(false, false);
			}
			return m_jmsReplyTo;
		}

		/// <summary>
		/// no refresh inside replyto value
		/// should always ensure there's enough route info in replyto, otherwise may get NPE
		/// </summary>
		private Welrano.Jms.Destination getReplyTo(bool internalFlag, bool saveToEnv)
		{
			// A cached or explicitly set reply-to is returned as is, so the routing below is
			// computed at most once per message.
			if (m_jmsReplyTo != null)
				return m_jmsReplyTo;

			string replyToStr = m_mgram.getSidebandDataReadOnly().getReplyTo();
			int destType = getDestinationType(replyToStr);
			string replyTo = "";
			if (destType == Message.TYPE_UNDEFINED)
				return null;
			if (destType == Message.TYPE_QUEUE) //delete $Q
			{
				// Removes "$Q" plus the one separator character after it, e.g. "$Q.orders" becomes
				// "orders". The queue branch below writes the "$Q." back when saving to the mgram.
				replyToStr = replyToStr.Substring("$Q".Length + 1);
			}
			System.Collections.ArrayList allRouting = m_mgram.getRoutingHandle().getAllRouting();
			replyTo = getJMSReplyToInternal(replyToStr, adjustAllRouting(allRouting));
			// With internalFlag set, the first routing entry is prepended when replyTo already
			// names a routing node and its leading segment, the text before the first "::",
			// differs from that entry.
			if (internalFlag && allRouting != null && allRouting.Count > 0)
			{
				string jmsInternalReplyRouting = (string) allRouting[0];
				if (jmsInternalReplyRouting.Length > 0 && DestUtil.hasRoutingNode(replyTo))
				{
					string jmsReplyRouting = replyTo.Substring(0, (replyTo.IndexOf("::") - (0)));
					if (!jmsInternalReplyRouting.Equals(jmsReplyRouting))
						replyTo = jmsInternalReplyRouting + "::" + replyTo;
				}
			}

			// avoid NPE in JMSRouting, which expects replyTo with enough route info according to JMSRouting
			if (destType == Message.TYPE_QUEUE)
			{
				// Only with saveToEnv is the rebuilt name written back into the sideband data, and
				// only if routing changed it. The "$Q." prefix keeps getDestinationType
				// classifying it as a queue.
				if (saveToEnv && (!replyTo.Equals(replyToStr)))
					m_mgram.getSidebandDataReadOnly().setReplyTo("$Q."+replyTo);
				Queue queue = new Queue(replyTo, true);
				return queue;
			}
			else
			{
				if (saveToEnv && (!replyTo.Equals(replyToStr)))
					m_mgram.getSidebandDataReadOnly().setReplyTo(replyTo);
				return new Topic(replyTo, true);
			}
		}

		/// <summary>
		/// remove empty routing and rebase on session.getRoutingNodeName()
		/// also need recreate allRouting bug in XWME engine
		/// </summary>
		private System.Collections.ArrayList adjustAllRouting(System.Collections.ArrayList allRouting)
		{
			// Drops leading entries until this connection's routing node name is first, e.g.
			// ["X","Me","Y"] becomes ["Me","Y"]. Lists of zero or one entry, or where the name is
			// absent or already first, are returned untouched. The list passed in is modified in
			// place.
			if (allRouting == null || allRouting.Count <= 1)
				return allRouting;

			string myRoutingName = null;
			if (m_consumer != null)
				myRoutingName = ((Session)m_consumer.getSession()).m_jconnection.getRoutingNodeName();
			if (myRoutingName != null && allRouting.Contains(myRoutingName) && allRouting.IndexOf(myRoutingName) > 0)
			{
				while (!allRouting[0].Equals(myRoutingName))
					allRouting.RemoveAt(0);
			}
			return allRouting;
		}

		/// <summary>
		/// build replyto with routing info for jms invoking, called in Message also Session for InternalQ/TempQ
		/// </summary>
		public static string getJMSReplyToInternal(string replyTo, System.Collections.ArrayList allRouting)
		{
			// Joins routing entries 1..n-1 in front of replyTo, each followed by "::"; entry 0 is
			// always skipped, so fewer than two entries leaves replyTo unchanged. Example:
			// allRouting ["A","B","C"] and replyTo "orders" give "B::C::orders".
			if (allRouting == null || allRouting.Count < 2) //must have more than one(meself), otherwise Session will adjustReplyTo()
				return replyTo;
			string lastRoutingNode = null;
			if (replyTo.IndexOf("::") != -1)
			{
				lastRoutingNode = DestUtil.getRoutingName(replyTo);
				if (lastRoutingNode.IndexOf("::") != -1)
					lastRoutingNode = lastRoutingNode.Substring(0, (lastRoutingNode.IndexOf("::") - (0)));
			}
			// When the routing name taken from replyTo equals the last routing entry, that entry
			// is dropped so it is not prefixed twice, and the two-entry rule is checked again.
			// This modifies the caller's list in place.
			if (lastRoutingNode != null && lastRoutingNode.Equals((string) allRouting[allRouting.Count - 1])) //skip the last one(==toNode)which is the responsibility of next queue(bug in XWME engine)
			{
				allRouting.RemoveAt(allRouting.Count - 1);
				if (allRouting.Count < 2) //must have more than one(meself), otherwise Session will adjustReplyTo()
					return replyTo;
			}
			string route = "";
			for (int i = 1; i < allRouting.Count; i++)
				route = route + ((string) allRouting[i])+"::";
			replyTo = route + replyTo;

			return replyTo;
		}

		/// <summary>
		/// Set the Destination object for the message
		/// </summary>
		public void setJMSReplyTo(Welrano.Jms.Destination replyTo)
		{
			m_jmsReplyTo = replyTo;
		}

		/// <summary>
		/// Get the Destination object for the message
		/// </summary>
		public Welrano.Jms.Destination getJMSDestination()
		{
			string subject = null;
			string routing = null;

			if (m_msgConstructedFromMgram)
			{
				routing = m_mgram.getRoutingHandle().getRouting();
				subject = m_mgram.getSubject();
				short type = getDestinationType(subject);

				// An empty or null subject leaves the previous destination in place.
				if (type == Message.TYPE_QUEUE)
				{
					m_jmsDestination = new Queue(createDestinationString(type, routing, subject), true);
				}
				else if (type == Message.TYPE_TOPIC)
				{
					m_jmsDestination = new Topic(createDestinationString(type, routing, subject), true);
				}
			}
			return m_jmsDestination;
		}

		private static string createDestinationString(short type, string routing, string subject)
		{
			// Example: routing "R1" with subject "$Q.orders" gives "R1::orders", and with topic
			// "news" gives "R1::news". A null routing adds no prefix.
			routing = routing == null ? "" : routing + "::";
			if (type == Message.TYPE_QUEUE)
			{
				return routing + subject.Substring("$Q.".Length);
			}
			return routing + subject;
		}

		/// <summary>
		/// Set the Destination object for the message
		/// </summary>
		public void setJMSDestination(Welrano.Jms.Destination dest)
		{
			m_jmsDestination = dest;
		}


		/// <summary>
		/// Get the deliveery mode for the message
		/// </summary>
		public int getJMSDeliveryMode()
		{
			if (m_msgConstructedFromMgram)
			{
				m_jmsDeliveryMode = getJMSDeliveryMode(m_mgram.isJMSPersistent(), m_mgram.isDiscardable());
			}
			return m_jmsDeliveryMode;
		}

		public static int getJMSDeliveryMode(bool isPersistent, bool isDiscardable)
		{
			// Persistent takes precedence over discardable; neither flag gives non-persistent.
			if (isPersistent)
				return Welrano.Jms.DeliveryMode.PERSISTENT;
			if (isDiscardable)
				return Welrano.Jms.Ext.DeliveryMode.DISCARDABLE;
			return Welrano.Jms.DeliveryMode.NON_PERSISTENT;
		}

		/// <summary>
		/// Set the deliveery mode for the message
		/// </summary>
		public void setJMSDeliveryMode(int deliveryMode)
		{
			m_jmsDeliveryMode = deliveryMode;
		}

		/// <summary>
		/// Get the redelivered state for the message
		/// </summary>
		public bool getJMSRedelivered()
		{
			if (m_msgConstructedFromMgram)
			{
				m_jmsRedelivered = m_mgram.isSuccessor();
			}
			return m_jmsRedelivered;
		}

		/// <summary>
		/// Set the redelivered state for the message
		/// </summary>
		public void setJMSRedelivered(bool redelivered)
		{
			m_jmsRedelivered = redelivered;
		}

		/// <summary>
		/// Get the type associated with a message
		/// </summary>
		public string getJMSType()
		{
			if (m_msgConstructedFromMgram)
			{
				m_jmsType = m_mgram.getSidebandDataReadOnly().getType();
			}
			return m_jmsType;
		}

		/// <summary>
		/// Set the type associated with a message
		/// </summary>
		public void setJMSType(string type)
		{
			m_jmsType = type;
		}

		/// <summary>
		/// Get the expiration associated with a message
		/// </summary>
		public long getJMSExpiration()
		{
			if (m_msgConstructedFromMgram)
			{
				m_jmsExpiration = m_mgram.getTTE();
			}
			return m_jmsExpiration;
		}

		/// <summary>
		/// Set the expiration associated with a message
		/// </summary>
		public void setJMSExpiration(long expiration)
		{
			m_jmsExpiration = expiration;
		}

		/// <summary>
		/// Get the message priority level
		/// </summary>
		public int getJMSPriority()
		{
			if (m_msgConstructedFromMgram)
			{
				m_jmsPriority = m_mgram.getPriority();
			}
			return m_jmsPriority;
		}

		/// <summary>
		/// Set the message priority level
		/// </summary>
		public void setJMSPriority(int priority)
		{
			m_jmsPriority = priority;
		}

		/// <summary>
		/// Return an enumeration of all the property names
		/// </summary>
		/// <returns> enum of property names </returns>
		public System.Collections.IEnumerator getPropertyNames()
		{
			// Enumerates the live key collection; changing properties during enumeration makes the
			// enumerator throw.
			return ((System.Collections.IEnumerable)propertiesTable.Keys).GetEnumerator();
		}

		/// <summary>
		/// Check if a property value exists
		/// </summary>
		/// <param name="name"> Property name to check
		/// </param>
		/// <returns> true if property is set, false, if not set </returns>
		public bool propertyExists(string name)
		{
			return propertiesTable.ContainsKey(name);
		}

		/// <summary>
		/// Return a boolean property value
		/// </summary>
		/// <param name="name"> name of the boolean property
		/// </param>
		/// <returns> property value, otherwise NULL if it does not exist
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public bool getBooleanProperty(string name)
		{
			bool value = false;
			Object property = propertiesTable[name];
			try
			{
				// A missing name yields null from the Hashtable. Any conversion failure is
				// reported as MessageFormatException, the same as in the other typed getters.
				value = PropertyChecker.checkBooleanProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return value;
		}

		/// <summary>
		/// Return a byte property value
		/// </summary>
		/// <param name="name"> name of the byte property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public byte getByteProperty(string name)
		{
			byte _value = 0;
			Object property = propertiesTable[name];
			try
			{
				_value = PropertyChecker.checkByteProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return _value;
		}

		/// <summary>
		/// Return a short property value
		/// </summary>
		/// <param name="name"> name of the short property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public short getShortProperty(string name)
		{
			short value = (short)0;
			Object property = propertiesTable[name];
			try
			{
				value = PropertyChecker.checkShortProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return value;
		}

		/// <summary>
		/// Return a int property value
		/// </summary>
		/// <param name="name"> name of the int property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public int getIntProperty(string name)
		{
			int value = 0;
			Object property = propertiesTable[name];
			try
			{
				value = PropertyChecker.checkIntProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return value;
		}

		/// <summary>
		/// Return a long property value
		/// </summary>
		/// <param name="name"> name of the long property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public long getLongProperty(string name)
		{
			long value = (long)0;
			Object property = propertiesTable[name];
			try
			{
				value = PropertyChecker.checkLongProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return value;
		}

		/// <summary>
		/// Return a float property value
		/// </summary>
		/// <param name="name"> name of the float property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public float getFloatProperty(string name)
		{
			float value = 0;
			Object property = propertiesTable[name];
			try
			{
				value = PropertyChecker.checkFloatProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return value;
		}

		/// <summary>
		/// Return a double property value
		/// </summary>
		/// <param name="name"> name of the double property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public double getDoubleProperty(string name)
		{
			double value = 0;
			Object property = propertiesTable[name];
			try
			{
				value = PropertyChecker.checkDoubleProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return value;
		}

		/// <summary>
		/// Return a string property value
		/// </summary>
		/// <param name="name"> name of the string property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, MessageFormatException
		/// </exception>
		public string getStringProperty(string name)
		{
			string value = null;
			Object property = null;

			property = propertiesTable[name];

			try
			{
				value = PropertyChecker.checkStringProperty(property);
			}
			catch (EPropertyCheckFailed e)
			{
				throw new Welrano.Jms.MessageFormatException("MSG_TYPE_CONVERSION_INVALID");
			}
			return value;

		}

		/// <summary>
		/// Return a object property value
		/// </summary>
		/// <param name="name"> name of the object property
		/// </param>
		/// <returns> property value
		/// </returns>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException
		/// </exception>
		public object getObjectProperty(string name)
		{
			Object property = propertiesTable[name];
			return property;
		}


		/// <summary>
		/// Set a boolean property value
		/// </summary>
		/// <param name="name"> Boolean property name
		/// </param>
		/// <param name="value"> Boolean property value
		/// </param>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, IllegalArgumentException, MessageNotWriteableException
		/// </exception>
		public void setBooleanProperty(string name, bool propertyValue)
		{
			// The read-only check runs first, so a read-only message reports not-writeable even
			// for an invalid name.
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);

			propertiesTable[name] = propertyValue;
		}

		/// <summary>
		/// Set a byte property value
		/// </summary>
		/// <param name="name"> Byte property name
		/// </param>
		/// <param name="value"> Byte property value
		/// </param>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, IllegalArgumentException, MessageNotWriteableException
		/// </exception>
		public void setByteProperty(string name, byte propertyValue)
		{
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);

			propertiesTable[name] = propertyValue;
		}

		/// <summary>
		/// Set a short property value
		/// </summary>
		/// <param name="name"> Short property name
		/// </param>
		/// <param name="value"> Short property value
		/// </param>
		/// <exception cref="Sonic.Client.Jms.JMSException">  JMSException, IllegalArgumentException, MessageNotWriteableException
		/// </exception>
		public void setShortProperty(string name, short propertyValue)
		{
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);

			propertiesTable[name] = propertyValue;
		}

		public void setIntProperty(string name, int propertyValue)
		{
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);
			propertiesTable[name] = propertyValue;
		}

		public void setLongProperty(string name, long propertyValue)
		{
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);

			propertiesTable[name] = propertyValue;
		}

		public void setFloatProperty(string name, float propertyValue)
		{
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);

			propertiesTable[name] = propertyValue;
			float test = (float)propertiesTable[name];

		}

		public void setDoubleProperty(string name, double propertyValue)
		{
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);

			propertiesTable[name] = propertyValue;

		}

		public void setStringProperty(string name, string propertyValue)
		{
			if (propertyValue == null)
			{
				if (getStringProperty(name) != null)
					removeProperty(name);
				return;
			}
			checkReadOnlyFlagAndThrowException();

			assertClientSettableProperty(name);

			propertiesTable[name] = propertyValue;
		}

		public void setObjectProperty(string name, object propertyValue)
		{
			// Only the eight JMS property value types are accepted. The type test runs before the
			// read-only check, null removes the property, and any other type throws
			// MessageFormatException.
			if (propertyValue is bool || propertyValue is byte ||
			   propertyValue is short || propertyValue is int ||
			   propertyValue is long || propertyValue is float ||
			   propertyValue is double || propertyValue is string)
			{
				checkReadOnlyFlagAndThrowException();

				assertClientSettableProperty(name);
				propertiesTable[name] = propertyValue;
				return;
			}

			if (propertyValue == null)
			{
				removeProperty(name);
				return;
			}

			throw new Welrano.Jms.MessageFormatException("MSG_INVALID_OBJ_TYPE");
		}

		/// <summary>
		/// Acknowledge this and all previous messages delivered by the
		/// the session, but only if client acknowledge is set.
		/// </summary>
		public void acknowledge()
		{
			// Messages without a consumer, such as locally created ones, are not acknowledged;
			// this call does nothing for them.
			if (m_consumer != null)
			{
				// throw JMSObjectClosedException if session is closing
				if (m_consumer.getSession().isClosing())
				{
					throw m_consumer.getSession().getJMSObjectClosedException();
				}
				m_consumer.getSession().acknowledge(this);
			}
		}

		/// <summary>
		/// This method is used to clear out the body of a message. Writing to a
		/// cleared message will set the body as writable. Reading a cleared message
		/// will return an empty body (depend on the body type).
		/// </summary>
		public virtual void clearBody()
		{
			// view body as writable
			m_bodyReadOnly = false;
		}

		/// <summary>
		/// Clear out the message properties
		/// </summary>
		public void clearProperties()
		{
			// view properties as writable
			m_propertiesReadOnly = false;

			// clear the property table
			propertiesTable.Clear();
		}

		private void removeProperty(string name)
		{
			if (propertiesTable.Contains(name))
				propertiesTable.Remove(name);
		}

		private void assertClientSettableProperty(string name)
		{
			if (name == null || name.Length == 0)
			{
				throw new System.ArgumentException("Property names cannot be null or empty strings");
			}

			// Names starting with "JMSX" are reserved; only JMSXGroupID and JMSXGroupSeq may be
			// set by clients.
			if (name.StartsWith("JMSX")
				&& !isClientSettableJMSXProperty(name))
				throw JMSExceptionUtil.createJMSException("MSG_PROPERTY_NOT_CLIENT_SETTABLE", null);

		}

		private void checkReadOnlyFlagAndThrowException()
		{
			if (m_propertiesReadOnly)
			{
				throw new Welrano.Jms.MessageNotWriteableException("MSG_PROPS_READ_ONLY");
			}
		}

		private bool isClientSettableJMSXProperty(string name)
		{
			if (name == null)
				return false;
			return name.Equals("JMSXGroupID") || name.Equals("JMSXGroupSeq");
		}

		/// <summary>
		/// Get the properties.
		/// </summary>
		/// <returns> Hashtable of the properties.
		/// </returns>
		public System.Collections.Hashtable getProperties()
		{
			// Returns the live table rather than a copy.
			return propertiesTable;
		}

		public void acknowledgeAndForward(Welrano.Jms.Destination destination, int deliveryMode, int priority, long timeToLive)
		{
			// Converts DateTime ticks to Unix milliseconds by subtracting the ticks at 1970-01-01
			// and dividing by TicksPerMillisecond. Example: now 1,000,000 ms and timeToLive 5000
			// give expiration 1,005,000. A timeToLive of zero or less gives 0.
			long expiration = timeToLive > 0 ? (System.DateTime.UtcNow.Ticks - 621355968000000000) / System.TimeSpan.TicksPerMillisecond + timeToLive : 0; //in Java: System.currentTimeMillis()
			acknowledgeAndForwardInternal(destination, deliveryMode, priority, expiration);
		}

		public void acknowledgeAndForward(Welrano.Jms.Destination destination)
		{
			acknowledgeAndForwardInternal(destination, getJMSDeliveryMode(), getJMSPriority(), getJMSExpiration());
		}

		private void acknowledgeAndForwardInternal(Welrano.Jms.Destination dest, int deliveryMode, int priority, long expiration)
		{

			// The checks run in a fixed order, so a single call reports only the first failing
			// one: the consumer must be a queue receiver, it must be open, the session acknowledge
			// mode must be 1004, and the destination must be a non-null Queue. The message must
			// also not already be acknowledged.
			if (m_consumer == null || !(m_consumer is Welrano.Jms.QueueReceiver))
			{
				throw new Welrano.Jms.IllegalStateException(SonicSystem.prAccessor.getString("NON_Q_RECEIVER"));
			}

			if (m_consumer.isClosing())
			{
				throw new Welrano.Jms.IllegalStateException(SonicSystem.prAccessor.getString("Q_RECEIVER_CLOSED"));
			}

			if (m_consumer.getSession().getAcknowledgeMode() != 1004)
			{
				throw new Welrano.Jms.IllegalStateException(SonicSystem.prAccessor.getString("SINGLE_MSG_ACK_ONLY"));
			}

			if (dest == null)
			{
				throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("DEST_Q_NULL"));
			}

			if (!(dest is Welrano.Jms.Queue))
			{
				throw new Welrano.Jms.InvalidDestinationException(SonicSystem.prAccessor.getString("DEST_MUST_BE_Q"));
			}

			if (m_consumer.getSession().isAcknowledged(this))
			{
				throw new Welrano.Jms.IllegalStateException(SonicSystem.prAccessor.getString("MESSAGE_ALREADY_ACKNOWLEDGED"));
			}

			QueueSender.sendAckForward(m_consumer.getSession(), (Welrano.Jms.Queue)dest, ((QueueReceiver)m_consumer).getClientID(), m_mgram.getGuarenteedTrackingNum(), m_mgram.isJMSPersistent(), deliveryMode, priority, expiration);
		}

		internal void setPropertiesReadOnly(bool readOnly)
		{
			m_propertiesReadOnly = readOnly;
		}

		internal void setBodyReadOnly(bool readOnly)
		{
			m_bodyReadOnly = readOnly;
		}

		/// <summary>
		/// Used to send Xml and multipart msgs
		/// </summary>
		internal void setExtendedType(string type)
		{
			if (type == null)
			{
				if (propertiesTable["JMS_SonicMQ_ExtendedType"] != null)
				{
					propertiesTable.Remove("JMS_SonicMQ_ExtendedType");
				}
			}
			else
			{
				// Hashtable.Add throws if the key is already present, so pass null first to clear
				// it before setting a different type.
				propertiesTable.Add("JMS_SonicMQ_ExtendedType", type);
			}
		}
		/// <summary>
		/// Returns the extension type of this extended message. Returns null
		/// if this is not an extended message.
		/// </summary>
		internal string getExtendedType()
		{
			return (string)propertiesTable["JMS_SonicMQ_ExtendedType"];
		}

		/// <summary>
		/// !!!COMPATIBILITY WARNING: Message type values must not be changed.
		/// </summary>
		/// <param name="type">
		/// </param>
		internal void setBodyType(short type)
		{
			m_bodyType = type;
		}

		/// <summary>
		/// Maps a destination string to a type. a '$Q_' prepended means the destination is
		/// for a queue.
		/// </summary>
		public static short getDestinationType(string destination)
		{
			if (destination == null || destination.Length == 0)
				return TYPE_UNDEFINED;

			// Any non-empty name starting with "$Q" is a queue; every other non-empty name is a
			// topic.
			return (destination.StartsWith("$Q")) ? TYPE_QUEUE : TYPE_TOPIC;
		}

		/// <summary>
		/// set replyTo field in mgram
		/// </summary>
		private void setMgramReplyTo(Welrano.Jms.Destination replyTo, IMgram mgram)
		{
			string replyStr = null;
			if (replyTo == null)
			{
				mgram.createSidebandDataIfNeeded();
				mgram.getSidebandData().setReplyTo(null);
			}

			if (replyTo is Welrano.Jms.Topic)
			{
				replyStr = ((Welrano.Jms.Topic)replyTo).getTopicName();
				mgram.createSidebandDataIfNeeded();
				mgram.getSidebandData().setReplyTo(replyStr);
				m_replyToType = Message.TYPE_TOPIC;
			}
			else if (replyTo is Welrano.Jms.Queue) 
			{
				replyStr = ((Queue)replyTo).getFullName();
				mgram.createSidebandDataIfNeeded();
				// here getJMSReplyTo will need queueName to look for correct routing
				mgram.getSidebandData().setReplyTo("$Q." + replyStr);
				m_replyToType = Message.TYPE_QUEUE;
			}			
			else
			{
				// Only Topic and Queue destinations can be stored as reply-to; any other type
				// throws InvalidDestinationException.
				throw new Welrano.Jms.InvalidDestinationException("MSG_UNKNOWN_DEST_TYPE");
			}
		}

		/// <summary>
		/// Copy the JMS Headers and message properties into the mgram.
		/// The body should be put in right now.  It is called only by
		/// MessageConsumer and MessageProducer.
		/// </summary>
		public void convertToMgram(IMgram mgram)
		{
			System.Collections.IEnumerator iter = ((System.Collections.IEnumerable)propertiesTable.Keys).GetEnumerator();

			mgram.createSidebandDataIfNeeded();
			mgram.getSidebandData().setBodyType(m_bodyType);
			System.Collections.Hashtable outTable = mgram.getSidebandData().getProperties();

			if (m_jmsCorrelationID != null)
				mgram.getSidebandData().setCorrelationID(m_jmsCorrelationID);

			if (m_jmsType != null)
				mgram.getSidebandData().setType(m_jmsType);

			if (m_jmsReplyTo != null)
				setMgramReplyTo(m_jmsReplyTo, mgram);

			// Only headers that were set are copied. Delivery mode, priority, expiration,
			// destination and message ID are not written here.
			if (m_jmsTimestamp != UNSET_TIMESTAMP)
				mgram.getSidebandData().setTimestamp(m_jmsTimestamp);

			// Hashtable.Add throws ArgumentException if the target already holds a key of the same
			// name, so the target mgram's properties should be empty when this is called.
			while (iter.MoveNext())
			{
				string current = (string)iter.Current;
				object o = propertiesTable[current];
				outTable.Add(current, o);
			}
		}

		public bool isBodyReadOnly()
		{
			return m_bodyReadOnly;
		}

		/// <summary>
		/// This is used by MessageConsumer to change the consumer of a
		/// client message to allow for a different acknowledge for every
		/// message case.  It is not advised that users of this API make
		/// their own consumers as this message my become unusable.
		/// </summary>
		public void setConsumer(MessageConsumer consumer)
		{
			m_consumer = consumer;
		}

		/// <summary>
		/// Returns the consumer of this message or null if the message is
		/// not a client message (ie JMSMessage).
		/// </summary>
		public MessageConsumer getConsumer()
		{
			return m_consumer;
		}

		/// <summary>
		/// Returns the body size of a JMSMessage as it would be when it
		/// is sent.  The value is initially obtained the first time this
		/// method is queried and saved.  It needs to be converted into
		/// an mgram again to invalidate the stored size.
		/// </summary>
		public virtual int getBodySize()
		{
			// The size is measured once by converting into a throwaway mgram, then cached until
			// m_bodySizeNotSet is set back to true.
			if (m_bodySizeNotSet)
			{
				// see if we can get the mgram with minimal cost first
				// check if we can use the getBytes() and length() functions of body.
				IMgram tempMgram = Welrano.Client.Mgram.MgramFactory.getMgramFactory().createMgram(true);
				convertToMgram(tempMgram);
				m_bodySize = tempMgram.getRawBody().Length;
				m_bodySizeNotSet = false;
			}
			return m_bodySize;
		}
	}
}
