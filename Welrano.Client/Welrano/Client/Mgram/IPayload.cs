/*
 * Describes a payload that can write itself to a stream and carries a Hashtable of properties; it
 * also has an initRemainingPayload step.
 */
using System.Collections;

namespace Welrano.Client.Mgram
{
    public interface IPayload
    {
        void writeToStream(System.IO.Stream os);

        Hashtable getPayloadProperties ();

        void setPayloadProperties (Hashtable map);

        void initRemainingPayload ();
    }
}
