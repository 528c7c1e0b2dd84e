namespace Welrano.Client.Evs
{
    using System;

    /// <summary>
    /// Evs network port.
    /// </summary>
    public interface IEvsNetworkPort : IEvsPort
    {
        /// <summary>
        /// Retrieve network port statistics.
        /// </summary>
        /// <returns> An instance of INetworkPortStatistics. </returns>
        IEvsNetworkPortStatistics getStatistics();

        /// <summary>
        /// Retrieve network port type.
        /// </summary>
        /// <returns> One of INetworkPortTypes </returns>
        int getNetworkPortType();

        /// <summary>
        /// Initiate a connection to the LWC endpoint.
        /// </summary>
        void connectPost(
            IEvsDispatcher dispatcher,
            byte           priority,   
            IEvsPortEventHandler  handler,           
            Object         data,        
            int            flags);    

        /// <summary>
        /// Cancel connection event requests.
        /// </summary>
        void connectCancel();

        /// <summary>
        /// Initiate a accept on connection.
        /// </summary>
        /// <param name="dispatcher">
        /// Specify IEvsDispatcher object for Port to post event on callback of accept.
        /// </param>
        /// <param name="priority">
        /// Ranges from 0-31; determines order in which event is delivered.
        /// </param>
        /// <param name="handler">
        /// Callback handler which would eventually be called to deliver 
        /// read event with connection factory object.
        /// </param>
        /// <param name="data">
        /// Any Object Type.
        /// </param>
        /// <param name="flags">
        /// Specific flags.
        /// </param>
        void acceptPost(
            IEvsDispatcher dispatcher,  
            byte           priority,   
            IEvsPortEventHandler  handler,   
            Object         data,         
            int            flags);
     
        /// <summary>
        /// Cancel accept event requests.
        /// </summary>
        void acceptCancel();
    
        /// <summary>
        /// Initiate a buffer read on this connection.
        /// </summary>
        void readPost(
            IEvsIOBuf      iobuf,
            IEvsDispatcher dispatcher, 
            byte           priority,  
            IEvsPortEventHandler  handler,  
            Object         data,        
            int            flags);
  
        /// <summary>
        /// Cancel buffer read event requests.
        /// </summary>
        void readCancel(IEvsIOBuf iobuf);
  
        /// <summary>
        /// Initiate a buffer write on this connection.
        /// </summary>
        void writePost(
            IEvsIOBufList iobufList,
            IEvsDispatcher dispatcher, 
            byte           priority,
            IEvsPortEventHandler  handler,  
            Object         data,        
            int            flags);
       
        /// <summary>
        /// Cancel buffer write event requests.
        /// </summary>
        void writeCancel(IEvsIOBufList iobufList);

        /// <summary>
        /// Close this connection.
        /// </summary>
        void close();
    }
}
