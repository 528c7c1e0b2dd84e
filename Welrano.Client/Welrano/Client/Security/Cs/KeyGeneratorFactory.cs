/*
 * Hands out key generators by derivation method through one shared factory, created on first use.
 * PBKDF1 and any value that is not listed map to KeyGenerator, while SSL and TLS map to
 * SSLKeyGenerator. The provider name plays no part in the choice.
 */
using System;

namespace Welrano.Client.Security.Cs
{
  public class KeyGeneratorFactory
  {
    private static KeyGeneratorFactory m_mdfactorySingleton = null;

    public static KeyGeneratorFactory getKeyGeneratorFactory()
    {
      if (m_mdfactorySingleton == null)
      {
	      m_mdfactorySingleton = new KeyGeneratorFactory();
      }
      return m_mdfactorySingleton;
    }

    public IKeyGenerator createKeyGenerator(KDF keyGenMethod, String  providername)
    {
      switch (keyGenMethod)
      {
          case KDF.PBKDF1:
          default:
              return KeyGenerator.getInstance();
          case KDF.SSL:
          case KDF.TLS:
              return SSLKeyGenerator.getInstance();                
      }
    }

    public IKeyGenerator createKeyGenerator(KDF keyGenMethod)
    {
      return createKeyGenerator(keyGenMethod, null);
    }
  }
}
