using System;

namespace Welrano.Client.Util
{
    /// <summary>
    /// IContains supports a "consistent" contains method so that
    /// callers don't have to know what the base classes will use for
    /// contains.
    /// </summary>
    public interface IContains
    {
        /// <summary>
        /// Takes object, so a value of any type can be passed in.
        /// </summary>
        bool contains (Object obj);
    }
}
