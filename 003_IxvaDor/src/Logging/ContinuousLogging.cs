/*
 * Records an event trace session into a fixed file in the temp directory and later copies that
 * file into a report directory. Start, stop and copy share the static session and temp path, so
 * StartLoggingSession must run before the other two. A second start while the session is active
 * does nothing.
 */
using System;
using System.IO;
using Microsoft.Diagnostics.Tracing.Session;
using Microsoft.Diagnostics.Tracing;

namespace IxvaDor.Logging
{
	public static class ContinuousLogging
	{
		private static TraceEventSession m_traceEventSession;

		private const string m_logName = "IxvaDor.etl";
		private static string m_temporaryLogPath;

		public static void StartLoggingSession()
		{
            // If the logging session is active, return.
            if (m_traceEventSession != null && m_traceEventSession.IsActive)
            {
                return;
            }

            m_temporaryLogPath = Path.Combine(Path.GetTempPath(), m_logName);

			// An earlier log at this path is deleted first, so the new session writes a fresh
			// file.
			if (File.Exists(m_temporaryLogPath))
			{
				File.Delete(m_temporaryLogPath);
			}

			m_traceEventSession = new TraceEventSession("IxvaDorTrace", m_temporaryLogPath);
			m_traceEventSession.EnableProvider("C731F9E666EF4DB8AF33FB66EE501FE3");

            FSLogging.Logging.FSLogInformation(Logger.General, "Starting logging session.");
        }

		public static void CopyLog(string directory)
		{
			// If the directory does not exist, return
			if (!Directory.Exists(directory))
			{
				return;
			}

			try
			{
				string logPath = Path.Combine(directory, m_logName);
				// An existing log of the same name is overwritten, and copy failures are only
				// logged, not thrown, so callers carry on.
				File.Copy(m_temporaryLogPath, logPath, true);
			}
			catch (Exception ex)
			{
				FSLogging.Logging.FSLogError(Logger.General, "Unable to copy log to {0}.\n {1}",
					directory, ex);
			}
		}

		public static void StopLoggingSession()
		{
            if (!m_traceEventSession.IsActive) return;

            FSLogging.Logging.FSLogInformation(Logger.General, "Stopping logging session.");
            m_traceEventSession.Stop();
        }
	}
}
