/*
 * Extends the base message with a property table, a body size, and acknowledging a message while
 * forwarding it to another destination.
 */
namespace Welrano.Jms.Ext
{
    using System.Collections;

    public interface Message : Welrano.Jms.Message
    {
        Hashtable getProperties();
        int getBodySize();
        void acknowledgeAndForward(Destination destination, int deliveryMode, int priority, long timeToLive);
        void acknowledgeAndForward(Destination destination);
    }
}
