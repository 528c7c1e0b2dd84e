using System;
using System.Collections;
using System.IO;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl.Ext
{
	/// <summary>
	/// Part header that carries information about the content type.
	/// </summary>
	public class Header : Welrano.Jms.Ext.Header
	{
		/// <summary>
		/// Holds user header fields only, at most one value per name. Content type, ID and XType
		/// live in their own fields and are copied in here only by serialize.
		/// </summary>
		private Hashtable m_headerFields = new Hashtable();
		private string m_contentType;
		private string m_contentId;
		private string m_contentXType;
		/// <summary>
		/// Only setHeaderField checks this flag. The content setters and the remove methods change
		/// the header whatever its value.
		/// </summary>
		private bool m_readOnly = false;
		private Part m_parentPart;

		/// <summary>Default constructor.  The content type will be null. </summary>
		public Header()
		{
		}

		/// <summary>Construct a header with a specified content type. </summary>
		/// <param name="contentType"> a content type string; should be a MIME type.
		/// 
		/// </param>
		public Header(string contentType)
		{
			m_contentType = contentType;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		public Header(string contentType, string contentId, string XType)
		{
			m_contentType = contentType;
			m_contentId = contentId;
			m_contentXType = XType;
		}

		/// <summary>Sets the content ID. </summary>
		/// <param name="contentId"> the new content ID. </param>
		public void  setContentId(string cid)
		{
			m_contentId = cid;
		}

		/// <summary>Returns the content ID of the <code>Message</code> Part. </summary>
		/// <returns> the content ID. </returns>
		public string getContentId()
		{
			return m_contentId;
		}

		/// <summary>Sets the content type. </summary>
		/// <param name="contentType"> the new content type. </param>
		public void  setContentType(string type)
		{
			m_contentType = type;
		}

		/// <summary>Returns the content type of the <code>Message</code> Part. </summary>
		/// <returns> the content type. </returns>
		public string getContentType()
		{
			return m_contentType;
		}

		/// <summary>Returns the names of the header fields that this
		/// <code>Message</code> Part carries.
		/// Each element of the returned <code>IEnumeration</code> object should be
		/// casted to a string that should be passed to the <code>getHeaderField(string name)</code>
		/// to retrieve the value associated with the header field.
		/// 
		/// </summary>
		/// <returns> the headerFieldNames </returns>
		/// <seealso cref="#getHeaderField(string)">
		/// </seealso>
		public IEnumerator getHeaderFieldNames()
		{
			return m_headerFields.Keys.GetEnumerator();
		}

		/// <summary>Returns the value of a header field in this <code>Message</code>
		/// Part, or null if it does not exist.
		/// If there are more than one occurrences of name, returns the value that
		/// was first set.
		/// 
		/// </summary>
		/// <param name="name"> string name of the header field. </param>
		/// <returns> value of the named header. </returns>
		/// <seealso cref="#getHeaderFieldNames()">
		/// </seealso>
		public string getHeaderField(string name)
		{
			// A missing name gives null from the Hashtable indexer. Every shown write path stores
			// strings, so the cast holds.
			string str = (string) m_headerFields[name];
			return str;
		}

		/// <summary>Returns the value of a header field in this <code>Message</code>
		/// body part, or string sp if it does not exist.
		/// If there are more than one occurrences of name, returns the value that
		/// was first set.
		/// Used internally by the flow layer.
		/// 
		/// </summary>
		/// <param name="name"> string name of the header field. </param>
		/// <param name="sp"> default value to return. </param>
		/// <returns> value of the named header. </returns>
		public string getHeaderField(string name, string val)
		{
			string str = null;
			string valStr = (string) m_headerFields[name];
			if (valStr == null)
				str = val;
			else if (valStr != null)
				str = valStr;

			return str;
		}

		/// <summary>Sets the removes header field(s) based on the specified name. </summary>
		/// <param name="name"> the header name. </param>
		/// <param name="val"> the new property value. </param>
		public void  setHeaderField(string name, string val)
		{
			// If this is read only throw an exception
			if (m_readOnly)
				throw new Welrano.Jms.MessageNotWriteableException("MSG_PROPS_READ_ONLY");

			// A null value removes the name, so a field can never hold a stored null.
			if (val == null)
			{
				if (m_headerFields[name] != null)
					m_headerFields.Remove(name);
			}
			else
				m_headerFields[name] = val;

			// Any change marks the owning multipart message dirty, but only when this header is
			// attached to a part that has one.
			if (m_parentPart != null && m_parentPart.getParentMM() != null)
				m_parentPart.getParentMM().setDirty(true);
		}

		/// <summary>
		/// Removes the header named by this string.
		/// </summary>
		/// <param name="name">string name of the header to remove.
		/// </param>
		public void  removeHeaderField(string name)
		{
			if (m_headerFields.ContainsKey(name))
				m_headerFields.Remove(name);
		}

		/// <summary>Removes all the headers from the <code>Message</code> Part.</summary>
		public void  removeAllHeaders()
		{
			m_headerFields.Clear();
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal bool isSMQMessageType()
		{
			// Type names compare with ordinal, case-sensitive Equals. A header with no content
			// type is never an SMQ type.
			if (m_contentType == null)
				return false;

			if (m_contentType.Equals(TypeConstants.BASE_MESSAGE_TYPE)
				|| m_contentType.Equals(TypeConstants.BYTES_MESSAGE_TYPE)
				|| m_contentType.Equals(TypeConstants.MAP_MESSAGE_TYPE)
				|| m_contentType.Equals(TypeConstants.OBJECT_MESSAGE_TYPE)
				|| m_contentType.Equals(TypeConstants.STREAM_MESSAGE_TYPE)
				|| m_contentType.Equals(TypeConstants.TEXT_MESSAGE_TYPE)
				|| m_contentType.Equals(TypeConstants.XML_MESSAGE_TYPE)
				|| m_contentType.Equals(TypeConstants.MULTIPART_MESSAGE_TYPE))
				return true;
			else
				return false;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal string getXType()
		{
			return m_contentXType;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal void  setXType(string xType)
		{
			m_contentXType = xType;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal Part getParentPart()
		{
			return m_parentPart;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal void  setParentPart(Part parentPart)
		{
			m_parentPart = parentPart;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal void  setReadOnly(bool readOnly)
		{
			m_readOnly = readOnly;
		}

		/// <summary>
		/// Serializes the MgramHeader onto a DataOutputStream.
		/// This method is called by MgramDataOutputStream.
		/// 
		/// </summary>
		/// <param name="binding"> <code>DataOutputStream</code> object that contains header
		/// bits
		/// </param>
		/// <exception cref="IOException">if binding fails to serialize object in binding stream </exception>
		internal void  serialize(ISonicDataOutput dataout)
		{
			// Any IOException from the stream is rethrown as a JMS exception.
			try
			{
				// add these fileds into header fields hashtable.
				if (m_contentType != null)
					m_headerFields["CONTENT_TYPE"] = m_contentType;

				if (m_contentId != null)
					m_headerFields["CONTENT_ID"] = m_contentId;

				if (m_contentXType != null)
					m_headerFields["CONTENT_XTYPE"] = m_contentXType;

				// The count must match the number of pairs that follow. For example, a content
				// type plus two user fields gives 3, then three name/value pairs.
				dataout.WriteInt(m_headerFields.Count);

				ICollection collection = m_headerFields.Keys;
				IEnumerator iter = collection.GetEnumerator();
				string name = null;
				// Hashtable gives no set order, so the pairs may be written in any order. The
				// reader does not depend on it.
				while (iter.MoveNext())
				{
					name = (string) iter.Current;
					//Serialize the size of name
					dataout.WriteUTF(name);
					dataout.WriteUTF((string) m_headerFields[name]);
				}
			}
			catch (IOException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}

		/// <summary>
		/// Deserializes the contents of Mgramheader from stream.
		/// </summary>
		/// <param name="datain">ISonicDataInput where deserialized header is read.</param>
		/// <exception cref="IOException">if datain fails to read properly deserialized header form DataInputStream </exception>
		internal void deserialize(ISonicDataInput datain)
		{
			try
			{
				int size = datain.ReadInt32();
				// Reads the layout serialize writes: a count, then that many name/value pairs.
				for (int i = 0; i < size; i++)
				{
					//Deserialize the size and then deserialize the actual header field
					string key = datain.ReadUTF();
					object val = datain.ReadUTF();
					// The reserved names go back into their own fields instead of the table,
					// undoing what serialize merged.
					if (key.Equals("CONTENT_TYPE"))
						m_contentType = (string) val;
					else if (key.Equals("CONTENT_ID"))
						m_contentId = (string) val;
					else if (key.Equals("CONTENT_XTYPE"))
						m_contentXType = (string) val;
					else
						m_headerFields.Add(key, val);
				}
			}
			catch (IOException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}
	}
}
