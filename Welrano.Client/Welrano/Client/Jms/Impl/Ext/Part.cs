using System;
using System.Text;
using System.IO;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl.Ext
{
	/// <summary> The big difference is Header. We could make it a hash and it has
	/// a separate serialization scheme.
	/// </summary>
	public class Part : Welrano.Jms.Ext.Part
	{
		/// <summary>
		/// Content format codes. The default 0 means no content was set and is handled by the
		/// default branch of serializePart.
		/// </summary>
		private const int BYTES_CONTENT = 1;
		private const int OBJ_CONTENT = 2;
		/// <summary>
		/// These XType values go into the header. On receipt, STRING_CONTENT_TYPE alone decides
		/// whether content bytes are decoded back into a string.
		/// </summary>
		private static readonly string BYTES_CONTENT_TYPE = "System.Bytes";
		private static readonly string STRING_CONTENT_TYPE = "System.String";
		private static readonly string FILE_CONTENT_TYPE = "System.IO.File";
		private static readonly string USER_CONTENT_TYPE = "user_content_type";
			
		private Header m_header = null;
		private MultipartMessage m_parentMM = null;

		/// <summary>
		/// @hidden
		/// </summary>
		protected Object m_contentObj = null;
		/// <summary>
		/// @hidden
		/// </summary>
		protected int m_contentFormat = 0;
		/// <summary>
		/// @hidden
		/// </summary>
		protected byte[] m_contentBytes = null;
		/// <summary>
		/// Once a caller has obtained the output stream, its bytes replace any content set by
		/// setContent when serializing.
		/// </summary>
		private MemoryStream m_mstream = null;
		/// <summary>
		/// Stays null until deserializeContent runs, so getInputStream returns null for locally
		/// built parts.
		/// </summary>
		private MemoryStream m_inmstream = null;
		/// <summary>
		/// @hidden
		/// </summary>
		protected bool m_readOnly = false;

		/// <summary>Construct an empty message part with a default header.
		/// </summary>
		public Part()
		{
			m_header = new Header();
			m_header.setParentPart(this);
		}

		/// <summary>Construct a Part with content and headers. The content ID
		/// is not set.
		/// 
		/// </summary>
		/// <param name="data"> the component data. </param>
		/// <param name="cType"> the content type of the message part.
		/// </param>
		public Part(System.Object obj, System.String type)
		{
			// createHeader always leaves m_header non-null, even for null content.
			createHeader(obj, type, null);
			m_contentFormat = OBJ_CONTENT;
			m_contentObj = obj;
			m_header.setParentPart(this);
		}

		/// <summary>
		/// Returns a <code>IHeader</code> object containing the headers for this
		/// Message part.
		/// 
		/// </summary>
		/// <returns> IHeader object containing the headers for this Message part. </returns>
		/// <seealso cref="sonicmq.jms.IHeader">
		/// </seealso>

		public Welrano.Jms.Ext.Header getHeader()
		{
			return m_header;
		}

		/// <summary>Gets the output stream to which the Message Part's data
		/// is written. </summary>
		public System.IO.Stream getOutputStream()
		{
			if (m_mstream == null)
			{
				m_mstream = new MemoryStream();
			}

			return m_mstream;
		}

		/// <summary>Returns an input stream to read string from the Message Part. </summary>
		/// <returns> input stream to read string from the Message Part. </returns>
		public System.IO.Stream getInputStream()
		{
			return m_inmstream;
		}

		/// <summary>Gets the content of the the <code>Message</code> Part as
		/// an array of bytes.
		/// The getContentBytes method can be used to get the content bytes
		/// regardless of how the Part was constructed. If the content bytes are
		/// set with <code>setContentBytes()</code> method, the bytes
		/// that were set are returned. Otherwise, if the string buffer was
		/// constructed and the <code>setContent()</code> method was used to
		/// set the content of the message part, the returned bytes will
		/// consist of the odd (low) bytes of the characters in the string
		/// buffer.
		/// 
		/// </summary>
		/// <returns> array of bytes. </returns>
		/// <seealso cref="#setContentBytes(Byte[])
		///  ">
		/// </seealso>
		/// <seealso cref="#getContentBytes">
		/// </seealso>
		public byte[] getContentBytes()
		{
			byte[] bytes = null;
			// Explicit bytes take precedence over the content object. After deserializeContent
			// both are set.
			if (m_contentBytes != null)
			{
				bytes = m_contentBytes;
			}
			else if (m_contentObj == null)
			{
				bytes = null;
			}
			//If user_content_type, return the bytes array
			else if (m_contentObj is byte[])
			{
				bytes = (byte[]) m_contentObj;
			}
			//String content, need to convert to bytes
			else if (m_contentObj is System.String)
			{
				// This uses ASCII, while serializePart writes strings as UTF-16. For "AB" this
				// returns 2 bytes, but 4 bytes go on the wire, and non-ASCII characters become
				// '?'.
				Encoding Enc = Encoding.ASCII;
				byte[] b = Enc.GetBytes((System.String) m_contentObj);
				bytes = b;
			}

			return bytes;
		}

		/// <summary>Gets the content object of the <code>Message</code> Part. </summary>
		/// <returns> the content object. </returns>
		/// <seealso cref="setContentObject(Object)>
		/// </seealso>
		/// <seealso cref="#getContentBytes">
		/// </seealso>
		public System.Object getContent()
		{
			return m_contentObj;
		}

		/// <summary>Sets the content of the message part from a user
		/// supplied object.
		/// 
		/// </summary>
		/// <param name="contentObject"> the new content object. </param>
		public void setContent(System.Object obj, System.String type)
		{
			// If this is read only throw an exception
			if (m_readOnly)
				throw new Welrano.Jms.MessageNotWriteableException("");

			m_contentObj = obj;
			// Cleared so getContentBytes reflects the new object rather than earlier bytes.
			m_contentBytes = null;
			//Reset the header x type based on the object
			if (obj is String)
			{
				m_header.setXType(STRING_CONTENT_TYPE);
			}
			else if (obj is byte[])
			{
				m_header.setXType(BYTES_CONTENT_TYPE);
			}
			else
				m_header.setXType(USER_CONTENT_TYPE);

			m_header.setContentType(type);
			m_contentFormat = OBJ_CONTENT;

			// Only parts attached to a MultipartMessage report the change.
			if (m_parentMM != null)
				m_parentMM.setDirty(true);
		}

		/// <summary>Sets the content of the message part from an array of bytes.
		/// 
		/// </summary>
		/// <param name="content"> the new content bytes. </param>
		public void setContent(byte[] content)
		{
			// If this is read only throw an exception
			if (m_readOnly)
				throw new Welrano.Jms.MessageNotWriteableException("");

			m_contentBytes = content;
			//Reset the header x type based on the object
			m_header.setXType(BYTES_CONTENT_TYPE);

			m_contentFormat = BYTES_CONTENT;
			if (m_parentMM != null)
			     m_parentMM.setDirty(true);
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal MultipartMessage getParentMM()
		{
			return m_parentMM;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		internal void  setParentMM(MultipartMessage mm)
		{
			m_parentMM = mm;
		}

		/// <summary>returns true - is part has Sonic Message type.</summary>
		public bool isMessagePart()
		{
			return m_header.isSMQMessageType();
		}

		/// <summary>
		/// Sets the Part to be Readonly.
		/// </summary>
		/// <param name="readOnly"></param>
		public void setReadOnly(bool readOnly)
		{
			m_readOnly = readOnly;
			// Set the Header readOnly also
			m_header.setReadOnly(readOnly);
		}

		/// <summary>
		/// Sets the given header to be the part's header.
		/// @private
		/// </summary>
		/// <param name="header">The Header to be set for this part.</param>
		public void setHeader(Header header)
		{
			m_header = header;
		}

		/// <summary>
		/// @hidden
		/// </summary>
		private void  createHeader(System.Object obj, System.String type, System.String name)
		{
			// If the content is null and the part name is null - there is no
			// reason to create a header - its an Mgram. Part name is needed to
			// create file funtionality
			if (obj == null)
			{
				// With null content and no name, the default header created below is kept.
				if ((name != null) && (!name.Equals("")))
					m_header = new Header(type, name, FILE_CONTENT_TYPE);
			}
			else if (obj is System.String)
				m_header = new Header(type, name, STRING_CONTENT_TYPE);
			else if (obj is byte[])
				m_header = new Header(type, name, BYTES_CONTENT_TYPE);
			else
				m_header = new Header(type, name, USER_CONTENT_TYPE);

			// Always create a default header
			if (m_header == null)
				m_header = new Header();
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
		internal void serializeHeader(ISonicDataOutput dataout)
		{
			m_header.serialize(dataout);
		}

		/// <summary>
		/// Serializes body and user passed content
		/// </summary>
		/// <param name="binding"></param>
		/// <exception cref="IOException">if binding fails to serialize object in binding stream </exception>
		internal void  serializePart(ISonicDataOutput dataout)
		{
			//First check if the content is there in the stream
			//Write the size of bytes in the binding
			if (m_mstream != null)
			{
				// GetBuffer exposes the whole internal buffer, which can be larger than Length, so
				// only Length bytes are written.
				dataout.WriteInt((int) m_mstream.Length);
				byte[] buffer = m_mstream.GetBuffer();
				dataout.Write(buffer, 0, (int) m_mstream.Length);
				// Stream content wins, and the content format is ignored.
				return;
			}

			try
			{
				//Then check for setcontent output
				switch (m_contentFormat)
				{
					
					// Each content block is a 32-bit length followed by that many bytes. Null
					// bytes go out as length 0, and the receiver then gets an empty array, not
					// null.
					case BYTES_CONTENT :

						// Write the actual BYTE_CONTENT
						if (m_contentBytes == null)
							dataout.WriteInt(0);
						else
						{
							dataout.WriteInt(m_contentBytes.Length);
							dataout.Write(m_contentBytes);
						}
						break;
						
					// Strings are written as UTF-16 little-endian: "AB" gives length 4 and then
					// the bytes 41 00 42 00.
					case OBJ_CONTENT :
						// If the content is a string convert it into utf-16 and then write it to the binding
						// else just wrte the byte buffer.
						// if the content is string convert the string to byte buffer and write it to the
						// stream
						if ((m_contentObj != null) && (m_contentObj is System.String))
						{
							byte[] buf = null;
							Encoding Enc = Encoding.Unicode;
							buf = Enc.GetBytes((System.String) m_contentObj);
                            dataout.WriteInt(buf.Length);
							dataout.Write(buf);
						}
						else if ((m_contentObj != null) && m_contentObj is byte[])
						{
							byte[] buf = (byte[]) m_contentObj;
                            dataout.WriteInt(buf.Length);
							dataout.Write(buf);
						}
						else
							dataout.WriteInt(0);
						break;
					
					// Covers format 0, where neither setContent overload was called.
					default :

						// Write the actual BYTE_CONTENT
						if (m_contentBytes != null)
						{
							int len = m_contentBytes.Length;
							dataout.WriteInt(len);
							if (len > 0)
							{
								dataout.Write(m_contentBytes);
							}
						}
						else
							dataout.WriteInt(0);
						break;
					
				}
			}
			catch (IOException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}

		private string getXType()
		{
			return m_header.getXType();
		}

		protected void internalSetContent(Object obj)
		{
			m_contentObj = obj;
			if(obj is byte[])
			{
				m_contentFormat = BYTES_CONTENT;
			}
			else
			{
				m_contentFormat = OBJ_CONTENT;
			}
		}

		/// <summary>
		/// Negative lengths are rejected. Up to 8192 bytes are read into one array. Larger sizes
		/// are read in chunks, so memory grows with the data actually read: 20000 gives chunks of
		/// 8192, 8192 and 3616.
		/// </summary>
		private static byte[] readContentBytes(ISonicDataInput datain, int size)
		{
			if (size < 0)
				throw new IOException("Invalid content length: " + size);

			// Read in chunks so that memory grows only with the data actually present
			const int chunkSize = 8192;
			if (size <= chunkSize)
			{
				byte[] bytes = new byte[size];
				datain.Read(bytes);
				return bytes;
			}

			MemoryStream buffer = new MemoryStream();
			byte[] chunk = new byte[chunkSize];
			int remaining = size;
			while (remaining > 0)
			{
				int count = Math.Min(remaining, chunkSize);
				if (count != chunk.Length)
					chunk = new byte[count];
				datain.Read(chunk);
				buffer.Write(chunk, 0, count);
				remaining -= count;
			}
			return buffer.ToArray();
		}

		internal void deserializeContent(ISonicDataInput datain)
		{
			try
			{
				// Read the number of bytes of CONTENT (only if the size is
				// not dumped to stream then will serialize again)
				int size = datain.ReadInt32();
				m_contentBytes = readContentBytes(datain, size);
								
				//Need to check if XType is String
				//If String convert the content to Unicode
				if (getXType().Equals(STRING_CONTENT_TYPE))
				{
					internalSetContent(Encoding.Unicode.GetString(m_contentBytes));
				}
				else
				{
					internalSetContent(m_contentBytes);
				}
				
				// Create the input stream
				m_inmstream = new MemoryStream(m_contentBytes);
			}
			catch (IOException ex)
			{
				throw JMSExceptionUtil.createJMSException(ex);
			}
		}
	}
}
