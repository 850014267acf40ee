/*
 * Defines the example's EventSource provider, whose name ConsoleListener matches to enable it, and
 * the one subcomponent, General, that every log call in the example writes through.
 */
using System.Diagnostics.Tracing;

namespace FSLogging.Example
{
    /// <summary>
    /// Logging definitions for the example.
    /// </summary>
    [EventSource(Name = ExampleLog.SourceName, Guid = "5E2A8C1F-3B7D-4F6A-9C21-7D4E8B0A1F35")]
    public class ExampleLog : LogComponent
    {
        public const string SourceName = "FSLogging/Example";

        private ExampleLog() : base() { }

        /// <summary>
        /// Static fields initialize in the order they are written, so Base exists before General
        /// passes it to its constructor.
        /// </summary>
        private static ExampleLog Base = new ExampleLog();

        public static LogSubcomponent General = new LogSubcomponent(Base, 1, "General");
    }
}
