/*
 * Holds the sideband fields of a message (body type, type, message id, correlation id, reply-to,
 * timestamp, routing path and properties) and converts them to and from a byte buffer. The buffer
 * starts with a 4-byte total length, then the body type, then a flags short, then only the flagged
 * fields in a fixed order. Each string field is kept both as a string and as encoded bytes:
 * setters fill both, parsing fills only the bytes, and getters decode on first use. Setters mark
 * the object dirty, and sync() rebuilds the buffer through getNewByteArray before any method that
 * hands out bytes or lengths. The read-only flag makes mutators throw and stops sync from
 * rebuilding.
 */
using System;
using System.Collections;				// ICollection
using System.IO;						// IOException, EOFException
using Welrano.Client.Util;				// EnhancedByteArrayOutputStream, ArrayUtil, TypedOutputStream, StreamUtil, Wrapper, EAssertFailure, StringUtil
using Welrano.Client.Mgram;				// ISidebandData

namespace Welrano.Client.Mgram.V26{

/*
   A utility class for handling sideband information.
   NOTE: After converting to a byte array, the 4 byte int
         containing the length of the sideband data will
         contain the total length of the sideband data.
   Created on 2/22/2002
*/

public class SidebandData : ISidebandData, ICloneable {
   // These bits indicate which sideband objects are in the sideband buffer.
   internal const short TYPE_FLAG            = 0x1;
   /// <summary>
   /// getNewByteArray and fromByteArray test the same bit values as literals rather than through
   /// these constants, so changing a constant here alone does not change the wire format.
   /// </summary>
   internal const short MESSAGEID_FLAG       = 0x2;
   internal const short CORRELATION_ID_FLAG  = 0x4;
   internal const short REPLY_TO_FLAG        = 0x8;
   internal const short TIMESTAMP_FLAG       = 0x10;
   internal const short ROUTING_FLAG         = 0x20;
   internal const short PROPERTIES_FLAG      = 0x40;
   internal const short GSA_PUB_FLAG         = 0x100;

   /// <summary>
   /// Written as a short directly after the 4-byte length field.
   /// </summary>
   internal short m_bodyType;
   internal string m_type;
   internal string m_correlationID;
   internal string m_replyTo;
   /// <summary>
   /// Zero means absent: getNewByteArray sets bit 0x10 only for a nonzero timestamp, so a timestamp
   /// of 0 is never serialized.
   /// </summary>
   internal long m_timestamp;
   internal string m_routing;
   /// <summary>
   /// Encoded form of m_routing; the routing setters re-encode it after every change, and when it
   /// is present it is what gets serialized.
   /// </summary>
   internal byte[] m_routingUTF;
   /// <summary>
   /// Both ids are written only when m_hasMessageID is set, after the prefix and in the order
   /// broker id, then message id.
   /// </summary>
   internal long m_brokerID;
   internal long m_messageID;
   /// <summary>
   /// Null until getProperties, setProperties or a parse that finds at least one property.
   /// </summary>
   private System.Collections.Hashtable m_properties;

   //---------------------------
   //   GET/SET methods
   //
   
   //------------------------------------------

   public virtual short getBodyType() {
      return m_bodyType;
   }
   /// <summary>
   /// Like every setter here it checks the read-only flag, stores the value and marks the object
   /// dirty so the next sync reserializes.
   /// </summary>
   public virtual void setBodyType(short val) {
      checkReadOnly();
      m_bodyType = val;
      m_sidebandDirty = true;      
   }

   //------------------------------------------

   public virtual string getType() {
      // After fromByteArray only the byte form is loaded, so the string is decoded here once and
      // cached; if decoding throws, the getter returns null.
      if(m_type==null && m_typeUTF!=null) {
         try {
            m_type = StringUtil.UTFToString(m_typeUTF,0);
         }
         catch(System.IO.IOException  ) {/* IGNORED */}
      }
      return m_type;
   }
   public virtual void setType(string val) {
      checkReadOnly();
      m_type = val;
      
      // Null or "" clears the byte form. Because m_type then holds "" rather than null, neither
      // flag check in getNewByteArray passes and no type is written.
      if(val != null && !val.Equals(""))
         try { 
            m_typeUTF = StringUtil.stringToUTF(val);
         }
         catch(System.IO.IOException  ) {/* IGNORED */}
      else
         m_typeUTF = null;

      m_sidebandDirty = true;
   }

