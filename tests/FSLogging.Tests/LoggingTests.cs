/*
 * Tests the FSLogging calls by listening in-process to the events they write through TestLog's
 * event source. Each test opens a RecordingListener at some level. While it is open, the source is
 * enabled at that level; once it is disposed, it is not. This decides both what is recorded and
 * what the enabled checks report. In each recorded event, Payload[0] holds the subcomponent's name
 * and Payload[1] the formatted text.
 */
using System;
using System.Diagnostics.Tracing;
using System.Threading;
using Xunit;

namespace FSLogging.Tests
{
    public class LoggingTests
    {
        static readonly LogSubcomponent General = TestLog.General;

        [Fact]
        public void EachCallIsOneEventAtItsLevelWithTheSubcomponent()
        {
            using (var listener = new RecordingListener(EventLevel.Verbose))
            {
                Logging.FSLog(General, "verbose");
                Logging.FSLogInformation(General, "Copied {0} files.", 3);
                Logging.FSLogError(General, "Unable to copy log to {0}.", "/tmp");
                Logging.FSLogFatal(General, "fatal");
                // The extension logs an exception at Error level, with its message in the text.
                General.FSLogError(new InvalidOperationException("The report is locked."));

                // FSLog maps to Verbose and FSLogFatal to Critical.
                Assert.Equal(new[] { EventLevel.Verbose, EventLevel.Informational, EventLevel.Error, EventLevel.Critical, EventLevel.Error },
                    listener.Heard.ConvertAll(e => e.Level));
                Assert.All(listener.Heard, e => Assert.Equal("General", e.Payload[0]));
                Assert.Equal("Copied 3 files.", listener.Text(1));
                Assert.Equal("Unable to copy log to /tmp.", listener.Text(2));
                Assert.Contains("The report is locked.", listener.Text(4));
            }
        }

        [Fact]
        public void ValuesWithoutPlaceholdersStillAppearAndNoFormatThrows()
        {
            using (var listener = new RecordingListener(EventLevel.Verbose))
            {
                // A format with no placeholder still shows its values, joined after it with
                // spaces.
                Logging.FSLogFatal(General, "InnerException", "Disk full.", "at Main()");
                Logging.FSLogInformation(General, "Broken {0", "value");
                // A format that cannot be applied, such as an unclosed brace or index 1 with only
                // one value, is kept as written with the values appended. A null format leaves
                // only the space and the value.
                Logging.FSLogInformation(General, "Missing {1}", "value");
                Logging.FSLogError(General, null, "value");

                Assert.Equal("InnerException Disk full. at Main()", listener.Text(0));
                Assert.Equal("Broken {0 value", listener.Text(1));
                Assert.Equal("Missing {1} value", listener.Text(2));
                Assert.Equal(" value", listener.Text(3));
            }
        }

        [Fact]
        public void InformationIsEnabledOnlyWhileAListenerWantsIt()
        {
            Assert.False(Logging.IsFSLogInformationEnabled(General));
            using (var listener = new RecordingListener(EventLevel.Error))
            {
                // A listener below Informational leaves it disabled, and the information call is
                // dropped.
                Assert.False(Logging.IsFSLogInformationEnabled(General));
                Logging.FSLogInformation(General, "unheard");
                Assert.Empty(listener.Heard);
            }
            using (new RecordingListener(EventLevel.Informational))
            {
                Assert.True(Logging.IsFSLogInformationEnabled(General));
            }
            Assert.False(Logging.IsFSLogInformationEnabled(General));
        }

        [Fact]
        public void PerfLogLogsOnceOverItsLimitAndNothingUnder()
        {
            using (var listener = new RecordingListener(EventLevel.Informational))
            {
                // 60 ms of sleep passes the 20 ms limit, so the event reads, for example, "PerfLog
                // 61ms > 20ms: Collecting the report", with the arguments formatted in.
                using (new FSPerfLog(TimeSpan.FromMilliseconds(20), General, "Collecting {0}", "the report"))
                {
                    Thread.Sleep(60);
                }
                // A 10-second limit is not reached, so this one writes nothing.
                using (new FSPerfLog(TimeSpan.FromSeconds(10), General, "Quick step"))
                {
                }

                Assert.Single(listener.Heard);
                Assert.Matches(@"^PerfLog \d+ms > 20ms: Collecting the report$", listener.Text(0));
            }
        }

        [Fact]
        public void PerfLogWithAZeroLimitAlwaysLogs()
        {
            using (var listener = new RecordingListener(EventLevel.Informational))
            {
                using (new FSPerfLog(TimeSpan.Zero, General, "Instant"))
                {
                }

                Assert.Matches(@"^PerfLog \d+ms > 0ms: Instant$", Assert.Single(listener.Heard).Payload[1] as string);
            }
        }

        [Fact]
        public void PerfLogLogsNothingWhenInformationIsOff()
        {
            // Created with no listener and disposed while one listens, it writes nothing, so
            // whether to log is fixed when the FSPerfLog is made.
            IDisposable unheard = new FSPerfLog(TimeSpan.Zero, General, "Nobody listens");
            using (var listener = new RecordingListener(EventLevel.Informational))
            {
                unheard.Dispose();

                Assert.Empty(listener.Heard);
            }
        }
    }
}
