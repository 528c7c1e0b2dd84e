/*
 * Holds the timestamp format that Utilities.TimeStampString puts before each trace string.
 */
using System;

namespace mirador.garnovex.utilities
{
    class Constants
    {
        /// <summary>
        /// The seven f digits print fractional seconds down to single DateTime ticks.
        /// </summary>
        public const String TIME_STAMP_FORMAT = "yyyy/MM/dd HH:mm:ss.fffffff";
    }
}
