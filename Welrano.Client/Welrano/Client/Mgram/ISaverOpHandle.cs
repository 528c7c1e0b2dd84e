/*
 * Pairs a type byte with an ISaverOp that can be read and replaced.
 */
namespace Welrano.Client.Mgram
{
    public interface ISaverOpHandle
    {
        byte getType ();

	    ISaverOp getSaverOp();

	    void setSaverOp(ISaverOp op);
    }
}
