/*
 * Checks that ExceptionLogging.Log writes one critical event for each link of an exception chain:
 * the outer exception, its inner fault, and the ExceptionDetail carried by the fault along with
 * that detail's own inner detail. A private EventListener turns on the assistant's event source
 * and collects the message payload of each event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using System.ServiceModel;
using Recognition.Log;
using Xunit;

namespace Recognition.Tests
{
    public class ExceptionLoggingTests
    {
        [Fact]
        public void LogsTheExceptionItsInnerExceptionsAndTheFaultsDetailChain()
        {
            ExceptionDetail detail = new ExceptionDetail(new InvalidOperationException("t-detail", new TimeoutException("t-inner-detail")));
            Exception exception = new ApplicationException("t-outer", new FaultException<ExceptionDetail>(detail, new FaultReason("t-fault")));

            using (Listener listener = new Listener())
            {
                ExceptionLogging.Log("Failure", exception);
                // Only messages containing " t-" are kept, which filters out any other events. The
                // expected order goes from outermost to innermost, and the fault is logged under
                // its reason rather than its message.
                Assert.Equal(new[] { "Failure t-outer", "InnerException t-fault", "ExceptionDetail t-detail", "ExceptionDetail t-inner-detail" },
                    listener.Heard.Where(h => h.Contains(" t-")).Select(h => h.Trim()));
            }
        }

        class Listener : EventListener
        {
            public readonly List<string> Heard = new List<string>();

            protected override void OnEventSourceCreated(EventSource eventSource)
            {
                if (eventSource.Name == "CALBETOR/VoiceAssistant")
                {
                    // Only events at Critical level are enabled, so an entry written at a less
                    // severe level would not be heard.
                    EnableEvents(eventSource, EventLevel.Critical);
                }
            }

            protected override void OnEventWritten(EventWrittenEventArgs eventData)
            {
                lock (Heard)
                {
                    // The lock is needed because events can be written on a thread other than the
                    // test's.
                    Heard.Add((string)eventData.Payload[1]);
                }
            }
        }
    }
}
