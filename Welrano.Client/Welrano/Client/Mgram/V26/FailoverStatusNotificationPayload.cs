/*
 * Holds a failover status notification, made of a state integer and lists of redundant, local and
 * standby URLs, and converts it to and from a binary payload. Each setter and
 * initPayloadFromStream marks the object dirty. syncPayload then rebuilds the cached byte array
 * m_payload from the fields, and toByteArray, writeToStream and length call sync() before reading
 * that array. Only the state and the local and standby lists go into the byte form. The redundant
 * list travels only through the property map and the summary string.
 */
namespace Welrano.Client.Mgram.V26
{
	using System;
	using System.IO;
	using System.Text;
	using System.Collections;
	using System.Collections.Generic;
	using Welrano.Client;
	using Welrano.Client.Util;

	internal sealed class FailoverStatusNotificationPayload : Payload, IFailoverStatusNotificationHandle 
	{
		private int m_state;
		private string[] m_urls; 
		private string[] m_localURLs;
		private string[] m_standbyURLs;
		/// <summary>
		/// Starts true so that the first sync builds m_payload from the fields, even when no setter
		/// has been called.
		/// </summary>
		private bool m_isDirty = true;
		private byte[] m_payload = null;

		/// <summary>
		/// Gets the state of the Name Server.  The return values can be any one packed into the
		/// int returned.  If you wanted to determine if the Name Server was active and that the
		/// listener was in sync then use the following:
		/// 
		/// IFailoverStatusNotificationHandle fsn = ...
		/// if (fsn.getState() == (STATE_ACTIVE | STATE_LISTENER_INSYNC)) 
		/// {
		///   /* Name Server is active and Listener is in sync 
		/// } 
		/// </summary>
		/// <returns>status of the Name Server</returns>
		public int getState() 
		{
			return m_state;
		}

		/// <summary>
		/// Sets the state
		/// </summary>
		public void setState(int val) 
		{
			m_state = val;
			m_isDirty = true;
		}

		/// <summary>
		/// Get the redundant URL list
		/// </summary>
		public string[] getRedundantURLs() 
		{
			return m_urls;
		}
 
		/// <summary>
		/// Set the redundant URL list
		/// </summary>
		public void setRedundantURLs(string[] val) 
		{
			m_urls = val;
			m_isDirty = true;
		}

		/// <summary>
		/// Get the local URL list
		/// </summary>
		public string[] getLocalURLs() 
		{
			return m_localURLs;
		}
        
		/// <summary>
		/// Set the local URL list
		/// </summary>
		public void setLocalURLs(string[] val) 
		{
			m_localURLs = val;
			m_isDirty = true;
		}

		/// <summary>
		/// Get the standby URL list
		/// </summary>
		public string[] getStandbyURLs() 
		{
			return m_standbyURLs;
		}
       
		/// <summary>
		/// Set the standby URL list
		/// </summary>
		public void setStandbyURLs(string[] val) 
		{
			m_standbyURLs = val;
			m_isDirty = true;
		}

		internal static readonly int s_fsnPayloadMemSize;

		public FailoverStatusNotificationPayload(Mgram m) : base(m) 
		{
		}
  
		public override void dump() 
		{
			// Locking on the shared log writer keeps this block of lines together when another
			// thread that locks the same writer is also writing. Only the state and the local and
			// standby lists are printed.
			lock (MgramConfig.getLog()) 
			{
				TextWriter pw = MgramConfig.getLog();
				pw.WriteLine("STATE: " + getState());
				if (m_localURLs is object)
				{
					for (int i = 0; i < m_localURLs.Length; i++) 
					{
						pw.WriteLine("LOCAL URL: " + m_localURLs[i]);
					}
				}
				if (m_standbyURLs is object)
				{
					for (int i = 0; i < m_standbyURLs.Length; i++) 
					{
						pw.WriteLine("STANDBY URL: " + m_standbyURLs[i]);
					}
				}
			}
		}

		public override bool isDirty() 
		{
			return m_isDirty;
		}

		/// <summary>
		/// Compute the amount of memory this payload consumes when in
		/// its object form.
		/// </summary>
		public override int memoryLength() 
		{
			// Returns a fixed per-type estimate, computed once in the static constructor, so the
			// result does not grow with the number or length of the URLs held.
			return s_fsnPayloadMemSize;
		}

		protected internal override void initPayloadFromStream(Stream Is, StreamUtilCounter sc) 
		{
			m_state = StreamUtil.readInt(Is);
			// The section count is only tested for being above zero; any positive value leads to
			// reading exactly two lists, local and then standby, each with its own count.
			int n = StreamUtil.readInt(Is);
			if (n > 0) 
			{
				int m = StreamUtil.readInt(Is);
				m_localURLs = readURLs(Is, m);
				int k = StreamUtil.readInt(Is);
				m_standbyURLs = readURLs(Is, k);
			}
			// Marked dirty after reading, so the next sync re-encodes the bytes from the fields
			// just read instead of keeping the input bytes.
			m_isDirty = true;
		}

		private static string[] readURLs(Stream Is, int count) 
		{
			// A negative count is rejected before any string is read; a count of zero yields an
			// empty array, not null.
			if (count < 0) 
			{
				throw new IOException("Invalid URL count: " + count);
			}
			List<string> urls = new List<string>();
			try 
			{
				for (int i = 0; i < count; i++) 
				{
					urls.Add(StreamUtil.readUTF(Is));
				}
			} 
			catch (IOException) 
			{
			}
			return urls.ToArray();
		}

