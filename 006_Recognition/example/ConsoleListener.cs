using System;
using System.Diagnostics.Tracing;

namespace Recognition.Example
{
    /// <summary>
    /// Hears the voice assistant's log, as ETW does on Windows, and prints the first line of each
    /// error.
    /// </summary>
    class ConsoleListener : EventListener
    {
        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource.Name == "CALBETOR/VoiceAssistant")
            {
                EnableEvents(eventSource, EventLevel.Error);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            Console.WriteLine("    log {0} {1}: {2}", eventData.Level, eventData.Payload[0], ((string)eventData.Payload[1]).Split('\n')[0]);
        }
    }
}
