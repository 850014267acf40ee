// Stand-in for Microsoft.Diagnostics.Tracing.Session.TraceEventSession (TraceEvent's ETW session):
// ETW is Windows only. A session on a file: it creates the file and writes down, one line each, the
// events it can hear of the provider it enables (under mono EventSource is inert, so nothing is heard).
using System;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;

namespace Microsoft.Diagnostics.Tracing.Session
{
    public class TraceEventSession
    {
        private readonly string m_fileName;
        private readonly object m_lock = new object();
        private SessionListener m_listener;

        public TraceEventSession(string sessionName, string fileName)
        {
            m_fileName = fileName;
            File.WriteAllText(fileName, "");
            IsActive = true;
        }

        public bool IsActive { get; private set; }

        /// <summary>
        /// Enables the provider named by its Guid; its events are written to the session's file.
        /// </summary>
        public bool EnableProvider(string providerGuid)
        {
            if (m_listener == null)
                m_listener = new SessionListener(this);
            m_listener.Enable(Guid.Parse(providerGuid));
            return true;
        }

        public void Stop()
        {
            IsActive = false;
            if (m_listener != null)
                m_listener.Dispose();
        }

        internal void Write(EventWrittenEventArgs e)
        {
            string payload = e.Payload == null ? "" : string.Join(", ",
                e.Payload.Select((value, i) => (e.PayloadNames != null && i < e.PayloadNames.Count ? e.PayloadNames[i] + "=" : "") + value));
            lock (m_lock)
            {
                if (IsActive)
                    File.AppendAllText(m_fileName, string.Format("{0:o}\t{1}\t{2}\t{3}\t{4}{5}",
                        DateTime.UtcNow, e.EventSource.Name, e.Level, e.EventName, payload, Environment.NewLine));
            }
        }
    }
}
