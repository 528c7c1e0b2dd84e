using Welrano.Client.Mgram;
namespace Welrano.Client.Jms.IO
{
	/// <summary>
	/// This is an out-of-band object that just holds the response mgram from the peer.
	/// It's up to the connection to send it onto the protocol handler for processing.
	/// The reason we don't process the mgram here is because the mgram is meant for a
	/// lower layer (the prot handler) and we should maintain some semblance of layering.
	/// </summary>
	public sealed class JIOChannelReply
	{
		/// <summary>
		/// C# constructor
		/// Create a reply
		/// </summary>
		/// <param name="mgram">response mgram from the peer</param>
		internal JIOChannelReply(IMgram mgram) 
		{
			m_mgram = mgram;
		}

		/// <summary>
		/// Get the mgram reply from the peer
		/// </summary>
		/// <returns>reply</returns>
		public IMgram getMgram()
		{
			return m_mgram;
		}

		/// <summary>
		/// Set only by the constructor and never changed afterwards, so getMgram always returns the
		/// mgram this reply was created with.
		/// </summary>
		private IMgram m_mgram;
	}
}
