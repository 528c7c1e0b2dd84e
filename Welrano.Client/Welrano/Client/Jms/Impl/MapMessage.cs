using System;
using System.Collections;

using Welrano.Jms;
using Welrano.Client.Mgram;
namespace Welrano.Client.Jms.Impl
{
	/// <summary> MapMessage Class - Core Implementation of Interface.  MapMessage contains
	/// a map between a string name and an entity, acceptable entities include
	/// the primitives int, byte, etc.
	/// <p>
	/// &lt;H3>Message body
	/// &lt;p> A MapMessage sends zero or more key- value pairs.
	/// 
	/// </summary>
	/// <seealso cref="Sonic.Jms.MapMessage">
	/// </seealso>
	/// <seealso cref="Sonic.Jms.Message">
	/// </seealso>
	public class MapMessage:Message, Welrano.Jms.MapMessage
	{
		/// <summary> The Generic Hash Table used to hold the pairs</summary>
		private System.Collections.Hashtable m_values = null;
		
		/// <summary> New MapMessage constructor, initializes empty hash table
		/// 
		/// </summary>
		public MapMessage():base((short) 3)
		{
			// The initial capacity of 4 only sizes the first allocation. The table grows as pairs
			// are added.
			m_values = new System.Collections.Hashtable(4);
		}
		
		/// <summary> Mgram constructor.  Inflates a MAP from the raw bytes of
		/// a message
		/// 
		/// </summary>
		/// <param name="m">Mgram to be used to create MessageMap from
		/// </param>
		public MapMessage(Welrano.Client.Mgram.IMgram m):base((short) 3, m)
		{
			int numPairs = 0;
			
			Welrano.Client.Mgram.ISonicDataInput input = null;  
			
			// Init Hashtable
			m_values = new System.Collections.Hashtable(4);
			
			// A map built from a received mgram is read-only, so every setter throws
			// MessageNotWriteableException until the body is cleared.
			m_bodyReadOnly = true;
			
			// Get the number of Pairs
			input = (Welrano.Client.Mgram.ISonicDataInput)m_mgram.getPayloadInputStreamHandle();
			// The payload starts with an Int32 pair count, followed by one string key and one
			// object value per pair. convertToMgram writes this same layout. A count of zero or
			// less leaves the map empty.
			numPairs = input.ReadInt32();
			
			// This wraps the same input, so reading continues right after the pair count.
			StreamMessageInputStream ins = new StreamMessageInputStream(input);
			
			for (int i = 0; i < numPairs; i++)
			{
				System.String key = ins.readString();
				System.Object val = ins.readObject();
				// Store the pairs values
				m_values.Add(key, val);
			}
			return ;
		}
		
		/// <summary> Returns an enumerator over the names in the map.
		/// </summary>
		public System.Collections.IEnumerator getMapNames()
		{
			return m_values.Keys.GetEnumerator();
		}
		
		/// <summary> Serializes the MessageMap back to the Mgram (raw bytes)
		/// format
		/// <p>Will be used to deliver the bytes to and from the transport layer
		/// 
		/// </summary>
		/// <param name="mgram">The mgram to data to container to represent this message will be placed
		/// </param>
		/// <throws>  JMSException if error occurs</throws>
		public  void  convertToMgram(Welrano.Client.Mgram.IMgram mgram)
		{
			// The cast makes this a plain reference null check. It throws before any header is
			// written.
			if ((System.Object) mgram == null)
				throw new System.NullReferenceException("Mgram is NULL");
			// Add Jms Headers
			base.convertToMgram(mgram);
			// Get the destination Mgrams Output Buffer
			Welrano.Client.Mgram.ISonicDataOutput output = (Welrano.Client.Mgram.ISonicDataOutput)mgram.getPayloadOutputStreamHandle();
			
			// The count is written ahead of the pairs, and the reader loops exactly this many
			// times. Every entry must therefore be written below.
			int numPairs = m_values.Count;
			
			// Write number of pairs
			output.WriteInt(numPairs);
			
			// Hashtable key order is unspecified, so pairs may go out in any order. The reader
			// rebuilds the map by key and does not depend on that order.
			System.Collections.IEnumerator iterator = m_values.Keys.GetEnumerator();
			
			StreamMessageOutputStream outs = new StreamMessageOutputStream(output);
			
			while (iterator.MoveNext())
			{
				//keys
				System.String key = (System.String) iterator.Current;
				outs.writeString(key);
				// data
				System.Object val = m_values[key];
				outs.writeObject(val);
			}
			return ;
		}
		
