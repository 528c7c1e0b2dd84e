/*
 * Carries one JMS message inside a multipart part and converts it to and from the binary record
 * kept in the part's stream. serializeMessage writes, in order, the body type, the extended type,
 * the body length and bytes, a header count with key/value pairs, and a property count with
 * key/value pairs; deserializeMessage reads that same sequence back, so the two must change
 * together. On read, the body type picks the concrete message class, then setJMSHeaders and
 * setProperties fill it in before it becomes the part's content. Queue destinations travel with a
 * "$Q." prefix so they come back as queues; any other name comes back as a topic.
 */
using System;
using System.Collections;
using System.IO;

using Welrano.Client.Mgram;
using Welrano.Client.Util;

namespace Welrano.Client.Jms.Impl.Ext
{
    /// <summary> This subclass encapsulates a Message for over the wire
    /// transport.  This should NOT be used by a client
    /// it should be hidden from view.
    /// </summary>
	public class MessagePart : Part, Welrano.Jms.Ext.MessagePart
	{
        /// <summary>
        /// The carried message: set by the message constructor, or rebuilt by deserializeMessage on
        /// a part created with the default constructor.
        /// </summary>
        private Message m_message;
        /// <summary>
        /// Wire form of m_message that serializeMessage reads its body type and body bytes from.
        /// </summary>
        private IMgram m_mgram;

        /// <summary>
        /// Used when parts are unpacked from a received multipart message; both fields stay null
        /// until deserializeMessage runs.
        /// </summary>
        public MessagePart() : base()
        {
        }

        public MessagePart(Welrano.Jms.Message msg, String type)
            : base(msg, type)
		    {
            // Built once here and reused by every later serializeMessage call on this part.
            m_mgram = convertJMSMessageToMgram(msg);
            // The cast needs msg to be this library's Message class; any other implementation
            // throws InvalidCastException here.
            m_message = (Message) msg;
		    }

 		  /// <summary>
 		  /// The first matching type wins, so branch order decides which convertToMgram runs for a
 		  /// message that matches several checks; a message matching none comes back as the freshly
 		  /// created mgram.
 		  /// </summary>
 		  internal IMgram convertJMSMessageToMgram(Welrano.Jms.Message message)
		    {
          IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
        if(message is BytesMessage)
		    ((BytesMessage)message).convertToMgram(mgram);
		    else if(message is ObjectMessage)
		    ((ObjectMessage)message).convertToMgram(mgram);
		    else if(message is StreamMessage)
		    ((StreamMessage)message).convertToMgram(mgram);
		    else if(message is MapMessage)
		    ((MapMessage)message).convertToMgram(mgram);
		    else if(message is Welrano.Jms.Ext.XMLMessage)
		    ((XMLMessage)message).convertToMgram(mgram);
		    else if(message is TextMessage)
		    ((TextMessage)message).convertToMgram(mgram);
		    else if(message is Welrano.Jms.Ext.MultipartMessage)
		    ((MultipartMessage)message).convertToMgram(mgram);
		    else if(message is Message)
		    ((Message)message).convertToMgram(mgram);
		    return mgram;
		}

        /// <summary>
        /// Null on a default-constructed part until deserializeMessage has run.
        /// </summary>
        public Welrano.Jms.Message getMessage()
        {
            return m_message;
        }

        /// <summary>
        /// Serializes and stores the Message to be used to
        /// write it to the stream later.
        /// The data is written to the mgram
        /// </summary>
        internal void serializeMessage()
        {
          Stream outstream = getOutputStream();
          // a message sent again is written afresh, not after its last serialization
          outstream.SetLength(0);
          // a part that arrived in a message holds its message but no mgram
          if (m_mgram == null)
              m_mgram = convertJMSMessageToMgram(m_message);
          // The record written here must keep the field order that deserializeMessage reads.
          TypedOutputStream mStream = new TypedOutputStream(new BinaryWriter(outstream));

	        // Write the message body type
	        mStream.writeShort(m_mgram.getSidebandDataReadOnly().getBodyType());

          // When there is no extended type an empty string is written, and deserializeMessage
          // treats an empty string as having none.
          string type = "";
          if(m_message.getExtendedType() != null)
               type = m_message.getExtendedType();
          // Write the message type (extended type)	
	        mStream.writeString(type);

          // Write the message body
          byte[] body = m_mgram.getRawBody();
          // A null body is written as length 0, so the reader allocates no buffer and sets a null
          // body.
          if(body == null)
            mStream.writeInt(0);
          else
          {
			      // The length comes from getBodyLength, not body.Length, so only the used prefix
			      // of the raw array is sent; e.g. a 64-byte array holding 10 bytes of body writes
			      // 10 and then those 10 bytes.
			      mStream.writeInt(m_mgram.getBodyLength());
            if(m_mgram.getBodyLength() > 0)
                     mStream.writeBytes(body, 0, m_mgram.getBodyLength());
          }
	
	        // Write the message headers
	        Hashtable headerTable = buildJMSHeaders(m_message);

	        // Hashtable enumeration order is not fixed, so header keys may go out in any order;
	        // the reader matches each entry by key, so order does not matter.
	        mStream.writeInt(headerTable.Count);
	        if (headerTable.Count > 0)
	        {
		        IEnumerator keyIter = headerTable.Keys.GetEnumerator();
		        String key;
		        while (keyIter.MoveNext())
		        {
		            key = (String) keyIter.Current;
		            mStream.writeString(key);
		            mStream.writeObject(headerTable[key]);
		        }
	        }

	        // Write the message properties
	        Hashtable props = m_message.getProperties();

	        // Properties follow the same count-then-pairs layout, with values written by
	        // writeObject so readObject can restore their types.
	        mStream.writeInt(props.Count);
	
	        if (props.Count > 0)
	        {
		        IEnumerator keyIter = props.Keys.GetEnumerator();
		        String key;
		        while (keyIter.MoveNext())
		        {
		            key = (String) keyIter.Current;
		            mStream.writeString(key);
		            mStream.writeObject(props[key]);
		        }
	        }
        }
		
