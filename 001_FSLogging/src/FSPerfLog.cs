/*
 * Times the code between construction and disposal, and logs an information entry when the elapsed
 * time reaches the limit. Timing is set up only when information logging is enabled for the
 * subcomponent, so otherwise disposal does nothing.
 */
using System;
using System.Diagnostics;

namespace FSLogging
{
    public class FSPerfLog : IDisposable
    {
        Stopwatch _stopwatch;
        TimeSpan _maxTime;
        LogSubcomponent _logSubcomponent;
        string _logMessage;

        public FSPerfLog(TimeSpan maxTime, LogSubcomponent logSubcomponent, string logMessage, params object[] args)
        {
            // The message is formatted here even when logging is disabled.
            Init(maxTime,logSubcomponent,String.Format(logMessage,args));
        }

        public FSPerfLog(TimeSpan maxTime, LogSubcomponent logSubcomponent, string logMessage)
        {
            Init(maxTime, logSubcomponent, logMessage);

        }


        private void Init(TimeSpan maxTime, LogSubcomponent logSubcomponent, string logMessage)
        {
            if (Logging.IsFSLogInformationEnabled(logSubcomponent))
            {
                _stopwatch = Stopwatch.StartNew();
                _maxTime = maxTime;
                _logSubcomponent = logSubcomponent;
                _logMessage = logMessage;
            }
        }
        /// <summary>
        /// Explicit implementation: callable only through a using block or an IDisposable cast.
        /// </summary>
        void IDisposable.Dispose()
        {
            if (_stopwatch == null) return;
            _stopwatch.Stop();

            // The limit counts as reached when equal, so a 200ms limit with 200ms elapsed logs
            // "PerfLog 200ms > 200ms".
            if (_stopwatch.Elapsed >= _maxTime)
            {
                Logging.FSLogInformation(_logSubcomponent, "PerfLog {0}ms > {1}ms: {2}",
                    Convert.ToInt32(_stopwatch.Elapsed.TotalMilliseconds),
                    Convert.ToInt32(_maxTime.TotalMilliseconds),
                    _logMessage);
            }
        }
    }
}
