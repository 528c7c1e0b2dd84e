/*
 * Frames and parses HTTP/1.1 messages over an IEvsNetworkLink, supporting both blocking calls and
 * calls resumed after a pending asynchronous operation. sendHTTPMessage builds a header block
 * (start line, caller headers, a computed Content-Length and a blank line) and writes it, followed
 * by the body. recvHTTPMessage reads into a control buffer and reparses it from the start after
 * each read until the header block is complete, then moves body bytes into the caller's data
 * buffer and spills any surplus into an excess buffer. A waitTimeout of 0 makes one non-blocking
 * pass that may leave asyncResult pending, -1 waits without limit, and a positive value is a
 * millisecond budget shared by all reads or writes of one call. When a call returns with
 * asyncResult set, the caller must call again passing back the same asyncResult, buffers, header
 * table and byte count, since a null asyncResult is what marks a fresh call.
 */
using System;
using System.Text;
using System.Collections;
using Welrano.Client;
using Welrano.Client.Sys;
using Welrano.Client.Evs.Cs.Nwlink;
using Welrano.Client.Evs.Cs.Nwlink.Http;

namespace Welrano.Client.Evs.Cs.Nwlink.Http.IO
{
    /// <summary>Class that encapsulates HTTP 1.1 channel operations.</summary>
    /// <remarks>
    /// <para>This class encapsualtes the HTTP 1.1 protocol. All actions on HTTP messages and broker HTTP
    /// protocol content in those HTTP messages are encapsulated in the class.</para>
    /// <para>This class uses the IEvsNetworkLink object to read and write HTTP messages over
    /// the specified network channel.</para>
    /// </remarks>
    public sealed class EvsHTTP : EvsNetworkLinkObject
    {
        
        /// <summary>
        /// Reads this class's trace level from its configuration parameter and tags its trace
        /// output; the trace object comes from EvsNetworkLinkObject, and only create calls this
        /// constructor.
        /// </summary>
        private EvsHTTP()
        {
            trace.updateLevelFromConfigParam(SysConfigParams.PARAM_EVS_NWLINK_HTTP_IO_TRACE_LEVEL);
            trace.updatePrefix("HTTP IO");
        }

        /// <summary>
        /// Creates a new instance of the EvsHTTP class.
        /// </summary>
        public static EvsHTTP create()
        {
            return new EvsHTTP();
        }
        
        #region internal constants
        private static char CR = '\r';
        private static char LF = '\n';
        /// <summary>
        /// Written after the start line and after each header, and once more on its own to end the
        /// header block.
        /// </summary>
        private static byte[] CRLF = Encoding.ASCII.GetBytes("\r\n");
        /// <summary>
        /// Fixed size of the single buffer that sendHTTPMessage builds the whole outgoing header
        /// block in.
        /// </summary>
        private static int MAX_HTTP_SEND_CONTROL_BLOCK_SIZE = 1024 * 8;
        /// <summary>
        /// Starting size of the receive buffer for the header block; it is doubled each time it
        /// fills before the headers end, e.g. 512, then 1024, then 2048.
        /// </summary>
        private static int MAX_HTTP_RECV_CONTROL_BLOCK_SIZE = 512;
        #endregion internal constants

