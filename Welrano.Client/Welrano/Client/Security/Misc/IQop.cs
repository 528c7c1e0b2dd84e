/*
 * Holds a protection level as a short.
 */
namespace Welrano.Client.Security.Misc
{
    public interface IQop
    {
        void setProtection(short qop);
        short getProtection();
    }
}
