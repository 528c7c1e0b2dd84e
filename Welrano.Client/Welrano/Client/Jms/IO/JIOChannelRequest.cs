using System;
using Welrano.Client.Mgram;
using Welrano.Client.SonicSystem;
using Welrano.Client.SonicSystem;
namespace Welrano.Client.Jms.IO
{
	public sealed class JIOChannelRequest
	{
		public const int SUCCESS = 0;
		public const int RUNNING = 1;
		public const int SUSPENDED = 2;
		public const int UNINITIALIZED = 3;
		public const int ERROR = -1;
		public const int ERROR_PRIVACY_FAILED = -2;
		public const int ERROR_INTEGRITY_FAILED = -3; 
		public const int ERROR_NONREPUDIATION_FAILED = -4;
		public const int ERROR_CONNECTION_DROPPED = -5;
		public const int ERROR_PUBLISH_NOT_AUTHORIZED = -6;
		public const int ERROR_SUBSCRIBE_NOT_AUTHORIZED = -7;
		public const int ERROR_GUARANTEE_NOT_AUTHORIZED = -8;
		public const int ERROR_WRONG_SUBJECT_ADDR = -9;
		public const int ERROR_GENERAL_SECURITY_ERR = -10;
		public const int ERROR_TXN_NOT_FOUND = -11;
		public const int ERROR_TXN_ACCESS_VIOLATION = -12;
		public const int ERROR_TXN_SEQUENCE_ERR = -13;
		public const int ERROR_REQUEST_NOSUB_FOR_SUBJECT = -14;
		public const int ERROR_QUEUE_NOT_FOUND = -15;
		public const int ERROR_TOO_LARGE_FOR_QUEUE = -16;
		public const int ERROR_CONNECTION_CLOSING = -17;
		public const int ERROR_QUEUE_MSG_NACKED_WHILE_FLOW_CONTROL_DISABLED = -18;
		public const int ERROR_STORE_ERR = -19;
		public const int ERROR_STORE_INIT_ERR = -20;
		public const int ERROR_STORE_SIZE_EXCEEDED_ERR = -21;
		public const int ERROR_INVALID_SELECTOR_ERR = -22;
		public const int ERROR_TOPIC_MSG_NACKED_WHILE_FLOW_CONTROL_DISABLED = -23;
		public const int ERROR_INVALID_TTL = -24;
		public const int ERROR_OLD_VIRTUAL_CLOCK = -25;

		/// <summary>
		/// Bit flags that setRequestState and clearRequestStateFlag combine. UNKNOWN is zero, so it
		/// means no flag is set, and OR-ing it in changes nothing.
		/// </summary>
		public static int REQUEST_STATE_UNKNOWN = 0;
		public static int REQUEST_STATE_EXPECTED_ACK = 2;
		public static int REQUEST_STATE_EXPECTED_REPLY = 4;
		public static int REQUEST_STATE_DONE = 8;

		/// <summary>
		/// The error constants are int, but every one fits in a short, which lets them serve as
		/// case labels when checkStatus switches on this field.
		/// </summary>
		private 	short m_errorcode = 0;

		private int m_requestState;
		private IMgram m_mgram;
		private IMgram m_replyMgram = null;
		private string m_message;
		private bool m_pendingResponse = false;
		private bool m_sentDuringIDR = false;
		private bool m_resentDuringIDR = false;
		/// <summary>
		/// Defaults to on unless turned off with setXOnce.
		/// </summary>
		private bool m_xonce = true;
		/// <summary>
		/// Both tracking numbers stay -1 until set.
		/// </summary>
		private long m_ackTracking = -1;
		private long m_replyTracking = -1;


		/// <summary>
		/// C# constructor
		/// </summary>
		/// <param name="mgram">related mgram</param>
		internal JIOChannelRequest(IMgram mgram) : base()
		{
			// A new request starts with no state flags set.
			this.m_requestState = JIOChannelRequest.REQUEST_STATE_UNKNOWN;
			this.m_mgram = mgram;
		}

		/// <summary>
		/// Get the request state
		/// </summary>
		/// <returns>state</returns>
		public int getRequestState() 	
		{
			return this.m_requestState;
		}

		/// <summary>
		/// Set the request state flag
		/// </summary>
		/// <param name="requestState">state, set one bit at a time</param>
		public void setRequestState(int requestState)			
		{
			// State is additive
			this.m_requestState |= requestState;
		}

		/// <summary>
		/// Get the associated mgram
		/// </summary>
		/// <returns>mgram</returns>
		public IMgram getMgram()
		{						
			return this.m_mgram;
		}

		/// <summary>
		/// Get the reply mgram
		/// </summary>
		/// <returns>reply mgram</returns>
		public IMgram getReplyMgram() 			
		{
			return this.m_replyMgram;
		}

		/// <summary>
		/// Set the reply mgram
		/// </summary>
		/// <param name="reply">mgram</param>
		public void setReplyMgram(IMgram mgram) 	
		{
			this.m_replyMgram = mgram;
		}
	
		/// <summary>
		/// Clear request flag
		/// </summary>
		/// <param name="flag">flag to clear</param>
		public void clearRequestStateFlag(int flag)
		{
			// Removes only the given bits. For example, state 6 (EXPECTED_ACK | EXPECTED_REPLY)
			// cleared of 2 leaves 4.
			this.m_requestState &= ~flag;
		}