        #region HTTP protocol constants
        public static string HTTP_VERSION = "HTTP/1.1";
        public static string HTTP_METHOD_POST = "POST";
        public static string HTTP_METHOD_CONNECT = "CONNECT";
        public static string HTTP_HEADER_CONTENT_LENGTH = "Content-Length";
        public static string HTTP_HEADER_CONTENT_TYPE = "Content-Type";
        public static string HTTP_HEADER_CONNECTION = "Connection";
        public static string HTTP_HEADER_CACHE_CONTROL = "Cache-Control";
        public static string HTTP_HEADER_HOST = "Host";
        public static string HTTP_HEADER_PRAGMA = "Pragma";
        public static string HTTP_HEADER_AUTHENTICATE = "WWW-Authenticate";
        public static string HTTP_HEADER_PROXY_AUTHENTICATE = "Proxy-Authenticate";
        public static string HTTP_HEADER_AUTHORIZATION = "Authorization";
        public static string HTTP_HEADER_PROXY_AUTHORIZATION = "Proxy-Authorization";
        public static string HTTP_HEADER_USER_AGENT = "User-Agent";
        public static string HTTP_HEADER_TRANSFER_ENCODING = "Transfer-Encoding";
        public static int HTTP_STATUS_CONTINUE = 100;
        public static int HTTP_STATUS_OK = 200;
        public static int HTTP_STATUS_NO_CONTENT = 204;
        public static int HTTP_STATUS_RESET_CONTENT = 205;
        public static int HTTP_STATUS_BAD_REQUEST = 400;
        public static int HTTP_STATUS_UNAUTHORIZED = 401;
        public static int HTTP_STATUS_PROXY_UNAUTHORIZED = 407;
        public static int HTTP_STATUS_NOT_IMPLEMENTED = 501;
        public static int HTTP_STATUS_MINUSONE = -1;
        public static string WELRANO_URI_NEW = "/SC/New";
        public static string WELRANO_URI_EXIST = "/SC/Exist";
        public static string WELRANO_URI_REQDATA = "/SC/ReqData";
        public static string WELRANO_URI_CLOSE = "/SC/Close";
        public static string WELRANO_HEADER_CONNECTION_ID = "ConnectionId";
        public static string WELRANO_HEADER_CONNECTION_IDLE_TIMEOUT = "WelranoPingInterval";
        public static string WELRANO_HEADER_SEQUENCE_NUMBER = "SequenceNumber";
        public static string WELRANO_HEADER_PING_REQUEST = "WELRANO_CLIENT_PING";
        /// <summary>
        /// Set when parsing a request; when clear, a parsed 100 Continue status makes the parser
        /// skip that interim response and parse the next one from the same bytes.
        /// </summary>
        public static int PFLAG_REQUEST_MESSAGE = 1;
        /// <summary>
        /// With this set, a response whose status is not 200 has its body read and counted but kept
        /// out of the caller's data and excess buffers.
        /// </summary>
        public static int PFLAG_DATA_DISCARD_ON_FAILURE = 2;
        /// <summary>
        /// With this set, the body begins with a 4-byte big-endian length that must equal
        /// Content-Length minus 4; the prefix is stripped and Content-Length in the header table is
        /// rewritten to the inner value.
        /// </summary>
        public static int PFLAG_DATA_LENGTH_IN_CONTENT = 4;
        #endregion HTTP protocol constants

        #region utility functions
        /// <summary>
        /// Writes the buffer array and, when waitTimeout is nonzero and the link left an operation
        /// pending, waits on its handle and calls link.write again with that handle until none is
        /// pending. The wait is the budget minus the elapsed milliseconds, e.g. 5000 with 1200
        /// spent waits 3800; -1 waits up to int.MaxValue, and 0 returns after the first call with
        /// asyncResult possibly still set. A spent budget or an unsignalled wait throws a timeout.
        /// Returns the sum of what each link.write call reported.
        /// </summary>
        private long write(WriteBufferArray data, int waitTimeout, ref IAsyncResult asyncResult, IEvsNetworkLink link)
        {
            long bytesSent = 0;
            long startTime = waitTimeout != 0 ? DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond : 0;
            do
            {
                bytesSent += link.write(data, ref asyncResult);
                if (waitTimeout != 0 && asyncResult != null)
                {
                    int timeout = -1;
                    if (waitTimeout == -1)
                        timeout = int.MaxValue;
                    else
                    {
                        long curTime = DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond;
                        timeout = waitTimeout - (int)(curTime - startTime);
                    }
                    if (timeout > 0)
                    {
                        if (asyncResult.AsyncWaitHandle.WaitOne(timeout, false))
                            continue;
                        throw new EEvsNetworkLinkException("send HTTP data", "timed out");
                    }
                    throw new EEvsNetworkLinkException("send HTTP data", "timed out");
                }
                break;
            } while(true);
            return bytesSent;
        }