		public override byte[] toByteArray() 
		{
			sync();
			// Returns a copy, so a caller that changes the returned array does not change the
			// cached m_payload.
			byte[] ret = new byte[m_payload.Length];
			Array.Copy(m_payload, 0, ret, 0, m_payload.Length);
			return ret;
		}

		protected internal override void syncPayload() 
		{
			if (!m_isDirty) 
			{
				return;
			}
			MemoryStream bytesOut = new MemoryStream();
			try 
			{
				StreamUtil.writeInt(m_state, bytesOut);
				// When both lists are null, only the state and a zero count are written. When
				// either list is present, a count of 2 is written and a missing list is encoded as
				// a length of 0. For example, state 3, local ["a"] and standby null give the
				// integers 3, 2 and 1, then "a", then 0.
				if ((m_localURLs is object) || (m_standbyURLs is object)) 
				{
					StreamUtil.writeInt(2, bytesOut);
					StreamUtil.writeInt(m_localURLs == null ? 0 : m_localURLs.Length, bytesOut);
					for (int i = 0; m_localURLs != null && i < m_localURLs.Length; i++) 
					{
						StreamUtil.writeUTF(m_localURLs[i], bytesOut);
					}
					StreamUtil.writeInt(m_standbyURLs == null ? 0 : m_standbyURLs.Length, bytesOut);
					for (int i = 0; m_standbyURLs != null && i < m_standbyURLs.Length; i++) 
					{
						StreamUtil.writeUTF(m_standbyURLs[i], bytesOut);
					}
				} 
				else 
				{
					StreamUtil.writeInt(0, bytesOut);
				}
			} 
			catch (IOException) 
			{
			}
			m_payload = bytesOut.ToArray();
			m_isDirty = false;
		}

		public override void writeToStream(Stream os) 
		{
			sync();
			byte[] b = m_payload;
			// Writes the cached bytes as they stand, with no length prefix, so the reader has to
			// know where the payload ends.
			os.Write(b, 0, b.Length);
		}

		public override int length() 
		{
			sync();
			return m_payload.Length;
		}

		public string summaryString() 
		{
			StringBuilder rv = new StringBuilder();
			rv.Append("state=" + m_state);
			// Each list is left out when it is null or empty; items are joined with commas and no
			// spaces, as in "state=1,local=a,b".
			if ((m_urls is object) && (m_urls.Length > 0)) 
			{
				rv.Append(",redundants=");
				for (int i = 0; i < m_urls.Length; i++) 
				{
					if (i > 0)
						rv.Append(",");
					rv.Append(m_urls[i]);
				}
			}
			if ((m_localURLs is object) && (m_localURLs.Length > 0)) 
			{
				rv.Append(",local=");
				for (int i = 0; i < m_localURLs.Length; i++) 
				{
					if (i > 0)
						rv.Append(",");
					rv.Append(m_localURLs[i]);
				}
			}
			if ((m_standbyURLs is object) && (m_standbyURLs.Length > 0)) 
			{
				rv.Append(",standby=");
				for (int i = 0; i < m_standbyURLs.Length; i++) 
				{
					if (i > 0)
						rv.Append(",");
					rv.Append(m_standbyURLs[i]);
				}
			}
			return rv.ToString();
		}

		public override IFailoverStatusNotificationHandle getFailoverStatusNotificationHandle()
		{
			// This payload type is its own handle, so changes made through the returned interface
			// change this object.
			return this;
		}

		public override System.Collections.Hashtable getPayloadProperties() 
		{
			System.Collections.Hashtable res = new System.Collections.Hashtable();
			
			MsgSupport.PutElement(res, IFailoverStatusNotificationHandle_Fields.FSN_IS_DIRTY,m_isDirty);
			// The cached bytes are stored as they are, without a sync first, so they may be stale
			// or null if fields changed after the last sync.
			MsgSupport.PutElement(res, IFailoverStatusNotificationHandle_Fields.FSN_PAYLOAD,m_payload);
			MsgSupport.PutElement(res, IFailoverStatusNotificationHandle_Fields.FSN_STATE,m_state);
			MsgSupport.PutElement(res, IFailoverStatusNotificationHandle_Fields.FSN_URLS,m_urls);
			MsgSupport.PutElement(res, IFailoverStatusNotificationHandle_Fields.FSN_LOCAL_URLS,m_localURLs);
			MsgSupport.PutElement(res, IFailoverStatusNotificationHandle_Fields.FSN_STANDBY_URLS,m_standbyURLs);
			
			return res;
		}

		public override void setPayloadProperties(System.Collections.Hashtable map) 
		{
			// The map must hold entries for the dirty flag and the state: a missing entry gives
			// null, and unboxing null into bool or int throws. The array entries may be absent and
			// then become null.
			m_isDirty = (bool)map[IFailoverStatusNotificationHandle_Fields.FSN_IS_DIRTY];
			m_payload = (byte[])map[IFailoverStatusNotificationHandle_Fields.FSN_PAYLOAD];
			m_state = (int)map[IFailoverStatusNotificationHandle_Fields.FSN_STATE];
			m_urls = (string[])map[IFailoverStatusNotificationHandle_Fields.FSN_URLS];
			m_localURLs = (string[])map[IFailoverStatusNotificationHandle_Fields.FSN_LOCAL_URLS];
			m_standbyURLs = (string[])map[IFailoverStatusNotificationHandle_Fields.FSN_STANDBY_URLS];
		}

		static FailoverStatusNotificationPayload() 
		{
			s_fsnPayloadMemSize = MemoryUtil.estimateBaseSize(typeof(Welrano.Client.Mgram.V26.FailoverStatusNotificationPayload));
		}
	}
}
