/*
 * Turns a record into one timestamped JSON line and appends it, with enums written by name, for
 * example "Reason":"Error".
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace VoiceAssistant.Shared.Diagnostic
{
    /// <summary>
    /// Appends diagnostic records to VoiceAssistantDiagnostics.log beside this assembly, one line
    /// each: the time, then the record as JSON.
    /// </summary>
    public class DiagnosticLog
    {
        /// <summary>
        /// Static, so all instances share it: one append at a time, which keeps lines of concurrent
        /// calls from mixing.
        /// </summary>
        private static readonly SemaphoreSlim _writing = new SemaphoreSlim(1, 1);

        public async Task AddRecordAsync(DiagnosticRecord record)
        {
            string logFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VoiceAssistantDiagnostics.log");
            // The timestamp is taken before waiting for the semaphore, so the order of lines in
            // the file may differ from the order of their times.
            string line = DateTime.Now.ToString("o") + " " + JsonConvert.SerializeObject(record, new StringEnumConverter()) + Environment.NewLine;
            await _writing.WaitAsync().ConfigureAwait(false);
            try
            {
                using (StreamWriter writer = File.AppendText(logFile))
                {
                    await writer.WriteAsync(line).ConfigureAwait(false);
                }
            }
            finally
            {
                _writing.Release();
            }
        }
    }
}
