/*
 * Keeps an Mgram's dynamic header as one four-byte message length. initDynamicHeaderFromStream
 * reads that length from incoming data and moves the Mgram to status 2, while toByteArray and
 * writeToStream produce it for output. The value comes either from the stored length or from the
 * owning Mgram's payload length, depending on the Mgram's status or on whether an Mgram is
 * attached. Every clone copies the length and binds the copy to the Mgram it is given.
 */
using System;
using System.IO;
using Welrano.Client.Security.Cs;
using Welrano.Client.Util;

namespace Welrano.Client.Mgram.V26
{
    public sealed class DefaultDynamicHeader : DynamicHeader
    {
        private const int DEFAULT_DYNAMIC_HEADER_LEN = 4;
        /// <summary>
        /// Shadows the base field of the same name; memoryLength returns this value, sized for this
        /// type rather than for DynamicHeader.
        /// </summary>
        internal static readonly int s_dhMemSize = Welrano.Client.Util.MemoryUtil.estimateBaseSize(typeof(DefaultDynamicHeader));
        protected int m_messageLen = 0;

        internal override bool getDirty()
        {
            // Always false, so DynamicHeader.sync never resets the Mgram's cached header length or
            // calls syncDynamicHeader for this type.
            return false;
        }

        internal override DynamicHeader getNonSecureDynamicHeader()
        {
            return this;
        }

        internal override void dump()
        {
            System.IO.TextWriter log = MgramConfig.getLog();
            lock (log)
            {
                log.WriteLine("Message Length: " + getMessageLength());
            }
        }

        public override object Clone(Mgram m) 
        {
            // Clone, shallowClone and protectedClone all build the same copy through the private
            // constructor: the length is copied and the copy refers to m, not to this header's
            // Mgram.
            return (new DefaultDynamicHeader(this, m));
        }


        public override object shallowClone(Mgram m) 
        {
            return (new DefaultDynamicHeader(this, m));
        }


        public override object protectedClone(Mgram m) 
        {
            return (new DefaultDynamicHeader(this, m));
        }


        public override void protect() 
        {}


        /// <summary>
        /// Inner constructor.
        /// </summary>
        /// <param name="m">
        /// The MGram.
        /// </param>
        public DefaultDynamicHeader(Mgram m) : base(m) 
        {
        }

        /// <summary>
        /// Inner constructor.
        /// </summary>
        /// <param name="dh">
        /// The default dynamic header.
        /// </param>
        /// <param name="m">
        /// The MGram.
        /// </param>
        private DefaultDynamicHeader(DefaultDynamicHeader dh, Mgram m) : base(dh, m) 
        {
            m_messageLen = dh.m_messageLen;
        }

        internal override void initDynamicHeaderFromStream(Stream inputStream) 
        {
            if (MgramUtil.checkIfAvailable(inputStream, DEFAULT_DYNAMIC_HEADER_LEN)) 
            {
                m_messageLen = Welrano.Client.Util.StreamUtil.readInt(inputStream);
            } 
            else 
            {
                throw new EMgramUnknownBufferSizeException("unknown buffer size");
            }

            // The body of m_messageLen bytes must also be available, so the status only moves to 2
            // after both checks pass.
            if (!MgramUtil.checkIfAvailable(inputStream, m_messageLen)) 
            {
                throw new EMgramNotEnoughBufferException(m_messageLen, "not enough buffer");
            }

            m_mgram.setStatus(2);
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="inputStream"></param>
        /// <param name="secure"></param>
        /// <returns>The message length read from the stream.</returns>
        internal int initDynamicHeaderFromStream(Stream inputStream, bool secure) 
        {
            // Unlike the override above, this overload skips the body-availability check and
            // returns the length it read.
            if (MgramUtil.checkIfAvailable(inputStream, DEFAULT_DYNAMIC_HEADER_LEN)) 
            {
                m_messageLen = Welrano.Client.Util.StreamUtil.readInt(inputStream);
            } 
            else 
            {
                throw new EMgramUnknownBufferSizeException("unknown buffer size");
            }

            m_mgram.setStatus(2);
            return m_messageLen;
        }


        public override int getMessageLength() 
        {
            // Before status 3, or with no Mgram, the stored length is returned; from then on the
            // payload length wins and is cached. Example: a header read as 40 returns 40 at status
            // 2, but with a 52-byte payload at status 3 it returns 52 and m_messageLen becomes 52.
            if (m_mgram == null || m_mgram.getStatus() < 3) 
            {
                return m_messageLen;
            }

            int len = m_mgram.getPayloadLength();
            m_messageLen = len;
            return m_messageLen;
        }


        public override byte[] toByteArray() 
        {
            byte[] dh = new byte[DEFAULT_DYNAMIC_HEADER_LEN];
            // Any attached Mgram supplies its payload length here regardless of status, so this
            // can differ from getMessageLength before status 3.
            if (m_mgram != null) 
            {
                ArrayUtil.writeInt(dh, 0, m_mgram.getPayloadLength());
            } 
            else 
            {
                ArrayUtil.writeInt(dh, 0, m_messageLen);
            }
            return dh;
        }

        internal override int length() 
        {
            return DEFAULT_DYNAMIC_HEADER_LEN;
        }


        /// <summary>
        /// Sets the message length.
        /// </summary>
        /// <param name="length"></param>
        public override void setMessageLength(int length) 
        {
            m_messageLen = length;
        }

        public static void setMessageLength(int length, byte[] buffer) 
        {
            ArrayUtil.writeInt(buffer, 0, length);
        }

        internal override int memoryLength() 
        {
            return s_dhMemSize;
        }


        /// <summary>
        /// Convert the header to its byte representation, then write to
        /// os stream.
        /// </summary>
        /// <param name="os"></param>
        internal override void writeToStream(Stream os) 
        {
            // write message length at Dynamic header
            StreamUtil.writeInt(getMessageLength(), os);
        }

        internal override void writeToStream(Stream os, IMessageProtection m_mp) //encryption mp is unused still.
        {
            // Delegates to writeToStream(os), so the value written follows getMessageLength's
            // status rule rather than toByteArray's.
            writeToStream(os);
        }

        internal override void syncDynamicHeader() 
        {}

        internal override DynamicHeader getSecureDynamicHeader(IMessageProtection mp) 
        {
            // The secure header is built around this instance itself, not a copy.
            SecureDynamicHeader dh = new SecureDynamicHeader(mp, this);
            return dh;
        }
    }
}
