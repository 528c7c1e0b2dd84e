/*
 * Size limits and accessors for an X/Open transaction identifier: a format ID plus global
 * transaction and branch qualifier byte arrays, each at most 64 bytes.
 */
namespace Welrano.Jms.Xa
{
    public struct XidFlags
    {
        public static readonly int MAXGTRIDSIZE = 64;
        public static readonly int MAXBQUALSIZE = 64;
    }
        
}

namespace Welrano.Jms.Xa
{
    /**
     * A global transaction identifier (X/Open XID).
     */
    public interface Xid
    {
        int getFormatId();
        byte[] getGlobalTransactionId();
        byte[] getBranchQualifier();
    }
}
