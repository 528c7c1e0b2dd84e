namespace Welrano.Client.Mgram.V26
{
	using System;
	using System.IO;
	using System.Collections;
	using Welrano.Client;
	using Welrano.Client.Util;

	/// <summary>
	/// The Error Payload Type
	/// </summary>
	internal sealed class ErrorPayload : Payload, IErrorHandle 
	{
		/// <summary>
		/// Two 4-byte ints, code then info: 4 + 4 = 8 bytes.
		/// </summary>
		private const int ERROR_PAYLOAD_LEN = 8;

		/// <summary>
		/// m_errCode
		/// </summary>
		private int m_errCode; 

		/// <summary>
		/// m_errInfo
		/// </summary>
		private int m_errInfo;

		/// <summary>
		/// Gets the errInfo property from an Error Payload
		/// </summary>
		public int getErrInfo() 
		{
			return m_errInfo;
		}

		/// <summary>
		/// Sets the errInfo property in an Error Payload
		/// </summary>
		public void setErrInfo(int val) 
		{
			m_errInfo = val;
		}

		/// <summary>
		/// Gets the errCode property from an Error Payload
		/// </summary>
		public int getErrCode() 
		{
			return m_errCode;
		}

		/// <summary>
		/// Sets the errCode property in an Error Payload
		/// </summary>
		public void setErrCode(int val) 
		{
			m_errCode = val;
		}
 
		public override void dump() 
		{
			lock (MgramConfig.getLog()) 
			{
				TextWriter pw = MgramConfig.getLog();
				pw.WriteLine("Error Code: " + getErrCode());
				pw.WriteLine("Error Info: " + getErrInfo());
			}
		}

		internal static readonly int s_errPayloadMemSize;
 
		public ErrorPayload(Mgram m) : base(m) 
		{
		}

		/// <summary>
		/// Always false, because the fields are written directly and there is no cached encoding to
		/// refresh. That is also why syncPayload is empty.
		/// </summary>
		public override bool isDirty() 
		{
			return false;
		}

		/// <summary>
		/// Compute the amount of memory this payload consumes when in
		/// its object form.
		/// </summary>
		public override int memoryLength() 
		{
			// This is a fixed estimate taken once in the static constructor. It does not vary per
			// instance.
			return s_errPayloadMemSize;
		}

		protected internal override void initPayloadFromStream(Stream inputStream, StreamUtilCounter sc) 
		{ 
			// The read order (code, then info) must match writeToStream and toByteArray.
			m_errCode = StreamUtil.readInt(inputStream); 
			m_errInfo = StreamUtil.readInt(inputStream); 
		}

		public override byte[] toByteArray() 
		{ 
			byte[] ret = new byte[ERROR_PAYLOAD_LEN];
			// Offsets 0 and 4 give the same layout as writeToStream.
			ArrayUtil.writeInt(ret, 0, m_errCode); 
			ArrayUtil.writeInt(ret, 4, m_errInfo); 
			return ret; 
		} 

		protected internal override void syncPayload() 
		{
		}

		public override void writeToStream(Stream os) 
		{
			StreamUtil.writeInt(m_errCode, os);
			StreamUtil.writeInt(m_errInfo, os);
		}

		public override int length() 
		{
			return ERROR_PAYLOAD_LEN;
		}

		public override IErrorHandle getErrorHandle()
		{
			return this;
		}

		public override System.Collections.Hashtable getPayloadProperties() 
		{
			System.Collections.Hashtable res = new System.Collections.Hashtable();
			MsgSupport.PutElement(res, IErrorHandle_Fields.ERR_CODE,m_errCode);
			MsgSupport.PutElement(res, IErrorHandle_Fields.ERR_INFO,m_errInfo);
			
			return res;
		}

		public override void setPayloadProperties(System.Collections.Hashtable map) 
		{
			// Both keys must be present and hold boxed ints. A missing key unboxes null and
			// throws.
			m_errCode = (int)map[IErrorHandle_Fields.ERR_CODE];
			m_errInfo = (int)map[IErrorHandle_Fields.ERR_INFO];
		}

		static ErrorPayload() 
		{
			s_errPayloadMemSize = MemoryUtil.estimateBaseSize(typeof(Welrano.Client.Mgram.V26.ErrorPayload));
		}
	}
}
