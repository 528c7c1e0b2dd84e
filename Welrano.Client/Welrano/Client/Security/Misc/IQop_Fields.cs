/*
 * Protection levels 0, 1 and 2 are named none, integrity and privacy, and HighQop is set to
 * privacy, the highest level.
 */
using System;

namespace Welrano.Client.Security.Misc
{

    /// <summary> Quality of Protection(QOP).</summary>
    public struct IQop_Fields
    {
        public const System.Int16 NONE = 0;
        public const System.Int16 INTEGRITY = 1;
        public const System.Int16 PRIVACY = 2;
        public static readonly short HighQop = PRIVACY;
    }
}
