using System.Diagnostics.Tracing;
using FSLogging;

namespace IxvaDor
{
    /// <summary>
    /// Logging definitions for the support tool; ContinuousLogging's session enables this provider.
    /// </summary>
    [EventSource(Name = "NordaVo/IxvaDor", Guid = "C731F9E6-66EF-4DB8-AF33-FB66EE501FE3")]
    public class Logger : LogComponent
    {
        private Logger() : base() { }

        private static Logger Base = new Logger();

        public static LogSubcomponent General = new LogSubcomponent(Base, 1, "General");
    }
}