		/// <summary> Get the named value as a bool
		/// 
		/// </summary>
		/// <param name="name">name of the pair
		/// </param>
		/// <returns> value of the pair
		/// </returns>
		/// <throws>  JMSException if error </throws>
		public bool getBoolean(System.String name)
		{
			bool ret = false;
			// A missing name yields null, which matches neither branch, so it throws
			// MessageFormatException. A null name makes the Hashtable indexer throw
			// ArgumentNullException first.
			System.Object val = m_values[name];
			if (val is bool)
				ret = ((bool) val);
			else if (val is System.String)
			{
				try
				{
					// Convert.ToBoolean accepts "true" and "false" in any case. Any other text
					// gives false instead of an error.
					ret = System.Convert.ToBoolean((System.String) val);
				}
				catch (System.Exception)
				{
					return false;
				}
			}
			else
				throw new MessageFormatException("");
			return ret;
		}
		
		/// <summary> read a Byte in the map
		/// 
		/// </summary>
		/// <param name="name">Byte name
		/// </param>
		/// <returns> Byte value
		/// </returns>
		/// <throws>  JMSException if error fetching map value </throws>
		public byte getByte(System.String name)
		{
			byte b = 1;
			System.Object val = m_values[name];
			if (val is byte)
				b = ((byte) val);
			else if (val is System.String)
				b = System.Convert.ToByte((System.String) val);
			else
				throw new MessageFormatException("");
			return b;
		}
		
		/// <summary> read a Short in the map
		/// 
		/// </summary>
		/// <param name="name">Short name
		/// </param>
		/// <returns> Short value
		/// </returns>
		/// <throws>  JMSException if error fetching map value </throws>
		public short getShort(System.String name)
		{
			short s = 0;
			System.Object val = m_values[name];
			// Only narrower types widen. An int stored under this name throws
			// MessageFormatException.
			if (val is short)
				s = ((System.Int16) val);
			else if (val is byte)
				s = (System.Convert.ToInt16((byte) val));
			else if (val is System.String)
				s = (System.Convert.ToInt16((System.String) val));
			else
				throw new MessageFormatException("");
			return s;
		}
		
		/// <summary> read a Char (as a 2 byte unicode) out by name
		/// 
		/// </summary>
		/// <param name="name">name of the char
		/// </param>
		/// <returns> Char value
		/// </returns>
		/// <throws>  JMSException if error fetching map value</throws>
		public char getChar(System.String name)
		{
			char c = '\x0000';
			System.Object val = m_values[name];
			if (val is char)
				c = ((char) val);
			else
			{
				// A missing name throws NullReferenceException here, not MessageFormatException as
				// in the other getters.
				if (val == null)
					throw new System.NullReferenceException("");
				else
					throw new MessageFormatException("");
			}
			return c;
		}
		
		/// <summary> read a Int value
		/// 
		/// </summary>
		/// <param name="name">name of the int
		/// </param>
		/// <returns> int value
		/// </returns>
		/// <throws>  JMSException if error fetching map value</throws>
		public int getInt(System.String name)
		{
			int i = 0;
			System.Object val = m_values[name];
			// A long is rejected here even when its value fits in an int.
			if (val is int)
				i = ((System.Int32) val);
			else if (val is byte)
				i = (System.Convert.ToInt32((byte) val));
			else if (val is System.Int16)
				i = (System.Convert.ToInt32((System.Int16) val));
			else if (val is System.String)
				i = (System.Convert.ToInt32((System.String) val));
			else
				throw new MessageFormatException("");
			return i;
		}
		
