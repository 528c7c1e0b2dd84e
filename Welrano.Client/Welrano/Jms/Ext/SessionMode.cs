/*
 * Adds acknowledge mode code 1004, beyond the standard codes 0 to 3.
 */
namespace Welrano.Jms.Ext
{
    public sealed class SessionMode
    {
        public const int SINGLE_MESSAGE_ACKNOWLEDGE = 1004;
    }
}
