namespace Welrano.Client.Evs.Cs {
	/// <summary> Buffers of one write, from array[offset] on still to be sent. </summary>
	public class WriteBufferArray {
		public EvsByteBuffer[] array;
		/// <summary>
		/// Index of the first unsent buffer. An offset equal to array.Length means nothing is left.
		/// </summary>
		public int offset;

		public WriteBufferArray () {
		}

		public WriteBufferArray (EvsByteBuffer[] array, int offset) {
			this.array = array;
			this.offset = offset;
		}
	}
}
