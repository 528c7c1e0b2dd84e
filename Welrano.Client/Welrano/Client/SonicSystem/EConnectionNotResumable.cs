using System;

namespace Welrano.Client.SonicSystem
{
    /// <summary>
    /// This exception is thrown when there is an error resuming an
    /// existing connection.
    ///
    /// @see Sonic.Client.JMS.Connection#resumeConnection()
    /// </summary>
	public class EConnectionNotResumable : EGeneralException
	{
        /// <summary>
        /// This is null when the parameterless constructor was used or when null was passed as
        /// linked.
        /// </summary>
        public virtual EGeneralException LinkedException
		{
            get { return m_linked; }
		}
		
        /// <summary>
        /// It is kept here and not handed to the base constructor, so callers can reach it only
        /// through LinkedException.
        /// </summary>
        private EGeneralException m_linked = null;

		private static readonly int ERROR_ID = 3001;

		/// <summary>
		/// Constructs an instance of the exception.
		/// </summary>
		public EConnectionNotResumable() : base(ERROR_ID)
		{
		}

		/// <summary>
		/// Constructs an instance of the exception with a message, and a linked exception.
		/// </summary>
		/// <param name="message">the exception message.</param>
		/// <param name="linked">the linked exception.</param>
		public EConnectionNotResumable(System.String message, EGeneralException linked) : base(ERROR_ID, message)
		{
            m_linked = linked;
		}

		/// <summary>
		/// Constructs an instance of the exception with a linked exception.
		/// </summary>
		/// <param name="linked">the linked exception.</param>
		public EConnectionNotResumable(EGeneralException linked)
            : base(ERROR_ID)
		{
            // No message is passed, so only id 3001 describes the failure.
            m_linked = linked;
		}
	}
}
