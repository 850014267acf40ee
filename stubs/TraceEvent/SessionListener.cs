// Part of the TraceEventSession stand-in: hears the enabled providers' EventSources in this process.
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;

namespace Microsoft.Diagnostics.Tracing.Session
{
    internal class SessionListener : EventListener
    {
        private readonly TraceEventSession m_session;
        // Field initializers run before the base constructor, which announces the existing sources.
        private readonly HashSet<Guid> m_providers = new HashSet<Guid>();
        private readonly List<EventSource> m_sources = new List<EventSource>();

        public SessionListener(TraceEventSession session)
        {
            m_session = session;
        }

        public void Enable(Guid provider)
        {
            lock (m_sources)
            {
                m_providers.Add(provider);
                foreach (EventSource source in m_sources)
                    if (source.Guid == provider)
                        EnableEvents(source, EventLevel.Verbose);
            }
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            lock (m_sources)
            {
                m_sources.Add(eventSource);
                if (m_providers.Contains(eventSource.Guid))
                    EnableEvents(eventSource, EventLevel.Verbose);
            }
        }

        protected override void OnEventWritten(EventWrittenEventArgs eventData)
        {
            if (m_session != null)
                m_session.Write(eventData);
        }
    }
}
