/*
 * Holds an integer error code and an integer of error info for an mgram, both readable and
 * settable.
 */
using Welrano.Client.Security.Cs;

namespace Welrano.Client.Mgram
{
    public interface IErrorHandle
    {

        int getErrCode ();
        void setErrCode (int val);

        int getErrInfo ();
        void setErrInfo (int val);
    }
}
