/*
 * Declares a single parameterless Run method.
 */
namespace Welrano.Client.Util
{
    public interface IThreadRunnable
    {
        void Run();
    }
}