   //------------------------------------------

   public virtual long getBrokerID() {
      return m_brokerID;
   }

   //------------------------------------------

   public virtual long getConnectionAndLocalID() {
      // Returns the message id half of the pair stored by setMessageID or read from a buffer.
      return m_messageID;
   }

   //------------------------------------------

   public virtual string getCorrelationID() {
      if(m_correlationID==null && m_correlationIDUTF!=null) {
         try {
            m_correlationID = StringUtil.UTFToString(m_correlationIDUTF,0);
         }
         catch(System.IO.IOException  ) {/* IGNORED */}
      }
      return m_correlationID;
   }
   public virtual void setCorrelationID(string val) {
      checkReadOnly();
      m_correlationID = val;
      
      // Same encoding rule as setType: an empty or null id clears the byte form and is then left
      // out of the buffer.
      if(val != null && !val.Equals(""))
         try { m_correlationIDUTF = StringUtil.stringToUTF(val); }
         catch(System.IO.IOException  ) {/* IGNORED */}
      else
         m_correlationIDUTF = null;

      m_sidebandDirty = true;
   }

   //------------------------------------------

   public virtual string getReplyTo() {
      if(m_replyTo==null && m_replyToUTF!=null) {
         try {
            m_replyTo = StringUtil.UTFToString(m_replyToUTF,0);
         }
         catch(System.IO.IOException  ) {/* IGNORED */}
      }
      return m_replyTo;
   }
   public virtual void setReplyTo(string val) {
      checkReadOnly();
      m_replyTo = val;
            
      if(val != null && !val.Equals(""))
         try { m_replyToUTF = StringUtil.stringToUTF(val); }
         catch(System.IO.IOException  ) {/* IGNORED */}
      else
         m_replyToUTF=null;

      m_sidebandDirty = true;
   }

   //------------------------------------------

   public virtual string getRouting() {
      if(m_routing==null && m_routingUTF!=null) {
         try {
            m_routing = StringUtil.UTFToString(m_routingUTF,0);
         }
         catch(System.IO.IOException  ) {/* IGNORED */}
      }
      
      // Null only when neither form is set or decoding failed.
      if(m_routing==null) {
         // Both are null - return null
         return null;
      }
      
      // Returns the head of the path. "::" is searched before "$$", so "a::b$$c" gives "a", "x$$y"
      // gives "x", and a path with no delimiter is returned whole.
      int index = -1;
      if((index=m_routing.IndexOf("::")) != -1)
         return m_routing.Substring(0,index);

      if((index=m_routing.IndexOf("$$")) != -1)
         return m_routing.Substring(0,index);

      return m_routing; 
      // In old brokers, the first node in the list could be the nodename followed
      // by '$$', in this case, we still return the right thing!!!
   }

   //------------------------------------------

   public virtual void setRouting(string val) {
      checkReadOnly();
      m_routing = val;
            
      if(m_routing != null && !m_routing.Equals(""))
         try { m_routingUTF = StringUtil.stringToUTF(m_routing); }
         catch(System.IO.IOException  ) {/* IGNORED */}
      else
         m_routingUTF = null;

      m_sidebandDirty = true;
   }

   //------------------------------------------

   public virtual bool getGSAPublication() {
      return m_isGSAPublication;
   }
   public virtual void setGSAPublication(bool val) {
      checkReadOnly();
      m_isGSAPublication = val;
            
      m_sidebandDirty = true;
   }
   
   //------------------------------------------

