/*
 * Builds a support report in a new timestamped folder under the temp path. Initialize must run
 * first, because Generate and WriteUploadErrorFile join their file names to ReportPath. Generate
 * writes System.txt and Application.txt as "name: value" lines and reports progress 0, 50 and 100.
 * WriteUploadErrorFile adds UploadError.txt, headed by the UTC time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using IxvaDor;
using IxvaDor.Localizing;

namespace FSSupportDataCollector.ReportDetails
{
    /// <summary>
    /// Writes the system details a support engineer needs into a new folder in the temp folder.
    /// </summary>
    public class Report : IReport
    {
        public string ReportPath { get; private set; }

        public void Initialize()
        {
            // The local time down to the millisecond gives 8 digits, a dash and 9 digits after the
            // prefix.
            ReportPath = Path.Combine(Path.GetTempPath(), "IxvaDorReport-" + DateTime.Now.ToString("yyyyMMdd-HHmmssfff"));
            Directory.CreateDirectory(ReportPath);
            FSLogging.Logging.FSLogInformation(Logger.General, "Report folder {0} created.", ReportPath);
        }

        public void Generate(IProgress<int> progress)
        {
            // progress is called directly, so it must not be null.
            progress.Report(0);

            WriteFile("System.txt", new Dictionary<string, object>
            {
                { "Operating system", Environment.OSVersion },
                { "64-bit operating system", Environment.Is64BitOperatingSystem },
                { "Machine name", Environment.MachineName },
                { "Processor count", Environment.ProcessorCount },
                { "Runtime", RuntimeInformation.FrameworkDescription },
                { "CLR version", Environment.Version },
                { "64-bit process", Environment.Is64BitProcess },
            });
            // Progress moves only between files, with no finer steps.
            progress.Report(50);

            // ParentProduct shows as "none" when null; the "u" format writes the UTC time as
            // "yyyy-MM-dd HH:mm:ssZ".
            WriteFile("Application.txt", new Dictionary<string, object>
            {
                { "Application version", Assembly.GetExecutingAssembly().GetName().Version },
                { "Command line", Environment.CommandLine },
                { "Culture", Describe(CultureInfo.CurrentCulture) },
                { "User interface culture", Describe(CultureInfo.CurrentUICulture) },
                { "Application language", AppLocalization.ApplicationLanguage },
                { "Parent product", CommandLine.ParentProduct ?? "none" },
                { "Report time (UTC)", DateTime.UtcNow.ToString("u") },
            });
            progress.Report(100);
        }

        public void WriteUploadErrorFile(string errorMessage)
        {
            // WriteAllText replaces any earlier UploadError.txt, so only the latest error is kept.
            File.WriteAllText(Path.Combine(ReportPath, "UploadError.txt"),
                DateTime.UtcNow.ToString("u") + Environment.NewLine + errorMessage + Environment.NewLine);
        }

        private static string Describe(CultureInfo culture)
        {
            // For example, "fr-FR (French (France))".
            return string.Format("{0} ({1})", culture.Name, culture.EnglishName);
        }

        // Writes one "name: value" line for each detail.
        private void WriteFile(string fileName, Dictionary<string, object> details)
        {
            // The writer creates or replaces the file, and using closes it even if writing a value
            // throws.
            using (var writer = new StreamWriter(Path.Combine(ReportPath, fileName)))
            {
                foreach (KeyValuePair<string, object> detail in details)
                    writer.WriteLine("{0}: {1}", detail.Key, detail.Value);
            }
        }
    }
}
