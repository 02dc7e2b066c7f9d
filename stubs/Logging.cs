// Stand-in for the host program's log: info goes to the console, errors to standard error.
using System;

namespace Finkit.ManicTime.Shared.Logging
{
    public static class ApplicationLog
    {
        public static void WriteInfo(string message)
        {
            Console.WriteLine(message);
        }

        public static void WriteError(Exception exception)
        {
            Console.Error.WriteLine(exception.Message);
        }
    }
}