   public virtual ArrayList
   getAllRouting(){
      ArrayList strs = new ArrayList(10);

      if(m_routing == null && m_routingUTF!=null) {
         try {
            m_routing = StringUtil.UTFToString(m_routingUTF,0);
         }
         catch(System.IO.IOException  ) {/* IGNORED */}
      }

      if(m_routing != null) {
         String firstDelim = "$$";
         String secondDelim = "::";      
         String delim = null;
         
         // If "$$" occurs anywhere it is the only delimiter used for splitting, so "a$$b::c"
         // yields ["a", "b::c"].
         if(m_routing.IndexOf(firstDelim) != -1) {
            delim = firstDelim;
         }
         else if(m_routing.IndexOf(secondDelim) != -1) {
            delim = secondDelim;
         }
         
         if(delim==null) {
            strs.Add(m_routing);
         }
         else {   
            String str = m_routing;
            // A trailing delimiter adds no empty entry ("a$$" gives ["a"]), but a leading one does
            // ("$$a" gives ["", "a"]).
            while(str != null && str.Length > 0) {
               int i = str.IndexOf(delim);
               if(i != -1) {
                  strs.Add(str.Substring(0,i));
                  str = str.Substring(i+delim.Length);
               }
               else {
                  strs.Add(str);
                  str = null;
               }
            }
         }
      }

      return strs; 
   }

   //------------------------------------------

   public virtual string
   getAllRoutingString() {
      // Called only to make sure m_routing is decoded from its bytes; the full undivided path is
      // returned.
      getRouting();
      return m_routing;            
   }

   //------------------------------------------

   public virtual bool
   getMultiHopRouting(){
      // True only if "::" appears somewhere in the path; a path joined only by "$$" gives false.
      getRouting();
      if(m_routing!=null && m_routing.IndexOf("::") != -1) 
         return true;
      else 
         return false;
   }

   //------------------------------------------

   public virtual string
   getSourceRoutingNode() {

      if(m_routing == null && m_routingUTF!=null) {
         try {
            m_routing = StringUtil.UTFToString(m_routingUTF,0);
         }
         catch(System.IO.IOException  ) {/* IGNORED */}
      }

      if(m_routing == null) {
         return null;
      }
      
      // Because addNodeToPath prepends, the text after the last "$$" is the earliest node:
      // "n3$$n2$$n1" gives "n1". A single-node path has no "$$" and yields null.
      int index = m_routing.LastIndexOf("$$");
      if(index == -1) {
         return null;
      }
      // Adding 2 skips the two characters of the delimiter.
      return m_routing.Substring(2+index);
   }

   //------------------------------------------

   public virtual long getTimestamp() {
      return m_timestamp;
   }
   public virtual void setTimestamp(long val) {
      checkReadOnly();
      m_timestamp = val;

      m_sidebandDirty=true;
   }

   //------------------------------------------

   public virtual System.Collections.Hashtable getProperties() {
      // Created on demand so callers can add entries to the returned table. The object is marked
      // dirty even on a plain read, since the caller may change the table.
      if(m_properties==null) {
         // So that the user can add a property directly
         m_properties = new System.Collections.Hashtable();
      } 

      m_sidebandDirty = true;
      return m_properties;
   }
   public virtual void setProperties(System.Collections.Hashtable val){
      checkReadOnly();
      // Stores a shallow copy, so later changes to the caller's table are not seen; a null
      // argument throws on Clone.
      m_properties = (System.Collections.Hashtable)val.Clone();
      m_sidebandDirty = true;
   }

   //------------------------------------------
   //---------------------------
   //   Other methods
   //

   public virtual int getSerializedLength(){
      // Syncs first, so the length reflects any changes made since the last serialization.
      sync();
      return m_serializedLength;
   }

   //------------------------------------------

   public virtual bool getDirty() {
      return m_sidebandDirty;
   }

   //------------------------------------------