        /// <summary>
        /// Reads until at least one byte arrives, the link reports end of stream as -1, or, with
        /// waitTimeout 0, the first attempt leaves an operation pending, in which case 0 is
        /// returned with asyncResult set. End of stream together with a pending handle is raised as
        /// an internal error. Timing works as in write, except that the wait's result is not
        /// checked: the next pass recomputes the remaining time and throws once it is not positive.
        /// </summary>
        private int read(EvsByteBuffer data, int waitTimeout, ref IAsyncResult asyncResult, IEvsNetworkLink link)
        {
            int nRead = 0;
            long startTime = waitTimeout != 0 ? DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond : 0;
            do
            {
                int bytesRead = link.read(data, ref asyncResult);
                if (bytesRead == -1)
                {
                    if (asyncResult != null)
                        throw new SystemException("Internal error : read returned -1 with async result non-null");
                    nRead = -1;
                    break;
                }
                nRead += bytesRead;
                if (waitTimeout != 0 && nRead == 0 && asyncResult != null)
                {
                    int timeout = -1;
                    if (waitTimeout == -1)
                        timeout = int.MaxValue;
                    else
                    {
                        long curTime = DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond;
                        timeout = waitTimeout - (int)(curTime - startTime);
                    }
                    if (timeout > 0)
                    {
                        asyncResult.AsyncWaitHandle.WaitOne(timeout, false);
                        continue;
                    }
                    throw new EEvsNetworkLinkException("receive HTTP data", "timed out");
                }
                break;
            } while (nRead == 0);
            return nRead;
        }

        /// <summary>
        /// Consumes bytes one at a time from the buffer's position up to the next LF and returns
        /// them as ASCII text without the LF or any CR. If the buffer runs out first it returns
        /// null with those bytes already consumed, which is why callers reparse the whole buffer
        /// from the start after more data arrives. A bare CRLF yields an empty string, which marks
        /// the end of the headers.
        /// </summary>
        private string readLine(EvsByteBuffer buffer)
        {
            StringBuilder sb = new StringBuilder();
            byte[] arr = new byte[1];

            while (buffer.Remaining() > 0)
            {

                buffer.GetBytes(arr, 0, arr.Length);
                char ch = Encoding.ASCII.GetChars(arr)[0];
                if (ch == LF)
                    return sb.ToString();
                else if (ch == CR)
                    continue;

                sb.Append(ch);
            }
            return null;
        }


        #endregion

        #region  HTTP Message Parsing

