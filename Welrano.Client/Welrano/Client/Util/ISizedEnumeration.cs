/*
 * Adds a size count to a non-generic IEnumerator.
 */
using System.Collections;

namespace Welrano.Client.Util
{
    public interface ISizedEnumeration : IEnumerator
    {
        int size ();
    }
}
