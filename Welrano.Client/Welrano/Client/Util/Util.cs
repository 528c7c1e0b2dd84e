/*
 * Encodes and decodes primitive values in byte arrays and formats bytes as hex text. It also
 * provides a sparse vector, an enumerator over a chained hash table, a memory stream and exception
 * types. Multi-byte reads and writes in ArrayUtil put the most significant byte first, except
 * toShort and toInt, which take the low part first. In the tagged value format, one type-code byte
 * comes before the payload. getObjectSize measures an entry so a caller can step past it, and
 * readObject decodes it. Both throw EAssertFailure on an unknown code. Hex turns bytes and ints
 * into hex digits and parses hex strings back into bytes.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;

using Welrano.Client.SonicSystem;


namespace Welrano.Client.Util {

	public sealed class ArrayUtil {
		/// <summary>
		/// The zeroes array is never written, so copying from it is how clear zeroes the first
		/// block of a target.
		/// </summary>
		const int ZEROES_LEN = 500;
		static byte[] zeroes= new byte[ZEROES_LEN];

		private ArrayUtil()	{
		}
		
		public static void clear( byte[] buf) {
			clear( buf, 0, buf.Length);
		}

		/// <summary>
		/// Large ranges are zeroed by doubling. The first 500 bytes come from zeroes, then each
		/// pass copies the zeroed prefix of buf onto the next stretch, so the number of passes
		/// grows logarithmically with length.
		/// </summary>
		public static void clear( byte[] buf, int offset, int length) {
			if(length <= ZEROES_LEN) {
				Array.Copy( zeroes, 0, buf, offset, length);
			}
			else {
				Array.Copy( zeroes, 0, buf, offset, ZEROES_LEN);
				int half = length/2;

				// Worked example: for length 1200, half is 600. At i=500, 500 bytes are copied
				// because 500 <= 600, so 1000 are zero. At i=1000, the remaining 200 are copied. i
				// then becomes 2000 and the loop ends.
				for( int i=ZEROES_LEN; i<length; i<<=1) {
					Array.Copy(  buf, offset, buf, offset+i, 
									(i <= half) ? i : length-i);
				}
			}
		}

		/// <summary>
		/// Reads 8 bytes in big-endian order and reinterprets the bits as an IEEE double without
		/// any numeric conversion.
		/// </summary>
		public static double readDouble( byte[] b, int offset) {
			long longVal = readLong( b, offset);
			double value = BitConverter.Int64BitsToDouble(longVal);
			return value;
		}

		public static float readFloat( byte[] b, int offset) {
			int intVal = readInt( b, offset);
			// Rebuilds the 32-bit pattern and reinterprets it through the machine's own byte
			// order. GetBytes and ToSingle use the same order, so the float bits come out
			// unchanged.
			float value = BitConverter.ToSingle(BitConverter.GetBytes(intVal), 0);
			return value;
		}

		public static long readLong( byte[] b, int offset) {
			// Each byte is cast to long before it is shifted. An int shift of 32 or more would
			// wrap its count and lose the high bytes.
			long longVal = ((long)(0xff & b[offset++])) << 56;
			longVal |= ((long)(0xff & b[offset++])) << 48;
			longVal |= ((long)(0xff & b[offset++])) << 40;
			longVal |= ((long)(0xff & b[offset++])) << 32;
			longVal |= ((long)(0xff & b[offset++])) << 24;
			longVal |= ((long)(0xff & b[offset++])) << 16;
			longVal |= ((long)(0xff & b[offset++])) << 8;
			longVal |= (long)(0xff & b[offset]);
			return longVal;
		}

		public static void writeLong( byte[] b, int offset, long val) {
			b[offset++] = (byte)(val >> 56);
			b[offset++] = (byte)(val >> 48);
			b[offset++] = (byte)(val >> 40);
			b[offset++] = (byte)(val >> 32);
			b[offset++] = (byte)(val >> 24);
			b[offset++] = (byte)(val >> 16);
			b[offset++] = (byte)(val >> 8);
			b[offset] = (byte)val;
		}

		public static int readInt( byte[] b, int offset) {
			// Big-endian: a first byte of 0x80 or more gives a negative int.
			int intVal = (0xff & b[offset]) << 24;
			intVal |= (0xff & b[++offset]) << 16;
			intVal |= (0xff & b[++offset]) << 8;
			intVal |= 0xff & b[++offset];
			return intVal;
		}

		public static void writeInt( byte[] b, int offset, int val) {
			b[offset++] = (byte)(val >> 24);
			b[offset++] = (byte)(val >> 16);
			b[offset++] = (byte)(val >> 8);
			b[offset] = (byte)val;
		}

		/// <summary>
		/// Combines two bytes, high byte first, into one UTF-16 code unit; no character decoding is
		/// done.
		/// </summary>
		public static char readChar( byte[] b, int offset) {
			int b1 = b[offset++];
			int b2 = b[offset];
			return (char)((b1 << 8) + (b2));
		}

		/// <summary>
		/// Rebuilds a 48-bit unsigned value, so the result always lies between 0 and 2^48-1.
		/// </summary>
		public static long read6ByteLong( byte[] b, int offset) {
			long longVal = ((long)(0xff & b[offset++])) << 40;
			longVal |= ((long)(0xff & b[offset++])) << 32;
			longVal |= ((long)(0xff & b[offset++])) << 24;
			longVal |= ((long)(0xff & b[offset++])) << 16;
			longVal |= ((long)(0xff & b[offset++])) << 8;
			longVal |= (long)(0xff & b[offset]);
			return longVal;
		}

		/// <summary>
		/// Returns the total bytes used, counting the 2-byte big-endian count prefix. For prefix
		/// bytes 00 05 the result is 7.
		/// </summary>
		public static int getUTFStringLength( byte[] buffer, int offset) {
			int numElemChars = ( (buffer[offset++] & 0xff) << 8) |
													buffer[offset++] & 0xff;
			// 2 byte length of UTF string + the string's bytes
			return numElemChars + 2;
		}
		
		/// <summary>
		/// Returns the full entry size including the code byte. For an int the result is 5. For a
		/// string with prefix 00 03 it is 1 + 5 = 6. For a byte array of length 10 it is 1 + 4 + 10
		/// = 15. Null codes count only the code byte.
		/// </summary>
		public static int getObjectSize( byte[] buffer, int offset) {
			// get type from first byte
			int code = buffer[offset];
			offset++;
			int length = 1;
			int numElemChars;

			switch( code) {
				case 0: // boolean
					length++;
					break;

				case 1: // byte
					length++;		
					break;

				case 9: // byte array
					numElemChars = ArrayUtil.readInt( buffer, offset);
					// 4 byte length of byte array + length * 1 byte per element
					length += numElemChars + 4;
					break;

				case 3: // char
					length += 2;
					break;

				case 7: // double
					length += 8;	
					break;

				case 6: // float
					length += 4;	
					break;

				case 4: // int
					length += 4;	
					break;

				case 5: // long
					length += 8;	
					break;

				case 2: // short
					length += 2;	
					break;

				case 8: // UTF string
					length += ArrayUtil.getUTFStringLength( buffer, offset);
					break;

				case 10: // null
				case 11: // null argument
					break;

				default:
					throw new EAssertFailure( "Unexpected type code found in stream");

			}
			return length;
		}

		/// <summary>
		/// The offset points at the code byte, and the value is returned boxed. Codes 10 and 11
		/// return an empty string rather than null. Only the byte-array case checks its length
		/// against the buffer.
		/// </summary>
		public static object readObject( byte[] buffer, int offset) {
			// get type from first byte
			int code = buffer[offset];
			offset++;

			switch( code) {
				case 0: // boolean
					return Convert.ToBoolean(buffer[offset]);

				case 1: // byte
					return (buffer[offset]);
					
				case 9: // byte array
					int numElemBytes = ArrayUtil.readInt( buffer, offset);
					offset += 4;
					// The declared count must fit in what remains after the 4-byte length.
					// Otherwise Array.Copy would read past the end or get a negative size.
					if( numElemBytes < 0 || numElemBytes > buffer.Length - offset)
						throw new EAssertFailure( "Unexpected byte array length found in stream");
					byte[] byteArray = new byte[numElemBytes];
					Array.Copy(buffer, offset, byteArray, 0, numElemBytes);
					return byteArray;

				case 3: // char
					return ArrayUtil.readChar( buffer, offset);

				case 7: // double
					return ArrayUtil.readDouble( buffer, offset);

				case 6: // float
					return ArrayUtil.readFloat( buffer, offset);

				case 4: // int
					return ArrayUtil.readInt( buffer, offset);

				case 5: // long
					return ArrayUtil.readLong( buffer, offset);

				case 2: // short
					return ArrayUtil.readShort( buffer, offset);

				case 8: // UTF string
					return getUTFString( buffer, offset);

				case 10: // null
				case 11: // null argument
					return "";
					

				default:
					throw new EAssertFailure( "Unexpected type code found in stream");

			}
		}

		/// <summary>
		/// Writes only the low 48 bits; any higher bits of val are dropped, which matches what
		/// read6ByteLong can return.
		/// </summary>
		public static void write6ByteLong( byte[] b, int offset, long val)	{
			b[offset++] = (byte)(val >> 40);
			b[offset++] = (byte)(val >> 32);
			b[offset++] = (byte)(val >> 24);
			b[offset++] = (byte)(val >> 16);
			b[offset++] = (byte)(val >> 8);
			b[offset] = (byte)val;
		}

		/// <summary>
		/// A first byte of 0x80 or more sets the sign once the value is cast to short.
		/// </summary>
		public static short readShort( byte[] b, int offset) {
			int shortVal = b[offset++] << 8;
			shortVal |= b[offset] & 0xff;
			return (short)shortVal;
		}

		public static void writeShort( byte[] b, int offset, short val) {
			b[offset++] = (byte)(val >> 8);
			b[offset] = (byte)val;
		}

		/// <summary>
		/// Widens every byte of the whole buffer to one char each, with no multi-byte decoding. It
		/// then takes length chars starting just after the 2-byte count.
		/// </summary>
		public static String getString( byte[] b, int offset) {
			int length = ((b[offset++] & 0xff) << 8) | (b[offset] & 0xff);
			char [] c = new char[b.Length];
			b.CopyTo(c, 0);
			return new String( c, offset+1, length);
		}

		/// <summary>
		/// Decodes modified UTF-8 with a 2-byte big-endian prefix counting bytes, not chars. Each
		/// char uses at least one byte, so a char array of utflen is always large enough.
		/// </summary>
		public static String getUTFString( byte[] b, int offset) {
			int utflen = ( (b[offset++] & 0xff) << 8) | (b[offset] & 0xff);
			int i = offset+1;
			char[] str = new char[utflen];

			int c, char2, char3;
			int count = 0;
			int strlen = 0;

			while( count < utflen) {
				c = b[i++] & 0xff;
				// The high nibble picks the form. Values 0 to 7 are one byte, 12 and 13 start two
				// bytes, and 14 starts three. Anything else is rejected. Example: C3 A9 gives
				// ((0x03)<<6) | 0x29 = 0xE9.
				switch( c >> 4) {
					case 0: case 1: case 2: case 3: case 4: case 5: case 6: case 7:
						count++;
						str[strlen++]= (char)c;
						break;
					case 12: case 13:
						count += 2;
						// The count is checked before the continuation bytes are read, so a
						// sequence cannot run past the declared length.
						if( count > utflen)
							throw new EAssertFailure( "Unexpected UTF format found in stream");
						char2 = b[i++] & 0xff;
						if( (char2 & 0xC0) != 0x80)
							throw new EAssertFailure( "Unexpected UTF format found in stream");
						str[strlen++]= (char)(((c & 0x1F) << 6) | 
																(char2 & 0x3F));
						break;
					case 14:
						count += 3;
						if( count > utflen)
							throw new EAssertFailure( "Unexpected UTF format found in stream");
						char2 = b[i++] & 0xff;
						char3 = b[i++] & 0xff;
						if( (((char2 & 0xC0) != 0x80) || ((char3 & 0xC0) != 0x80)))
							throw new EAssertFailure( "Unexpected UTF format found in stream");
						str[strlen++]= (char)(((c & 0x0F) << 12) | 
																((char2 & 0x3F) << 6) | 
																		(char3 & 0x3F));
						break;
					default:
						throw new EAssertFailure( "Unexpected UTF found in stream");
				}
			}
			return new String( str, 0, strlen);

		}

		/// <summary>
		/// Each byte becomes two uppercase digits followed by a space, including after the last
		/// byte.
		/// </summary>
		public static String getHexString( byte[] b) {
			String result = "";
			for( int i=0; i<b.Length; i++)
				result += getHexChar( b[i]) + " ";
			return result;
		}

		public static String getHexChar( byte b) {
			return getHexCharInternal( (byte)( b >> 4)) + getHexCharInternal( b);
		}

		private static String getHexCharInternal( byte b) {
			switch( b&0xf) {
				case 0x0:			return "0";
				case 0x1:			return "1";
				case 0x2:			return "2";
				case 0x3:			return "3";
				case 0x4:			return "4";
				case 0x5:			return "5";
				case 0x6:			return "6";
				case 0x7:			return "7";
				case 0x8:			return "8";
				case 0x9:			return "9";
				case 0xA:		return "A";
				case 0xB:		return "B";
				case 0xC:		return "C";
				case 0xD:		return "D";
				case 0xE:		return "E";
				case 0xF:		return "F";
				default:		return "?";
			}
		}

		// methods for mapping between ints and short arrays 
		public static int toInt( short s0, short s1)	{
			// s0 supplies the low 16 bits and s1 the high 16. Masking s0 stops its sign extension
			// from filling the upper half. For example, toInt(-1, 1) gives 0x0001FFFF.
			return ((s0 & 0xffff)  | (s1 << 16));
		}

		/// <summary>
		/// The layout is a 2-byte count followed by each int big-endian, so the buffer is 4n+2
		/// bytes. The count is cast to short.
		/// </summary>
		public static byte[] IntToByte(int[] addr)	{
			// allocate space for returned buffer
			byte[] buffer = new byte[((addr.Length * 4) + 2)];

			// write the number of ints then all the ints serially
			writeShort( buffer, 0, (short)addr.Length);
			for( int i=0; i<addr.Length; i++)
				writeInt( buffer, (i*4)+2, addr[i]);
			return buffer;
		}

		/// <summary>
		/// b0 is the low byte and b1 the high byte, which is the opposite order from readShort.
		/// </summary>
		public static short toShort( byte b0, byte b1) {
			return (short)((b0 & 0xff) | (b1 << 8));
		}
		
		public static byte[] toBytes( int n)	{
			byte[] bytes = new byte[4];

			writeInt( bytes, 0, n);

			return bytes;
		}

		/// <summary>
		/// Emits two bytes per element, high byte first, so the result has length*2 bytes.
		/// </summary>
		public static byte[] toBytes( short[] array, int offset, int length)
										{
			byte[] bytes = new byte[length*2];
			int index = 0;

			for( int i=offset; i<(offset+length); i++) {
				bytes[index++] =  (byte)((array[i] >> 8) & 0xff);
				bytes[index++] =  (byte)(array[i] & 0xff);
			}
			return bytes;
		}
		
		public static byte[] toBytes( short[] array) {
			return toBytes( array, 0, array.Length);
		}

		/// <summary>
		/// Produces length/2 shorts, high byte first. With an odd length the final byte is ignored
		/// because of the loop bound.
		/// </summary>
		public static short[] toShorts( byte[] array, int offset, int length) {
			short[] shorts = new short[length/2];
			int index = 0;

			for( int i=offset; i<(offset+length-1); i+=2) {
				shorts[index++] = (short)(((array[i] & 0xff) << 8) | 
																(array[i+1] & 0xff));
			}
			return shorts;
		}

		public static short[] toShorts( byte[] array) {
			return toShorts( array, 0, array.Length);
		}

		/// <summary>
		/// Arrays of different lengths are unequal before any element is compared.
		/// </summary>
		public static bool areEqual( byte[] a, byte[] b) {
			int size = a.Length;
			if( size != b.Length)
				return false;
	
			for( int i=0; i<size; i++) {
				if( a[i] != b[i])
					return false;
			}
			return true;
		}

		public static bool areEqual( int[] a, int[] b) {
			int size = a.Length;
			if( size != b.Length)
				return false;
	
			for( int i=0; i<size; i++) {
				if( a[i] != b[i])
					return false;
			}
			return true;
		}

		// Compare the unsigned contents of a[] as an integer
		// goes from msb to lsb if msbFirst = true
		// returns -1 if a < b
		//          0 if a == b
		//          1 if a > b
		public static int compared( byte[] a, byte[] b, bool msbFirst) {
			// Length decides first, so a longer array counts as larger whatever its contents. When
			// msbFirst is true, the scan starts at the last index, making the last element the
			// most significant. Bytes compare as unsigned. Example: with a={1,2}, b={2,1} and
			// msbFirst set, index 1 holds 2 > 1, so the result is 1.
			int length = a.Length;
			
			// first check the lengths
			if( length < b.Length) 
				return -1;
			else if( length > b.Length)
				return 1;

			// if the lengths are equal we check the bytes themselves
			int temp, temp2;
			if( msbFirst)
				for( int i=length-1; i >= 0; i--) {
					temp = a[i] & 0xff;
					temp2 = b[i] & 0xff;
					if( temp < temp2)
						return -1;
					else if( temp > temp2)
						return 1;
				}
			else
				for( int i=0; i<length; i++) {
					temp = a[i] & 0xff;
					temp2 = b[i] & 0xff;
					if( temp < temp2)
						return -1;
					else if( temp > temp2)
						return 1;
				}
			return 0;
		}

		/// <summary>
		/// An empty buffer is not text. Printable ASCII from space up to 0x7F passes, along with
		/// bell, backspace, tab, line and form feeds, carriage return, 0x1A, escape and 0x9B. Any
		/// other byte fails.
		/// </summary>
		public static bool isText( byte[] buffer) {
			int size = buffer.Length;
			if( size == 0) 
				return false;
			
			for( int i=0; i<size; i++) {
				int temp = buffer[i] & 0xff;
				if( (temp<' ') || (temp > 0x7f)) {
					switch( temp) {
						case 0x07: case 0x08: case 0x09: case 0x0a:
						case 0x0b: case 0x0c: case 0x0d:
						case 0x1a: case 0x1b: case 0x9b:
							continue;
						default:
							return false;
					}
				}
			}
			return true;
		}
	};

	/// <summary>
	/// Keeps a sparse list where null marks an empty slot. numNonNull counts occupied slots.
	/// highestNonNull is the last occupied index, or -1. lowestNull is a remembered empty index
	/// below the end, or -1. The list is trimmed whenever its last element is cleared.
	/// </summary>
	public class AutoVec {
		private System.Collections.ArrayList v;
		private int numNonNull = 0;
		private int lowestNull = -1;
		private int highestNonNull = -1;
	
		public AutoVec() {
			InitBlock();
		}
		private void  InitBlock() {
			v = new ArrayList(10);
		}
		/// <summary>
		/// Returns the remembered hole if there is one; otherwise it returns the index just past
		/// the end.
		/// </summary>
		public virtual int FirstEmpty {
			get { 
				if (lowestNull == - 1)
					return v.Count ;
				else
					return lowestNull;
			}
			
		}
		/// <summary>
		/// Grows the list to at least index+1, then stores obj and updates the counters. The update
		/// depends only on whether the slot goes from filled to empty or from empty to filled.
		/// Storing null over null, or a value over a value, changes no bookkeeping.
		/// </summary>
		public virtual void  setElementAt(System.Object obj, int index)	{
			lock( this) {
				System.Object oldel;
				UtilSupport.EnsureListCapacity(v, index + 1);				
				if (v.Count < index + 1)
					UtilSupport.SetSize(v, index + 1);
				try {
					oldel = v[index];
					v[index] = obj;
					if (obj == null) {
						if (oldel != null) {
							numNonNull--;
							if ((lowestNull == - 1) || (index < lowestNull))
								lowestNull = index;
							// Clearing the top element walks back to the previous occupied slot
							// and trims the list there. lowestNull is then dropped if it now falls
							// past the end.
							if (index == highestNonNull)	{
								
								// Find the one closest to the beginning still non-null
								//      if there's some there - otherwise it's -1.
								int i = index - 1;
								for (; i > 0 && v[i] == null; i--)
									;
								
								// Set the highest to that
								highestNonNull = i;
								
								// Trim the list at the new end
								UtilSupport.SetSize(v, highestNonNull + 1);
								
								// Oops - lowestNull > v.size() is possible.
								if (lowestNull >= v.Count)
									lowestNull = - 1;
							}
						}
					}
					else if (oldel == null) {
						// Filling the remembered hole scans forward for the next null. If there is
						// none before the end, lowestNull becomes -1.
						numNonNull++;
						if ((highestNonNull == - 1) || (index > highestNonNull))
							highestNonNull = index;
						if (index == lowestNull) {
							int i = index + 1;
							int len = v.Count;
							for (; i < len && v[i] != null; i++)
								;
							if (i == len)
								lowestNull = - 1;
							else
								lowestNull = i;
						}
					}
				}
				catch (System.IndexOutOfRangeException e1) {
					UtilSupport.WriteStackTrace(e1, Console.Error);
				}
			}
		}
		/// <summary>
		/// Out-of-range indexes return null instead of throwing, so callers cannot tell an empty
		/// slot from one past the end.
		/// </summary>
		public virtual System.Object elementAt(int index)	{
			lock( this) {
				if (index >= v.Count || index < 0)
					return null;
				
				System.Object result = null;
				try {
					result = v[index];
				}
				catch (System.IndexOutOfRangeException e1) {
					UtilSupport.WriteStackTrace(e1, Console.Error);
					return null;
				}
				
				return result;
			}
		}
		/// <summary>
		/// Enumerates the raw list, empty null slots included. The lock covers only creating the
		/// enumerator, not the walk through it.
		/// </summary>
		public virtual System.Collections.IEnumerator elements() {
			lock( this) {
				return v.GetEnumerator();
			}
		}
		/// <summary>
		/// Returns the count of occupied slots. size() instead returns the list length, holes
		/// included.
		/// </summary>
		public virtual int numElements() {
			lock( this) {
				return numNonNull;
			}
		}
		public virtual int size() {
			lock( this) {
				return v.Count;
			}
		}
		/// <summary>
		/// Copies each non-null reference into a new AutoVec at the same index. The elements
		/// themselves are shared, not duplicated.
		/// </summary>
		public System.Object Clone()
		{
			AutoVec newVec = new AutoVec();
			lock(this) {
				for (int i = 0;i < size();i++)
				{
					System.Object obj = elementAt(i);
					if (obj != null)
						newVec.setElementAt(obj,i);
				}
			}
			return newVec;
		}
	}

	/// <summary>
	/// An exception that can carry a second exception, so both stack traces can be reported
	/// together.
	/// </summary>
	public class EAssertFailure : System.ApplicationException
	{
		private System.Exception m_exception;

		public EAssertFailure( String s, System.Exception e) : base(s) {
		m_exception = e;
		}

		public EAssertFailure( System.Exception e) : base( "Assert Failed") {
			m_exception = e;
		}

		public EAssertFailure( String s) : base( s) {
			m_exception = null;
		}

		/// <summary>
		/// Writes this exception's trace to standard error, then the wrapped exception's trace when
		/// one was supplied.
		/// </summary>
		public void printStackTrace()
		{
			UtilSupport.WriteStackTrace(this, Console.Error);
			if ((object) m_exception != null) 
				UtilSupport.WriteStackTrace(m_exception, Console.Error);
		}
	}
	
	/// <summary>
	/// Carries the fixed error id 148 to EGeneralException, with an optional message.
	/// </summary>
	public class EDuplicateKey : EGeneralException 	{
		static readonly int ERROR_ID = 148;

		internal EDuplicateKey() : base( ERROR_ID) {
		}

		internal EDuplicateKey( String message) : base( ERROR_ID, message) {
		}
	}

	/// <summary>
	/// Carries the fixed error id 2000 to EGeneralException, with an optional message.
	/// </summary>
	public class EMessageFormatException : EGeneralException 	{
		static readonly int ERROR_ID = 2000;

		public EMessageFormatException() : base( ERROR_ID) {
		}

		public EMessageFormatException( String estring) : base( ERROR_ID, estring) {
		}
	}

	/// <summary>
	/// A MemoryStream that exposes its backing array directly, avoiding a copy.
	/// </summary>
	public sealed class EnhancedByteArrayOutputStream : MemoryStream
	{
		/// <summary>
		/// GetBuffer returns the internal array, which can be longer than the data written. Only
		/// the first BufferSize bytes are valid.
		/// </summary>
		public byte[] Buffer {
			get {
				return GetBuffer();
			}
		}
		
		public int BufferSize {
			get {
				return ( int) Length;
			}
		}

		public EnhancedByteArrayOutputStream() : base() {
		}

		public EnhancedByteArrayOutputStream( int size) : base( size) {
		}

	}

	/// <summary>
	/// Walks every entry of a LongHashTable bucket by bucket, following each bucket's chain, and
	/// yields either keys or data. The total comes from the table size captured at construction, so
	/// the table should not change during the walk.
	/// </summary>
	public class EnumList : ISizedEnumeration
	{
		LongHashTable table;
		ListItem ptr;
		int count;
		int m_size;
		int index;
		bool keys;
		Object current;
		
		/// <summary>
		/// Starts at bucket 0. If that bucket is empty, it moves on to the first non-empty one.
		/// </summary>
		public EnumList(LongHashTable ht, bool returnKeys)
		{
			table = ht;
			m_size = table.size();
			keys = returnKeys;
			index = count = 0;
			if ((ptr = table.HTab[index]) == null)
				ptr = advance(ptr);
		}
		
		public virtual int size()
		{
			return m_size;
		}
		
		public bool hasMoreElements()
		{
			return (count < m_size);
		}
		
		/// <summary>
		/// Does not check for the end itself; callers rely on hasMoreElements or MoveNext for that.
		/// </summary>
		public Object nextElement()
		{
			ListItem currItem = ptr;
			// An item marked End is the last in its bucket's chain, so the walk moves on to the
			// next non-empty bucket.
			ptr = (!ptr.End) ? ptr.next : advance(ptr);
			count++;
			if (keys == false)
				return currItem.data;
			else
				return currItem.key;
		}
		
		/// <summary>
		/// Steps index forward to the next non-empty bucket below m_capacity. It returns null when
		/// none is left.
		/// </summary>
		private ListItem advance(ListItem p)
		{
			do
			{
				if ((index + 1) < table.m_capacity)
					index++;
				else
					return null;
			}
			while ((p= table.HTab[index]) == null);
			return p;
		}

		public  void Reset() {		
		}
		
		/// <summary>
		/// Stores the next element in current only while the captured count is not yet used up.
		/// </summary>
		public  bool MoveNext() {		
			if (!hasMoreElements())
				return false;
			current = nextElement();
			return true;	
		}
		
		public  Object Current {
			get { return current; }
		}
	}

	/// <summary>
	/// Converts between bytes or integers and uppercase hex text, including multi-line dumps with
	/// offsets.
	/// </summary>
	public class Hex
	{
		private static readonly char[] hexDigits = {
					'0', '1', '2', '3', '4', '5', '6', '7',
					'8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
			
			
		private Hex()
		{
		}
			
				/**
				* Convert a byte array into a String of hexadecimal digits.
				*/
		public static String toString(byte[] ba, int offset, int length)
		{
			// Each byte becomes two digits, high nibble first, so the string is length*2
			// characters.
			char[] buf = new char[length * 2];
			for (int i = 0, j = 0; i < length; i++)
			{
				int k = ba[offset + i];
				buf[j++] = hexDigits[ UtilSupport.URShift(k, 4) & 0x0F];
				buf[j++] = hexDigits[ k & 0x0F];
			}
			return new System.String(buf);
		}
			
		public static String toString(byte [] ba)
		{
			return toString(ba, 0, ba.Length);
		}
				
		/// <summary>
		/// Each int becomes eight digits, most significant first. The unsigned shift keeps negative
		/// values from bringing sign bits into the upper digits.
		/// </summary>
		public static String toString(int[] ia, int offset, int length)
		{
			char[] buf = new char[length * 8];
			for (int i = 0, j = 0; i < length; i++)
			{
				int k = ia[offset + i];
				buf[j++] = hexDigits[UtilSupport.URShift(k, 28) & 0x0F];
				buf[j++] = hexDigits[UtilSupport.URShift(k, 24) & 0x0F];
				buf[j++] = hexDigits[UtilSupport.URShift(k, 20) & 0x0F];
				buf[j++] = hexDigits[UtilSupport.URShift(k, 16) & 0x0F];
				buf[j++] = hexDigits[UtilSupport.URShift(k, 12) & 0x0F];
				buf[j++] = hexDigits[UtilSupport.URShift(k, 8) & 0x0F];
				buf[j++] = hexDigits[UtilSupport.URShift(k, 4) & 0x0F];
				buf[j++] = hexDigits[k & 0x0F];
			}
			return new System.String(buf);
		}
			
		public static String toString(int[] ia)
		{
			return toString(ia, 0, ia.Length);
		}
			
		/**
		* Convert a byte array into a String of hexadecimal digits
		* starting at offset + length - 1 and ending at offset.
		*/
		public static String toReversedString(byte[] b, int offset, int length)
		{
			// Bytes are written from last to first. For example, {0x01, 0x02} gives "0201", so a
			// little-endian number reads as ordinary hex.
			char[] buf = new char[length * 2];
			for (int i = offset + length - 1, j = 0; i >= offset; i--)
			{
				buf[j++] = hexDigits[(UtilSupport.URShift((int)b[i], 4)) & 0x0F];
				buf[j++] = hexDigits[b[i] & 0x0F];
			}
			return new System.String(buf);
		}
			
		/**
		* Convert a byte array into a String of hexadecimal digits
		* starting at b.Length - 1 and ending at 0.
		*/
		public static String toReversedString(byte[] b)
		{
			return toReversedString(b, 0, b.Length);
		}
			
		/// <summary>
		/// For odd lengths, the first digit alone fills the first byte. For example, "ABC" gives
		/// {0x0A, 0xBC}.
		/// </summary>
		public static byte[] fromString(String hex)
		{
			int len = hex.Length;
			byte[] buf = new byte[(len + 1) / 2];
			
			int i = 0, j = 0;
			if ((len % 2) == 1)
				buf[j++] = (byte)fromDigit(hex[i++]);
			
			while (i < len)
			{
				buf[j++] = (byte)((fromDigit(hex[i++]) << 4) | fromDigit(hex[i++]));
			}
			return buf;
		}
			
		/* returns an array of bytes resulting from the interpretation
		* of the argument hex as a hexadecimal number in a little-endian
		* based order just like toReversedString(byte[]) returns where
		* the index in the output byte array relates to (2^8)^index as
		* opposed to traditional (2^4)^index
		*/
		public static byte[] fromReversedString(String hex)
		{
			// Reads pairs from the end of the string, so the last two digits become byte 0. For
			// example, "0A1B" gives {0x1B, 0x0A}.
			int len = hex.Length;
			byte[] buf = new byte[(len + 1) / 2];
			
			int i = 0;
			if ((len % 2) == 1)
				throw new System.ArgumentException("string must have an even number of digits");
			
			while (len > 0)
			{
				buf[i++] = (byte) (fromDigit(hex[--len]) | (fromDigit(hex[--len]) << 4));
			}
			return buf;
		}
			
		/// <summary>
		/// Any n outside 0 to 15, negative ones included, hits the array bounds and is reported as
		/// an ArgumentException.
		/// </summary>
		public static char toDigit(int n)
		{
			try
			{
				return hexDigits[n];
			}
			catch (System.IndexOutOfRangeException)
			{
				throw new System.ArgumentException(n + " is out of range for a hex digit");
			}
		}
				
		/// <summary>
		/// Accepts digits in either case; any other character throws ArgumentException.
		/// </summary>
		public static int fromDigit(char ch)
		{
			if (ch >= '0' && ch <= '9')
				return ch - '0';
			if (ch >= 'A' && ch <= 'F')
				return ch - 'A' + 10;
			if (ch >= 'a' && ch <= 'f')
				return ch - 'a' + 10;
			throw new System.ArgumentException("invalid hex digit '" + ch + "'");
		}
				
		/// <summary>
		/// Uses only the low 8 bits of n, giving exactly two digits.
		/// </summary>
		public static String byteToString(int n)
		{
			char[] buf = { hexDigits[(UtilSupport.URShift(n, 4)) & 0x0F], hexDigits[n & 0x0F] };
			return new System.String(buf);
		}
				
		public static String shortToString(int n)
		{
			char[] buf = { hexDigits[(UtilSupport.URShift(n, 12)) & 0x0F], hexDigits[(UtilSupport.URShift(n, 8)) & 0x0F], hexDigits[(UtilSupport.URShift(n, 4)) & 0x0F],
							hexDigits[n & 0x0F] };
			return new System.String(buf);
		}
		
		/// <summary>
		/// Fills from the right, always eight digits with leading zeros. The unsigned shift makes
		/// -1 come out as "FFFFFFFF".
		/// </summary>
		public static String intToString(int n)
		{
			char[] buf = new char[8];
			for (int i = 7; i >= 0; i--)
			{
				buf[i] = hexDigits[n & 0x0F];
				n = (int) ((uint) n >> 4);
			}
			return new System.String(buf);
		}
				
		public static String longToString(long n)
		{
			char[] buf = new char[16];
			for (int i = 15; i >= 0; i--)
			{
				buf[i] = hexDigits[(int) n & 0x0F];
				n = (long) ((ulong) n >> 4);
			}
			return new System.String(buf);
		}

		/// <summary>
		/// Prints 32 bytes per line as groups of 8 bytes separated by spaces. When length exceeds
		/// 32, a header is added and each line gets its offset, right-aligned to at least four
		/// characters. The prefix m goes before the header and before each label.
		/// </summary>
		public static String dumpString(byte[] data, int offset, int length, String m)
		{
			if (data == null)
				return m + "null\n";
			else
			{
				System.Text.StringBuilder buff = new System.Text.StringBuilder(length * 3);
				
				if (length > 32)
					buff.Append(m).Append("Hexadecimal dump of ").Append(length)
						.Append(" bytes...\n");
				
				int last = offset + length;
				int offsetLength = System.Convert.ToString(length).Length;
				if (offsetLength < 4)
					offsetLength = 4;
				
				while (offset < last)
				{
					String offstr;
					
					if (length > 32)
					{
						offstr = "         " + offset;
						buff.Append(m).Append(offstr.Substring(offstr.Length - offsetLength)).Append(": ");
					}
					
					int i;
					
					// A full group of 8 is printed only while all of its bytes lie before last.
					// For 40 bytes, the second line gets one group covering bytes 32 to 39.
					for (i = 0; i < 32 && (offset + i + 7) < last; i += 8)
					{
						buff.Append(toString(data, offset + i, 8)).Append(' ');
					}

					// Leftover bytes that cannot fill a group of 8 are printed as digit pairs with
					// no separating spaces.
					if (i < 32)
					{
						for (; i < 32 && offset + i < last; i++)
						{
							buff.Append(byteToString(data[offset + i]));
						}
					}
					buff.Append('\n');
					offset += 32;
				}
				return buff.ToString();
			}
		}

		public static String dumpString(byte[] data)
		{
			if (data == null)
				return "null\n";
			else
			{
				return dumpString(data, 0, data.Length, "");
			}
		}

		public static String dumpString(byte[] data, String m)
		{
			if (data == null)
				return "null\n";
			else
			{
				return dumpString(data, 0, data.Length, m);
			}
		}

		public static String dumpString(byte[] data, int offset, int length)
		{
			return dumpString(data, offset, length, "");
		}

		/// <summary>
		/// Prints 8 ints per line, each as eight digits. Offset labels appear only when length
		/// exceeds 8, right-aligned to at least eight characters.
		/// </summary>
		public static String dumpString(int[] data, int offset, int length, String m)
		{
			if (data == null)
				return m + "null\n";
			else
			{
				System.Text.StringBuilder buff = new System.Text.StringBuilder(length * 3);
				
				if (length > 8)
					buff.Append(m).Append("Hexadecimal dump of ").Append(length)
						.Append(" integers...\n");
				
				int last = offset + length;
				int offsetLength = System.Convert.ToString(length).Length;
				if (offsetLength < 8)
					offsetLength = 8;
				
				while (offset < last)
				{
					String offstr;
					
					if (length > 8)
					{
						offstr = "         " + offset;
						buff.Append(m).Append(offstr.Substring(offstr.Length - offsetLength)).Append(": ");
					}

					for (int i = 0; i < 8 && offset < last; i++)
					{
						buff.Append(intToString(data[offset++])).Append(' ');
					}
					buff.Append('\n');
				}
				return buff.ToString();
			}
		}

		public static String dumpString(int[] data)
		{
			return dumpString(data, 0, data.Length, "");
		}

		public static String dumpString(int[] data, String m)
		{
			return dumpString(data, 0, data.Length, m);
		}

		public static String dumpString(int[] data, int offset, int length)
		{
			return dumpString(data, offset, length, "");
		}

		/// <summary>
		/// Appends the value without leading zeros, choosing uppercase or lowercase digits; zero is
		/// written as a single "0".
		/// </summary>
		public static void longToHexString(long num, System.Text.StringBuilder buff, bool upper)
		{
			if( num == 0) {
				buff.Append( hexDigits[0]);
				return;
			}
			bool dumping = false;
			// Shifts from 60 down to 0 one nibble at a time, and dumping turns on at the first
			// nonzero nibble. For example, 0x1F0 appends "1F0". A negative number has a nonzero
			// top nibble, so all sixteen digits appear.
			for( int shift=15*4; shift>-4; shift-=4) {
				long val = (num >> shift) & 0xf;
				if( val > 0)
					dumping = true;
				if( dumping)
					buff.Append( upper ? hexDigits[ val] : hexDigitsLC[ val]);
			}
		}
		/// <summary>
		/// Lowercase digits used by longToHexString when upper is false.
		/// </summary>
		private static readonly char[] hexDigitsLC = {
					'0', '1', '2', '3', '4', '5', '6', '7',
					'8', '9', 'a', 'b', 'c', 'd', 'e', 'f' };
	}
}
