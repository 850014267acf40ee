/*
 * Defines the event source that the voice assistant's log entries go through, with one
 * subcomponent, General.
 */
using System;
using System.Diagnostics.Tracing;
using FSLogging;

namespace Recognition.Log
{
    /// <summary>
    /// Logging definitions for the voice assistant.
    /// </summary>
    [EventSource(Name = "CALBETOR/VoiceAssistant", Guid = "A649D1A8-FA1D-4E26-A77E-63F5580C72F3")]
    public class LogSpeechControl : LogComponent
    {
        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        private LogSpeechControl() : base() { }
        /// <summary>
        /// Static fields initialize in textual order, so this must stay above General, which takes
        /// it as parent.
        /// </summary>
        private static LogSpeechControl Base = new LogSpeechControl();

        #endregion

        public static LogSubcomponent General = new LogSubcomponent(Base, 1, "General");
    }
}
