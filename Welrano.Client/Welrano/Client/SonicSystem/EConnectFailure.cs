namespace Welrano.Client.SonicSystem
{
	/// <summary> Thrown any time a connection could not be established with an EndPoint</summary>
	public class EConnectFailure:EGeneralException
	{
		/// <summary>
		/// Used only by the private constructors. Subclasses pass their own id through the errorId
		/// constructors.
		/// </summary>
		private static readonly int ERROR_ID = 121;
		
		private EConnectFailure():base(ERROR_ID)
		{
		}
		
		private EConnectFailure(System.String message):base(ERROR_ID, message)
		{
		}
		
		protected internal EConnectFailure(int errorId):base(errorId)
		{
		}
		
		public EConnectFailure(int errorId, System.String s):base(errorId, s)
		{
		}
	}
	
	/// <summary> Thrown when trying to connect but we were already connected.</summary>
	public class EAlreadyConnected:EConnectFailure
	{
		/// <summary>
		/// This field hides the parent's ERROR_ID, so EAlreadyConnected reports 110 rather than
		/// 121.
		/// </summary>
		private static readonly int ERROR_ID = 110;
		
		public EAlreadyConnected():base(ERROR_ID)
		{
		}
		
		private EAlreadyConnected(System.String message):base(ERROR_ID, message)
		{
		}
	}
}
