using System;
using System.IO;
using System.Security.Cryptography;
using Welrano.Client.Security.Cs;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram.V26
{
	/// <summary>
    /// Message Header represents the dynamic portion of the MGram's header, which contains message
    /// length and pad, and security byte and attributes.
	/// </summary>
    public abstract class DynamicHeader : ICloneable, IDynamicHeader
	{
		/// <summary>
		/// Computed once for the base type and shared by every instance; it does not include
		/// subclass fields.
		/// </summary>
		internal static readonly int s_dhMemSize = Welrano.Client.Util.MemoryUtil.estimateBaseSize(typeof(DynamicHeader));
		protected internal Mgram m_mgram;
		internal abstract bool getDirty();
		internal abstract void dump();


		/// <summary>
		/// Return a copy of this header, referenced by the new MGrams. This allows same
		/// content of this header to be shared by many MGrams. For example, MGram.createCopy
		/// is encouraged to call this method to produce a copy of the header of this MGram.
		/// @return a cheap representation of this header object.
		/// </summary>
		/// <returns>
		/// The clone object.
		/// </returns>
		/// <param name="m">
		/// The Mgram referrer.
		/// </param>
		public virtual object Clone(Mgram m) 
        {
			// MemberwiseClone copies fields shallowly, so any arrays or objects held by a subclass
			// are shared with this header. Only the owning Mgram is pointed at the new referrer.
			DynamicHeader dh = (DynamicHeader)MemberwiseClone();
			dh.m_mgram = m;
			return dh;
		}

        /// <summary>
        /// Clones this object yet allows a subclass to better define what the
        /// meaning of "shallow" is for the subclass. For example, some subclass
        /// may want to leave only a light-weight set of values. Also, the
        /// MGram.createCopy would encourage to call this method. Please note this
        /// method is different, and not related to the Java's standard method
        /// Object.clone.
        /// </summary>
        /// <returns>
        /// The clone object.
        /// </returns>
        /// <param name="m">
        /// The MGram referrer.
        /// </param>
        public virtual object shallowClone(Mgram m) 
        {
            // By default a shallow clone is the same as Clone(Mgram). Subclasses override this to
            // keep fewer values.
            return Clone(m);
        }

        /// <summary>
        /// Inner constructor.
        /// </summary>
        /// <param name="m">
        /// The Mgram referrer.
        /// </param>
        internal DynamicHeader(Mgram m) 
        {
            m_mgram = m;
        }

        /// <summary>
        /// Inner constructor.
        /// </summary>
        /// <param name="dh">
        /// The Dynamic Header.
        /// </param>
        /// <param name="m">
        /// The Mgram referrer.
        /// </param>
        internal DynamicHeader(DynamicHeader dh, Mgram m) 
        {
            // The source header is not read here. Each subclass constructor copies its own state
            // from it.
            m_mgram = m;
        }

		/// <summary>
		/// The base header cannot parse itself. Any header read from a stream needs a subclass
		/// override, otherwise EAssertFailure is thrown.
		/// </summary>
		internal virtual void initDynamicHeaderFromStream(Stream inputStream) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		public abstract object protectedClone(Mgram m);


		/// <summary>
		/// Ensure any updates to this header to be reflected into the internal binary
		/// representation, which is decoded out to avoid performance penalty associated with
		/// encoding/decoding.
		/// </summary>
		public abstract void protect();


		internal abstract void syncDynamicHeader();


		/// <summary>
		/// Offering mechanism to extract the security attribute byte, either in the MGram
		/// 2.6 or extended structure for special secure usage.
		/// </summary>
		/// <returns>
		/// The security.
		/// </returns>
		public virtual byte getSecurity()
        {
			// The security members below throw EAssertFailure in the base class. Only a subclass
			// that carries the security byte, key or digest overrides them.
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

        public virtual object Clone()
        {
            // This always returns null. A real copy is produced only through Clone(Mgram) or
            // shallowClone(Mgram).
            return null;
        }

        /// <summary>
        /// Retrieves the message key from this DynamicHeader if
        /// this DynamicHeader is also a SecureDynamicHeader
        /// <see cref="Welrano.Client.Mgram.V26.SecureDynamicHeader"/>
        /// </summary>
        /// <returns>
        /// The message key.
        /// </returns>
        /// <exception cref="Welrano.Client.Util.EAssertFailure">
        /// Is thrown if the method <c>getMessageKey()</c> is called on a
        /// non secure message header.
        /// </exception>
        public virtual byte[] getMessageKey()
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

       /// <summary>
       /// Establishes the Message key only if this DynamicHeader
       /// is also a SecureDynamicHeader.
       /// <see cref="Welrano.Client.Mgram.V26.SecureDynamicHeader"/>
       /// </summary>
       /// <param name="val">
       /// The message key.
       /// </param>
       /// <exception cref="Welrano.Client.Util.EAssertFailure">
       /// Is thrown if the setMessageKey method is called on a unsecure/null
       /// DynamicHeader.
       /// </exception>
        public virtual void setMessageKey(byte[] val) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

        /// <summary>
        /// Retrieves the message digest a.k.a hash from the DynamicHeader
        /// on a secure Mgram.
        /// </summary>
        /// <returns>
        /// The message digest.
        /// </returns>
        public virtual byte[] getDigest() 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

        /// <summary>
        /// Establish the value of the message digest only if this DynamicHeader
        /// is also a SecureDynamicHeader.
        /// <see cref="Welrano.Client.Mgram.V26.SecureDynamicHeader"/>
        /// </summary>
        /// <param name="val">
        /// A SHA1 hash value.
        /// </param>
        /// <exception cref="Welrano.Client.Util.EAssertFailure">
        /// Is thrown if the setMessageDigest method is called on a unsecure/null
        /// DynamicHeader.
        /// </exception>
        public virtual void setMessageDigest(byte[] val)
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

        /// <summary>
        /// Sets the value of the security attribute byte from a DynamicHeader
        /// only if it is also a SecureDynamicHeader. This method is called
        /// by the method syncDynamicHeader to sync the state of the SecureDynamicHeader
        /// to allow the security attribute byte to be consistent with the current boolean
        /// states in the SecureDynamicHeader copies.
        /// </summary>
        /// <param name="val">
        /// The byte value of the security attribute.
        /// </param>
        internal virtual void setSecurityAttributeByte(byte val) //security attribute
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

        /// <summary>
        /// Returns a copy of a the DynamicHeader as a nonsecure DynamicHeader. This simply
        /// creates a duplicate of the current DynamicHeader state. The method of returning
        /// a DynamicHeader was chosen over returning a DefaultDynamicHeader since DefaultDynamicHeader
        /// was recently decoupled from the MGram implementation and it was necessary to strip
        /// out all the knowledge of MGram in DefaultDynamicHeader to make it a non mgram
        /// implementation specific. Of course this is not possible to enforce at the
        /// DynamicHeader interface level for backward compatibility issues. So returning both
        /// a DefaultDynamicHeader and DynamicHeader always allows at least
        /// the reference that was MGram specific in the DefaultDynamicHeader
        /// to instead be deferred to when the clearMgram method is called on a message
        /// header.
        /// </summary>
        /// <returns>
        /// Returns a DynamicHeader copy of the current non security.
        /// structure of the DynamicHeader. Note that this will actually
        /// return a DefaultDynamicHeader but it is returned as a DynamicHeader
        /// for backward compatability.
        /// </returns>
        internal virtual DynamicHeader getNonSecureDynamicHeader()
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

		/// <summary>
		/// The length and pad accessors throw EAssertFailure here. Callers must hold a subclass
		/// that stores them.
		/// </summary>
		public virtual int getMessageLength() 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}

		public virtual void setMessageLength(int length) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		public virtual int getMessagePad() 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		internal virtual IMessageProtection getMessageProtection() 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		public virtual byte[] toByteArray() 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		internal virtual byte[] toByteArray(IMessageProtection mp) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		internal virtual int length() 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		internal virtual int memoryLength() 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		/// <summary>
		/// This does nothing by default. Subclasses may override it to drop cached or derived data.
		/// </summary>
		internal virtual void saveMemory() 
        {
		}


		internal virtual void setMessagePad(int pad) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		internal virtual void writeToStream(Stream os, IMessageProtection mp) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		public virtual void writeToStream(Stream os, IMessageProtection mp, byte[] messageKey, byte[] digest) 
        {
            throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		/// <summary>
		/// Internal method to write the streams to persistence store.
		/// </summary>
		internal virtual void writeToStream(Stream os) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}


		/// <summary>
		/// Re-encodes only when a change is pending. m_mgram must be set whenever the header can be
		/// dirty, or this throws.
		/// </summary>
		internal void sync() 
        {
			if (getDirty()) 
            {
				// The owner's cached header length is dropped before re-encoding. A later length
				// query then recomputes from the synced state instead of returning the old value.
				m_mgram.resetCachedDynamicHeaderMemLen();
				syncDynamicHeader();
			}
		}


		internal virtual DynamicHeader getSecureDynamicHeader(IMessageProtection mp) 
        {
			throw new Welrano.Client.Util.EAssertFailure(SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
	}
}