   public virtual byte[]
   getNewByteArray() {
      EnhancedByteArrayOutputStream bos = new EnhancedByteArrayOutputStream();
      // Wraps the same stream; it is used only to build the TypedOutputStream for property values,
      // and everything else goes straight to bos.
      BinaryWriter dos = new BinaryWriter(bos);

      byte[] buf;

      //--- Serialization of message body

      // Message body max size is defined by 31 bits (4 bytes) where
      //   the leftmost (most significant) bit is a flag indicating that
      //   this is sideband data.
      // so, max message body = (2^32-1)-2^31 = 2^31-1
      //
      // If this overflows, then this will be a negative integer. Watch out!
      // We need to rewind and write this in at the end...

      try {
         // Bogus 4 bytes so later on rewind and put in int size (below)
         StreamUtil.writeInt(0,bos);
         
         // Write the bodytype as a short
         StreamUtil.writeShort(m_bodyType,bos);

         // Determine validity flags
         short validityFlags = 0;
         // String fields are flagged when their string form is non-empty, the timestamp when
         // nonzero, routing whenever it is non-null (even ""), and properties when the table has
         // entries.
         if(m_type != null && !m_type.Equals(""))
            validityFlags |= 0x1;
         if(m_hasMessageID)
            validityFlags |= 0x2;
         if(m_correlationID != null && !m_correlationID.Equals("")) 
            validityFlags |= 0x4;
         if(m_replyTo != null && !m_replyTo.Equals(""))
            validityFlags |= 0x8;
         if(m_timestamp != 0) 
            validityFlags |= 0x10;
         if(m_routing != null)
            validityFlags |= 0x20;
         if(m_properties != null && m_properties.Count > 0) 
            validityFlags |= 0x40;

         // it's possible that the strings are not set via their setters, so check
         //    not null of the utf array
         if( (validityFlags & 0x1) == 0 && m_type == null && m_typeUTF != null) {
            validityFlags |= 0x1;
         }

         if( (validityFlags & 0x8) == 0 && m_replyTo == null && m_replyToUTF != null) {
            validityFlags |= 0x8;
         }

         if( (validityFlags & 0x20) == 0 && m_routing == null && m_routingUTF != null) {
            validityFlags |= 0x20;
         }

         if( (validityFlags & 0x4) == 0 && m_correlationID == null && m_correlationIDUTF != null) {
            validityFlags |= 0x4;
         }

         // GSAPublication
         if(m_isGSAPublication) {
            validityFlags |= 0x100;
         }

      
         // Write the validity flags
         StreamUtil.writeShort(validityFlags,bos);

         if((validityFlags & 0x1) != 0) {
            // The stored byte form is preferred, so a field loaded from a buffer is written back
            // without being decoded and re-encoded.
            if(m_typeUTF != null) 
               StreamUtil.writeBytes(m_typeUTF,0,bos);
            else
               StreamUtil.writeUTF(m_type,bos);
         }

         if((validityFlags & 0x2) != 0) {
            // A missing prefix is replaced by StringUtil.EmptyUTF and kept in the field, so the
            // prefix always comes before the two longs, as fromByteArray expects.
            if(m_brokerMessageIDPrefixUTF == null) 
               m_brokerMessageIDPrefixUTF = StringUtil.EmptyUTF;
            StreamUtil.writeBytes(m_brokerMessageIDPrefixUTF,0,bos);

            // Actually write the broker id and message id
            StreamUtil.writeLong(m_brokerID,bos);
            StreamUtil.writeLong(m_messageID,bos);
         }

         if((validityFlags & 0x4) != 0) {
            if(m_correlationIDUTF != null) 
               StreamUtil.writeBytes(m_correlationIDUTF,0,bos);
            else 
               StreamUtil.writeUTF(m_correlationID,bos);
         }

         if((validityFlags & 0x8) != 0) {
            if(m_replyToUTF != null) 
               StreamUtil.writeBytes(m_replyToUTF,0,bos);
            else 
               StreamUtil.writeUTF(m_replyTo,bos);
         }

         if((validityFlags & 0x10) != 0) {
            StreamUtil.writeLong(m_timestamp,bos);
         }

         if((validityFlags & 0x20) != 0) {
            if(m_routingUTF != null)
               StreamUtil.writeBytes(m_routingUTF,0,bos);
            else
               StreamUtil.writeUTF(m_routing,bos);
         }

         if((validityFlags & 0x40) != 0) {
            // Locks the table so the count written matches the entries enumerated; each entry is
            // written as its key string followed by the typed value.
            lock(m_properties.SyncRoot) {
               StreamUtil.writeInt(m_properties.Count,bos);
               if(m_properties.Count >0) {
                  TypedOutputStream tos = new TypedOutputStream(dos);
                  System.Collections.IEnumerator it = null;
                  for(it=m_properties.Keys.GetEnumerator();it.MoveNext();) {
                     StreamUtil.writeUTF((string)it.Current,bos);
                     tos.writeObject(m_properties[(string)it.Current]);
                  }
               }
            }
         }
         bos.Flush();
      }   
      catch(System.Exception e) {
         // The exception is logged to standard error and rethrown unchanged.
         MsgSupport.WriteStackTrace(e,Console.Error);
         throw;
      }

      // Get the sideband data out and fix the length field.
      buf = bos.Buffer;
      // Overwrites the 4 zero bytes with the total size, header included; callers such as sync
      // read the length from this field rather than from buf.Length.
      ArrayUtil.writeInt(buf,0,bos.BufferSize);//0

      return buf;
   }

