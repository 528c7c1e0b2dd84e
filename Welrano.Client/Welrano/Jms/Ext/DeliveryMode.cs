/*
 * Extended delivery-mode codes, set once in the static constructor and placed above the standard
 * ones.
 */
namespace Welrano.Jms.Ext
{
    using System;

    public sealed class DeliveryMode
    {
        public static readonly int NON_PERSISTENT_ASYNC;
        public static readonly int NON_PERSISTENT_SYNC;
        public static readonly int DISCARDABLE;
        static DeliveryMode()
        {
            // Math.Max(2, 1) is 2, so this yields 2 + 0x64 = 102, and the next two lines give 103
            // and 104.
            NON_PERSISTENT_ASYNC = Math.Max(2, 1) + 0x64;
            NON_PERSISTENT_SYNC = NON_PERSISTENT_ASYNC + 1;
            DISCARDABLE = NON_PERSISTENT_ASYNC + 2;
        }
    }
}
