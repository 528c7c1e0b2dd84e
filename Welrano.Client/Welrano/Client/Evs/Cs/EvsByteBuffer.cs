/*
 * Gives an EvsIOBuf a ByteBuffer-style interface. Each call delegates to the wrapped buffer; only
 * PutBytes and GetBytes add a check against Remaining before copying.
 */
using System;

namespace Welrano.Client.Evs.Cs {
	/// <summary> java.nio.ByteBuffer-like view of an EvsIOBuf: position, limit and mark are those of the EvsIOBuf. </summary>
	public sealed class EvsByteBuffer {
		private EvsIOBuf iobuf;

		private EvsByteBuffer (EvsIOBuf iobuf) {
			this.iobuf = iobuf;
		}

		public static EvsByteBuffer AllocateDirect (EvsIOBuf iobuf) {
			return new EvsByteBuffer (iobuf);
		}

		public static EvsByteBuffer AllocateDirect (int capacity) {
			// Creates a new EvsIOBuf of that capacity and returns the EvsByteBuffer that its
			// getBuffer hands out.
			return ((EvsIOBuf) EvsIOBuf.create (capacity)).getBuffer ();
		}

		public byte[] getUnderlyingBuffer () { return iobuf.getUnderlyingBuffer (); }
		public int Capacity () { return iobuf.getSize (); }
		public int Position () { return iobuf.getPos (); }
		public void Position (int pos) { iobuf.setPos (pos); }
		public void Limit (int limit) { iobuf.setLimit (limit); }
		/// <summary>
		/// Limit minus position, e.g. a limit of 10 and a position of 8 leave 2.
		/// </summary>
		public int Remaining () { return iobuf.getLimit () - iobuf.getPos (); }
		public void Flip () { iobuf.flip (); }
		public void Mark () { iobuf.mark (); }
		public void Reset () { iobuf.rewindMark (); }

		public void PutBytes (byte[] src, int offset, int len) {
			// Checked before the copy, so an oversized write (e.g. 4 bytes with 2 remaining)
			// throws without touching the buffer.
			if (len > Remaining ())
				throw new InvalidOperationException ("Buffer overflow");
			iobuf.write (src, offset, len);
		}

		public void GetBytes (byte[] dst, int offset, int len) {
			if (len > Remaining ())
				throw new InvalidOperationException ("Buffer underflow");
			iobuf.read (dst, offset, len);
		}
	}
}
