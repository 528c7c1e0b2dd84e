/*
 * Defines the common base for message payloads attached to an Mgram. It also serves as the default
 * implementation of a large set of optional operations. The serialization and sizing contract is
 * abstract and must be supplied by each subclass. Many capability methods, such as
 * getAckListHandle or setGuarenteed, throw EAssertFailure here, so a subclass supports an
 * operation only by overriding it; AckListPayload, for example, overrides getAckListHandle to
 * return itself. Other hooks default to no-ops or to false.
 */
using System;
using System.IO;
using System.Collections;
using Welrano.Client.Util;
using Welrano.Client.Security;
using Welrano.Client.Security.Cs;
namespace Welrano.Client.Mgram.V26
{
	using EAssertFailure = Welrano.Client.Util.EAssertFailure;
	using StreamUtil = Welrano.Client.Util.StreamUtil;
	/// <summary>
	/// Subclasses override only the operations their message type supports. Calling any other
	/// throwing method signals a misuse of that payload type.
	/// </summary>
	public abstract class Payload:System.ICloneable, IPayload
	{
		/// <summary>
		/// The owning message, whose flags subclasses read to decide which optional fields to
		/// serialize and whose cached memory length sync resets.
		/// </summary>
		protected internal Mgram m_mgram = null;
		
		public Payload(Mgram m)
		{
			m_mgram = m;
		}

		/// <summary>
		/// Copies only the private transaction id from the source and binds the copy to the new
		/// owner. Subclass state must be copied by the subclass constructor.
		/// </summary>
		public Payload(Payload p, Mgram m)
		{
			m_tid = p.m_tid;
			m_mgram = m;
		}
		
		/// <summary>
		/// sync uses this to decide whether to invalidate the owner's cached size and call
		/// syncPayload.
		/// </summary>
		public abstract bool isDirty();
		
		/// <summary>
		/// Convenience overload that passes a null counter to the subclass reader.
		/// </summary>
		protected internal virtual void  initPayloadFromStream(System.IO.Stream inputStream)
		{
			initPayloadFromStream(inputStream, null);
		}
		/// <summary>
		/// Set only through the copy constructor; a payload built from an Mgram alone keeps 0.
		/// </summary>
		private int m_tid;
		protected internal abstract void  initPayloadFromStream(System.IO.Stream inputStream, StreamUtilCounter sc);
		
		/// <summary>
		/// Subclasses produce the same bytes writeToStream would emit.
		/// </summary>
		public abstract byte[] toByteArray();
		
		public abstract void  writeToStream(System.IO.Stream os);
		
		/// <summary>
		/// Serialized size in bytes as reported by the subclass.
		/// </summary>
		public abstract int length();
		
		/// <summary>
		/// Estimated in-memory footprint used for memory accounting, separate from the serialized
		/// length.
		/// </summary>
		public abstract int memoryLength();
		
		/// <summary>
		/// Called by sync only when isDirty returns true.
		/// </summary>
		protected internal abstract void  syncPayload();
		
		public abstract void  dump();
		
		public abstract Hashtable getPayloadProperties();
		
		public abstract void  setPayloadProperties(Hashtable map);
		
		/// <summary>
		/// Both default to false; subclasses report their own message model.
		/// </summary>
		public virtual bool isPubSub()
		{
			return false;
		}
		
		public virtual bool isPTP()
		{
			return false;
		}
		
		/// <summary>
		/// The parameterless ICloneable form returns null. Cloning goes through Clone(Mgram), which
		/// must be given the new owner.
		/// </summary>
		public virtual object Clone()
		{
			return null;
		}
		
		/// <summary>
		/// This and the following accessors throw unless a subclass overrides them. Callers must
		/// know the payload type before asking for a handle.
		/// </summary>
		internal virtual IAckListHandle getAckListHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IBrokerHandle getBrokerHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		protected internal virtual IReplicatedMgramHandle getReplicatedMgramHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual byte[] getID()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// A silent no-op by default, unlike getID, which throws.
		/// </summary>
		internal virtual void  setID(byte[] val)
		{
		}
		
		internal virtual byte[] getRawPreBody()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// AckListPayload overrides this pair so the guaranteed tracking number can be set and
		/// read.
		/// </summary>
		public virtual void  setGuarenteed(long val)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setReplyToString(System.String val)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual byte[] getReplyToAddress()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual int getReplyToAddressFormat()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setReplyToAddressFormat(int val)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual System.String getReplyToAddressString()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual byte[] getDestinationAddress()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setDestinationAddress(byte[] val)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual byte[] getRawSidebandBuffer()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual byte[] getRawBodyBuffer()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual int getReplyPriority()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setReplyPriority(int val)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual ISidebandData getSidebandData()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setSidebandData(ISidebandData val)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual ISidebandData getSidebandDataReadOnly()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual System.String getSubject()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setSubject(System.String val)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual long getGuarenteedTrackingNum()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual int getPreBodyLength()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual int getBodyLength()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual ISonicDataInput getPayloadInputStreamHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual ISonicDataOutput getPayloadOutputStreamHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual int getBitField1()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// MemberwiseClone copies every field by reference, so lists or arrays held by a subclass
		/// become shared between the original and the clone. Only the owner reference is replaced.
		/// </summary>
		public virtual object Clone(Mgram m)
		{
			Payload p = (Payload) (base.MemberwiseClone());
			// shallow copy will be sufficient i.e. don't need to copy boolean flags
			p.m_mgram = m;
			return p;
		}
		
