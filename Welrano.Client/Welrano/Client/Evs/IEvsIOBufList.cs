namespace Welrano.Client.Evs
{
    /// <summary>
    /// Iterator for IEvsIOBuf objects.
    /// </summary>
    public interface IEvsIOBufList
    {
        /// <summary>
        /// Append an IEvsIOBuf element to the list.
        /// </summary>
        /// <param name="iobuf">
        /// IEvsIOBuf to append to the list.
        /// </param>
        void append(IEvsIOBuf iobuf);

        /// <summary>
        /// Returns the size of the IEvsIOBufList.
        /// </summary>
        /// <returns> Size of IEvsIOBufList. </returns>
        int getSize();

        /// <summary>
        /// Returns the next item from the list.
        /// </summary>
        /// <param name="iobuf"> Current item in the list. </param>
        /// <returns> Returns the next item in the IEvsIOBufList. </returns>
        IEvsIOBuf getNext(IEvsIOBuf iobuf);

        /// <summary>
        /// Removes the current item from the IEvsIOBufList.
        /// </summary>
        /// <param name="iobuf"> Current item in IEvsIOBufList. </param>
        void remove(IEvsIOBuf iobuf);
    }
}
