/*
 * Holds a channel id with a session key and a digest key, set once in the constructor and read
 * back through getters; the arrays are stored as passed, not copied.
 */
namespace Welrano.Client.Mgram
{
	public class SecurityContext
	{
		private int m_channelId;
		private byte[] m_sessionKey;
		private byte[] m_digestKey;

		public SecurityContext(int channelId, byte[] sessionKey, byte[] digestKey)
		{
		    m_channelId = channelId;
			m_sessionKey = sessionKey;
			m_digestKey = digestKey;
		}

		public int getChannelId()
		{
		    return m_channelId;
		}

		public byte[] getSessionKey()
		{
		    return m_sessionKey;
		}

		public byte[] getDigestKey()
		{
		    return m_digestKey;
		}
	}


}
