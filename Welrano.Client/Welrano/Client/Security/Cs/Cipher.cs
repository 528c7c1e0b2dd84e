/*
 * Wraps a .NET SymmetricAlgorithm behind a stream-style encrypt and decrypt interface. getInstance
 * parses a transformation of the form algorithm/mode/padding/keysize, maps the algorithm name to a
 * CryptoConfig name and creates that algorithm. init then sets the operation mode, key size, key
 * and IV, and discards any transform built earlier. Bytes passed to update or doFinal are written
 * through a CryptoStream into a MemoryStream; both streams are created lazily on the first write.
 * copyout returns only the bytes added since its last call. doFinal flushes the final block,
 * returns what is left and closes the streams, so the next write starts a fresh stream.
 */
using System;
using System.Runtime.InteropServices;

using Provider = Welrano.Client.Security.Cs.Provider;

using System.Security;
using System.Security.Cryptography;
using System.IO;


/**
* This class provides the functionality of a cryptographic cipher for encryption and decryption
* on top of the .NET cryptographic algorithms.<p>
* In order to create a Cipher object, the application calls the Cipher's
* <code>getInstance</code> method, and passes the name of the requested
* <i>transformation</i> to it. Optionally, the name of a provider
* may be specified.<p>
* A transformation is of the form:
* <ul>
* <li>"<i>algorithm/mode/padding/keysize</i>" or
* <p>
* <li>"<i>algorithm</i>"
* </ul>
*/

namespace Welrano.Client.Security.Cs
{
	public class Cipher :ICipher
	{
		/// <summary>
		/// These are the opmode values for init: getCryptor builds an encryptor for 1, a decryptor
		/// for 2, and no transform for any other value.
		/// </summary>
		public  static readonly int ENCRYPT_MODE = 1;
		public static readonly int DECRYPT_MODE = 2;

		// descriptive Algorithms names. These should also be the ones actaully used for
		// specifying cs.cipher transformations
		internal const String AES = "AES";
		internal const String BLOWFISH = "Blowfish" ;
		internal const String DES = "DES";
		internal const String DESEDE = "DESede";
		internal const String RC2 = "RC2";
		internal const String RC4 = "RC4";
		internal const String RC5 = "RC5";
		internal const String TDES = "3DES";
		internal const String TRDES = "TripleDES";
		internal const String AESNET = "Rijndael";

		// Asymmetric algos
		internal const String RSA = "RSA";

		// modes
		internal const String NO_MODE = "NONE";
		internal const String ECB = "ECB";
		internal const String CBC = "CBC";
		internal const String CFB = "CFB";
		internal const String OFB = "OFB";
		internal const String PCBC = "PCBC";

		private int m_opmode = 0;


		/// <summary>
		/// A string such as "DESede/ECB/NoPadding/192" splits into four elements; a null or empty
		/// string, or more than four parts, gives null.
		/// </summary>
		private static String[] ParseTransformation(String transfm)
		{
			if( transfm == null || transfm.Length == 0 )
			{
				return null;
			}
			String[] elements;
			elements = transfm.Split('/');
			if( elements.Length > 4 )
			{
				return null;
			}
			return elements;
		}

		/// <summary>
		/// Matching ignores case: "DESede", "3DES" and "TripleDES" all map to "3DES", and "AES" or
		/// "Rijndael" map to "Rijndael". Blowfish and any unlisted name map to null.
		/// </summary>
		public static String TranslateAlgorithm(String java_algo)
		{
			String dotnetName = null;
			if( java_algo == null || java_algo.Length == 0)
			{
				return null;
			}
			if( java_algo.ToUpper().Equals(DES.ToUpper()) )
			{
				dotnetName = DES;
			}
			else if( java_algo.ToUpper().Equals(DESEDE.ToUpper()) ||
				java_algo.ToUpper().Equals(TDES.ToUpper()) ||
				java_algo.ToUpper().Equals(TRDES.ToUpper()) )
			{
				dotnetName = TDES;
			}
			else if( java_algo.ToUpper().Equals(AES.ToUpper()) ||
				java_algo.ToUpper().Equals(AESNET.ToUpper()) )
			{
				dotnetName = AESNET;
			}
			else if( java_algo.ToUpper().Equals(RC2.ToUpper()) )
			{
				dotnetName = RC2;
			}
			else if( java_algo.ToUpper().Equals(RSA.ToUpper()) )
			{
				dotnetName = RSA;
			}
			else if( java_algo.ToUpper().Equals(BLOWFISH.ToUpper()) )
			{
				dotnetName = null; // .NET does not support blowfish
			}
			return dotnetName;
		}


