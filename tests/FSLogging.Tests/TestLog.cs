/*
 * Event source with a fixed name and GUID for the logging tests; its single private instance is
 * reached through the General subcomponent, id 1.
 */
using System.Diagnostics.Tracing;

namespace FSLogging.Tests
{
    [EventSource(Name = "FSLogging/Tests", Guid = "0C0B3E1A-6E4F-4A57-8C3B-2A9D5F7E1B64")]
    public class TestLog : LogComponent
    {
        private TestLog() : base() { }

        private static TestLog Base = new TestLog();

        public static LogSubcomponent General = new LogSubcomponent(Base, 1, "General");
    }
}
