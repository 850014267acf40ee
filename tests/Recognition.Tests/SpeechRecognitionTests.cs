/*
 * Runs the recognition component end to end: Enabled resets the services, gathers definitions,
 * writes utterances one per line to a temp file and enables an instance on that file. Every raised
 * event is recorded as a short string in _events, so each test compares whole event sequences
 * against arrays built by Request. ListenToTheEnd waits for KeywordRecognitionCanceled, which
 * fires when the utterances run out. xUnit builds a new instance per test, so each test gets its
 * own file, list and completion source, and Dispose deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CognitiveServices.Speech;
using Recognition.Interfaces;
using Xunit;

namespace Recognition.Tests
{
    public class SpeechRecognitionTests : IDisposable
    {
        /// <summary>
        /// The same version goes to both GatherFromKeyService and Initialize.
        /// </summary>
        static readonly Version Version = new Version(2, 1);
        /// <summary>
        /// Filled only through Add, which locks; tests read it after awaiting the calls that raise
        /// the events.
        /// </summary>
        readonly List<string> _events = new List<string>();
        /// <summary>
        /// Completed by the keyword-cancel handler; TrySetResult keeps a second cancel from
        /// throwing.
        /// </summary>
        readonly TaskCompletionSource<bool> _microphoneDone = new TaskCompletionSource<bool>();
        /// <summary>
        /// GetTempFileName creates an empty file, which Enabled overwrites with the utterances.
        /// </summary>
        readonly string _microphone = Path.GetTempFileName();

        /// <summary>
        /// Gathers first, as the assistant does when it loads, so Enable's own gathering in the
        /// background finds it done.
        /// </summary>
        ISpeechRecognition Enabled(string product, params string[] utterances)
        {
            // Reset deletes the local settings and clears the gatherer before this gathering runs.
            Services.Reset();
            ServiceDefinitionsGatherer.Instance.GatherFromKeyService(product, Version, "en-US");
            // Line order is the order the utterances are heard, and the expected events depend on
            // it.
            File.WriteAllLines(_microphone, utterances);
            ISpeechRecognition speech = RecognitionFactory.CreateSpeechRecognitionInstance();
            speech.KeywordRecognized += (s, e) => Add("Keyword " + e.RecognizedText);
            // Besides recording the error, this releases ListenToTheEnd once the input is
            // exhausted.
            speech.KeywordRecognitionCanceled += (s, e) => { Add("KeywordCanceled " + e.Error); _microphoneDone.TrySetResult(true); };
            speech.SessionStarted += (s, e) => Add("SessionStarted");
            speech.SpeechStartDetected += (s, e) => Add("SpeechStartDetected");
            speech.SpeechRecognizing += (s, e) => Add("Recognizing " + e.RecognizedText);
            speech.SpeechRecognized += (s, e) => Add("Recognized " + e.RecognizedText);
            speech.SpeechEndDetected += (s, e) => Add("SpeechEndDetected");
            speech.SessionStopped += (s, e) => Add("SessionStopped");
            speech.SpeechRecognitionCanceled += (s, e) => Add("Canceled " + e.Error);
            // Initialize must succeed before Enable; both are asserted so a failure stops the test
            // here.
            Assert.True(speech.Initialize(product, Version, "en-US"));
            Assert.True(speech.Enable(_microphone));
            return speech;
        }

        void Add(string heard)
        {
            lock (_events)
            {
                _events.Add(heard);
            }
        }

        /// <summary>
        /// Splits on single spaces, giving one growing Recognizing entry per word; "turn on the
        /// light" yields SessionStarted, SpeechStartDetected, four Recognizing entries from "turn"
        /// to "turn on the light", then Recognized, SpeechEndDetected and SessionStopped, nine in
        /// all.
        /// </summary>
        static string[] Request(string text)
        {
            string[] words = text.Split(' ');
            return new[] { "SessionStarted", "SpeechStartDetected" }
                .Concat(Enumerable.Range(1, words.Length).Select(n => "Recognizing " + String.Join(" ", words.Take(n))))
                .Concat(new[] { "Recognized " + text, "SpeechEndDetected", "SessionStopped" }).ToArray();
        }

        async Task ListenToTheEnd(ISpeechRecognition speech, string keyword)
        {
            await speech.StartKeywordRecognitionAsync(keyword);
            // WhenAny returns whichever task finishes first, so Assert.Same fails if the
            // ten-second delay wins.
            Assert.Same(_microphoneDone.Task, await Task.WhenAny(_microphoneDone.Task, Task.Delay(10000)));
        }

        [Fact]
        public async Task EachKeywordArmsOneRequestAndListeningResumes()
        {
            ISpeechRecognition speech = Enabled("Assistant", "what time is it", "so I said no", "Hey Assistant",
                "turn on the light", "the kettle is boiling", "hey assistant please", "turn off the light");
            Assert.Equal(new[] { "Assistant" }, speech.GetAllKeywords());
            Assert.Equal("en-US", speech.GetLanguage());
            Assert.True(speech.IsEnabled());

            // Takes the first utterance with no keyword needed.
            await speech.RecognizeOnceAsync();
            Assert.Equal(Request("what time is it"), _events);

            _events.Clear();
            await ListenToTheEnd(speech, "Assistant");
            Assert.Equal(new[] { "Keyword Hey Assistant" }.Concat(Request("turn on the light"))
                .Concat(new[] { "Keyword Hey Assistant" }).Concat(Request("turn off the light"))
                .Concat(new[] { "KeywordCanceled NoError" }), _events);

            // The run ended by input is still reported as started until stopped explicitly.
            Assert.True(speech.IsKeywordRecognitionStarted());
            await speech.StopKeywordRecognitionAsync();
            Assert.False(speech.IsKeywordRecognitionStarted());
            Assert.True(speech.Disable());
            Assert.False(speech.IsEnabled());
            Assert.True(speech.Destroy());
            Assert.Empty(speech.GetAllKeywords());
        }

        [Fact]
        public async Task AKeywordAHandlerIgnoresArmsNoRequest()
        {
            ISpeechRecognition speech = Enabled("Assistant", "Hey Assistant", "turn on the light", "Hey Assistant", "turn off the light");
            bool first = true;
            // Runs after Enabled's handler; only the first keyword sets IgnoreRecognize, so "turn
            // on the light" is never requested.
            speech.KeywordRecognized += (s, e) => { e.IgnoreRecognize = first; first = false; };

            await ListenToTheEnd(speech, "Assistant");
            // "Recognizing" entries don't match this prefix, so only final results are compared.
            Assert.Equal(new[] { "Recognized turn off the light" }, _events.Where(e => e.StartsWith("Recognized")));
            speech.Disable();
            speech.Destroy();
        }

        [Fact]
        public async Task AnUnknownKeywordNoDefinitionsAndABlankRegionStartNothing()
        {
            ISpeechRecognition kiosk = Enabled("Kiosk", "turn on the light");
            await kiosk.StartKeywordRecognitionAsync("Nobody");
            Assert.False(kiosk.IsKeywordRecognitionStarted());
            await kiosk.RecognizeOnceAsync();
            // No keyword run starts, and the one-shot request is canceled inside a session.
            Assert.Equal(new[] { "SessionStarted", "Canceled AuthenticationFailure", "SessionStopped" }, _events);
            kiosk.Disable();
            kiosk.Destroy();

            _events.Clear();
            // Not enabled and not gathered, so the request is canceled with no session events at
            // all.
            ISpeechRecognition unknown = RecognitionFactory.CreateSpeechRecognitionInstance();
            unknown.SpeechRecognitionCanceled += (s, e) => Add("Canceled " + e.Error);
            unknown.Initialize("NoSuchProduct", Version, "en-US");
            await unknown.RecognizeOnceAsync();
            Assert.Equal(new[] { "Canceled KeyServiceError" }, _events);
            unknown.Destroy();
        }

        [Fact]
        public async Task KeywordEntriesWithABlankNameOrFileAreSkippedAndTheFirstOfANameWins()
        {
            string keywords = Path.Combine(AppContext.BaseDirectory, "Keywords", "Keywords.xml");
            string shipped = File.ReadAllText(keywords);
            try
            {
                // A blank name, a whitespace file and a missing name are all dropped; of the two
                // "Computer" entries, the one with Assistant.table lets the start succeed.
                File.WriteAllText(keywords, "<Keywords><Keyword Name='' File='Assistant.table'/><Keyword Name='Blank' File=' '/>"
                    + "<Keyword File='Assistant.table'/><Keyword Name='Computer' File='Assistant.table'/><Keyword Name='Computer' File='Missing.table'/></Keywords>");
                ISpeechRecognition speech = Enabled("Assistant", "Hey Assistant");
                Assert.Equal(new[] { "Computer" }, speech.GetAllKeywords());
                await speech.StartKeywordRecognitionAsync("Computer");
                Assert.True(speech.IsKeywordRecognitionStarted());
                speech.Disable();
                speech.Destroy();
            }
            finally
            {
                // Restores the shipped file even when an assertion fails.
                File.WriteAllText(keywords, shipped);
            }
        }

        [Fact]
        public void TheConverterMapsEachSdkCodeToTheSameNameAndTheRestToRuntimeError()
        {
            foreach (CancellationErrorCode code in Enum.GetValues(typeof(CancellationErrorCode)))
            {
                // Enum.Parse throws if a name has no match, so a missing member fails here too.
                Assert.Equal(Enum.Parse<CancellationErrors>(code.ToString()), CancellationErrorCodeConverter.ToCancellationErrors(code));
            }
            // A cast value is expected to fall through to RuntimeError.
            Assert.Equal(CancellationErrors.RuntimeError, CancellationErrorCodeConverter.ToCancellationErrors((CancellationErrorCode)99));
        }

        public void Dispose()
        {
            File.Delete(_microphone);
        }
    }
}
