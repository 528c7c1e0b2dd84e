/*
 * Holds a flow-routing bit and a flow destination for queue flow control.
 */
using System;

namespace Welrano.Client.Mgram
{
    public interface IQueueFlowControlHandle
    {
        bool getFlowRoutingBit ();

        void setFlowRoutingBit(bool val);

        String getFlowDestination();

        /// <summary>
        /// The destination is set from a UTF byte buffer with a count of used bytes but is read
        /// back as a String, so the buffer may be longer than utfLength.
        /// </summary>
        void setFlowDestination(byte[] utf, int utfLength);
    }
}