        /// <summary>
        /// @hidden
        /// </summary>
		internal Hashtable buildJMSHeaders(Message message)
        {
          // Null in gives null out; every other call returns a table.
          if(message == null)
            return null;

          Hashtable headerTable = new Hashtable();
            try{
                    // Correlation ID, message ID and type are left out when null, while delivery
                    // mode, expiration, priority, redelivered and timestamp are always written.
                    if (message.getJMSCorrelationID() != null) {
                        headerTable.Add("JMSCorrelationID",
                                        message.getJMSCorrelationID());
                    }
                    headerTable.Add("JMSDeliveryMode",
                                    message.getJMSDeliveryMode() );
                    Welrano.Jms.Destination dest = message.getJMSDestination();
                    if(dest != null)
                    {
                        string destName=dest.ToString();
                        // E.g. a queue whose ToString is "orders" is sent as "$Q.orders", and a
                        // topic name is sent unchanged.
                        if(dest is Welrano.Jms.Queue)
                            destName = "$Q." + destName;
                        headerTable.Add("JMSDestination",destName);
                    }
                    headerTable.Add("JMSExpiration",
                                    message.getJMSExpiration());
                    if (message.getJMSMessageID() != null) {
                        headerTable.Add("JMSMessageID",
                                        message.getJMSMessageID());
                    }
                    headerTable.Add("JMSPriority",message.getJMSPriority());
                    headerTable.Add("JMSRedelivered", message.getJMSRedelivered());
                    Welrano.Jms.Destination replyDest = (message.getJMSReplyTo());
                    if (replyDest != null)
                    {
                        String replyDestName = replyDest.ToString();
                        if (replyDest is Welrano.Jms.Queue)
                            replyDestName = "$Q." + replyDestName;
                        headerTable.Add("JMSReplyTo",replyDestName);
                    }
                    headerTable.Add("JMSTimestamp",
                                    message.getJMSTimestamp());
                    if (message.getJMSType() != null)
                    {
                        headerTable.Add("JMSType", message.getJMSType());
                    }
            }
            catch(Welrano.Jms.JMSException ex)
            {
                // Rewraps the JMS exception through the shared utility so the caller receives a
                // JMSException.
                throw JMSExceptionUtil.createJMSException(ex);
            }
        return headerTable;
        }

