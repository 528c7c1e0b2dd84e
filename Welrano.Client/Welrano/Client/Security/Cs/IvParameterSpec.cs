namespace Welrano.Client.Security.Cs
{
	/**
	* This class specifies an initialization vector (IV). Examples which use IVs
	* are ciphers in feedback mode, e.g., DES in CBC mode.
	
	* <p>This class is used to wrap the IV bytes as passed in by the
	* user.
	*
	* @see Cipher
	*/

	public class IvParameterSpec : AlgorithmParametersSpec
	{
		int m_offset = 0;
		int m_length = 0;

		byte[] m_iv = null;

		/**
		* Create an IvParameterSpec using the bytes in IV starting at offset.
		*/
		public IvParameterSpec(byte[] iv, int offset, int len)
		{
			// The array is stored, not copied, so later changes to it show up in getIV.
			m_iv = iv;
			m_offset = offset;
			m_length = len;
		}
		
		/**
		* Return a new array containing the IV.
		*/
		public byte[] getIV()
		{
			// A zero length or null array gives null rather than an empty array.
			if( m_length == 0 || m_iv == null )
			{
				return null;
			}
			// Offset plus length must lie within the array, or the loop throws
			// IndexOutOfRangeException.
			byte[] myiv = new byte[m_length];
			for( int i = 0; i < m_length; i++ )
			{
				myiv[i] = m_iv[m_offset + i];
			}
			return myiv;
		}
	}
}