		/// <summary>
		/// Same as Clone(Mgram) unless a subclass overrides one of them.
		/// </summary>
		public virtual object shallowClone(Mgram m)
		{
			return Clone(m);
		}
		
		/// <summary>
		/// Not supported by default; protect likewise throws unless overridden.
		/// </summary>
		public virtual object protectedClone(Mgram m)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual void  protect()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IQueueFlowControlHandle getQueueFlowControlHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IFlowControlHandle getFlowControlHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IAckHandle getAckHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IWindowAckHandle getWindowAckHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IFailoverStatusNotificationHandle getFailoverStatusNotificationHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IIDRHandle getIDRHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IConnectionSyncHandle getConnectionSyncHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual ITXNRequestHandle getTXNRequestHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IExtendedTXNRequestHandle getExtendedTXNRequestHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IErrorHandle getErrorHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IStateEventHandle getStateEventHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual IOperationHandle getOperationHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual IBatchHandle getBatchHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual ISaverOpHandle getSaverOpHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual IRoutingHandle getRoutingHandle()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// Both capability checks default to false, so callers can test for support before calling
		/// the matching handle getter, which would throw.
		/// </summary>
		internal virtual bool supportsRouting()
		{
			return false;
		}
		
		internal virtual bool supportsOperationHandle()
		{
			return false;
		}
		
		internal virtual bool hasID()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// Ignored by default; subclasses that carry a type byte override it.
		/// </summary>
		internal virtual void  setType(byte type)
		{
		}
		
		/// <summary>
		/// The transaction methods throw here. AckListPayload overrides setTxn and getTxnId, and
		/// turns removeTxn into a no-op.
		/// </summary>
		public virtual void  setTxn(int tid)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual void  removeTxn()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual int getTxnId()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  clearID()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  clearAddresses()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setRequest(byte[] replyToAddress, System.String replySubject)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual bool canHaveReplyTracking()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual byte[] getPadBuffer()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// The pre-secure read and write hooks do nothing by default, so payloads without such data
		/// add no bytes.
		/// </summary>
		public virtual void  writePreSecureData(System.IO.Stream os)
		{
		}
		
		public virtual void  readPreSecureData(System.IO.Stream inputStream)
		{
		}
		
		/// <summary>
		/// The counter-taking write overload is unsupported unless a subclass overrides it, unlike
		/// the abstract writeToStream(Stream), which every subclass must implement.
		/// </summary>
		protected internal virtual void  writeToStream(System.IO.Stream os, StreamUtilCounter sc)
		{
			throw new Welrano.Client.Util.EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// These feature checks default to false, meaning no subject, no encryption and no sideband
		/// data.
		/// </summary>
		internal virtual bool hasSubject()
		{
			return false;
		}
		
		public virtual bool isEncrypted()
		{
			return false;
		}
		
		internal virtual bool hasSidebandData()
		{
			return false;
		}
		
		internal virtual bool hasBody()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  setBody(byte[] body, int length)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// Optional hook with no default behavior.
		/// </summary>
		protected internal virtual void  saveMemory()
		{
		}
		
		/// <summary>
		/// The order matters: the owner's cached payload memory length is reset before syncPayload
		/// runs, so the next size query recomputes it after the payload changes.
		/// </summary>
		protected internal void  sync()
		{
			if (isDirty())
			{
				m_mgram.resetCachedPayloadMemLen();
				syncPayload();
			}
		}
		
		internal virtual void  createSidebandDataIfNeeded()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// The crypto operations throw unless a subclass supports message protection.
		/// </summary>
		internal virtual CryptoInfoLinkedList createMacInfoLinkedList()
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		public virtual byte[] encryptMessageWithMessageKey(IMessageProtection mp)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		internal virtual void  decryptMessageWithMessageKey(IMessageProtection mp)
		{
			throw new EAssertFailure(Welrano.Client.SonicSystem.prAccessor.getString("INVALID_OPERATION"));
		}
		
		/// <summary>
		/// No-op by default, for payloads that have nothing deferred to read.
		/// </summary>
		public virtual void  initRemainingPayload()
		{
		}
		
		/// <summary>
		/// Defaults to false; only container-style payloads would report membership of another
		/// Mgram.
		/// </summary>
		public virtual bool contains(Mgram m)
		{
			return false;
		}
	}
}