        /// <summary>
        /// Reads the message stored in this part's content.
        /// </summary>
        /// <param name="m_datain"></param>
        internal void deserializeMessage(ISonicDataInput m_datain)
        {
            // The cast to MemoryStream supplies the Length and Position used by the body length
            // check below.
            MemoryStream strm = (MemoryStream) getInputStream();

            try
            {
                TypedInputStream datain = new TypedInputStream(new BinaryReader(strm));
                // Read the message body
                short bodyType = datain.readShort();
                String sMessageType = datain.readString();

                int bodyLength = datain.readInt(); //body length
                byte[] buffer = null;
                // A length of zero or less leaves the buffer null and reads no body bytes.
                if (bodyLength > 0)
                {
                    // Rejects a length larger than the bytes left, e.g. 100 with only 40
                    // remaining, before a buffer of that size is allocated; the IOException
                    // becomes a JMSException in the catch.
                    if (bodyLength > strm.Length - strm.Position)
                        throw new IOException("Invalid message body length: " + bodyLength);
                    buffer = new byte[bodyLength];
                    datain.readBytes(buffer);
                }

                IMgram mgram = MgramFactory.getMgramFactory().createMgram(true);
                //this is done to ensure that sideband data gets created.
                mgram.createSidebandDataIfNeeded();
                mgram.setBody(buffer);
                // These codes are the values serializeMessage writes from the sideband body type.
                // An unknown code leaves m_message as it was, which is null on a freshly unpacked
                // part, so the calls that follow throw and the catch turns that into a
                // JMSException.
                switch (bodyType)
                {
                    case 6: // text
                        m_message = new TextMessage(mgram);
                        break;

                    case 2: // binary
                        m_message = new BytesMessage(mgram);
                        break;

                    case 3: // map
                        m_message = new MapMessage(mgram);
                        break;

                    case 4: // object
                        //Create an Object Message on the mgram
                        m_message = new ObjectMessage(mgram);
                        break;

                    case 1: // empty
                        // An empty body with an extended type is rebuilt through createExtMessage,
                        // so a custom type comes back as its own class rather than a plain
                        // Message.
                        if ((sMessageType != null) && (!sMessageType.Equals("")))
                            m_message = Message.createExtMessage(sMessageType, mgram);
                        else
                            m_message = new Message(mgram);
                        break;

                    case 5: // stream
                        m_message = new StreamMessage(mgram);
                        break;

                    case 7: // xml
                        m_message = Message.createExtMessage("XMLMessageType", mgram);
                        break;
                    default:
                        break;
                }

                // The extended type read from the stream is applied after construction, so it
                // replaces whatever the chosen constructor set.
                if (!sMessageType.Equals(""))
                {
                    m_message.setExtendedType(sMessageType);
                }

                //Read the jms headers
                int jmsheadersize = datain.readInt();

                // A count of zero or less reads no pairs.
                if (jmsheadersize > 0)
                {
                    setJMSHeaders(jmsheadersize, datain);
                }

                //Read the JMS Properties
                int propsize = datain.readInt();
                if (propsize > 0)
                {
                    setProperties(propsize, datain);
                }

                // The read-only flags are applied only after headers and properties are restored,
                // because those setters run on a message that must still be writable; unpackParts
                // sets the part's m_readOnly before calling this method.
                internalSetContent(m_message);
                m_message.setPropertiesReadOnly(m_readOnly);
                m_message.setBodyReadOnly(m_readOnly);
            }
            catch (Exception e)
            {
                // Any failure, including a bad body length or a failed cast, reaches the caller as
                // a JMSException.
                throw JMSExceptionUtil.createJMSException(e);
            }
        }

		/// <summary>
		/// Reads headerSize key/value pairs in stream order. Unrecognised keys are still read and
		/// then dropped, so the stream stays aligned for the properties that follow. Each cast
		/// expects the value type that buildJMSHeaders stored; a mismatch throws and is rewrapped
		/// at the catch.
		/// </summary>
		private void setJMSHeaders(int headerSize, TypedInputStream stream)
		{
            try
            {
                for (int i = 0; i < headerSize; i++)
                {
                    string key = ((string)stream.readString());
                    object val = stream.readObject();
                    if (key.Equals("JMSCorrelationID"))
                    {
                        m_message.setJMSCorrelationID((String)val);
                    }
                    else if (key.Equals("JMSDeliveryMode"))
                    {
                        m_message.setJMSDeliveryMode(((int)val));
                    }
                    else if (key.Equals("JMSDestination"))
                    {
                      // E.g. "$Q.orders" becomes a Queue named "orders", while "news" becomes a
                      // Topic named "news".
                      if(((string) val).StartsWith("$Q."))
                          m_message.setJMSDestination(new Queue(((string) val).Substring( "$Q.".Length)));
                      else
                          m_message.setJMSDestination(new Topic((string)val, true));
                    }
                    else if (key.Equals("JMSExpiration"))
                    {
                        m_message.setJMSExpiration(((long)val));
                    }
                    else if (key.Equals("JMSMessageID"))
                    {
                        m_message.setJMSMessageID((String)val);
                    }
                    else if (key.Equals("JMSPriority"))
                    {
                        m_message.setJMSPriority(((int)val));
                    }
                    else if (key.Equals("JMSRedelivered"))
                    {
                         m_message.setJMSRedelivered(((bool)val));
                    }
                    else if (key.Equals("JMSReplyTo"))
                    {
                      if(((string) val).StartsWith("$Q."))
                          m_message.setJMSReplyTo(new Queue(((string) val).Substring( "$Q.".Length),true));
                      else
                          m_message.setJMSReplyTo(new Topic((string)val, true));
                    }
                    else if (key.Equals("JMSTimestamp"))
                    {
                        m_message.setJMSTimestamp(((long)val));
                    }
                    else if (key.Equals("JMSType"))
                    {
                        m_message.setJMSType((String)val);
                    }
                }
            }
            catch (Exception e)
            {
                throw JMSExceptionUtil.createJMSException(e);
            }
		}

        /// <summary>
        /// Reads propertiesSize key/value pairs and sets each one by name in stream order; any read
        /// or set failure becomes a JMSException.
        /// </summary>
        private void setProperties(int propertiesSize, TypedInputStream stream)
        {
            try
            {
                for (int i = 0; i < propertiesSize; i++)
                {
                    string key = ((string)stream.readString());
                    object val = stream.readObject();
                    m_message.setObjectProperty(key, val);
                }
            }
            catch (Exception e)
            {
                throw JMSExceptionUtil.createJMSException(e);
            }
        }
	}
}
