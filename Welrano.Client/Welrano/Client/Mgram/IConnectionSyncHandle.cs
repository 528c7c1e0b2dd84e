/*
 * Exposes an mgram's connection-sync data as an AutoVec, with a getter, a setter and a text
 * summary.
 */
using Welrano.Client.Util;

namespace Welrano.Client.Mgram
{
    public interface IConnectionSyncHandle
    {

        AutoVec getConnectionSyncData ();

        void setConnectionSyncData (AutoVec val);

        string summaryString ();
    }
}