   //------------------------------------------

   public virtual byte[]
   getRawSidebandBuffer() {
      // Returns the internal array itself, not a copy, so writing to it changes this object's
      // stored bytes.
      sync (); // just make sure that it is up-to-date
      return m_sidebandBuffer;
   }

   //------------------------------------------

   public virtual void
   setSidebandBuffer(byte[] val) {
      // Installs the bytes without parsing them: the fields keep their old values. Clearing the
      // dirty flag keeps sync from overwriting the buffer, and the length comes from the array
      // size, not from the header.
      checkReadOnly();
      m_sidebandBuffer = val;
      m_sidebandDirty = false;
      m_serializedLength = val.Length;
   }

   // This flag is actually set in this class, but
   //   it affects the rest of the fields, so put it
   //   here
   //<USER-INTERNAL>
   // GSA Specific
   private bool m_sidebandDirty = true;
   /// <summary>
   /// Last serialized or loaded form; null until sync, setSidebandBuffer or a parse sets it.
   /// </summary>
   private byte[] m_sidebandBuffer = null;
   internal byte[] m_typeUTF = null;
   internal byte[] m_correlationIDUTF = null;
   internal byte[] m_replyToUTF = null;
   internal bool m_isGSAPublication = false;
   internal byte[] m_brokerMessageIDPrefixUTF = null;
   /// <summary>
   /// Set only by setMessageID and by parsing a buffer with bit 0x2; nothing in this class sets it
   /// back to false.
   /// </summary>
   internal bool m_hasMessageID = false;
   internal int m_serializedLength = 0; // valid after getting/setting the buffer
   private bool m_isReadOnly = false; // read-only flag for clone
   //</USER-INTERNAL>

   public SidebandData(){
   }
   /// <summary>
   /// Copies references, so the byte arrays, the buffer and the properties table are shared with
   /// the source; the read-only flag is copied too. Clone and shallowClone then give the copy its
   /// own table.
   /// </summary>
   internal SidebandData(
        SidebandData data) {

      m_sidebandDirty = data.m_sidebandDirty;      
      m_sidebandBuffer = data.m_sidebandBuffer;
      m_bodyType = data.m_bodyType;
      m_type = data.m_type;
      m_typeUTF = data.m_typeUTF;
      m_correlationID = data.m_correlationID;
      m_correlationIDUTF = data.m_correlationIDUTF;
      m_replyTo = data.m_replyTo;
      m_replyToUTF = data.m_replyToUTF;
      m_timestamp = data.m_timestamp;
      m_routing = data.m_routing;
      m_routingUTF = data.m_routingUTF;
      
      m_isGSAPublication = data.m_isGSAPublication;      

      m_brokerID = data.m_brokerID;
      m_messageID = data.m_messageID;
      m_brokerMessageIDPrefixUTF = data.m_brokerMessageIDPrefixUTF;
      m_hasMessageID = data.m_hasMessageID;
      m_serializedLength = data.m_serializedLength;

      m_isReadOnly = data.m_isReadOnly;

      m_properties = data.m_properties;
   }

