using System;

namespace Welrano.Client.Security.Cs
{
	// this creates the cipher object May throw null pointer exceptions.
	public class CipherFactory
	{
		//The singleton method to return an instance of the CipherFactory
		public static CipherFactory getCipherFactory()
		{
			// Created lazily on the first call; every later call returns the same instance.
			if (m_mdfactorySingleton == null)
			{
				m_mdfactorySingleton = new CipherFactory();
			}
			return m_mdfactorySingleton;
		}
		
		
		public ICipher createCipher(String transformation, String providername)
		{
			ICipher obj = Cipher.getInstance(transformation, providername);
			return obj;
		}

		public ICipher createCipher(String transformation)
		{
			// Passes a null provider name straight through to Cipher.getInstance.
			ICipher obj = Cipher.getInstance(transformation, null);
			return obj;
		}

		
		//The singleton instance of the CipherFactory
		private static CipherFactory m_mdfactorySingleton = null;

	}
}
