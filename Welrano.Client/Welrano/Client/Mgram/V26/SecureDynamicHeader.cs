using Welrano.Client.Security.Cs;

namespace Welrano.Client.Mgram.V26
{
	/// <summary>
	/// Dynamic header of a secure (per-message protected) mgram. It keeps the message key, digest and
	/// security byte; the secure wire layout is not known here, so reading or writing one fails
	/// (the broker must keep QoP security off: no secure mgram is ever exchanged).
	/// </summary>
	internal sealed class SecureDynamicHeader : DynamicHeader
	{
		private readonly IMessageProtection m_mp;
		/// <summary>
		/// Plain header that holds the regular fields; message length reads and writes are passed
		/// to it.
		/// </summary>
		private readonly DefaultDynamicHeader m_default;
		private byte[] m_messageKey;
		private byte[] m_digest;
		private byte m_security;

		internal SecureDynamicHeader(Mgram m, IMessageProtection mp) : base(m)
		{
			m_mp = mp;
			// A new default header for the same mgram.
			m_default = new DefaultDynamicHeader(m);
		}

		/// <summary>
		/// Wraps an existing default header. The base is built from dh and bound to dh's mgram.
		/// </summary>
		internal SecureDynamicHeader(IMessageProtection mp, DefaultDynamicHeader dh) : base(dh, dh.m_mgram)
		{
			m_mp = mp;
			m_default = dh;
		}

		internal override bool getDirty()
		{
			// Key, digest and security are plain fields, so there is never anything to sync.
			return false;
		}

		internal override void dump()
		{
			m_default.dump();
			MgramConfig.getLog().WriteLine("Security: " + m_security);
		}

		public override object protectedClone(Mgram m)
		{
			// The default header is protect-cloned for the new mgram. The key and digest arrays
			// are shared with this header, not copied.
			SecureDynamicHeader dh = new SecureDynamicHeader(m_mp, (DefaultDynamicHeader) m_default.protectedClone(m));
			dh.m_messageKey = m_messageKey;
			dh.m_digest = m_digest;
			dh.m_security = m_security;
			return dh;
		}

		public override void protect()
		{
		}

		internal override void syncDynamicHeader()
		{
		}

		internal override DynamicHeader getNonSecureDynamicHeader()
		{
			return m_default;
		}

		internal override IMessageProtection getMessageProtection()
		{
			return m_mp;
		}

		public override byte getSecurity()
		{
			return m_security;
		}

		internal override void setSecurityAttributeByte(byte val)
		{
			m_security = val;
		}

		public override byte[] getMessageKey()
		{
			return m_messageKey;
		}

		public override void setMessageKey(byte[] val)
		{
			m_messageKey = val;
		}

		public override byte[] getDigest()
		{
			return m_digest;
		}

		public override void setMessageDigest(byte[] val)
		{
			m_digest = val;
		}

		public override int getMessageLength()
		{
			return m_default.getMessageLength();
		}

		public override void setMessageLength(int length)
		{
			m_default.setMessageLength(length);
		}
	}
}