        /// <summary>
        /// Fills startLine and headers and returns true once the blank line ending the block is
        /// consumed, or false if the buffer ends first. Each header is split at its first colon and
        /// its value is trimmed; keys keep the received spelling, so the Hashtable lookups that
        /// follow, such as for Content-Length, match only that exact case.
        /// </summary>
        private bool parseHTTPMessageHeader(EvsByteBuffer controlBlock, ref string startLine,
                                            Hashtable headers, int flags)
        {
            string headerLine;
            if ((startLine = readLine(controlBlock)) != null)
            {
                while ((headerLine = readLine(controlBlock)) != null)
                {
                    if (headerLine.Length == 0)
                    {
                        if ((flags & PFLAG_REQUEST_MESSAGE) == 0)
                        {
                            /* read response, check if we got a continue! */
                            int status = 0;
                            string reason = null;
                            parseStatusLine(startLine, ref status, ref reason);
                            // A 100 Continue response carries no body here, so parsing restarts on
                            // the bytes after its blank line and overwrites startLine with the
                            // next status line; headers from the interim response stay in the
                            // table.
                            if (status == HTTP_STATUS_CONTINUE)
                                return parseHTTPMessageHeader(controlBlock, ref startLine, headers, flags);
                        }
                        return true;
                    }

                    /* add all headers to table */

                    int index = headerLine.IndexOf(':');
                    string headerType = headerLine.Substring(0, index);
                    string headerData = headerLine.Substring(index + 1).Trim();
                    // Re-parsing the same bytes after a partial read just overwrites a plain
                    // string entry with the same value, and an entry the caller supplied as an
                    // ArrayList gains a value only if it is not already present, so repeated
                    // passes add no duplicates.
                    if (headers[headerType] != null && headers[headerType] is ArrayList)
                    {
                        ArrayList list = (ArrayList) headers[headerType];
                        if (!(list.Contains(headerData)))
                            list.Add(headerData);
                    }
                    else
                        headers[headerType] = headerData;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true only when PFLAG_DATA_DISCARD_ON_FAILURE is set and the status is not 200,
        /// e.g. "HTTP/1.1 404 Not Found" with the flag set gives true; the status line is parsed
        /// only when the flag is set.
        /// </summary>
        private bool checkDataDiscard(string startLine, Hashtable headers, int flags)
        {
            bool discard = false;

            if ((flags & PFLAG_DATA_DISCARD_ON_FAILURE) > 0)
            {
                int status = 0;
                string reason = null;
                parseStatusLine(startLine, ref status, ref reason);
                discard = ((flags & PFLAG_DATA_DISCARD_ON_FAILURE) > 0 && status != HTTP_STATUS_OK);
            }

            return discard;
        }

        /// <summary>
        /// Takes the body length from Content-Length, or 0 if absent, and refuses any
        /// Transfer-Encoding header. Bytes already buffered past the headers must not exceed that
        /// length, so a second message arriving in the same read is an error. With
        /// PFLAG_DATA_LENGTH_IN_CONTENT it consumes the 4-byte big-endian prefix, e.g. 00 00 01 00
        /// gives 256; otherwise the inner length is -1, meaning none.
        /// </summary>
        private void getContentLengths(EvsByteBuffer controlBlock, Hashtable headers, 
                                       ref int dataBlockLength, ref int dataBlockInsideLength, int flags)
        {
            if (headers[HTTP_HEADER_TRANSFER_ENCODING] != null)
                throw new SystemException("Internal Error : Received '" + HTTP_HEADER_TRANSFER_ENCODING +
                                                              "' header in HTTP message. This functionality is not supported");

            if (headers[HTTP_HEADER_CONTENT_LENGTH] != null)
                dataBlockLength = int.Parse((string)headers[HTTP_HEADER_CONTENT_LENGTH]);
            else
                dataBlockLength = 0;

            if (controlBlock.Remaining() > dataBlockLength)
                throw new SystemException("Internal error : More data read in HTTP message than reported in content length. Reported=" + dataBlockLength + " Actual=" + controlBlock.Remaining());

            if ((flags & PFLAG_DATA_LENGTH_IN_CONTENT) > 0)
            {
                byte[] blk = new byte[4];
                controlBlock.GetBytes(blk, 0, blk.Length);
                dataBlockInsideLength = (blk[0] << 24) | ((blk[1] & 0xff) << 16) | ((blk[2] & 0xff) << 8) | (blk[3] & 0xff);
                // -1 read from the prefix would be mistaken for "no inner length", so it is mapped
                // to -2, which the caller turns into end of stream.
                if (dataBlockInsideLength == -1)
                    dataBlockInsideLength = -2; /* -2 is very bad status */
            }
            else
                dataBlockInsideLength = -1;
        }

        /// <summary>
        /// Runs one parse pass over the flipped control buffer. Leaving controlBlock non-null tells
        /// the caller that the header block, or in discard mode the whole message, is not yet
        /// complete and more bytes must be read. Setting it to null means the headers are done and
        /// any body bytes that arrived with them have been moved out.
        /// </summary>
        private void parseHTTPMessageControlBlock(ref EvsByteBuffer controlBlock, ref string startLine,
                                                  Hashtable headers, EvsByteBuffer dataBlock, ref EvsByteBuffer excessBlock, ref int dataBlockLength, ref int dataBlockInsideLength,
                                                  ref int bytesRead, ref int totalBytesRead, int flags)
        {
            if (!parseHTTPMessageHeader(controlBlock, ref startLine, headers, flags))
                return;

            // The length prefix must be fully buffered before lengths are taken, so with fewer
            // than 4 bytes after the headers the pass stops, and the whole buffer is reparsed
            // after the next read.
            if ((flags & PFLAG_DATA_LENGTH_IN_CONTENT) > 0 && controlBlock.Remaining() < 4)
                return;

            /* determine the content length*/
            getContentLengths(controlBlock, headers, ref dataBlockLength, ref dataBlockInsideLength, flags);
            if (dataBlockInsideLength != -1)
            {
                /* data length is in outside *and* inside content block */

                if (dataBlockInsideLength == -2)
                {
                    /* -2 implies some fake bytes were read, which means very bad status */
                    bytesRead = -1;
                    return; /* This causes EOF */
                }
                // Content-Length counts the 4 prefix bytes, so e.g. a header value of 104 must
                // come with an inner length of 100; 100 is then stored back in the table, where
                // recvHTTPMessageDataBlock reads it.
                if (dataBlockInsideLength + 4 != dataBlockLength)
                    throw new SystemException("Mismatch between HTTP header length and length in content. (Header length=" + dataBlockLength +
                                              " Content length=" + dataBlockInsideLength + ")");

                headers[HTTP_HEADER_CONTENT_LENGTH] = dataBlockInsideLength.ToString();
                dataBlockLength = dataBlockInsideLength;
            }

            if (bytesRead == -1)
                return;

            // Discard mode keeps the whole message in the control buffer rather than the caller's
            // buffers: once the complete body is buffered it is counted in totalBytesRead and
            // dropped, and bytesRead is left unchanged.
            if (checkDataDiscard(startLine, headers, flags))
            {
                if (dataBlockLength == controlBlock.Remaining())
                {
                    totalBytesRead += controlBlock.Remaining();
                    controlBlock = null; /* We simply discard the data */
                    return;
                }

                // Grows the buffer to exactly the bytes parsed so far plus the body and copies
                // everything read, e.g. headers ending at 300 with a 1000-byte body in a 512-byte
                // buffer give a 1300-byte buffer; the caller then keeps appending at the old end.
                int remainCap = controlBlock.Capacity() - controlBlock.Position();
                if (remainCap < dataBlockLength)
                {
                    EvsByteBuffer newBlock =
                                    EvsByteBuffer.AllocateDirect(controlBlock.Position() + dataBlockLength);
                    controlBlock.Position(0);
                    byte[] oldArr = new byte[controlBlock.Remaining()];
                    controlBlock.GetBytes(oldArr, 0, oldArr.Length);
                    newBlock.PutBytes(oldArr, 0, oldArr.Length);
                    controlBlock = newBlock;
                }
            }
            else
            {
                // Body bytes that arrived in the same reads as the headers count toward both this
                // call's total and the message's running total.
                if (controlBlock.Remaining() > 0)
                {
                    totalBytesRead += controlBlock.Remaining();
                    bytesRead += controlBlock.Remaining();

                    byte[] arr = new byte[controlBlock.Remaining()];
                    // Mark and Reset put the position back where it was, so Remaining still gives
                    // the body byte count that the branches below rely on.
                    controlBlock.Mark();
                    controlBlock.GetBytes(arr, 0, arr.Length);
                    controlBlock.Reset();

                    // With no data buffer, all buffered body bytes go into a new excess buffer
                    // sized for the whole body.
                    if (dataBlock == null)
                    {
                        excessBlock = EvsByteBuffer.AllocateDirect(dataBlockLength);
                        excessBlock.PutBytes(arr, 0, arr.Length);
                    }
                    else if (dataBlock.Remaining() < controlBlock.Remaining())
                    {
                        // The excess buffer is filled and sized from the data buffer's room before
                        // that room is used up, e.g. room 100, 150 bytes buffered, length 400: the
                        // excess buffer gets capacity 300 and bytes 100 to 149, then the data
                        // buffer takes the first 100.
                        excessBlock = EvsByteBuffer.AllocateDirect(dataBlockLength - dataBlock.Remaining());
                        excessBlock.PutBytes(arr, dataBlock.Remaining(),
                                             controlBlock.Remaining() - dataBlock.Remaining());
                        dataBlock.PutBytes(arr, 0, dataBlock.Remaining());
                    }
                    else
                        dataBlock.PutBytes(arr, 0, arr.Length);
                }
                // Null ends the header phase, and recvHTTPMessage then switches to
                // recvHTTPMessageDataBlock.
                controlBlock = null;
            }
        }

        /// <summary>
        /// Appends link reads to the control buffer and reparses it after each read that completes.
        /// A pending read ends the call without parsing and leaves the buffer's position for the
        /// resumed read to append to. With waitTimeout 0 it keeps reading while reads complete;
        /// otherwise it makes one pass and leaves time limits to recvHTTPMessage.
        /// </summary>
        private void recvHTTPMessageControlBlock(ref string startLine,
                                                        Hashtable headers, ref EvsByteBuffer controlBlock,
                                                        EvsByteBuffer dataBlock,
                                                        ref EvsByteBuffer excessBlock, ref int dataBlockLength, ref int dataBlockInsideLength,
                                                        ref int bytesRead,
                                                        ref int totalBytesRead, int waitTimeout, int flags,
                                                        ref IAsyncResult asyncResult, IEvsNetworkLink link)
        {
            do
            {
                int readCount = read(controlBlock, waitTimeout, ref asyncResult, link);
                if (asyncResult == null)
                {
                    if (readCount == -1)
                        bytesRead = -1;
                    else
                    {
                        // The write position is saved before Flip so that, if the headers are
                        // still incomplete, the buffer can be switched back to appending after the
                        // bytes already read.
                        int position = controlBlock.Position();
                        controlBlock.Flip();

                        parseHTTPMessageControlBlock(ref controlBlock, ref startLine, headers,
                                             dataBlock, ref excessBlock, ref dataBlockLength, ref dataBlockInsideLength, ref bytesRead,
                                             ref totalBytesRead, flags);

                        if (controlBlock != null)
                        {
                            controlBlock.Limit(controlBlock.Capacity());
                            controlBlock.Position(position);
                            // A full buffer is replaced by one of twice the capacity, with its
                            // contents copied and the position left after them, e.g. 512 grows to
                            // 1024.
                            if (controlBlock.Remaining() == 0)
                            {
                                EvsByteBuffer newBlock = EvsByteBuffer.AllocateDirect(controlBlock.Capacity() * 2);
                                controlBlock.Flip();
                                byte[] oldArr = new byte[controlBlock.Remaining()];
                                controlBlock.GetBytes(oldArr, 0, oldArr.Length);
                                newBlock.PutBytes(oldArr, 0, oldArr.Length);
                                controlBlock = newBlock;
                            }
                        }
                    }
                }
            } while (bytesRead != -1 && waitTimeout == 0 && controlBlock != null && asyncResult == null);
        }

        /// <summary>
        /// Reads the rest of the body until totalBytesRead reaches the length. The length is read
        /// back from the header table because recvHTTPMessage starts every call with it at 0, and a
        /// resumed call skips the header phase. Bytes go to the data buffer while it has room and
        /// then to the excess buffer, which is allocated for exactly what is still missing, e.g.
        /// 400 with 250 read gives 150. A pending read returns at once so the caller can resume it.
        /// </summary>
        private void recvHTTPMessageDataBlock(Hashtable headers, EvsByteBuffer dataBlock,
                                                    ref EvsByteBuffer excessBlock, ref int dataBlockLength,
                                                    ref int bytesRead,
                                                    ref int totalBytesRead, int waitTimeout, int flags,
                                                    ref IAsyncResult asyncResult, IEvsNetworkLink link)
        {
            if (headers[HTTP_HEADER_CONTENT_LENGTH] != null)
                dataBlockLength = int.Parse((string) headers[HTTP_HEADER_CONTENT_LENGTH]);
            else
                dataBlockLength = 0;

            while (totalBytesRead < dataBlockLength)
            {
                EvsByteBuffer readBlock;
                if (dataBlock != null && dataBlock.Remaining() > 0)
                    readBlock = dataBlock;
                else
                {
                    if (excessBlock == null)
                        excessBlock = EvsByteBuffer.AllocateDirect(dataBlockLength - totalBytesRead);

                    readBlock = excessBlock;
                }

                int readCount = read(readBlock, waitTimeout, ref asyncResult, link);
                if (readCount == -1)
                    bytesRead = -1;
                else
                {
                    // bytesRead counts this call's body bytes whichever buffer they went to, and
                    // totalBytesRead counts the whole message's.
                    bytesRead += readCount;
                    totalBytesRead += readCount;
                }

                if (asyncResult != null)
                    return;

            }
        }
        #endregion HTTP Message Parsing

        #region  HTTP interface functions
        /// <summary>
        /// Splits a request line at its first two spaces, e.g. "POST /SC/New HTTP/1.1" gives method
        /// POST and uri /SC/New; the line must contain both spaces.
        /// </summary>
        public void parseRequestLine(string line, ref string method, ref string uri)
        {
            int index = line.IndexOf(' ');
            method = line.Substring(0, index);
            line = line.Substring(index + 1).TrimStart();
            index = line.IndexOf(' ');
            uri = line.Substring(0, index);
        }

        /// <summary>
        /// Splits a status line after the version and after the code, e.g. "HTTP/1.1 200 OK" gives
        /// 200 and OK. A space must follow the code and the code must parse as an integer; the
        /// version is read but not used, and the method returns true whenever it does not throw.
        /// </summary>
        public bool parseStatusLine(string line, ref int status, ref string reason)
        {
            int index = line.IndexOf(' ');
            string httpVersion = line.Substring(0, index);
            line = line.Substring(index + 1).TrimStart();
            index = line.IndexOf(' ');
            string statusCode = line.Substring(0, index);
            status = int.Parse(statusCode);
            line = line.Substring(index + 1).TrimStart();
            reason = line.Substring(0);
            return true;
        }

        /// <summary>
        /// Sends one HTTP message or continues one whose write was left pending. A null asyncResult
        /// marks a fresh send, which builds the header block; a non-null one means the caller is
        /// passing back controlBlock and dataBlock from the earlier call, with a null controlBlock
        /// meaning the headers were already sent. Only body bytes are counted in the return value.
        /// </summary>
        public long sendHTTPMessage(string startLine, Hashtable headers,
                                    ref WriteBufferArray controlBlock, ref WriteBufferArray dataBlock, int waitTimeout, int flags,
                                    ref IAsyncResult asyncResult, IEvsNetworkLink link)
        {
            if (asyncResult == null)
            {
                EvsByteBuffer cBlock = EvsByteBuffer.AllocateDirect(MAX_HTTP_SEND_CONTROL_BLOCK_SIZE);

                byte[] data = System.Text.Encoding.ASCII.GetBytes(startLine);
                cBlock.PutBytes(data, 0, data.Length);
                cBlock.PutBytes(CRLF, 0, CRLF.Length);

                // A header whose value is an ArrayList is written as one line per element; any
                // other value is cast to string.
                foreach (string hdrType in headers.Keys)
                    if (headers[hdrType] is ArrayList)
                    {
                        foreach (string hdrData in (ArrayList) headers[hdrType])
                        {
                            string strHdr = hdrType + ": " + hdrData;
                            data = System.Text.Encoding.ASCII.GetBytes(strHdr);
                            cBlock.PutBytes(data, 0, data.Length);
                            cBlock.PutBytes(CRLF, 0, CRLF.Length);
                        }
                    }
                    else
                    {
                        string hdrData = (string) headers[hdrType];
                        string strHdr = hdrType + ": " + hdrData;
                        data = System.Text.Encoding.ASCII.GetBytes(strHdr);
                        cBlock.PutBytes(data, 0, data.Length);
                        cBlock.PutBytes(CRLF, 0, CRLF.Length);
                    }

                /* Control Block is now built */
                int dataLength = 0;

                // Content-Length is the sum of Remaining over the array's buffers from its offset
                // onward, e.g. buffers holding 10 and 20 unsent bytes give 30.
                if (dataBlock != null)
                {
                    for (int i = dataBlock.offset; i < dataBlock.array.Length; ++i)
                        dataLength += dataBlock.array[i].Remaining();
                }
                else
                {
                    // Since we are always using content-length we must have 
                    // a minimum of 1 byte in dataBlock to represent a zero length data block
                    byte[] dummy = {1};
                    EvsByteBuffer[] dummyBufferArray = new EvsByteBuffer[1];
                    dummyBufferArray[0] = EvsByteBuffer.AllocateDirect(dummy.Length);
                    dummyBufferArray[0].PutBytes(dummy, 0, dummy.Length);
                    dummyBufferArray[0].Flip();
                    // The one-byte body is stored through the ref parameter, so a resumed call
                    // sends the same buffer.
                    dataBlock = new WriteBufferArray(dummyBufferArray, 0);
                    dataLength = dummy.Length;
                }

                // Content-Length is always appended after the caller's headers, so one supplied in
                // the table would appear twice.
                string contentLengthHeader = HTTP_HEADER_CONTENT_LENGTH + ": " + dataLength;
                data = System.Text.Encoding.ASCII.GetBytes(contentLengthHeader);
                cBlock.PutBytes(data, 0, data.Length);
                cBlock.PutBytes(CRLF, 0, CRLF.Length);

                // This second CRLF on its own ends the header block.
                cBlock.PutBytes(CRLF, 0, CRLF.Length);

                cBlock.Flip();

                EvsByteBuffer[] ctlBufferArray = new EvsByteBuffer[1];
                ctlBufferArray[0] = cBlock;
                controlBlock = new WriteBufferArray(ctlBufferArray, 0);
            }

            long opStartTime = waitTimeout != 0 ? DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond : 0;
            int actualWaitTimeout = waitTimeout;
            int dblockWaitTimeout = 0;
            bool mustSendDataBlock = (dataBlock != null);

            // While the header write is still pending the body is held back and goes out on a
            // later resumed call; a resumed call that finds controlBlock null gives the body the
            // full budget.
            if (controlBlock != null)
            {
                write(controlBlock, actualWaitTimeout, ref asyncResult, link);

                // Once the header write has finished, controlBlock is cleared so a resumed call
                // does not resend it. The body gets what is left of the time budget, at least 1 ms
                // so that a nonzero budget never turns into a non-blocking 0, while -1 stays
                // unlimited.
                if (asyncResult == null)
                {
                    controlBlock = null;
                    if (waitTimeout == -1)
                        dblockWaitTimeout = waitTimeout;
                    else
                    {
                        long curTime = DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond;
                        dblockWaitTimeout = Math.Max(waitTimeout - (int) (curTime - opStartTime), 0);
                        if (dblockWaitTimeout == 0 && waitTimeout != 0)
                            dblockWaitTimeout = 1;
                    }
                }
                else
                    mustSendDataBlock = false;
            }
            else
                dblockWaitTimeout = actualWaitTimeout;

            long bytesSent = 0;
            if (mustSendDataBlock)
                bytesSent = write(dataBlock, dblockWaitTimeout, ref asyncResult, link);

            return bytesSent;
        }

        /// <summary>
        /// Receives one message into startLine, headers and the caller's buffers, or continues one
        /// left pending. Returns the body bytes delivered in this call: 0 when nothing new arrived
        /// or the body was discarded, and -1 at end of stream or when the inner length prefix held
        /// -1. The message is complete once controlBlock is null and totalBytesRead equals
        /// Content-Length.
        /// </summary>
        public int recvHTTPMessage(ref string startLine, Hashtable headers,
                                           ref EvsByteBuffer controlBlock, EvsByteBuffer dataBlock,
                                           ref EvsByteBuffer excessBlock, ref int totalBytesRead, int waitTimeout,
                                           int flags,
                                           ref IAsyncResult asyncResult, IEvsNetworkLink link)
        {
            int numRead = 0;
            int dataBlockLength = 0;
            // -1 means no inner length until a parse pass reads a prefix.
            int dataBlockInsideLength = -1;
            if (asyncResult == null)
                controlBlock = EvsByteBuffer.AllocateDirect(MAX_HTTP_RECV_CONTROL_BLOCK_SIZE);

            long opStartTime = waitTimeout != 0 ? DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond : 0;
            // -1 becomes int.MaxValue so that the elapsed-time arithmetic below treats it as an
            // almost unlimited budget in milliseconds.
            waitTimeout = waitTimeout == -1 ? int.MaxValue : waitTimeout;
            int actualWaitTimeout = waitTimeout;

            do
            {
                if (controlBlock != null)
                    recvHTTPMessageControlBlock(ref startLine, headers, ref controlBlock, dataBlock,
                                 ref excessBlock, ref dataBlockLength, ref dataBlockInsideLength, ref numRead,
                                 ref totalBytesRead, actualWaitTimeout, flags,
                                 ref asyncResult, link);


                // The data phase can run in the same pass that finished the headers, with its
                // timeout recomputed first.
                if (controlBlock == null)
                {
                    if (actualWaitTimeout > 0)
                    {
                        long curTime = DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond;
                        actualWaitTimeout = Math.Max(waitTimeout - (int) (curTime - opStartTime), 0);
                    }
                    recvHTTPMessageDataBlock(headers, dataBlock,
                                             ref excessBlock, ref dataBlockLength, ref numRead,
                                             ref totalBytesRead, actualWaitTimeout, flags,
                                             ref asyncResult, link);
                }

                if (totalBytesRead > dataBlockLength)
                    throw new SystemException("Internal error : Total bytes read is greater than HTTP message length!");


                // Stops on end of stream, on a complete message, or after one pass in non-blocking
                // mode; otherwise it loops until the budget runs out.
                if (numRead == -1 || (controlBlock == null && totalBytesRead == dataBlockLength) || waitTimeout == 0)
                    break;

                if (actualWaitTimeout > 0)
                {
                    long curTime = DateTime.Now.Ticks/TimeSpan.TicksPerMillisecond;
                    actualWaitTimeout = Math.Max(waitTimeout - (int)(curTime - opStartTime), 0);
                }

                if (actualWaitTimeout == 0 && waitTimeout != 0)
                    throw new EEvsNetworkLinkException("recv HTTP message", "timed out");
            } while (true);

            // An incomplete message returned with no pending operation is an error unless end of
            // stream was reached, and a complete one with an operation still pending is always an
            // error.
            if (controlBlock != null && asyncResult == null && numRead != -1)
                throw new SystemException("Internal error : Control block not read completely but result handle is null!");
            if (controlBlock == null && totalBytesRead < dataBlockLength && asyncResult == null && numRead != -1)
                throw new SystemException("Internal error : Control block read and total bytes read is less than HTTP message length but result handle is null!");
            if (controlBlock == null && totalBytesRead == dataBlockLength && asyncResult != null )
                throw new SystemException("Internal error : Control block read and total bytes read is equal to HTTP message length but result handle is non-null!");

            return numRead;
        }

        #endregion HTTP interface functions
    }
}
