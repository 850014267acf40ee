/*
 * Holds one diagnostic entry: a reason fixed at construction and two optional parts, the
 * connection state and an error, which stay null unless set. The nested info classes describe each
 * speech or LUIS service in use as plain strings, so the whole record serializes to simple JSON.
 */
using System;
using System.Collections.Generic;

namespace VoiceAssistant.Shared.Diagnostic
{
    /// <summary>
    /// One entry of the diagnostics file: why it was written and what was found.
    /// </summary>
    public class DiagnosticRecord
    {
        /// <summary>
        /// Written by name in the diagnostics file, because DiagnosticLog serializes with a string
        /// enum converter.
        /// </summary>
        public enum RunReason
        {
            AssistantLoaded,
            Connections,
            Error
        }

        public DiagnosticRecord(RunReason reason)
        {
            Reason = reason;
        }

        /// <summary>
        /// Get-only, so the reason can be set only through the constructor.
        /// </summary>
        public RunReason Reason { get; }

        public ConnectionsDiagnosticSection Connections { get; set; }

        public Exception Error { get; set; }

        /// <summary>
        /// The network and the recognition services in use.
        /// </summary>
        public class ConnectionsDiagnosticSection
        {
            public bool InternetConnected { get; set; }

            public string KeyServiceEnvironment { get; set; }

            /// <summary>
            /// Null unless assigned; one entry per speech service in use, each described only by
            /// strings.
            /// </summary>
            public List<SpeechRecognitionServiceInfo> SpeechRecognitionServices { get; set; }

            public List<LanguageRecognitionServiceInfo> LanguageRecognitionServices { get; set; }

            public class SpeechRecognitionServiceInfo
            {
                public string FriendlyName { get; set; }
                public string Product { get; set; }
                public string Language { get; set; }
                public string Id { get; set; }
                public string Region { get; set; }
                public string Source { get; set; }
            }

            public class LanguageRecognitionServiceInfo
            {
                public string FriendlyName { get; set; }
                public string Product { get; set; }
                public string Language { get; set; }
                public string AppId { get; set; }
                public string Slot { get; set; }
                public string Source { get; set; }
            }
        }
    }
}
