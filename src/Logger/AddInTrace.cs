using System;
using System.Diagnostics;
using System.Globalization;

namespace Telbeno.Lmo.Logger
{
    /// <summary>
    /// The add-in's trace log. Entries go to the trace listeners that the host's configuration
    /// sets up.
    /// </summary>
    public static class AddInTrace
    {
        public static void WriteLine(string message)
        {
            Trace.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} {1}", DateTime.Now, message));
        }

        public static void WriteException(Exception exception)
        {
            WriteLine("Exception: " + exception);
        }
    }
}
