/*
 * A message part whose content is reached as a whole Message.
 */
namespace Welrano.Jms.Ext
{
    public interface MessagePart : Part
    {
        Welrano.Jms.Message getMessage();
    }
}
