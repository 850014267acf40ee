using System;
using System.Diagnostics.Tracing;
using System.Text.RegularExpressions;

namespace FSLogging
{
    /// <summary>
    /// Writes log entries of a subcomponent, each one event of its component at the level of the
    /// call: FSLog verbose, FSLogInformation informational, FSLogError error, FSLogFatal critical.
    /// </summary>
    public static class Logging
    {
        static readonly Regex _placeholder = new Regex(@"\{\d+");

        public static void FSLog(this LogSubcomponent subcomponent, string message)
        {
            subcomponent.Component.Log(EventLevel.Verbose, subcomponent, message ?? String.Empty);
        }

        public static void FSLogInformation(this LogSubcomponent subcomponent, string format, params object[] args)
        {
            Write(EventLevel.Informational, subcomponent, format, args);
        }

        public static void FSLogError(this LogSubcomponent subcomponent, string format, params object[] args)
        {
            Write(EventLevel.Error, subcomponent, format, args);
        }

        public static void FSLogError(this LogSubcomponent subcomponent, Exception exception)
        {
            subcomponent.Component.Log(EventLevel.Error, subcomponent, Convert.ToString(exception));
        }

        public static void FSLogFatal(this LogSubcomponent subcomponent, string format, params object[] args)
        {
            Write(EventLevel.Critical, subcomponent, format, args);
        }

        /// <summary>
        /// True only while a listener has the subcomponent's component enabled at information
        /// level or more.
        /// </summary>
        public static bool IsFSLogInformationEnabled(LogSubcomponent subcomponent)
        {
            return subcomponent.Component.IsEnabled(EventLevel.Informational, EventKeywords.All);
        }

        static void Write(EventLevel level, LogSubcomponent subcomponent, string format, object[] args)
        {
            if (subcomponent.Component.IsEnabled(level, EventKeywords.All))
            {
                subcomponent.Component.Log(level, subcomponent, Format(format ?? String.Empty, args));
            }
        }

        /// <summary>
        /// Callers also pass values to a text without placeholders, and a text that is no valid
        /// format: those values are appended, so they show and no call throws.
        /// </summary>
        static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }
            if (_placeholder.IsMatch(format))
            {
                try
                {
                    return String.Format(format, args);
                }
                catch (FormatException) { }
            }
            return format + " " + String.Join(" ", args);
        }
    }
}
