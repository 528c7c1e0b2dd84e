using System;
using System.IO;
using System.Collections;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl.Ext
{
	/// <summary>
	/// Multipart Messages are messages that contain multiple components.  The
	/// multiple components can either be preexising messages or in a custom
	/// format such as pdf or gif.  The packing and extraction of the parts is
	/// handled by this object.  The object holds an array of 'Parts'.  Parts 
	/// can be either Part or MessagePart.  The 'MessagePart' is a subclass of
	/// 'Part' where instead of original bytes being carried, they are converted
	/// into a valid message before being packed.
	/// </summary>
	public class MultipartMessage : Message, Welrano.Jms.Ext.MultipartMessage
	{
		private int m_version = 1;
		private ArrayList m_parts = null;
		private bool m_dirty = false;
		private int m_partCount = 0;
		private bool m_needUnpack = false;
		private ISonicDataInput m_datain = null;
		
		/// <summary>Default Construcotr for the MultipartMessage</summary>
		public MultipartMessage() : base()
		{
			setExtendedType("x-sonicmq-multipart");
			m_parts = new ArrayList(16);
		}
		
		/// <summary>Constructs a MultipartMessage using an Mgram object.</summary>
		/// <param name="mgram">A jms wireline message.</param>
		public MultipartMessage(IMgram mgram):base(mgram)
		{
			// sideband data is created if needed
			mgram.createSidebandDataIfNeeded();
			m_datain = mgram.getPayloadInputStreamHandle();
			m_version = m_datain.ReadInt32();
			m_partCount = m_datain.ReadInt32();
			if (m_partCount < 0)
				throw JMSExceptionUtil.createJMSException("INVALID_PART_COUNT", null);
			// turn on 'needunpack' flag because we have nt unpacked the parts
			m_needUnpack = true;
			m_dirty = false;
			m_parts = new ArrayList(16);
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.getPartCount()
		public int getPartCount()
		{
			return m_partCount;
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.getProfileName()
		public string getProfileName()
		{
			return "JMS_SonicMQ_ExtendedType";
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.getPart()
		public Welrano.Jms.Ext.Part getPart(int index)
		{
			if (m_needUnpack)
			{
				unpackParts();
			}
			
			Welrano.Jms.Ext.Part part = null;
			try
			{
				part = (Welrano.Jms.Ext.Part) m_parts[index];
			}
			catch (System.ArgumentOutOfRangeException e)
			{
				throw JMSExceptionUtil.createJMSException("index out of range", e);
			}
			return part;
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.getPart()
		public Welrano.Jms.Ext.Part getPart(string cid)
		{
			if (m_needUnpack)
			{
				unpackParts();
			}
			
			for (int i = 0; i < m_parts.Count; i++)
			{
				Part tmpPart = (Part) m_parts[i];
				Welrano.Jms.Ext.Header h = tmpPart.getHeader();
				if (h != null && object.Equals(h.getContentId(), cid))
					return tmpPart;
			}
			// part not found
			throw JMSExceptionUtil.createJMSException("PART DOES NOT EXIST", null);
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.doesPartExist()
		public Boolean doesPartExist(string cid)
		{
			bool ret = false;
			try
			{
				if (getPart(cid) != null)
				{
					ret = true;
				}
			}
			catch (Welrano.Jms.JMSException)
			{}
			return ret;
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.getMessageFromPart()
		public Welrano.Jms.Message getMessageFromPart(int index)
		{
			Part part = (Part) getPart(index);
			if (part != null && part.isMessagePart())
			{
				return ((MessagePart) part).getMessage();
			}
			return null;
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.getMessageFromPart()
		public Welrano.Jms.Message getMessageFromPart(string cid)
		{
			Part part = (Part) getPart(cid);
			if (part != null && part.isMessagePart())
			{
				return ((MessagePart) part).getMessage();
			}
			return null;
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.isMessagePart()
		public bool isMessagePart(int index)
		{
			Part part = (Part) getPart(index);
			return part.isMessagePart();
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.isMessagePart()
		public bool isMessagePart(string cid)
		{
			Part part = (Part) getPart(cid);
			return part.isMessagePart();
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.removePart()
		public void removePart(int index)
		{
			if (m_needUnpack)
			{
				unpackParts();
			}
			try
			{
				m_parts.RemoveAt(index);
				m_partCount--;
			}
			catch (System.ArgumentOutOfRangeException)
			{
				throw JMSExceptionUtil.createJMSException("PART DOES NOT EXIST", null);
			}
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.removePart()
		public void removePart(string cid)
		{
			if (m_needUnpack)
			{
				unpackParts();
			}
			Welrano.Jms.Ext.Part tmpPart = null;
			for (int i = 0; i < m_parts.Count; i++)
			{
				tmpPart = (Welrano.Jms.Ext.Part) m_parts[i];
				Welrano.Jms.Ext.Header h = tmpPart.getHeader();
				if (h != null && object.Equals(h.getContentId(), cid))
					break;
				else
				{
					tmpPart = null;
				}
			}
			if (tmpPart != null)
			{
				m_parts.Remove(tmpPart);
				m_partCount--;
			}
			else
			{
				throw JMSExceptionUtil.createJMSException("PART DOES NOT EXIST", null);
			}
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.addPart()
		public void addPart(Welrano.Jms.Ext.Part part)
		{
			if (m_bodyReadOnly) throw new Welrano.Jms.MessageNotWriteableException("");
			
			// check to see if a part with this cid already exists
			string cid = part.getHeader().getContentId();
			if (cid != null)
			{
				Welrano.Jms.Ext.Part prt = null;
				try
				{
					prt = (Part) getPart(cid);
				}
				catch(Welrano.Jms.JMSException)
				{}
				if (prt != null)
				{
					throw JMSExceptionUtil.createJMSException("PART_EXISTS", null);
				}
			}
			
			if (m_needUnpack)
			{
				unpackParts();
			}
			
			if (m_parts == null)
			{
				// no parts exist so create an list for them
				//
				// we can not trust the part count because this method may be
				// also called to add parts to a MultipartMessage that has been
				// imported from an mgram.
				m_parts = new ArrayList(16);
			}
			
			((Part) part).setParentMM(this);    // Important!
			m_parts.Add(part);
			m_partCount++;
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.createPart()
		public Welrano.Jms.Ext.Part createPart()
		{
			return  new Part();
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.createPart()
		public Welrano.Jms.Ext.Part createPart(object obj,string type)
		{
			return  new Part(obj,type);
		}
		
		// implements Sonic.Jms.Ext.MultipartMessage.createMessagePart()
		public Welrano.Jms.Ext.Part createMessagePart(Welrano.Jms.Message msg)
		{
			if (msg is Welrano.Jms.BytesMessage)
				return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.BYTES_MESSAGE_TYPE);
			else if (msg is Welrano.Jms.MapMessage)
				return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.MAP_MESSAGE_TYPE);
			else if (msg is Welrano.Jms.Ext.MultipartMessage)
				return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.MULTIPART_MESSAGE_TYPE);
			else if (msg is Welrano.Jms.ObjectMessage)
				return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.OBJECT_MESSAGE_TYPE);
			else if (msg is Welrano.Jms.StreamMessage)
				return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.STREAM_MESSAGE_TYPE);
			else if (msg is Welrano.Jms.Ext.XMLMessage)
				return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.XML_MESSAGE_TYPE);
			else if (msg is Welrano.Jms.TextMessage)
				return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.TEXT_MESSAGE_TYPE);

			// base message type is the default
			return new MessagePart(msg, Welrano.Client.Jms.Impl.Ext.TypeConstants.BASE_MESSAGE_TYPE);
		}
		
		/// <summary><code>clearReadOnly</code> clears any read-only if one is set.
		/// </summary>
		public void clearReadOnly()
		{
			clearBody();
			// clear the parts
			m_parts = null;
			m_partCount = 0;
			m_needUnpack = false;
		}
		
		/// <summary><code>setDirty</code> sets the dirty flag.</summary>
		/// <param name="dirty">The value for the dirty property.
		/// </param>
		public void setDirty(bool dirty)
		{
			m_dirty = dirty;
		}
		
		/// <summary>Writes the MultipartMessage to an Mgram object.</summary>
		/// <param name="mgram"> Mgram object to write the message to.</param>
		public void convertToMgram(IMgram mgram)
		{
			base.convertToMgram(mgram);
			try
			{
				ISonicDataOutput payloadOut;
				payloadOut = mgram.getPayloadOutputStreamHandle();
				
				if (m_needUnpack)
				{
					unpackParts();
				}
				payloadOut.WriteInt(m_version);
				payloadOut.WriteInt(m_partCount);
				if (m_partCount == 0)
					return;
				
				// serialze headers first
				IEnumerator iter = m_parts.GetEnumerator();
				while (iter.MoveNext())
				{
					Part tmpPart = (Part) iter.Current;
					tmpPart.serializeHeader(payloadOut);
				}
				//serialize parts and messages
				iter = m_parts.GetEnumerator();
				while (iter.MoveNext())
				{
					Part tmpPart = (Part) iter.Current;
					if (tmpPart.isMessagePart())
					{
						MessagePart tmpMsgPart = (MessagePart) tmpPart;
						tmpMsgPart.serializeMessage();
					}
					tmpPart.serializePart(payloadOut);
				}
			}
			catch (System.IO.IOException e)
			{
				throw JMSExceptionUtil.createJMSException(e);
			}
		}
		
		/// <summary><code>unpackParts</code> a package private method that performs the
		/// hydration of the Part objects.  The 'Unpack' method is called on the Part
		/// object when certain methods that reference the parts are invoked, This is
		/// to offset the high costs of having so many objects.
		/// </summary>
		private void unpackParts()
		{
			if (m_datain == null)
				throw JMSExceptionUtil.createJMSException("NO_INPUTSTREAM", null);

			if (m_parts == null)
				m_parts = new ArrayList();
			
			//unpack headers
			for (int i = 0;i < m_partCount;i++)
			{
				Header newHeader = new Header();
				Part newPart = null;

				newHeader.deserialize(m_datain);

				// check to see if message type
				if (newHeader.isSMQMessageType())
				{
					newPart = new MessagePart();
				}
				else
				{
					newPart = new Part();
				}
				newHeader.setParentPart(newPart);
				newPart.setHeader(newHeader);

				m_parts.Add(newPart);
			}

			//unpack parts
			for (int i = 0;i < m_partCount;i++)
			{
				Part newPart = (Part) m_parts[i];
				// set the parent MM bacause it has not been set during unpack
				((Part) newPart).setParentMM(this);
				newPart.deserializeContent(m_datain);
				newPart.setReadOnly(isReadOnly());
				if (newPart.isMessagePart())
				{
					((MessagePart) newPart).deserializeMessage(m_datain);
				}
			}
			
			m_needUnpack = false;
		}
		
		// overridden because we want 'isReadOnly()' to return the correct state
		// this is an artifact of confusion between what a Message believes as read-only
		//  what a MultipartMessage is readonly.
		public bool isReadOnly()
		{
			return isBodyReadOnly();
		}
	}
}
