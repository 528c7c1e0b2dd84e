/*
 * A fixed-size byte buffer with a position, a limit and a mark, where read and write share one
 * position and both stop at the limit. flip, compact, rewind and reset move the position and limit
 * between filling and draining. Each buffer is also a list element, so it can be linked into a
 * buffer list.
 */
using System;

namespace Welrano.Client.Evs.Cs {
	public sealed class EvsIOBuf : EvsListElement, IEvsIOBuf {
		private EvsByteBuffer _byteBuffer;
		private byte[] _buf;
		private int _limit;
		private int _size;
		private int _pos;
		private int _mark;

		private EvsIOBuf (int size) {
			init (size);
		}

		/// <summary>
		/// Allocates a fresh array, so any bytes held before are dropped; the limit starts at full
		/// size, and the position and mark start at zero.
		/// </summary>
		private void init (int size) {
			_buf = new byte[size];
			_limit = _size = size;
			_mark = _pos = 0;
			_byteBuffer = EvsByteBuffer.AllocateDirect (this);
		}

		public static IEvsIOBuf create (int size) {
			return new EvsIOBuf (size);
		}

		#region IEvsIOBuf Members

		public byte[] getUnderlyingBuffer () {
			return _buf;
		}

		public EvsByteBuffer getBuffer () {
			return _byteBuffer;
		}

		public int write (byte[] src, int offset, int len) {
			// Writes are cut to the room left before the limit: with limit 8 and position 6, a
			// 5-byte write copies 2 bytes and returns 2.
			int bytesWritten = Math.Min (len, _limit - _pos);

			Array.Copy (src, offset, _buf, _pos, bytesWritten);
			_pos += bytesWritten;

			return bytesWritten;
		}

		public int read (byte[] dest, int offset, int len) {
			int bytesToRead = Math.Min (len, _limit - _pos);

			Array.Copy (_buf, _pos, dest, offset, bytesToRead);
			_pos += bytesToRead;

			return bytesToRead;
		}

		/// <summary>
		/// The position is taken as given; only the mark is adjusted, pulled down so it never lies
		/// after the position.
		/// </summary>
		public IEvsIOBuf setPos (int pos) {
			this._pos = pos;
			if (getPos () < _mark)
				_mark = getPos ();
			return this;
		}

		public IEvsIOBuf setLimit (int newLimit) {
			this._limit = newLimit;
			// Keeps the position from sitting past the new limit.
			if (_pos > newLimit)
				setPos (newLimit);
			return this;
		}

		public IEvsIOBuf setSize (int size) {
			init (size);
			return this;
		}

		public int getPos () {
			return _pos;
		}

		public int getLimit () {
			return _limit;
		}

		public int getSize () {
			return _size;
		}

		public IEvsIOBuf mark () {
			_mark = getPos ();
			return this;
		}

		public IEvsIOBuf rewindMark () {
			setPos (_mark);
			return this;
		}

		public IEvsIOBuf reset () {
			setPos (0);
			setLimit (_size);
			return this;
		}

		/// <summary>
		/// After writing, this makes the written bytes readable: the limit becomes the old position
		/// and reading restarts at 0.
		/// </summary>
		public IEvsIOBuf flip () {
			setLimit (_pos);
			setPos (0);
			return this;
		}

		public IEvsIOBuf rewind () {
			setPos (0);
			return this;
		}

		/// <summary>
		/// With size 8, position 3 and limit 5, bytes 3 to 4 move to 0 to 1, then position and mark
		/// become 2 and limit becomes 8.
		/// </summary>
		public IEvsIOBuf compact () {	// shift down stuff between _pos and _limit
			int n = _limit - _pos;

			Array.Copy (_buf, _pos, _buf, 0, n);

			setPos (n);
			setLimit (_size);
			_mark = getPos ();

			return this;
		}

		#endregion
	}
}
