/*
 * Parses transaction records from a binary input into TxnInfo objects that hold a timeout, an
 * XidImpl and a short branch value. readFirst and readNext read the same field sequence and differ
 * only in the two fixed skips before the global id. readFirst handles the first record and
 * readNext each one after it. Every read is positional, so changing any skip or read shifts all
 * later fields.
 */
using Welrano.Client.Mgram;
using Welrano.Client.Util;
using Welrano.Client.Xa;

namespace Welrano.Client.Jms.Impl
{
	public sealed class DeserializedTxnInfo
	{
        public static TxnInfo readFirst(ISonicDataInput input)
        {
            // skip 184 bytes
            int skipBytes = 184;
            input.skip(skipBytes);

            int globalTxnIdLen          = input.ReadInt32();
            int formatId                = input.ReadInt32();
            int branchIdLen             = input.ReadInt32();

            // skip 19 bytes
            skipBytes     = 19;
            input.skip(skipBytes);
            // This int is read and discarded, but it must still be consumed so the global id bytes
            // that follow start at the right offset.
            input.ReadInt32();

            byte[] globalTxnId = readBytes(input, globalTxnIdLen);

            // skip 6 bytes
            skipBytes     = 6;
            input.skip(skipBytes);
            input.ReadInt32();

            byte[] branchId = readBytes(input, branchIdLen);

            short branchQual              = input.ReadInt16();

            int timeout                   = input.ReadInt32();

            // XidImpl takes the branch id before the global id, the reverse of the order in which
            // they are read.
            XidImpl Xid = new XidImpl(formatId, branchId, globalTxnId);
            TxnInfo txnInfo = new TxnInfo(timeout, Xid, branchQual);
            return txnInfo; 
        } 
        
        public static TxnInfo readNext(ISonicDataInput  input)
        {
            // skip 6 bytes
            int skipBytes = 6;
            input.skip(skipBytes);

            int globalTxnIdLen       = input.ReadInt32();
            int formatId             = input.ReadInt32();
            int branchIdLen          = input.ReadInt32();

            // skip 6 bytes
            skipBytes     = 6;
            input.skip(skipBytes);
            input.ReadInt32();

            byte[] globalTxnId            = readBytes(input, globalTxnIdLen);

            // skip 6 bytes
            skipBytes     = 6;
            input.skip(skipBytes);
            input.ReadInt32();

            byte[] branchId               = readBytes(input, branchIdLen);

            short  branchQual             = input.ReadInt16();

            int timeout                   = input.ReadInt32();
            XidImpl Xid = new XidImpl(formatId, branchId, globalTxnId);
            TxnInfo txnInfo = new TxnInfo(timeout, Xid, branchQual);
            return txnInfo; 
        } 

        // Reads len bytes, growing the buffer only as data actually arrives.
        private static byte[] readBytes(ISonicDataInput input, int len)
        {
            // A negative length is rejected before any byte is read, and a zero length yields an
            // empty array.
            if (len < 0)
                throw new System.OverflowException("Negative length: " + len);

            // Capacity is capped at 4096, so a declared length of 1,000,000 starts with a
            // 4096-byte buffer rather than allocating it all up front.
            System.IO.MemoryStream buffer = new System.IO.MemoryStream(System.Math.Min(len, 4096));
            for (int i = 0; i < len; i++)
                buffer.WriteByte(input.ReadByte());
            return buffer.ToArray();
        }
	}
}