   public object
   Clone(){
      SidebandData clone = new SidebandData(this);

      if(m_properties != null) {
         clone.m_properties = (Hashtable) m_properties.Clone();
      }

      // A clean object always has a buffer (sync, setSidebandBuffer and fromByteArray set one as
      // they clear the flag), so the copy is safe to take; a dirty one keeps sharing the buffer,
      // which the next sync replaces rather than modifies.
      if(!m_sidebandDirty) {// most likely case
         clone.m_sidebandBuffer = new byte[ m_sidebandBuffer.Length ];
         Array.Copy(m_sidebandBuffer, 0, 
            clone.m_sidebandBuffer, 0, m_sidebandBuffer.Length);
      }

      return clone;
   }

   public virtual object
   shallowClone(){
      // Unlike Clone, the buffer stays shared with the source; only the properties table is
      // copied.
      SidebandData clone = new SidebandData(this);

      if(m_properties != null)
         clone.m_properties = (Hashtable) m_properties.Clone();

      return clone;
   }

   //<USER-INTERNAL> GSA Specific
   //------------------------------------------
   public virtual void setMessageID(long brokerID, long messageID, string prefix) {
      checkReadOnly();
      try {
         m_brokerID = brokerID;
         m_messageID = messageID;

         // A null prefix leaves the field null, and getNewByteArray then writes
         // StringUtil.EmptyUTF in its place.
         if (prefix != null)
            m_brokerMessageIDPrefixUTF = StringUtil.stringToUTF(prefix);
         else
            m_brokerMessageIDPrefixUTF = null;

      } catch (System.IO.IOException  ) {/* IGNORED */}

      m_hasMessageID = true;
      m_sidebandDirty = true;
   }
   //</USER-INTERNAL>

   //------------------------------------------

   public virtual void
   addNodeToPath(string node) {
      checkReadOnly();
      
      // getRouting returns only the head, so a node equal to the current head is not added twice.
      // Example: with path "b$$a", adding "c" gives "c$$b$$a", and adding "c" again leaves it
      // unchanged.
      String cur = getRouting();
      if(cur == null || cur.Equals("")) {
         // If this is the first time, don't add a delimiter
         m_routing = node;
      }
      else if (node != null && !node.Equals("") && !node.Equals(cur)) {
         m_routing = node + "$$" + m_routing;
      }
            
      if(m_routing != null && !m_routing.Equals(""))
         try { m_routingUTF = StringUtil.stringToUTF(m_routing); }
         catch(System.IO.IOException  ) {/* IGNORED */}
      else
         m_routingUTF = null;

      m_sidebandDirty = true;
   }

   //------------------------------------------

   public virtual bool
   isNodeInPath(string targetNode) {
      // Matches whole entries from getAllRouting, so a node name that is only part of another
      // entry does not count.
      if(targetNode == null || targetNode.Equals("")) {
         return false;
      }

      ArrayList routingPath = getAllRouting();
      if(routingPath != null && routingPath.Contains(targetNode)) {
         return true;
      }
      else {
         return false;
      }
   }

   //------------------------------------------

   public virtual void
   removeNextRouting(string targetNode) {
      if(targetNode == null || targetNode.Length == 0) {
         return;
      }

      string cur = getRouting();
      if(cur == null) {
         return;
      }
      // The head is removed only when it equals targetNode; an empty path falls through and ends
      // up null.
      if(cur != null && cur.Length > 0 && !cur.Equals(targetNode)) {
         return;
      }

      // Drops the head plus its two-character delimiter: "a$$b" with target "a" gives "b", while a
      // path of just "a" is too short and becomes null.
      string newRoute = (m_routing.Length > 2+cur.Length) ? m_routing.Substring(2+cur.Length) : null;//bypass the delimitor
      m_routing = newRoute;      

      if(m_routing != null && !m_routing.Equals(""))
         try { m_routingUTF = StringUtil.stringToUTF(m_routing); }
         catch(System.IO.IOException  ) {/* IGNORED */}
      else
         m_routingUTF = null;

      m_sidebandDirty = true;
   }