		/// <summary>
		/// Set the error
		/// </summary>
		/// <param name="error">error</param>
		public void setError(short error) 			
		{
			this.m_errorcode = error;
		}

		/// <summary>
		/// Get the error
		/// </summary>
		/// <returns>err</returns>
		public short getError()			
		{
			return this.m_errorcode;
		}
			
		/// <summary>
		/// Check the status, throwing any exceptions as necessary
		/// </summary>
		public void checkStatus() 
		{
			// Only the codes listed below throw. SUCCESS, RUNNING, ERROR and every other unlisted
			// code return without an exception.
			switch(this.m_errorcode) 
			{
			case ERROR_CONNECTION_DROPPED:
				throw new ENotConnected();
			case ERROR_CONNECTION_CLOSING:
				throw new EConnectionClosing();
			case ERROR_PUBLISH_NOT_AUTHORIZED:
				// The subject is read from the request mgram for the message, so that mgram must
				// be non-null when this code is set.
				throw new EUnauthorizedClient(SecurityConfig.ERRMSG_NO_PUBLISH_PERM + m_mgram.getSubject());
			case ERROR_GENERAL_SECURITY_ERR:
				throw new ESecurityGeneralException(prAccessor.getString("STR082"));
			case ERROR_TXN_NOT_FOUND:
				throw new ETransactionRollbackByBroker("");
			case ERROR_TXN_ACCESS_VIOLATION:
				throw new ETransactionFailure(168, "Transaction owned by another user");
			case ERROR_REQUEST_NOSUB_FOR_SUBJECT:
				throw new ENoSubscribersFound("");
			case ERROR_INTEGRITY_FAILED:
				throw new EIntegrityCompromised();
			case ERROR_QUEUE_NOT_FOUND:
				String qnf_msg = "Queue not found";
				throw new EGeneralException(3005, qnf_msg);
			case ERROR_TOO_LARGE_FOR_QUEUE:
				throw new EGeneralException(3004, "Msg Too Large");
			case ERROR_QUEUE_MSG_NACKED_WHILE_FLOW_CONTROL_DISABLED:
				// propogate EFlowControlException
				throw new EFlowControlException(311, "Queue destination is currently blocked - send rejected.");
			// The three store errors take their text from m_message rather than a fixed string.
			case ERROR_STORE_ERR:
				throw new EGeneralException(2500, this.m_message);
			case ERROR_STORE_INIT_ERR:
				throw new EGeneralException(2502, this.m_message);
			case ERROR_STORE_SIZE_EXCEEDED_ERR:
				throw new EGeneralException(2501, this.m_message);
			// This uses the same exception code 311 as the queue case, so only the text tells a
			// rejected topic publish from a rejected queue send.
			case ERROR_TOPIC_MSG_NACKED_WHILE_FLOW_CONTROL_DISABLED:
				throw new EFlowControlException(311, "Topic destination is currently blocked - publish rejected.");
			}
		}

		/// <summary>
		/// Set the pending response
		/// </summary>
		/// <param name="pendingResp">true to set pending</param>
		public void setPendingResponse(bool pendingResp)
		{
			m_pendingResponse = pendingResp;
		}

		/// <summary>
		/// Get the pending response
		/// </summary>
		/// <returns>pending true or false</returns>
		public bool getPendingResponse()
		{
			return m_pendingResponse;
		}

		/// <summary>
		/// Set the xonce value
		/// </summary>
		/// <param name="xonce">true or false</param>
		public void setXOnce(bool xonce)
		{
			this.m_xonce = xonce;
		}

		/// <summary>
		/// Get the xonce value
		/// </summary>
		/// <returns>xonce flag</returns>
		public bool getXOnce()
		{
			return this.m_xonce;
		}

		/// <summary>
		/// Set the IDR sent status
		/// </summary>
		/// <param name="status">idr sent status</param>
		public void setSentDuringIDR(bool status)
		{
			this.m_sentDuringIDR = status;
		}

		/// <summary>
		/// Get the idr sent status
		/// </summary>
		/// <returns>status</returns>
		public bool getSentDuringIDR()
		{
			return this.m_sentDuringIDR;
		}
	
		/// <summary>
		/// Set the idr resent status
		/// </summary>
		/// <param name="status">true or false</param>
		public void setResentDuringIDR(bool status)
		{
			this.m_resentDuringIDR = status;
		}

		/// <summary>
		/// Get the idr resent status
		/// </summary>
		/// <returns>true or false</returns>
		public bool getResentDuringIDR()
		{
			return this.m_resentDuringIDR;
		}

		/// <summary>
		/// Set the ack tracking number
		/// </summary>
		/// <param name="tracking">tracking #</param>
		public void setAckTracking(long tracking)
		{
			this.m_ackTracking = tracking;
		}

		/// <summary>
		/// Get the ack tracking number
		/// </summary>
		/// <returns>number</returns>
		public long getAckTracking()
		{
			return this.m_ackTracking;
		}

		/// <summary>
		/// Set the reply tracking #
		/// </summary>
		/// <param name="tracking">number</param>
		public void setReplyTracking(long tracking)
		{
			this.m_replyTracking = tracking;
		}

		/// <summary>
		/// Get the reply tracking number
		/// </summary>
		/// <returns>number</returns>
		public long getReplyTracking()
		{
			return this.m_replyTracking;
		}
	}//end JIOChannelRequest
}
