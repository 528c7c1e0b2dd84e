/*
 * Groups mgrams into one operation. addMgram adds to a ListCollectionSupport list, and three
 * getters report that list's serialized, memory and network lengths. Two methods MAC the listed
 * messages or their headers with an IMessageProtection. IBatchHandle extends this interface.
 */
using Welrano.Client.Security.Cs;
using static Welrano.Client.MsgSupport;

namespace Welrano.Client.Mgram
{
    public interface IOperationHandle
    {
        void setOperationType(int type);

        int getOperationType ();

        void addMgram (IMgram m);

        ListCollectionSupport getMgramList ();

        int getMgramListSerializedLength ();

        int getMgramListMemoryLength ();

        int getMgramListNetworkLength ();

        void macMgramListMessagesWithMessageKey (IMessageProtection mp);

        void macMgramListHeadersWithMessageKey (IMessageProtection mp);
    }
}