   //------------------------------------------------
   //
   //  Individual Properties
   //
   
   public virtual object 
   getProperty(string property) {
      // Returns null both when there is no table and when the key is missing.
      if(m_properties == null){
         return null;
      }
      return m_properties[property];
   }

   //------------------------------------------------

   // sideband size
   static int s_sbMemLength;
   static SidebandData(){
      // Computed once for the type and shared by every instance.
      s_sbMemLength = MemoryUtil.estimateBaseSize(typeof(Welrano.Client.Mgram.V26.SidebandData));
   }

   public virtual int
   memoryLength() {
      sync();
      // The estimate is the base size plus twice the serialized length; a 100-byte buffer adds
      // 200.
      return s_sbMemLength + (m_serializedLength * 2);
   }

   //-----------------------------------------------------
   public virtual byte[] toByteArray(){
      sync();
      // Copies exactly m_serializedLength bytes, so the caller gets an array of the exact size
      // that is separate from the internal buffer.
      byte[] ret = new byte[m_serializedLength];
      Array.Copy(m_sidebandBuffer, 0, ret, 0, m_serializedLength);
      return ret;
   }
   
   //-----------------------------------------------------
   public virtual int fromByteArray(byte[] data,int offset){
      checkReadOnly();

      int serializationLength = 0;
      int i=offset;

      // All string forms are cleared first so that strings missing from the data read as null
      // afterwards; only byte forms are filled, and the getters decode them later.
      m_type = null;
      m_typeUTF = null;
      m_correlationID = null;
      m_correlationIDUTF = null;
      m_replyTo = null;
      m_replyToUTF = null;
      m_routing = null;
      m_routingUTF = null;
      
      try{
         // The leading int is taken as the total length of the item, and the buffer copy below
         // uses it; the index then moves by fixed widths: 4, 2, 2, and 8 for each long.
         serializationLength = ArrayUtil.readInt(data,offset);
         i+=4;
         
         // Read the bodytype as a short
         m_bodyType = ArrayUtil.readShort(data,i);
         i+=2;
         
         // Determine validity flags
         short validityFlags = ArrayUtil.readShort(data,i);
         i+=2;

         m_isGSAPublication = (validityFlags & 0x100) != 0;

         if((validityFlags & 0x1) != 0) {
            // getUTFStringLength gives the number of bytes the encoded string takes up at i; the
            // whole run is copied so it can be written back without re-encoding.
            int typeLen = ArrayUtil.getUTFStringLength(data,i);
            m_typeUTF = new byte[ typeLen ];
            Array.Copy(data, i, m_typeUTF,0, typeLen);
            i+= typeLen;
         }


         // Fields must be read in the same order getNewByteArray writes them: type, message id,
         // correlation id, reply-to, timestamp, routing, properties.
         if((validityFlags & 0x2) != 0) {
            m_hasMessageID = true;
            int prefixLen = ArrayUtil.getUTFStringLength(data,i);
            m_brokerMessageIDPrefixUTF = new byte[ prefixLen ];
            Array.Copy(data, i, m_brokerMessageIDPrefixUTF, 0, prefixLen);
            i+= prefixLen;
            m_brokerID = ArrayUtil.readLong(data,i);
            i+=8;
            m_messageID = ArrayUtil.readLong(data,i);
            i+=8;
         }
         
         if((validityFlags & 0x4) != 0) {
            int corrIDLen = ArrayUtil.getUTFStringLength(data,i);
            m_correlationIDUTF = new byte[ corrIDLen ];
            Array.Copy(data, i, m_correlationIDUTF ,0, corrIDLen);
            i+= corrIDLen;
         }


         if((validityFlags & 0x8) != 0) {
            int replyToLen = ArrayUtil.getUTFStringLength(data,i);
            m_replyToUTF = new byte[ replyToLen ];
            Array.Copy(data, i, m_replyToUTF,0, replyToLen);
            i+= replyToLen;

         }

         if((validityFlags & 0x10) != 0) {
            m_timestamp = ArrayUtil.readLong(data,i);
            i+=8;
         }

         if((validityFlags & 0x20) != 0) {
            int routeLen = ArrayUtil.getUTFStringLength(data,i);
            m_routingUTF = new byte[ routeLen ];
            Array.Copy(data, i, m_routingUTF ,0, routeLen);
            i+= routeLen;
         }

         if((validityFlags & 0x40) != 0) {
            int sizeOfProperties = ArrayUtil.readInt(data,i);
            i+=4;
            // A count of zero leaves m_properties as it was; otherwise a new table is sized to the
            // count and filled with key and value pairs.
            if(sizeOfProperties > 0) {
               m_properties = new System.Collections.Hashtable(sizeOfProperties);
               for(int index = 0;index<sizeOfProperties; index++) {
                  int len = ArrayUtil.getUTFStringLength(data,i);
                  string key = ArrayUtil.getUTFString(data,i);
                  i+= len;
                  
                  int obLen = ArrayUtil.getObjectSize(data,i);
            
                 object val = ArrayUtil.readObject(data,i);
                  i+=obLen;

                  MsgSupport.PutElement(m_properties,key,val);
               }				
            }
         }
      }
      catch(System.Exception e) {
         MsgSupport.WriteStackTrace(e,Console.Error);
         throw;
      }
      
      // The returned length comes from the header, not from the bytes consumed. At offset 0 the
      // caller's array itself becomes the buffer; otherwise the item's bytes are copied out of it.
      m_serializedLength = serializationLength;
      if(offset == 0)
         m_sidebandBuffer = data;
      else {
         m_sidebandBuffer = new byte[serializationLength];
         Array.Copy(data, offset, m_sidebandBuffer, 0, serializationLength);
      }
      m_sidebandDirty = false;
      return serializationLength;
   }

