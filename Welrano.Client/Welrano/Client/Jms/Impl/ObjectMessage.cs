using System;
using System.Runtime.Serialization;
using Welrano.Client.Mgram;

namespace Welrano.Client.Jms.Impl 
{

    /// <summary>
    /// <tt>ObjectMessage</tt> is a message whose body contains a .Net object.
    /// The .Net object must implement <tt>ISerializable</tt>.  <code>getObject()</code>
    /// is to be called to extract the serialized object from the message body.
    /// </summary>
    /// <seealso cref="Welrano.Jms.ObjectMessage"/>
    /// <seealso cref="Welrano.Jms.Message"/>

    public class ObjectMessage : Message, Welrano.Jms.ObjectMessage 
    {

        /// <summary>
        /// The ObjectMesasge is a message with a serializable object in the message
        /// payload.
        /// </summary>

        private ISerializable m_obj = null;

        /// <summary>
        /// Construct a ObjectMessage.
        /// <p>The message is created with body set to null.</p>
        /// </summary>
        public ObjectMessage() : base(4)
        {
        }

        /// <summary>
        /// Construct ObjectMessage from an IMgram.  This constructor
        /// is meant for internal use only.  Use session.createObjectMessage() instead.
        /// </summary>
        /// <param name="m">IMgram</param>

        public ObjectMessage(Welrano.Client.Mgram.IMgram m) : base(4, m)
        {
            // A message built from a received mgram starts read-only, so setObject throws
            // MessageNotWriteableException on it.
            m_bodyReadOnly = true;          
        }

        /// <summary>
        /// Return serialized object payload.
        /// </summary>
        /// <returns>returns null if no object is set.</returns>
        /// <exception cref="MessageFormatException">
        ///             If the object cannot be read from the message payload.
        /// </exception>
        public ISerializable getObject() 
        { 
            // The payload is deserialized on the first call only and kept in m_obj, so later calls
            // do not read the payload stream again.
            if (m_msgConstructedFromMgram && m_obj == null) 
            {                          
                Welrano.Client.Mgram.ISonicDataInput _sdis = null;
                try 
                {
                    _sdis = m_mgram.getPayloadInputStreamHandle();

                    // If the payload is not ISerializable, the cast fails here and is wrapped with
                    // the other read failures below.
                    this.m_obj = (ISerializable) _sdis.ReadObject();
                } 
                catch (Exception _ex) 
                {
                    // Every read or cast failure reaches the caller as MessageFormatException,
                    // with the original exception linked.
                    Welrano.Jms.MessageFormatException _jme = 
                        new Welrano.Jms.MessageFormatException(_ex.Message);
                    _jme.setLinkedException(_ex);

                    throw _jme;                               
                }            
            }
            return m_obj;
        }

        /// <summary>
        /// Set a ISerializable object.
        /// </summary>
        /// <param name="obj">
        ///             serializable object.
        /// </param>
        /// <exception cref="MessageNotWriteableException">
        ///             If message in read-only mode.
        /// </exception>
        public void setObject(ISerializable obj) 
        {
            if (this.m_bodyReadOnly) 
            { 
                throw new Welrano.Jms.MessageNotWriteableException(""); 
            }                        
            m_obj = obj;
        }

        /// <summary>
        /// Convert all JMS Message defined parameters and its payload into an IMgram object. 
        /// </summary>
        /// <param name="mgram">
        ///             The IMgram where JMS Message field values are to be dumped. 
        /// </param>
        public void convertToMgram(Welrano.Client.Mgram.IMgram mgram)
        {
            // The header fields are written before the payload.
            base.convertToMgram(mgram);

            Welrano.Client.Mgram.ISonicDataOutput _sdos = mgram.getPayloadOutputStreamHandle();
                
            // A null object writes nothing to the payload stream.
            if (m_obj != null)
                _sdos.WriteObject(m_obj);
        }

        /// <summary>
        /// Clear message body.
        /// </summary>
        public override void clearBody() 
        {
            base.clearBody();
            m_obj = null;
            // The body held by the source mgram is dropped too, not just the cached object.
            if(m_msgConstructedFromMgram)
            {
                m_mgram.setBody(null);
                
            }
        } //end clearBody
    }
}
