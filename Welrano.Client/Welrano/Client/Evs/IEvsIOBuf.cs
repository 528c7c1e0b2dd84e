namespace Welrano.Client.Evs
{
    using System;

    /// <summary>
    /// Buffer carrying information to be read (i.e. data to be written out) or written (data that has been read from a NetworkPort).
    /// </summary>
    public interface IEvsIOBuf
    {
        /// <summary>
        /// Write data into the buffer.
        /// </summary>
        /// <param name="src">
        /// The buffer from which data needs to be taken.
        /// </param>
        /// <param name="offset">
        /// The offset in the src buffer.
        /// </param>
        /// <param name="len">
        /// The length to be read from the src buffer.
        /// </param>
        /// <remarks>
        /// This function can be interrupted when we reach the limit of the buffer.
        /// </remarks>
        int write(byte[] src, int offset, int len);

        /// <summary>
        /// Reads data from the buffer.
        /// </summary>
        /// <param name="dest">
        /// The destination array for read data.
        /// </param>
        /// <param name="offset">
        /// The destination offset.
        /// </param>
        /// <param name="len">
        /// The length to be read from the buffer.
        /// </param>
        /// <remarks>
        /// This function can be interrupted when we reach limit.
        /// </remarks>
        int read(byte[] dest, int offset, int len);

        /// <summary>
        /// Set the buffer position.
        /// </summary>
        /// <param name="pos">
        /// New position for the buffer.
        /// </param>
        /// <remarks>
        /// Marks up never change, so clear marks if pos is moving behind the mark.
        /// </remarks>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf setPos(int pos);

        /// <summary>
        /// Set the buffer limit.
        /// </summary>
        /// <param name="limit">
        /// New limit for the buffer.
        /// </param>
        /// <remarks>
        /// If position exceeds new limit, position is set to the new limit.
        /// </remarks>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf setLimit(int limit);

        /// <summary>
        /// Hints about size of the buffer to maximize internal buffer space reservation at creation time.
        /// </summary>
        /// <param name="size">
        /// New size for the buffer.
        /// </param>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf setSize(int size);

        /// <summary>
        /// Returns the position of the buffer currently being written.
        /// </summary>
        int getPos();

        /// <summary>
        /// Returns the limit of the buffer currently being written.
        /// </summary>
        int getLimit();

        /// <summary>
        /// Returns the actual size that was allocated from which to read.
        /// </summary>
        int getSize();

        /// <summary>
        /// Mark the buffer at the current location, thereby remembering it.
        /// </summary>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf mark();

        /// <summary>
        /// Bounce the buffer back to a marked position.
        /// </summary>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf reset();

        /// <summary>
        /// Limit = position; position = zero.
        /// </summary>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf flip();

        /// <summary>
        /// Position = zero.
        /// </summary>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf rewind();

        /// <summary>
        /// Position = mark.
        /// </summary>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf rewindMark();

        /// <summary>
        /// Compact the buffer.
        /// </summary>
        /// <returns> Reference to this buffer. </returns>
        IEvsIOBuf compact();
    }
}
