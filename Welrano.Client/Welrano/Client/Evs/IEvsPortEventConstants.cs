namespace Welrano.Client.Evs
{
    /// <summary>
    /// Evs port event type and priority constants.
    /// </summary>
    public struct IEvsPortEventConstants
    {
        /// <summary>
        /// Indicates a port event of type timer.
        /// </summary>
        public const int PORT_EVENT_TYPE_TIMER = 0;

        /// <summary>
        /// Indicates a port event of type DPC (Deferred Processing Call)
        /// </summary>
        public const int PORT_EVENT_TYPE_DPC = 1;

        /// <summary>
        /// Indicates a port event of type network connect.
        /// </summary>
        public const int PORT_EVENT_TYPE_NW_CONNECT = 2;

        /// <summary>
        /// Indicates a port event of type network accept.
        /// </summary>       
        public const int PORT_EVENT_TYPE_NW_ACCEPT = 3;

        /// <summary>
        /// Indicates a port event of type network read.
        /// </summary>
        public const int PORT_EVENT_TYPE_NW_READ = 4;

        /// <summary>
        /// Indicates a port event of type network write.
        /// </summary>      
        public const int PORT_EVENT_TYPE_NW_WRITE = 5;

        /// <summary>
        /// Minimum event processing priority.
        /// </summary>
        public const byte MINIMUM_EVENT_PRIORITY = 0;

        /// <summary>
        /// Maximum event processing priority.
        /// </summary>
        public const byte MAXIMUM_EVENT_PRIORITY = 31;

        /// <summary>
        /// Normal event processing priority.
        /// </summary>
        public const byte NORMAL_EVENT_PRIORITY = 15;
    }
}
