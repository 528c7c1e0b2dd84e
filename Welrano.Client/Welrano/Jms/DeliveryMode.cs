/*
 * Abstract holder of the standard delivery-mode codes: 1 for non-persistent and 2 for persistent.
 */
namespace Welrano.Jms
{
    public abstract class DeliveryMode
    {
        public const int NON_PERSISTENT = 1;
        public const int PERSISTENT = 2;

        protected DeliveryMode()
        {
        }
    }
}
