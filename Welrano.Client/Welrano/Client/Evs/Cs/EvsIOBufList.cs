/*
 * Keeps IO buffers in order on an Evs list head. Each call casts its argument to EvsIOBuf, so
 * other implementations cannot be passed in.
 */
namespace Welrano.Client.Evs.Cs {
	public sealed class EvsIOBufList : EvsObject, IEvsIOBufList {
		private EvsListHead iobufList;

		private EvsIOBufList () {
			iobufList = EvsListHead.create ();
		}

		public static IEvsIOBufList create () {
			return new EvsIOBufList ();
		}

		#region IEvsIOBufList Members

		internal EvsListHead getBufferList () {
			return iobufList;
		}

		public void append (IEvsIOBuf iobuf) {
			iobufList.append ((EvsIOBuf) iobuf);
		}

		public int getSize () {
			return iobufList.getListSize ();
		}

		/// <summary>
		/// Passing null starts the walk at the head's first element.
		/// </summary>
		public IEvsIOBuf getNext (IEvsIOBuf iobuf) {
			return (IEvsIOBuf) (iobuf == null ? iobufList.getNext () : ((EvsIOBuf) iobuf).getNext ());
		}

		public void remove (IEvsIOBuf iobuf) {
			((EvsIOBuf) iobuf).remove ();
		}

		#endregion
	}
}
