/*
 * Holds the content-type strings that MultipartMessage.createMessagePart attaches to a
 * MessagePart, one for each kind of message it wraps.
 */
namespace Welrano.Client.Jms.Impl.Ext
{
	/// <summary>A class that simply contains constansts for content types.</summary>
	public sealed class TypeConstants
	{
		public TypeConstants()
		{
		}

		/// <summary>
		/// Fallback used when the message matches none of the specific types tested in
		/// createMessagePart.
		/// </summary>
		public static readonly string BASE_MESSAGE_TYPE = "application/x-sonicmq-message";
		public static readonly string BYTES_MESSAGE_TYPE = "application/x-sonicmq-bytesmessage";
		public static readonly string MAP_MESSAGE_TYPE = "application/x-sonicmq-mapmessage";
		public static readonly string MULTIPART_MESSAGE_TYPE = "application/x-sonicmq-multipartmessage";
		public static readonly string OBJECT_MESSAGE_TYPE = "application/x-sonicmq-objectmessage";
		public static readonly string STREAM_MESSAGE_TYPE = "application/x-sonicmq-streammessage";
		/// <summary>
		/// XMLMessage extends TextMessage, so createMessagePart tests for XML first to give those
		/// messages XML_MESSAGE_TYPE.
		/// </summary>
		public static readonly string TEXT_MESSAGE_TYPE = "application/x-sonicmq-textmessage";
		public static readonly string XML_MESSAGE_TYPE = "application/x-sonicmq-xmlmessage";
	}
}
