/*
 * Describes an mgram's sideband data: body type, type string, broker and connection ids,
 * correlation id, reply-to, timestamp and a Hashtable of properties. It is turned into bytes with
 * toByteArray or writeToStream and rebuilt with fromByteArray or readFromStream. Besides
 * ICloneable it offers shallowClone, and setReadOnly and disableReadOnly switch a read-only state
 * that IMgram.getSidebandDataReadOnly relies on.
 */
using System;
using System.Collections;

namespace Welrano.Client.Mgram
{
    public interface ISidebandData : System.ICloneable
    {
	    short getBodyType ();

	    void setBodyType (short val);

	    string getType();

	    void setType (String val);

	    long getBrokerID ();

	    long getConnectionAndLocalID ();

        string getCorrelationID ();

        void setCorrelationID (String val);
	    string getReplyTo();

        void setReplyTo (String val);

	    long getTimestamp ();
	    void setTimestamp (long val);

	    Hashtable getProperties ();

        void setProperties ( Hashtable val);

	    int getSerializedLength ();

	    bool getDirty ();

	    byte[] getNewByteArray ();

	    byte[] getRawSidebandBuffer ();

	    void setSidebandBuffer (byte[] val);

        Object shallowClone();

        /// <summary>
        /// The message id is set from a broker id, a numeric message id and a string prefix
        /// together.
        /// </summary>
        void setMessageID (long brokerID, long messageID, string prefix);

        Object getProperty(string property);

        int memoryLength();

        byte[] toByteArray();

        /// <summary>
        /// Parsing starts at the given offset of a caller array and returns an int, unlike
        /// toByteArray, which returns a new array.
        /// </summary>
        int fromByteArray(byte[] data, int offset);

        void writeToStream(System.IO.Stream os);

        int readFromStream(System.IO.Stream inputStream);

        void sync();

        void setReadOnly();

        void disableReadOnly();

        Object Clone();
    }
}