		/// <summary> read a long by name.
		/// 
		/// </summary>
		/// <param name="name">name of the long
		/// </param>
		/// <returns> long value
		/// </returns>
		/// <throws>  JMSException if the value cannot be converted. </throws>
		public long getLong(System.String name)
		{
			long l = 0L;
			System.Object val = m_values[name];
			if (val is long)
				l = ((System.Int64) val);
			else if (val is byte)
				l = (System.Convert.ToInt64((byte) val));
			else if (val is System.Int16)
				l = (System.Convert.ToInt64((System.Int16) val));
			else if (val is System.Int32)
				l = (System.Convert.ToInt64((System.Int32) val));
			else if (val is System.String)
				l = (System.Convert.ToInt64((System.String) val));
			else
				throw new MessageFormatException("");
			return l;
		}
		
		/// <summary> read a float by name.
		/// 
		/// </summary>
		/// <param name="name">name of the float
		/// </param>
		/// <returns> float value
		/// </returns>
		/// <throws>  JMSException if the value cannot be converted. </throws>
		public float getFloat(System.String name)
		{
			float f = 0.0f;
			System.Object val = m_values[name];
			// A stored double is rejected rather than narrowed.
			if (val is float)
				f = ((System.Single) val);
			else if (val is System.String)
				f = (System.Convert.ToSingle((System.String) val));
			else
				throw new MessageFormatException("");
			return f;
		}
		
		/// <summary> read a double by name.
		/// 
		/// </summary>
		/// <param name="name">name of the double
		/// </param>
		/// <returns> double value
		/// </returns>
		/// <throws>  JMSException if the value cannot be converted. </throws>
		public double getDouble(System.String name)
		{
			double d = 0.0;
			System.Object val = m_values[name];
			if (val is double)
				d = ((System.Double) val);
			else if (val is float)
				d = (System.Convert.ToDouble((float) val));
			else if (val is System.String)
				d = (System.Convert.ToDouble((System.String) val));
			else
				throw new MessageFormatException("");
			return d;
		}
		
		/// <summary> read a string by name.
		/// 
		/// </summary>
		/// <param name="name">name of the string
		/// </param>
		/// <returns> string value
		/// </returns>
		/// <throws>  JMSException if the value cannot be converted. </throws>
		public System.String getString(System.String name)
		{
			System.String ret = null;
			System.Object val = m_values[name];
			// Booleans are lowercased, so true gives "true" rather than "True".
			if (val is bool)
				ret = System.Convert.ToString((bool) val).ToLower();
			else if (val is byte)
				ret = System.Convert.ToString((byte) val);
			else if (val is char)
				ret = System.Convert.ToString((char) val);
			else
			{
				if (val is double)
				{
					// A new CultureInfo gives a writable NumberFormat. "en-US" fixes '.' as the
					// decimal separator whatever the thread culture is. With "R", 2.0 becomes "2"
					// and 1.5 becomes "1.5".
					System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
					System.Globalization.NumberFormatInfo nf = ci.NumberFormat;
					nf.NumberDecimalDigits = 1;
					ret = ((double) val).ToString("R", nf);
				}
				else if (val is float)
				{
					System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
					System.Globalization.NumberFormatInfo nf = ci.NumberFormat;
					nf.NumberDecimalDigits = 1;
					ret = ((float) val).ToString("R", nf);
				}
				else if (val is int)
					ret = System.Convert.ToString((int) val);
				else if (val is long)
					ret = System.Convert.ToString((long) val);
				else if (val is System.Int16)
					ret = (System.Convert.ToString((System.Int16) val));
				else if (val is System.String)
					return (System.String) val;
				else if (val == null)
					return null;
				else
					throw new MessageFormatException("");
			}
			return ret;
		}
		
		/// <summary> read a bytearray by name.
		/// 
		/// </summary>
		/// <param name="name">name of the byte array
		/// </param>
		/// <returns> byte array
		/// </returns>
		/// <throws>  JMSException if the value is not a byte array. </throws>
		public byte[] getBytes(System.String name)
		{
			System.Object val = m_values[name];
			if (val == null)
				return null;
			// The stored array itself is returned, so changes the caller makes to it change the
			// map.
			if (val is byte[])
				return (byte[]) val;
			else
				throw new MessageFormatException("");
		}
		
		/// <summary> read an object by name.
		/// 
		/// </summary>
		/// <param name="name">name of the object
		/// </param>
		/// <returns> the object value
		/// </returns>
		public System.Object getObject(System.String name)
		{
			
			System.Object val = m_values[name];
			// No type check is done, and a missing name returns null.
			return val;
		}
		
