/*
 * Gives raw access to an mgram's internal dynamic header, static header bytes and payload, and
 * recomputes its pad and MAC with an IMessageProtection.
 */
using Welrano.Client.Security.Cs;

namespace Welrano.Client.Mgram
{
    public interface IMgramConverterHandle
    {
        IDynamicHeader getInternalDynamicHeader ();

        byte[] getInternalStaticHeader ();

        IPayload getInternalPayload ();

        void recalculatePad(IMessageProtection mp);

        byte[] calculateMac(byte[] digest, IMessageProtection mp);
    }
}
