using System.Collections;
using Welrano.Client.Security.Cs;

namespace Welrano.Client.Mgram
{
    /// <summary>
    /// A batch is itself an operation handle, so it can be passed wherever IOperationHandle is
    /// expected.
    /// </summary>
    public interface IBatchHandle : IOperationHandle
    {
        bool isAtomic ();
        void setAtomic (bool val);
        
        /// <summary>Gets a new iterator for the batch mgrams.</summary>
        ///  
        /// <returns>An iterator for the current set of mgrams in the batch.
        /// </returns>
        IEnumerator getBatchIterator ();

        int getBatchSize ();

        int getDurableBatchSerializedLength ();

        /// <summary> Sync the batch (handle all mgrams, assemble the data in the handle from the current information, etc.) for the persistence module.
        /// </summary>
        void syncPerMsgEnc (IMessageProtection mp);

        bool hasAnyTTE ();

        int getTid ();

        /// <summary>
        /// Check hasTid before relying on getTid. An int has no separate empty value to mark a
        /// missing transaction ID.
        /// </summary>
        bool hasTid ();

        /// <summary>Update the batch for writing to the network.</summary>
        void syncBatch ();

        /// <summary> Update the body data in the batch op for talking to a secure broker.
        /// </summary>
        void syncBatchSecurity ();

        
        void secureHeader (IMessageProtection mp);
    }
}
