/*
 * Hands out message digests through one shared factory, created on the first
 * getMessageDigestFactory call and reused after that. Each create call builds a new MessageDigest,
 * passing the provider name or null, so callers never share buffered data.
 */
using System;

namespace Welrano.Client.Security.Cs
{
  public class MessageDigestFactory
  {
    private static MessageDigestFactory m_mdfactorySingleton = null;

    public static MessageDigestFactory getMessageDigestFactory()
    {
      if (m_mdfactorySingleton == null)
      {
	    m_mdfactorySingleton = new MessageDigestFactory();
      }
      return m_mdfactorySingleton;
    }

    public IMessageDigest createMessageDigest(String digest, String providername)
    {
	   IMessageDigest temp = MessageDigest.getInstance(digest, providername);
	   return temp;
    }

    public IMessageDigest createMessageDigest(String digest)
    {
	   IMessageDigest temp = MessageDigest.getInstance(digest, null);
	   return temp;
    }
  }
}
