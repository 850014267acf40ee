using System.Collections.Generic;
using System.Diagnostics.Tracing;

namespace FSLogging.Tests
{
    /// <summary>
    /// Records what it hears of the test component, at the level it is given.
    /// </summary>
    class RecordingListener : EventListener
    {
        public List<EventWrittenEventArgs> Heard { get; } = new List<EventWrittenEventArgs>();

        public RecordingListener(EventLevel level)
        {
            EnableEvents(TestLog.General.Component, level);
        }

        public string Text(int index)
        {
            return (string)Heard[index].Payload[1];
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            Heard.Add(eventData);
        }
    }
}
