/*
 * Yields one IMgram; IMgram.getReplicatedMgramHandle returns this handle.
 */
namespace Welrano.Client.Mgram
{
    public interface IReplicatedMgramHandle
    {
        IMgram getReplicatedMgram ();
    }
}
