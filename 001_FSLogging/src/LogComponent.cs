using System.Diagnostics.Tracing;

namespace FSLogging
{
    /// <summary>
    /// Base of each product's log component. The derived class names the provider with its
    /// EventSource attribute and owns the subcomponents that log through it.
    /// </summary>
    /// <remarks>
    /// EventSource does not describe [Event] methods of a base class to the derived source, so
    /// every entry is written as a self-describing event with the name "Log".
    /// </remarks>
    public abstract class LogComponent : EventSource
    {
        protected LogComponent() : base(EventSourceSettings.EtwSelfDescribingEventFormat) { }

        internal void Log(EventLevel level, LogSubcomponent subcomponent, string message)
        {
            if (IsEnabled(level, EventKeywords.All))
            {
                Write("Log", new EventSourceOptions { Level = level },
                    new { Subcomponent = subcomponent.Name, Message = message });
            }
        }
    }
}
