/*
 * Turns streams into IMgram objects and writes them back. initializeConverter takes a Hashtable of
 * properties, and createMgram reads an mgram, optionally with an explicit version byte. deliver
 * writes one, optionally on a channel, and secureDeliver writes one with a SecurityContext.
 */
using System.Collections;

namespace Welrano.Client.Mgram
{
    public interface IMgramConverter
    {
        void initializeConverter(Hashtable properties);

        IMgram createMgram(System.IO.Stream inputStream);

        void deliver(IMgram m, System.IO.Stream os);

        void deliver(IMgram m, int channel, System.IO.Stream os);

        void secureDeliver(IMgram m, SecurityContext csc, System.IO.Stream os);

        IMgram createMgram (byte version, System.IO.Stream inputStream);

        byte getVersion();
    }
}
