/*
 * Command-line tool and static helpers that protect data with a key phrase. The phrase's SHA
 * digest supplies a DES key, and the data is padded to whole blocks and encrypted. It is stored as
 * Base64 of a 32-bit source length, the ciphertext and a SHA digest of the padded data. Main
 * parses the arguments into instance fields through verifyparams, then start picks the read
 * direction by mode and writes the result to the other file. The readPBEStream overloads reverse
 * readStream: they decode Base64, decrypt, check the digest to catch a wrong phrase or damaged
 * data, and cut off the padding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Welrano.Client.Util;
namespace Welrano.Client.Security.Cs
{

	/// <summary>
	/// Parsed option state lives in instance fields, while DEBUG, PREFIX and the shared string
	/// encrypter are static.
	/// </summary>
	public class PBETool
	{
		
		public PBETool()
		{
		}
		
		
		/// <summary>
		/// verifyparams must run before start, because start reads only the fields it fills;
		/// verifyparams exits the process on bad arguments, so start never sees an unset mode or
		/// phrase.
		/// </summary>
		private static void  Main(System.String[] args)
		{

			PBETool propertiesTool = new PBETool();
			propertiesTool.verifyparams(args);
			
			propertiesTool.start();
			// Waits for console input before the process ends.
			Console.WriteLine("Hit any key...");
			Console.Read();
			Console.Read();
		}
		
		internal virtual void  start()
		{
			
			byte[] rawData = null;
			
			try
			{
				// In decrypt mode the encrypted file is the input and the clear-text file becomes
				// the output; encrypt mode reverses the roles, and the ternaries below follow the
				// same mapping.
				if (m_mode == Cipher.DECRYPT_MODE)
				{
					rawData = PBETool.readPBEStream(m_encryptedfile, m_clear_keyphrase);
				}
				else
				{
					// With no file names given, encrypt mode reads no file, rawData stays null and
					// start returns before opening any output, so only the -x output, if
					// requested, is produced.
					if (m_cleartextfile != null)
						rawData = PBETool.readStream(m_cleartextfile, m_clear_keyphrase);
					if (m_encrypt_pwd)
					{
						// Prints the phrase encrypted by StringEncrypter, independent of any file
						// processing.
						Console.Out.WriteLine(desStringEncrypter.encrypt(m_clear_keyphrase));
					}
				}
			}
			catch (System.IO.IOException e)
			{
				printErrorAndExit("Error: Unable to open file: " + (m_mode == Cipher.DECRYPT_MODE?m_encryptedfile:m_cleartextfile) + ": " + e.Message);
			}
			
			if (rawData == null)
				return ;

			try
			{
				debugMessage("Opening output file: " + (m_mode == Cipher.ENCRYPT_MODE?m_encryptedfile:m_cleartextfile));
				// FileMode.Create replaces an existing output file.
				FileStream fileOutput = new System.IO.FileStream((m_mode == Cipher.ENCRYPT_MODE?m_encryptedfile:m_cleartextfile), System.IO.FileMode.Create);
				
				UtilSupport.WriteOutput(fileOutput, rawData);
				fileOutput.Close();
			}
			catch (System.IO.IOException e)
			{
				if (DEBUG)
					UtilSupport.WriteStackTrace(e, Console.Error);
				printErrorAndExit("Error: Unable to open file: " + (m_mode == Cipher.ENCRYPT_MODE?m_encryptedfile:m_cleartextfile) + ": " + e.Message);
			}
			
		}
		
		/// <summary>
		/// Reads encrypted info, and decrypts it 
		/// </summary>
		/// <param name="infile">file holding PBE encrytped data</param>
		/// <param name="clear_key_phrase">key phrase used to decipher the data</param>
		/// <returns> byte[] clear-text data </returns>
		public static byte[] readPBEStream(System.String infile, System.String clear_key_phrase)
		{
			debugMessage("Opening input file: " + infile);
			// Shares decryptPBEDataStream with the byte-array overload; only the source stream
			// differs.
			FileStream PBEDataInput = new System.IO.FileStream(infile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			
			byte[] clearData = decryptPBEDataStream(PBEDataInput, clear_key_phrase);
			PBEDataInput.Close();
			return clearData;
		}
		
		/// <summary>
		/// Reads encrypted bytes, and decypts them 
		/// </summary>
		/// <param name="pbeData">PBE encrytped data</param>
		/// <param name="clear_key_phrase">key phrase used to decipher the data</param>
		/// <returns> byte[] clear-text data </returns>
		public static byte[] readPBEStream(byte[] pbeData, System.String clear_key_phrase)
		{
			debugMessage("Opening byte array input stream");
			System.IO.MemoryStream PBEDataInput = new System.IO.MemoryStream(pbeData);
			
			byte[] clearData = decryptPBEDataStream(PBEDataInput, clear_key_phrase);
			PBEDataInput.Close();
			return clearData;
		}
		
		
		private static byte[] decryptPBEDataStream(System.IO.Stream pbeData, System.String clear_key_phrase)
		{
			// The whole stored form is Base64 text, so every read below goes through this decoding
			// stream and sees the raw header, ciphertext and digest bytes in that order.
			ICryptoTransform fromBase64 = new FromBase64Transform();
			CryptoStream cryptoIn = new CryptoStream(pbeData, fromBase64, CryptoStreamMode.Read);
			BinaryReader pbeStrInput = new System.IO.BinaryReader(cryptoIn);
			
			// The first field is the unpadded source length written by encryptDataStream with
			// BinaryWriter as a little-endian Int32; a negative value means the input is not in
			// this format.
			int blockSize = pbeStrInput.ReadInt32();
			if (blockSize < 0)
			{
				throw new System.IO.IOException("Unable to decrypt data.  Verify that the data is encrypted.");
			}

			// Recomputes the pad the encrypter used, so blockSize + pad is the ciphertext length.
			// Example: a stored length of 13 with a pad of 3 means 16 ciphertext bytes follow.
			int pad = DESString.computePad(blockSize);
			debugMessage("Decrypting: Block size is: " + blockSize + " pad is: " + pad);
			
			MemoryStream inMemory = new MemoryStream(2048);
			int bytesToRead = blockSize + pad;
			int chunkSize = 1024;
			byte[] buffer = new byte[chunkSize];
			
			do 
			{
				// Shrinking the buffer for the last chunk keeps the read from consuming the digest
				// bytes that follow the ciphertext. Example: 2056 bytes to read gives reads of
				// 1024, 1024, then 8.
				if (bytesToRead < 1024)
				{
					buffer = new byte[bytesToRead];
				}
				int dataRead = UtilSupport.ReadInput(pbeStrInput.BaseStream, buffer, 0, buffer.Length);
				// An early end of stream leaves bytesToRead above zero, which the check below
				// reports as corruption.
				if (dataRead <= 0) break;
				
				inMemory.Write(buffer, 0, dataRead);
				bytesToRead -= dataRead;
			} 
			while (bytesToRead > 0);
			
			if (bytesToRead != 0)
			{
				throw new System.IO.IOException("Encrypted data has been corrupted, and cannot be decrypted.");
			}
			
			buffer = inMemory.ToArray();
			inMemory.Close();
			
			// ReadBytes returns fewer bytes when the stream ends early, hence the length check
			// below.
			byte[] shaData = pbeStrInput.ReadBytes(MessageDigest.SHA_HASH_LENGTH);
			
			int shaBytes = shaData.Length;
			pbeStrInput.Close();
			
			if (shaBytes != MessageDigest.SHA_HASH_LENGTH)
			{
				throw new System.IO.IOException("Encrypted data has been corrupted, SHA hash data could not be read.");
			}
			// The key is derived the same way as in encryptDataStream, so a different phrase
			// yields different plaintext and fails the digest comparison below.
			byte[] desKey = PBETool.makeKey(UtilSupport.ToByteArray(clear_key_phrase));
			byte[] clearData = PBETool.doDES(Cipher.DECRYPT_MODE, desKey, buffer);
			
			// create SHA message digest of the decrypted data, and verify against value embedded in the file
			MessageDigestFactory hashFactory = MessageDigestFactory.getMessageDigestFactory();
			IMessageDigest shaHashGen = hashFactory.createMessageDigest("SHA");
			// The digest covers the decrypted data including padding, matching the encrypter,
			// which hashes its padded buffer.
			shaHashGen.update(clearData);
			byte[] shaHash = shaHashGen.digest();
			if ( (shaHash.Length != MessageDigest.SHA_HASH_LENGTH) || (shaData.Length != MessageDigest.SHA_HASH_LENGTH))
			{
				throw new System.IO.IOException("Error: SHA Message Digest Hash information not available.");
			}
			for (int ix = 0; ix < MessageDigest.SHA_HASH_LENGTH; ix++)
			{
				if (shaHash[ix] != shaData[ix])
				{
					debugMessage("HASH:     " + shaHash);
					debugMessage("EMBEDDED: " + shaData);
					throw new System.IO.IOException("Error: SHA Message Digest Hash does not match original source.  Verify Password used.");
				}
				debugMessage("Comparing hash[" + ix + "] = " + shaHash[ix] + " embedded[" + ix + "] = " + shaData[ix]);
			}
			
			// truncate data back to original size before the DES padding 
			byte[] currentSource = new byte[blockSize];
			{
				// Drops the trailing pad bytes. Example: 16 decrypted bytes with a stored length
				// of 13 return only the first 13.
				System.Array.Copy((System.Array) clearData, 0, (System.Array) currentSource, 0, blockSize);
				clearData = null;
			}

			return currentSource;
		}
		
		/// <summary>
		/// Reads information, and stores it as a DES encrypted base64 string which includes an SHA hash
		/// </summary>
		public static byte[] readStream(System.String infile, System.String clear_key_phrase)
		{
			debugMessage("Encrypting input file: " + infile);
			FileStream clearDataInput = new System.IO.FileStream(infile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			
			byte[] PBEData = encryptDataStream(clearDataInput, clear_key_phrase);
			clearDataInput.Close();
			return PBEData;
		}
		
		/// <summary>
		/// Reads bytes, and stores it as a DES encrypted Base64 UTF-8 encoded byte array which includes an SHA hash
		/// </summary>
		/// <param name="clearData">byte[] array of data to be encrypted, and encoded in base64 </param>
		/// <param name="clear_key_phrase">String password phrase</param>
		/// <returns> byte[]  encrypted Base64 (UTF-8) byte array </returns>
		public static byte[] readStream(byte[] clearData, System.String clear_key_phrase)
		{
			debugMessage("Encrypting clearData byte array ");
			System.IO.MemoryStream clearDataInput = new System.IO.MemoryStream(clearData);
			
			byte[] pbeData = encryptDataStream(clearDataInput, clear_key_phrase);
			clearDataInput.Close();
			return pbeData;
		}
		
		private static byte[] encryptDataStream(System.IO.Stream clearData, System.String clear_key_phrase)
		{
			// Only the bytes from the current position to the end are encrypted, and the length is
			// cast to int because the header stores an Int32.
			long len = clearData.Length - clearData.Position;
			int dataLen = (int)len;
			int pad = DESString.computePad(dataLen);

			debugMessage("Encrypting: Block size is: " + dataLen + " pad is: " + pad);
			// A new array is zero-filled, so the pad bytes past dataLen are zeros.
			byte[] buffer = new byte[dataLen + pad];
			UtilSupport.ReadInput(clearData, buffer, 0, (int) len);
			// This method closes the stream it was given once the data is read.
			clearData.Close();
			
			MemoryStream pbeStrOutput = new System.IO.MemoryStream();
			BinaryWriter pbeStrDataOutput = new System.IO.BinaryWriter(pbeStrOutput);
			
			// Write length of original source prior to padding 
			pbeStrDataOutput.Write(dataLen);
			debugMessage("Encryption: writing block size: " + dataLen);
			
			byte[] desKey = PBETool.makeKey(UtilSupport.ToByteArray(clear_key_phrase));
			// DES output has the same length as the padded buffer, so the ciphertext length is
			// dataLen + pad.
			pbeStrDataOutput.Write(PBETool.doDES(Cipher.ENCRYPT_MODE, desKey, buffer));
			
			// Write SHA message digest of the padded clear data
			MessageDigestFactory hashFactory = MessageDigestFactory.getMessageDigestFactory();
			IMessageDigest shaHashGen = hashFactory.createMessageDigest("SHA");
			
			// Hashes the padded plaintext, not the ciphertext; decryptPBEDataStream compares this
			// against the digest of its decrypted, still padded data.
			shaHashGen.update(buffer);
			byte[] shaHash = shaHashGen.digest();
			pbeStrDataOutput.Write(shaHash);
			
			// Base64 of header, ciphertext and digest, converted to bytes for writing to a file or
			// returning to the caller.
			return UtilSupport.ToByteArray(Convert.ToBase64String(pbeStrOutput.ToArray()));
		}
		
		/// <summary>
		/// Creates a DES key from a password string.  
		/// </summary>
		/// <param name="pwd">clear text password in UTF-8 format</param>
		/// <returns> key suitable for inputing into DES encryption/decryption
		/// </returns>
		/// <exception cref="System.IO.IOException"> when error happens in PBE key creationg
		/// </exception>
		internal static byte[] makeKey(byte[] pwd)
		{
			byte[] key = new byte[DESString.DES_KEY_LENGTH];
			
			try
			{
				// Key bytes come from the SHA digest of the phrase, starting at offset 6; for an
				// 8-byte key that is digest bytes 6 to 13. Any failure here is rethrown as
				// IOException.
				System.Array.Copy((System.Array) PBETool.doSHA(pwd), 6, (System.Array) key, 0, DESString.DES_KEY_LENGTH);
			}
			catch (System.Exception e)
			{
				throw new System.IO.IOException("error: creating encryption key: " + e.ToString());
			}
			return key;
		}
		
		private static byte[] doDES(int mode, byte[] key, byte[] input)
		{
			Cipher cipher = Cipher.getInstance("DES");
			// the input is padded to whole blocks by the caller, not by the cipher
			cipher.setPaddingMode(PaddingMode.None);
			// The mode selects encryption or decryption, so the same method serves both
			// directions.
			cipher.init(mode, key);
			byte[] output = new byte[input.Length];
			// With padding off, the input length must be a whole number of blocks, which callers
			// ensure through computePad; the output has the same length as the input.
			cipher.doFinal(input, 0, (input.Length), output, 0);
			return output;
		}
		
		private static byte[] doSHA(byte[] pwd)
		{
			byte[] output = null;
			MessageDigestFactory factory = MessageDigestFactory.getMessageDigestFactory();
			IMessageDigest messageDigest = factory.createMessageDigest("SHA");
			output = messageDigest.digest(pwd);
			return output;
		}
		
		
		private void  verifyparams(System.String[] args)
		{
			// Options start with "-" where paths use "/", and with "/" otherwise.
			System.String OS = System.IO.Path.DirectorySeparatorChar.ToString();
			if (OS.Equals("/"))
			{
				PREFIX = "-";
			}
			else
			{
				PREFIX = "/";
			}
			
			for (int i = 0; i < args.Length; i++)
			{
				System.String s = args[i];
				if (s.Equals(PREFIX + "m"))
				{
					// A value option fails when it is the last argument or is followed by another
					// option.
					if (i == args.Length - 1 || args[i + 1].StartsWith(PREFIX))
						printErrorAndExit("error: missing mode option");
					i++;
					// Mode names compare case-insensitively, so ENCRYPT and Encrypt both match.
					if (args[i].ToUpper().Equals(PBETool.ENCRYPT_MODE.ToUpper()))
					{
						m_mode = Cipher.ENCRYPT_MODE;
					}
					else if (args[i].ToUpper().Equals(PBETool.DECRYPT_MODE.ToUpper()))
					{
						m_mode = Cipher.DECRYPT_MODE;
					}
					else
					{
						printErrorAndExit("error: invalid mode option specified: " + args[i]);
					}
					debugMessage("Mode is set to: " + m_mode);
				}
				else if (s.Equals(PREFIX + "c"))
				{
					if (i == args.Length - 1 || args[i + 1].StartsWith(PREFIX))
						printErrorAndExit("error: missing clear-text file name");
					m_cleartextfile = args[++i];
					debugMessage("Input is set to: " + m_cleartextfile);
				}
				else if (s.Equals(PREFIX + "e"))
				{
					if (i == args.Length - 1 || args[i + 1].StartsWith(PREFIX))
						printErrorAndExit("error: missing encrypted file name");
					m_encryptedfile = args[++i];
					debugMessage("Output is set to: " + m_encryptedfile);
				}
				else if (s.Equals(PREFIX + "p"))
				{
					if (i == args.Length - 1 || args[i + 1].StartsWith(PREFIX))
						printErrorAndExit("error: missing encryption key phrase");
					m_clear_keyphrase = args[++i];
				}
				else if (s.Equals(PREFIX + "x"))
				{
					// A flag with no value.
					m_encrypt_pwd = true;
				}
				else if (s.Equals(PREFIX + "h"))
				{
					printUsage();
					Environment.Exit(1);
				}
				else
				{
					Console.Error.WriteLine("error: unexpected argument: " + s);
					printUsage();
					Environment.Exit(1);
				}
			}
			
			// m_mode keeps its initial -1 unless a valid -m option was given.
			if (m_mode == - 1)
			{
				printUsage();
				printErrorAndExit("error: Must specify ENCRYPT or DECRYPT for mode.");
			}
			
			if (m_clear_keyphrase == null)
			{
				printUsage();
				printErrorAndExit("error: Must specify encryption key phrase.");
			}

			// Both file names must be given, or neither; with neither, only the -x output in
			// encrypt mode is produced.
			if (((m_cleartextfile == null) && (m_encryptedfile != null)) ||((m_cleartextfile != null) && (m_encryptedfile == null)))
			{
				printUsage();
				printErrorAndExit("error: Must specify both a clear-text file name and an encrypted file name.");
			}
		}
		
		private static void  printUsage()
		{
			System.Text.StringBuilder usage = new System.Text.StringBuilder();
			usage.Append("usage: PBETool (options) ...\n\n");
			usage.Append("options:\n");
			usage.Append("  " + PREFIX + "m <mode>              Indicate the mode to run the PBETool.  \n");
			usage.Append("                         Mode options are:\n");
			usage.Append("                         " + ENCRYPT_MODE + " (default) or " + DECRYPT_MODE + "\n");
			usage.Append("  " + PREFIX + "c <clear-text-file>   Specify the name of clear-text file.\n");
			usage.Append("  " + PREFIX + "e <encrypted-file>    Specify the name of encrypted file.\n");
			usage.Append("  " + PREFIX + "p <pwd-phrase>        Specify the encryption key phrase.\n");
			usage.Append("  " + PREFIX + "x                     Encrypt pwd-phrase, and send encrypted \n");
			usage.Append("                         version to standard output.\n");
			usage.Append("  " + PREFIX + "h                     This help screen.\n");
			// Usage goes to standard error, then the method waits for a key.
			Console.Error.WriteLine(usage);
			
			Console.WriteLine("Hit any key...");
			Console.Read();
		}

		/// <summary>
		/// Ends the process with exit code 1; with DEBUG on, it also prints a stack trace built for
		/// the message.
		/// </summary>
		private static void  printErrorAndExit(System.String errmsg)
		{
			Console.Error.WriteLine(errmsg);
			if (DEBUG)
			{
				System.Exception e = new System.Exception(errmsg);
				UtilSupport.WriteStackTrace(e, Console.Error);
			}

			Environment.Exit(1);
		}

		/// <summary>
		/// Diagnostics go to standard error only when DEBUG is true.
		/// </summary>
		private static void  debugMessage(System.String diagnosticMsg)
		{
			if (DEBUG)
			{
				Console.Error.WriteLine(diagnosticMsg);
			}
		}
		/// <summary>
		/// -1 means no mode has been chosen; otherwise the field holds a Cipher mode constant.
		/// </summary>
		private int m_mode = - 1;
		private static bool DEBUG = false;
		private static System.String ENCRYPT_MODE = "encrypt";
		private static System.String DECRYPT_MODE = "decrypt";
		private System.String m_cleartextfile = null;
		private System.String m_encryptedfile = null;
		private System.String m_clear_keyphrase = null;
		private bool m_verbose = false;
		private bool m_encrypt_pwd = false;
		/// <summary>
		/// Set by verifyparams before printUsage uses it.
		/// </summary>
		private static System.String PREFIX = "";
		/// <summary>
		/// Used by start for the -x option.
		/// </summary>
		private static StringEncrypter desStringEncrypter = new StringEncrypter();
		
		
		/// <summary>
		/// DESString subclass that supplies its salt through getSalt and exposes DESEncrypt as
		/// encrypt.
		/// </summary>
		sealed private class StringEncrypter:DESString
		{
			// salt bytes for the DES functions (placeholder values)
			private static byte[] s_data;
			
			/// <summary>
			/// Fills the salt once, when the class is first used, so every instance shares the same
			/// array.
			/// </summary>
			static StringEncrypter()
			{
				byte[] tmp = new byte[]{0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00};
				tmp[0x02] = (byte) UtilSupport.Identity(0x0000);
				tmp[0x05] = (byte) UtilSupport.Identity(0x0000);
				tmp[0x06] = (byte) UtilSupport.Identity(0x0000);
				tmp[0x0c] = (byte) UtilSupport.Identity(0x0000);
				tmp[0x0d] = (byte) UtilSupport.Identity(0x0000);
				tmp[0x0e] = (byte) UtilSupport.Identity(0x0000);
				tmp[0x0f] = (byte) UtilSupport.Identity(0x0000);
				s_data = tmp;
			}
			
			/// <summary>
			/// Returns the shared array itself rather than a copy.
			/// </summary>
			protected internal override byte[] getSalt()
			{
				return s_data;
			}
			
			internal System.String encrypt(System.String encoded_string)
			{
				return DESEncrypt(encoded_string);
			}
		}
	}
	
}
