using System;
using System.Diagnostics.Tracing;

namespace FSLogging.Example
{
    /// <summary>
    /// Hears the example's component, as ETW does on Windows, and prints each entry.
    /// </summary>
    class ConsoleListener : EventListener
    {
        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource.Name == ExampleLog.SourceName)
            {
                EnableEvents(eventSource, EventLevel.Verbose);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            Console.WriteLine("{0,-13} {1}: {2}", eventData.Level, eventData.Payload[0], eventData.Payload[1]);
        }
    }
}