		/// <summary>
		/// The algorithm is looked up through TranslateAlgorithm, so "DESede/ECB" gives 192 and
		/// "AES" gives 256. An unparsable string or an unknown algorithm gives 0.
		/// </summary>
		private static int GetDefaultKeySizeInBits(String transfm)
		{
			String[] elements = ParseTransformation(transfm);
			if( elements == null )
			{
				return 0;
			}
			String dotnetName = TranslateAlgorithm(elements[0]);
			if( dotnetName == null )
			{
				return 0;
			}
			int ksz = 0;
			if( dotnetName.ToUpper().Equals(DES))
			ksz = 64;
			else if( dotnetName.ToUpper().Equals(TDES))
			{
				ksz = 192;
			}
			else if( dotnetName.ToUpper().Equals(AESNET.ToUpper()) )
			{
				ksz = 256;
			}
			else if( dotnetName.ToUpper().Equals(RC2) )
			{
				ksz = 128;
			}
			else if( dotnetName.ToUpper().Equals(RSA) )
			{
				ksz = 512;
			}
			return ksz;
		}


		int m_blocksize = 0;
		String m_transformation = null;
		String m_providername = null;
		Provider m_provider = null;
		String m_algorithm = null;
		String m_algorithm_NET = null;
		String m_mode = null;
		String m_padding = null;
		String m_strKeysize = null;
		int m_keysize = 0;
		bool m_modeECB = true;
		bool m_algo_set = false;
		private byte[] m_iv = null;
		private byte[] m_key = null;
		byte[] m_salt = null;
		Object m_cipher = null;
		SymmetricAlgorithm m_symalgo = null;
		Type m_type = null;
		ICryptoTransform m_cryptor = null;
		MemoryStream m_memstrm = null;
		CryptoStream m_cryptostrm = null;
		/// <summary>
		/// This is the offset in m_memstrm up to which output has already been handed to callers;
		/// copyout advances it.
		/// </summary>
		long m_startpos = 0;


		public static byte[] GenerateKey(String transfm, int keysz)
		{
			String[] elements = ParseTransformation(transfm);
			Cipher cipher = Cipher.getInstance(transfm);
			return null;
		}

		public static Cipher getInstance(String transfm, String providername)
		{
			Cipher cipher = new Cipher(transfm, providername);
			return cipher;
		}

		public static Cipher getInstance(String transfm)
		{
			Cipher cipher = new Cipher(transfm, null);
			return cipher;
		}