   //-----------------------------------------------------
   public virtual void writeToStream(System.IO.Stream os){
      sync();
      // Writes only the serialized length, not the whole internal array.
      os.Write(m_sidebandBuffer, 0, m_serializedLength);      
   }

   //-----------------------------------------------------
   public virtual int readFromStream(System.IO.Stream	inputStream){
      checkReadOnly();
      int length = StreamUtil.readInt(inputStream);
      m_sidebandBuffer = new byte[length];
      // The length already read from the stream is written back into the first 4 bytes, so the
      // buffer holds the full item; for length 40, 36 more bytes are read before parsing.
      ArrayUtil.writeInt(m_sidebandBuffer,0,length);
      StreamUtil.readBytes(inputStream,m_sidebandBuffer,4,length-4);
      fromByteArray(m_sidebandBuffer,0);
      return length;
   }

   //-----------------------------------------------------
   // synchronize the internal data with buffer  
   public virtual void
   sync () 
   {
      // A read-only object never reserializes, so it keeps its existing buffer even while dirty.
      // The new length is read from the header that getNewByteArray wrote.
      if (getDirty() && !m_isReadOnly) {
      	// get a newly serialized buffer 
        byte [] buffer = getNewByteArray();
      
        // set the new buffer and reset the dirty flag
        m_sidebandBuffer = buffer;
        m_serializedLength = ArrayUtil.readInt(buffer, 0);
        m_sidebandDirty = false;
      } // if (getDirty... 
      
   } // sync ()
   
   //-----------------------------------------------------
   // method to change the read-only flag
   // 
   public virtual void setReadOnly ()
   {
   	// After this, every method that calls checkReadOnly throws, and sync stops rebuilding the
   	// buffer.
   	m_isReadOnly = true;
   }
   
   //-----------------------------------------------------
   // method to change the read-only flag
   // 
   public virtual void disableReadOnly ()
   {
   	m_isReadOnly = false;
   }
   
   //-----------------------------------------------------
   // read-only check method
   
   private void checkReadOnly() {
   	// Called at the start of each mutator, before any field is changed.
   	if (m_isReadOnly) {
   	  	throw new EAssertFailure("Sideband data is read-only");
   	} // if
   }  // checkReadOnly
   
   //-----------------------------------------------------

}

}