		/// <summary> set the bool pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the bool value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setBoolean(System.String name, bool propertyValue)
		{
			// The read-only check runs before the name check, so a read-only message reports
			// not-writeable even for an empty name.
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the byte pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the byte value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setByte(System.String name, byte propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the short pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the short value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setShort(System.String name, short propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the char pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the char value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setChar(System.String name, char propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the int pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the int value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setInt(System.String name, int propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary>
		/// set the long pair by it's name.
		/// </summary>
		/// <param name="name">name of the pair to set</param>
		/// <param name="propertyValue">the long</param>
		/// <throws>  JMSException  if the message body is read-only.</throws>
		public void  setLong(System.String name, long propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the float pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the float value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setFloat(System.String name, float propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the double pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the double
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setDouble(System.String name, double propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the String pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the String
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setString(System.String name, System.String propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			// A null value is stored as an entry. itemExists then returns true, and getString
			// returns null.
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the byte array pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the byte array value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setBytes(System.String name, byte[] propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			// The caller's array is stored without copying, so later edits to it change the value
			// that is sent.
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> set the byte array pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValueArray"> the byte array value
		/// </param>
		/// <param name="offset">index to start copying from
		/// </param>
		/// <param name="length">the number of bytes to add</param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setBytes(System.String name, byte[] propertyValueArray, int offset, int length)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			// Only the slice is copied, so the caller's array can change afterwards. Offset 2 and
			// length 3 on a 10-byte array store its bytes 2 to 4. A negative length throws at
			// allocation. A slice running past the end makes Array.Copy throw.
			byte[] b = new byte[length];
			System.Array.Copy(propertyValueArray, offset, (System.Array) b, 0, length);
			
			m_values[name] = b;
			return ;
		}
		
		/// <summary> set the Object pair by it's name.
		/// 
		/// </summary>
		/// <param name="name">name of the pair to set
		/// </param>
		/// <param name="propertyValue">the Object value
		/// </param>
		/// <throws>  JMSException  if the message body is read-only. </throws>
		public void  setObject(System.String name, System.Object propertyValue)
		{
			assertWriteEnabled();
			assertSettableMapName(name);
			
			m_values[name] = propertyValue;
			
			return ;
		}
		
		/// <summary> Clear Message Map Body, values, to be reused.</summary>
		public void  clearBody()
		{
			// The base state is cleared first, then the pairs are replaced with a fresh empty
			// table.
			base.clearBody();
			// Remove the Map
			m_values = null;
			// Init the Hashtable, size 4
			m_values = new System.Collections.Hashtable(4);
		}
		
		/// <summary> Whether a property value exists</summary>
		public bool itemExists(System.String name)
		{
			// A null name makes ContainsKey throw ArgumentNullException.
			return m_values.ContainsKey(name);
		}
		
		/// <summary> Asserts the name given to one of the set methods is valid</summary>
		private void  assertSettableMapName(System.String name)
		{
			// Names are checked only on set. Getters accept any name and simply find nothing.
			if (name == null || (name.Length) == 0)
				throw new System.ArgumentException("Property names cannot be null or empty strings");
		}
		
		/// <summary> Throws a MessageNotWriteable exception if the current mode is Readonly</summary>
		private void  assertWriteEnabled()
		{
			if (m_bodyReadOnly)
				throw new MessageNotWriteableException("Message body is Read-Only");
		}
		
		///<summary>Get the number of bytes in the body of the message. Overridden
		/// to set the actual size of the message when queried.</summary>
		/// <returns> int - the number of bytes in a message</returns>
		public override int getBodySize()
		{
			if (m_bodySizeNotSet)
			{
				// The size is measured by serializing the whole message, headers included, into a
				// scratch mgram. The raw body length of that mgram is then taken as the result.
				Welrano.Client.Mgram.IMgram m = Welrano.Client.Mgram.MgramFactory.getMgramFactory().createMgram(true);
				// This is OK as the Messages all convert Properties and Headers to the new Mgram
				convertToMgram(m);
				m_bodySize = m.getRawBody().Length;
				// The flag is cleared only after a successful conversion. If conversion throws,
				// the next call measures again.
				m_bodySizeNotSet = false;
			}
			
			return m_bodySize;
		}
	}
}
