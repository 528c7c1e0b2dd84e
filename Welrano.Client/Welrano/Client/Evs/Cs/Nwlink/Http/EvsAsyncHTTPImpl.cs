using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Collections;
using Welrano.Client.Evs.Cs.Nwlink;
namespace Welrano.Client.Evs.Cs.Nwlink.Http
{
  /// <summary>
  /// Send state of one write POST. The snapshot of buffer positions lets the same data be sent
  /// again after a retry, an auth challenge or a resend request from the server.
  /// </summary>
  public class AsyncHTTPMessageSendContext
  {
    public WriteBufferArray      controlBlock;
             int                 dataBlockOffset; // block could have
             int[]               dataBlockPosArray; // had its offset adjusted
    public long                  totalBytesWritten;
    public AsyncHTTPMessageSendContext(WriteBufferArray dataBlock)
    {
      controlBlock = null;
      totalBytesWritten = 0;
      // Record where the offset is now to recreate beginning of the data block later
      dataBlockOffset = dataBlock.offset;
      // Make a snapshot of the data block, noting the position of each element
      // between the offset and the end of the array
      dataBlockPosArray = new int[dataBlock.array.Length - dataBlock.offset];
      // For example, an array of 5 elements with offset 2 records the positions of elements 2, 3
      // and 4.
      for (int i=0; i<dataBlockPosArray.Length;i++)
      {
        dataBlockPosArray[i] = dataBlock.array[dataBlock.offset+i].Position();
      }
    }
    // Used to rewind the data block if data needs to be resent
    public void rewindDataBlock(WriteBufferArray dataBlock)
    {
      // Reset offset
      dataBlock.offset = dataBlockOffset;
      // Make sure we have the same number of elements as when the data block was created
      if (dataBlock.array.Length - dataBlock.offset !=
          dataBlockPosArray.Length)
      {
        throw new SystemException("Internal error : Async send context : " +
                                  "Provided data block during rewind is inconsistent with stored state!");
      }
      // Reset size/position for each element
      for (int i=0; i<dataBlockPosArray.Length; i++)
      {
        dataBlock.array[dataBlock.offset + i].Position(dataBlockPosArray[i]);
      }
    }
  }
  /// <summary>
  /// Receive state of one HTTP response. It is kept across calls while a receive is still pending.
  /// </summary>
  public class AsyncHTTPMessageRecvContext
  {
    public string          statusLine;
    public Hashtable       headers;
    public EvsByteBuffer   controlBlock;
    /// <summary>
    /// Bytes received beyond what went to the caller. The read state machine hands them out on
    /// later reads.
    /// </summary>
    public EvsByteBuffer   excessBlock;
    public int             totalBytesRead;
    public AsyncHTTPMessageRecvContext()
    {

      statusLine     = null;
      headers        = new Hashtable();
      controlBlock   = null;
      excessBlock    = null;
      totalBytesRead = 0;
    }
  }
//------------------------------------------------------------------------------
}
