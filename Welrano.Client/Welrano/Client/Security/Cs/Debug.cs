using System;

namespace Welrano.Client.Security.Cs
{
    /// <summary>
    /// writes trace messages to the console
    /// </summary>
    public class Debug
    {
        public static bool TRACE = false;
        public static bool UNITTEST = false;

        public static void trace(String s)
        {
            // This prints unconditionally; TRACE is not checked here.
            Console.WriteLine(s);
        }
    }
}
