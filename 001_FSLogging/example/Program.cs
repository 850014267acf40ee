/*
 * Writes one entry at each Logging level inside a ConsoleListener, so the console shows one line
 * per entry, then times two blocks with FSPerfLog.
 */
using System;
using System.Threading;

namespace FSLogging.Example
{
    class Program
    {
        static void Main()
        {
            // The listener must exist before the calls, because Logging writes nothing while no
            // listener has the source enabled.
            using (new ConsoleListener())
            {
                Logging.FSLog(ExampleLog.General, "A verbose entry.");
                // The text has no placeholder, so Format appends the value after a space:
                // "Initializing localization with fra".
                Logging.FSLogInformation(ExampleLog.General, "Initializing localization with", "fra");
                Logging.FSLogError(ExampleLog.General, "Unable to copy log to {0}.", "/tmp/report");
                // There is no placeholder here either, so the three values come out joined by
                // spaces: "InnerException Disk full.    at Example.Main()".
                Logging.FSLogFatal(ExampleLog.General, "InnerException", "Disk full.", "   at Example.Main()");
                // The exception is logged at error level as its Convert.ToString text.
                Logging.FSLogError(ExampleLog.General, new InvalidOperationException("The report is locked."));

                // The block sleeps for 60 ms, which is past its 20 ms limit, unlike the quick step
                // below.
                using (new FSPerfLog(TimeSpan.FromMilliseconds(20), ExampleLog.General, "Collecting {0}", "the report"))
                {
                    Thread.Sleep(60);
                }
                using (new FSPerfLog(TimeSpan.FromSeconds(5), ExampleLog.General, "Quick step"))
                {
                }
                Console.WriteLine("Quick step stayed under its limit and logged nothing.");
            }
        }
    }
}
