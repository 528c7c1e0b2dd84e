/*
 * Gives access to the IStateEvent carried by an mgram; IMgram.getStateEventHandle returns it.
 */
namespace Welrano.Client.Mgram
{
    public interface IStateEventHandle
    {
        IStateEvent getStateEvent ();
    }
}
