/*
 * Receives a status as a byte, while IMgram.setStatus takes an int.
 */
namespace Welrano.Client.Mgram
{
    public interface IMgramStatusListener
    {
        void setStatus(byte val);
    }
}