		private Cipher(String transfm, String providername)
		{
			set_parameters(transfm, providername);
			try
			{
				// A null algorithm name makes CryptoConfig throw ArgumentNullException. An unknown
				// name returns null, which leaves m_symalgo null, and several methods then return
				// null, 0 or false.
				m_cipher = CryptoConfig.CreateFromName(m_algorithm_NET);
				m_algo_set = true;
				if((m_cipher as SymmetricAlgorithm) != null)
				{
					m_symalgo = (SymmetricAlgorithm)m_cipher;
				}

				// Only ECB and NoPadding are applied from the transformation, matched without
				// regard to case; any other mode or padding keeps the algorithm's defaults.
				if( m_symalgo != null && m_mode != null && m_mode.ToUpper().Equals(ECB.ToUpper()) )
				{
					m_symalgo.Mode = CipherMode.ECB;
				}
				if( m_symalgo != null && m_padding != null && m_padding.ToUpper().Equals("NOPADDING") )
				{
					m_symalgo.Padding = PaddingMode.None;
				}

				if( m_strKeysize != null && m_strKeysize.Length != 0 )
				{
					// Int32.Parse throws if the fourth element is not a number. An illegal size is
					// refused by setKeysize without an error.
					int ksz = Int32.Parse(m_strKeysize);
					setKeysize(ksz);
				}
			}
			catch(ArgumentNullException e)
			{
				if(Debug.TRACE)
					Welrano.Client.Util.UtilSupport.WriteStackTrace(e, Console.Error);
				throw e;

			}
			catch(System.Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Clearing the transform and both streams makes the next write build a new encryptor or
		/// decryptor for the new opmode and key. The key size is applied before the key.
		/// </summary>
		private void initialize(int opmode, byte[] key, int keysize, AlgorithmParametersSpec aps)
		{
			if( !m_algo_set )
			{
				return;
			}
			m_opmode = opmode;
			m_cryptor = null;
			m_cryptostrm = null;
			m_memstrm = null;
			m_startpos = 0;
			if( keysize != 0 )
			{
				setKeysize(keysize);
			}
			if( key != null )
			{
				setKey(key);
			}
			// Only an IvParameterSpec provides an IV; any other spec, or null, passes null to
			// setIV.
			IvParameterSpec ivps = aps as IvParameterSpec;
			byte[] iv = ivps != null ? ivps.getIV() : null;
			setIV(iv);
		}



		/// <summary>
		/// Sets the cipher mode of the underlying symmetric algorithm.
		///	</summary>
		/// <param name="cipherMode"></param>
		public void setCipherMode(CipherMode cipherMode)
		{
			m_symalgo.Mode = cipherMode;
		}
		/// <summary>
		/// Sets the padding mode of the underlying symmetric algorithm.
		/// </summary>
		/// <param name="paddingMode"></param>
		public void setPaddingMode(PaddingMode paddingMode)
		{
			m_symalgo.Padding = paddingMode;
		}

		public void init(int opmode, byte[] key)
		{
			initialize(opmode, key, 0, null);
		}

		public void init(int opmode, byte[] key, AlgorithmParametersSpec aps)
		{
			initialize(opmode, key, 0, aps);
		}


		private void set_parameters(String transfm, String providername)
		{
			if( transfm == null || transfm.Length == 0 )
			{
				return;
			}
			if( providername == null )
			{
				providername = Provider.Microsoft;
			}
			m_providername = providername;
			m_transformation = transfm;
			String[] elements = ParseTransformation(transfm);
			if( elements == null )
			{
				return;
			}
			if( elements.Length == 0 )
			{
				return;
			}
			m_algorithm = elements[0];
			m_algorithm_NET = TranslateAlgorithm(m_algorithm);
			m_modeECB = true;
			if( elements.Length == 1 )
			{
				return;
			}

			m_mode = elements[1];
			if( m_mode != null && m_mode.ToUpper().Equals(ECB.ToUpper()) )
			{
				m_modeECB = false;
			}

			if( elements.Length > 2 )
			{
				m_padding = elements[2];
			}

			if( elements.Length > 3 )
			{
				m_strKeysize = elements[3];
			}
		}

		/// <summary>
		/// The first non-zero block size read from the algorithm is cached and returned on every
		/// later call.
		/// </summary>
		public int getBlocksize()
		{
			if( m_blocksize != 0 )
			{
				return m_blocksize;
			}
			if( m_symalgo != null)
			{
				m_blocksize = m_symalgo.BlockSize;
			}
			return m_blocksize;
		}

		public byte[] generateKey()
		{
			if(m_symalgo == null)
			{
				return null;
			}
			m_symalgo.GenerateKey();
			m_key = m_symalgo.Key;
			return m_key;
		}

		/// <summary>
		/// If no key has been set, a random one is generated. The result is null when there is no
		/// symmetric algorithm.
		/// </summary>
		public byte[] getKey()
		{
			if( m_key == null)
			{
				generateKey();
			}
			return m_key;
		}

		/// <summary>
		/// A null key generates a random key and returns false. A non-null key returns true even
		/// when there is no algorithm to receive it.
		/// </summary>
		public bool setKey(byte[] key)
		{
			if( key == null )
			{
				generateKey();
				return false;
			}
			if( m_symalgo != null) 
			{
				m_symalgo.Key = key;
				m_key = key;
			}
			return true;
		}

		/// <summary>
		/// The value set by setKeysize is returned in preference to the algorithm's current
		/// KeySize; otherwise the first non-zero KeySize read is cached.
		/// </summary>
		public int getKeysize()
		{
			if( m_keysize != 0 )
			{
				return m_keysize;
			}
			if( m_symalgo != null)
			{
				m_keysize = m_symalgo.KeySize;
			}
			return m_keysize;
		}

		/// <summary>
		/// Zero or an illegal size returns false and leaves the current key size unchanged.
		/// </summary>
		public bool setKeysize(int ksz)
		{
			if( ksz == 0 )
			{
				return false;
			}
			if( !validateKeysize(ksz) )
			{
				return false;
			}
			if( m_symalgo != null )
			{
				m_symalgo.KeySize = ksz;
			}
			m_keysize = ksz;
			return true;
		}

		public int getDefaultKeysize()
		{
			if(m_symalgo == null)
			{
				return 0;
			}
			return m_symalgo.KeySize;
		}

		public bool validateKeysize(int ksz)
		{
			if( ksz <= 0)
			{
				return false;
			}
			if( m_cipher == null)
			{
				return false;
			}
			KeySizes[] legalksizes = null;
			if( isSymmetric())
			{
				legalksizes = m_symalgo.LegalKeySizes;
			}
			else if( isAsymmetric())
			{
				legalksizes = (m_cipher as AsymmetricAlgorithm).LegalKeySizes; 
			}

			if( legalksizes == null)
			{
				return false;
				// Key size can't be Validated.
			}

			// For a range with MinSize 128, MaxSize 256 and SkipSize 64, 192 passes because 192 %
			// 64 = 0, while 200 fails because 200 % 64 = 8.
			for( int i = 0; i < legalksizes.Length; i++)
			{
				if( ksz >= legalksizes[i].MinSize &&
					ksz <= legalksizes[i].MaxSize &&
					(legalksizes[i].SkipSize == 0 || (ksz % legalksizes[i].SkipSize) == 0) )
				{
					return true;
				}
			}
			return false;
		}

		public byte[] generateIV()
		{
			if( m_symalgo == null)
			{
				return null;
			}
			m_symalgo.GenerateIV();
			m_iv = m_symalgo.IV;
			return m_iv;
		}

		/// <summary>
		/// The IV is generated lazily on the first call when none has been set.
		/// </summary>
		public byte[] getIV()
		{
			if(m_iv != null)
			{
				return m_iv;
			}
			generateIV();
			return m_iv;
		}

		public bool setIV(byte[] iv)
		{
			// This returns false only when there is no symmetric algorithm.
			if( m_symalgo == null)
			{
				return false;
			}
			if(iv == null)
			{
				byte[] biv = m_symalgo.IV;
				if(biv == null || biv.Length == 0 )
				{
					m_symalgo.GenerateIV();
					biv = m_symalgo.IV;
				}
				if(biv != null)
				{
					iv = new byte[biv.Length];
				}
			}
			if(iv != null)
			{
				m_iv = iv;
				m_symalgo.IV = iv;
			}
			return true;
		}

		public int getOutputSize(int inlen)
		{
			// getCryptor also creates the crypto stream as a side effect.
			ICryptoTransform cryptor = getCryptor();
			if( cryptor == null)
			{
				return 0;
			}
			int iblocksize = cryptor.InputBlockSize;
			//the above is the byte length of a data stretch used for crypting.  (64 bit blocks for DES)
			//it is NOT the computer word size.
			if( iblocksize == 0 )
			{
				return 0;
			}
			int oblocksize = cryptor.OutputBlockSize;
			int outlen = inlen;

			// Lengths are rounded up to a whole block: with 8-byte blocks, 10 gives ((10 + 8) / 8)
			// * 8 = 16, and 16 stays 16.
			if( (inlen % oblocksize) != 0  )
			{
				outlen = ((inlen + oblocksize) / oblocksize) * oblocksize;
			}
			return outlen;
		}

		/// <summary>
		/// Bytes written here pass through the transform into m_memstrm. A partial block can stay
		/// inside the CryptoStream until more input arrives or finish is called.
		/// </summary>
		private void intake(byte[] input, int offsetin, int inlen)
		{
			CryptoStream cs = getCryptoStream();
			if(cs != null)
			{
				cs.Write(input, offsetin, inlen);
			}
		}

		/// <summary>
		/// Returns how many bytes were produced by this and any earlier writes that have not yet
		/// been copied out. The input is consumed before the output buffer is checked.
		/// </summary>
		public int update(byte[] input, int offsetin, int inlen, byte[] output, int offsetout)
		{
			intake(input, offsetin, inlen);
			byte[] sink = copyout();
			if(sink == null)
			{
				return 0;
			}
			else
			{
				int len = sink.Length;
				if( output == null || len > output.Length - offsetout)
				{
					throw new ArgumentException("output buffer too small!");
				}
				for(int i = 0; i < len; i++)
				{
					output[offsetout + i] = sink[i];
				}
				return len;
			}

		}
		public byte[] update(byte[] input, int offsetin, int inlen)
		{
			intake(input, offsetin, inlen);
			byte[] sink = null;
			return sink;
		}
		public byte[] updateEx(byte[] input, int offsetin, int inlen)
		{
			intake(input, offsetin, inlen);
			byte[] sink = copyout();
			return sink;
		}

		/// <summary>
		/// FlushFinalBlock writes the last block, including padding when encrypting. It can throw,
		/// for example on bad padding when decrypting; in that case the stream state is cleared
		/// before the exception is rethrown, so the cipher can be used again.
		/// </summary>
		private byte[] finish()
		{
			if(m_cryptostrm == null)
			{
				return null;
			}
			try
			{
				m_cryptostrm.FlushFinalBlock();
				m_cryptostrm.Flush();
			}
			catch(Exception e)
			{
				Console.WriteLine(e.StackTrace + " Message = " + e.Message);
				m_cryptostrm = null;
				m_memstrm = null;
				m_cryptor = null;
				m_startpos = 0;
				throw;
			}
			byte[] sink = copyout();

			m_memstrm.SetLength(0);
			m_cryptostrm.Close();
			m_memstrm.Close();
			m_cryptostrm = null;
			m_memstrm = null;
			m_startpos = 0;

			return sink;
		}

		private byte[] copyout()
		{
			// With Position 48 and m_startpos 32, this copies bytes 32 to 47 and moves m_startpos
			// to 48, so each byte is returned only once.
			int lastblock = (int)(m_memstrm.Position - m_startpos);
			if(lastblock == 0 )
			{
				return null;
			}
			int i;
			byte[] finalblock = new byte[lastblock];
			// GetBuffer returns the stream's internal array, which may be longer than the data
			// written; only lastblock bytes from m_startpos are read from it.
			byte[] b1 = m_memstrm.GetBuffer();
			for(i = 0; i < lastblock; i++)
			{
				finalblock[i] = b1[m_startpos + i];
			}
			m_startpos = (long)m_memstrm.Position;
			return finalblock;
		}
		public byte[] doFinal()
		{
			byte[] buffer = finish();
			return buffer;
		}
		public int doFinal(byte[] output, int offsetout)
		{
			byte[] buffer = finish();
			// Zero is returned when no data was written since init or the last doFinal, because no
			// stream existed to flush.
			if(buffer == null)
			{
				return 0;
			}
			if(output.Length < offsetout + buffer.Length)
			{
				throw new ArgumentException("output buffer too small!");
			}
			for(int i = 0; i < buffer.Length; i++)
			{
				output[offsetout + i] = buffer[i];
			}
			return buffer.Length;
		}
		public int doFinal(byte[] input, int offsetin, int inlen, byte[] output, int offsetout)
		{
			intake(input, offsetin, inlen);
			byte[] buffer = finish();
			if(buffer == null)
			{
				return 0;
			}
			if(output.Length < offsetout + buffer.Length)
			{
				throw new ArgumentException("output buffer too small!");
			}
			for(int i = 0; i < buffer.Length; i++)
			{
				output[offsetout + i] = buffer[i];
			}
			return buffer.Length;
		}
		public byte[] doFinal(byte[] input, int offsetin, int inlen)
		{
			intake(input, offsetin, inlen);
			byte[] buffer = finish();
			return buffer;
		}

		public CryptoStream getCryptoStream()
		{
			if(m_cryptostrm != null)
			{
				return m_cryptostrm;
			}
			ICryptoTransform cryptor = getCryptor();
			//instantiate cryptostream
			if( m_cryptostrm == null)
			{
				//instantiate memorystream
				if(m_memstrm == null)
				{
					m_memstrm = new MemoryStream();
				}
				// getCryptor may already have created m_cryptostrm around m_memstrm, so this check
				// avoids wrapping the same memory stream a second time.
				if( m_cryptostrm == null)
				{
					m_cryptostrm = new CryptoStream(m_memstrm, cryptor, CryptoStreamMode.Write);
				}
			}
			return m_cryptostrm;
		}

		/// <summary>
		/// The transform is cached until initialize clears it. Building it also creates the memory
		/// stream and the crypto stream.
		/// </summary>
		private ICryptoTransform getCryptor()
		{
			if( m_cryptor != null)
			{
				return m_cryptor;
			}
			if( m_symalgo == null)
			{
				return null;
			}
			if( m_opmode == ENCRYPT_MODE )
			{
				//instantiate encryptor
				m_cryptor = m_symalgo.CreateEncryptor();
			}
			else if( m_opmode == DECRYPT_MODE)
			{
				//instantiate decryptor
				m_cryptor = m_symalgo.CreateDecryptor();
			}
			//instantiate cryptostream
			if( m_cryptor != null)
			{
				//instantiate memorystream
				if(m_memstrm == null)
				{
					m_memstrm = new MemoryStream();
				}
				if( m_cryptostrm == null)
				{
					m_cryptostrm = new CryptoStream(m_memstrm, m_cryptor, CryptoStreamMode.Write);
				}
			}
			return m_cryptor;
		}

		public Provider getProvider()
		{
			return m_provider;
		}

		public bool isSymmetric()
		{
			if(m_cipher != null && (m_cipher is SymmetricAlgorithm))
				return true;
			return false;
		}

		public bool isAsymmetric()
		{
			if(m_cipher != null && (m_cipher is AsymmetricAlgorithm))
				return true;
			return false;
		}

		public bool isRSA()
		{
			if( m_cipher != null && m_cipher is System.Security.Cryptography.RSA)
				return true;
			return false;
		}
	}
}
