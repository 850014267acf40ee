/*
 * Drives the recognition library from the command line through five jobs in a fixed order:
 * gathering service definitions, language prediction, speech and keyword recognition from a text
 * file, exception logging, and prediction after the server is stopped. Each job prints what it
 * calls, what comes back and each event it hears, so the console shows the library's behaviour
 * step by step. ServiceDefinitionsGatherer.Instance is one object shared by all jobs: the first
 * job clears it, and the speech job gathers again before it creates recognizers. One
 * ConsoleListener stays alive across all jobs and is disposed when they finish.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Recognition.Interfaces;
using Recognition.Log;

namespace Recognition.Example
{
    /// <summary>
    /// Runs each job of the recognition library against the stand-in key service and LUIS, with a
    /// text file as the microphone.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Three sample queries; the first is reused for the repeated, unknown-product and
        /// server-down predictions.
        /// </summary>
        static readonly string[] Queries = { "turn on the light in the lounge", "heat the kitchen to 23 degrees", "what time is it" };

        /// <summary>
        /// Returns 2 on a wrong argument count and 0 when all jobs have run; Version.Parse throws
        /// on a version it cannot read, such as "1", before any job starts.
        /// </summary>
        static async Task<int> Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Recognition.Example PRODUCT VERSION LANGUAGE MICROPHONE-FILE");
                return 2;
            }
            string product = args[0];
            Version version = Version.Parse(args[1]);
            string language = args[2];
            // The listener must outlive every job so that error events of the voice assistant's
            // event source are printed while they run.
            using (new ConsoleListener())
            {
                GatherServiceDefinitions(product, version, language);
                await RecognizeLanguage(product, version, language);
                await RecognizeSpeech(product, version, language, args[3]);
                LogException();
                await PredictWithServerDown(product, version, language);
            }
            return 0;
        }

        static void GatherServiceDefinitions(string product, Version version, string language)
        {
            Console.WriteLine("== Service definitions");
            string diagnostics = Path.Combine(AppContext.BaseDirectory, "VoiceAssistantDiagnostics.log");
            // Counts the lines already in the diagnostics file, or 0 when there is none, so the
            // wait below can tell when a new record has been appended.
            int records = File.Exists(diagnostics) ? File.ReadAllLines(diagnostics).Length : 0;
            bool gathered = ServiceDefinitionsGatherer.Instance.GatherFromKeyService(product, version, language);
            Console.WriteLine($"GatherFromKeyService({product}, {version}, {language}): {gathered}, HasGathered {ServiceDefinitionsGatherer.Instance.HasGathered}");
            foreach (var speech in ServiceDefinitionsGatherer.Instance.GetSpeechServiceDefinitions())
            {
                Console.WriteLine($"  speech {speech.product} {speech.language}: key {speech.subscriptionKey}, region {speech.subscriptionKeyRegion}, from {speech.source}, \"{speech.friendlyName}\"");
            }
            foreach (var luis in ServiceDefinitionsGatherer.Instance.GetLuisServiceDefinitions())
            {
                Console.WriteLine($"  LUIS {luis.product} {luis.language}: {luis.endpoint} app {luis.appId} slot {luis.slot}, from {luis.source}, \"{luis.friendlyName}\"");
            }
            // Polls every 20 ms, at most 100 times (about 2 s), until the file exists and has more
            // lines than counted before; when time runs out the loop just ends and the newest line
            // is read anyway, which needs the file to exist by then.
            for (int wait = 0; wait < 100 && (!File.Exists(diagnostics) || File.ReadAllLines(diagnostics).Length == records); wait++)
            {
                Thread.Sleep(20);
            }
            Console.WriteLine("  diagnostic record: " + File.ReadLines(diagnostics).LastOrDefault());
            // Clear is followed by a print of both counts and HasGathered so the emptied state can
            // be seen; the speech job gathers again for itself.
            ServiceDefinitionsGatherer.Instance.Clear();
            Console.WriteLine($"Clear(): {ServiceDefinitionsGatherer.Instance.GetSpeechServiceDefinitions().Count} speech, {ServiceDefinitionsGatherer.Instance.GetLuisServiceDefinitions().Count} LUIS, HasGathered {ServiceDefinitionsGatherer.Instance.HasGathered}");
        }

        static async Task RecognizeLanguage(string product, Version version, string language)
        {
            Console.WriteLine();
            Console.WriteLine("== Language recognition");
            ILanguageRecognition luis = CreateLanguageRecognition();
            Console.WriteLine($"Initialize({product}, {version}, {language}): {luis.Initialize(product, version, language)}");
            foreach (string query in Queries)
            {
                await Predict(luis, query);
            }
            // Destroy and Initialize on the same instance show whether a destroyed recognizer can
            // be set up again; the next prediction runs on that renewed state.
            Console.WriteLine($"Destroy(): {luis.Destroy()}, Initialize again: {luis.Initialize(product, version, language)}");
            await Predict(luis, Queries[0]);
            luis.Destroy();

            Console.WriteLine("A product the key service does not know:");
            // A fresh instance, so the setup with an unknown product does not touch the recognizer
            // above; its events and the prediction show how it reacts.
            ILanguageRecognition unknown = CreateLanguageRecognition();
            unknown.Initialize("NoSuchProduct", version, language);
            await Predict(unknown, Queries[0]);
            unknown.Destroy();
        }

        /// <summary>
        /// Wraps the factory call so every language recognizer of this program prints its three
        /// events; the cancel handler also prints the error it carries.
        /// </summary>
        static ILanguageRecognition CreateLanguageRecognition()
        {
            ILanguageRecognition luis = RecognitionFactory.CreateLanguageRecognitionInstance();
            luis.LanguageRecognitionStarted += (s, e) => Console.WriteLine("  event LanguageRecognitionStarted");
            luis.LanguageRecognitionStopped += (s, e) => Console.WriteLine("  event LanguageRecognitionStopped");
            luis.LanguageRecognitionCanceled += (s, e) => Console.WriteLine("  event LanguageRecognitionCanceled: " + e.Error);
            return luis;
        }

        static async Task Predict(ILanguageRecognition luis, string query)
        {
            Console.WriteLine($"GetPredictionAsync(\"{query}\")");
            ILanguageRecognitionResponse response = await luis.GetPredictionAsync(query);
            // A null response is printed as such and ends this prediction, since the intents and
            // entities below need a response.
            if (response == null)
            {
                Console.WriteLine("  no response");
                return;
            }
            // Intent scores are printed with up to three decimals: 0.98765 prints as 0.988, and 1
            // as 1.
            Console.WriteLine("  top intent " + response.GetTopIntent() + "; intents " + String.Join(", ", response.GetIntents().Select(i => $"{i.Key} {i.Value:0.###}")));
            // A null GetEntities result is replaced by an empty dictionary, so the loop prints
            // nothing instead of throwing.
            foreach (var entity in response.GetEntities() ?? new System.Collections.Generic.Dictionary<string, System.Collections.Generic.IReadOnlyList<EntityInfo>>())
            {
                foreach (EntityInfo info in entity.Value)
                {
                    Console.WriteLine($"  entity {entity.Key} [{String.Join(", ", info.Values)}] at {info.StartIndex}, length {info.Length}, model type {info.ModelTypeId}");
                }
            }
        }

        static async Task RecognizeSpeech(string product, Version version, string language, string microphone)
        {
            Console.WriteLine();
            Console.WriteLine("== Speech recognition");
            // The assistant gathers its service definitions when it loads.
            ServiceDefinitionsGatherer.Instance.GatherFromKeyService(product, version, language);
            ISpeechRecognition speech = CreateSpeechRecognition();
            // Completed by the keyword cancel event; TrySetResult keeps a second cancel event from
            // throwing, where SetResult would.
            TaskCompletionSource<bool> microphoneDone = new TaskCompletionSource<bool>();
            // Counts keyword events across the whole session, so only the second one (count 2) is
            // marked: the first and third leave IgnoreRecognize false.
            int keywords = 0;
            speech.KeywordRecognized += (s, e) =>
            {
                // The second keyword is ignored: its request is heard as chatter.
                e.IgnoreRecognize = ++keywords == 2;
                Console.WriteLine($"  event KeywordRecognized \"{e.RecognizedText}\" ({e.Duration.TotalSeconds} s)" + (e.IgnoreRecognize ? ", IgnoreRecognize set" : ""));
            };
            speech.KeywordRecognitionCanceled += (s, e) =>
            {
                Console.WriteLine("  event KeywordRecognitionCanceled: " + e.Error + " (the microphone has no more)");
                microphoneDone.TrySetResult(true);
            };
            Console.WriteLine($"Initialize({product}, {version}, {language}): {speech.Initialize(product, version, language)}, language {speech.GetLanguage()}, keywords {String.Join(", ", speech.GetAllKeywords())}");
            Console.WriteLine($"Enable({microphone}): {speech.Enable(microphone)}, IsEnabled {speech.IsEnabled()}");
            // Starts with a keyword the recognizer does not list; the printed
            // IsKeywordRecognitionStarted shows whether it was accepted.
            await speech.StartKeywordRecognitionAsync("NoSuchKeyword");
            Console.WriteLine($"StartKeywordRecognitionAsync(\"NoSuchKeyword\"): IsKeywordRecognitionStarted {speech.IsKeywordRecognitionStarted()}");
            Console.WriteLine("RecognizeOnceAsync()");
            await speech.RecognizeOnceAsync();
            // Takes the first listed keyword; First throws if Initialize left the list empty.
            string keyword = speech.GetAllKeywords().First();
            Console.WriteLine($"StartKeywordRecognitionAsync(\"{keyword}\")");
            await speech.StartKeywordRecognitionAsync(keyword);
            // Waits until the cancel event reports the microphone file has run out, but no longer
            // than 10 s; keyword recognition is stopped either way.
            await Task.WhenAny(microphoneDone.Task, Task.Delay(10000));
            Console.WriteLine($"IsKeywordRecognitionStarted {speech.IsKeywordRecognitionStarted()}");
            await speech.StopKeywordRecognitionAsync();
            Console.WriteLine($"StopKeywordRecognitionAsync(): IsKeywordRecognitionStarted {speech.IsKeywordRecognitionStarted()}");
            Console.WriteLine($"Disable(): {speech.Disable()}, IsEnabled {speech.IsEnabled()}; Destroy(): {speech.Destroy()}");

            Console.WriteLine("A product the key service does not know:");
            await RecognizeOnce("NoSuchProduct", version, language, microphone);
            Console.WriteLine("A product whose speech definition has no region (Kiosk 1.0):");
            // Gathers the Kiosk 1.0 definitions into the shared gatherer before a recognizer for
            // that product is initialized, as was done for the main product above.
            ServiceDefinitionsGatherer.Instance.GatherFromKeyService("Kiosk", new Version(1, 0), language);
            await RecognizeOnce("Kiosk", new Version(1, 0), language, microphone);
        }

        /// <summary>
        /// Runs one recognizer through its whole life in order (Initialize, Enable, one
        /// recognition, Disable, Destroy) and ignores every return value, so only the printed
        /// events show what happened.
        /// </summary>
        static async Task RecognizeOnce(string product, Version version, string language, string microphone)
        {
            ISpeechRecognition speech = CreateSpeechRecognition();
            speech.Initialize(product, version, language);
            speech.Enable(microphone);
            await speech.RecognizeOnceAsync();
            speech.Disable();
            speech.Destroy();
        }

        static ISpeechRecognition CreateSpeechRecognition()
        {
            ISpeechRecognition speech = RecognitionFactory.CreateSpeechRecognitionInstance();
            speech.SessionStarted += (s, e) => Console.WriteLine("  event SessionStarted");
            speech.SpeechStartDetected += (s, e) => Console.WriteLine("  event SpeechStartDetected");
            speech.SpeechRecognizing += (s, e) => Console.WriteLine($"  event SpeechRecognizing \"{e.RecognizedText}\"");
            speech.SpeechRecognized += (s, e) => Console.WriteLine($"  event SpeechRecognized \"{e.RecognizedText}\" ({e.Duration.TotalSeconds} s)");
            speech.SpeechEndDetected += (s, e) => Console.WriteLine("  event SpeechEndDetected");
            speech.SessionStopped += (s, e) => Console.WriteLine("  event SessionStopped");
            speech.SpeechRecognitionCanceled += (s, e) => Console.WriteLine("  event SpeechRecognitionCanceled: " + e.Error);
            return speech;
        }

        static void LogException()
        {
            Console.WriteLine();
            Console.WriteLine("== ExceptionLogging");
            // Builds a three-level chain: an ApplicationException whose inner exception is a
            // FaultException carrying an ExceptionDetail, which itself records an
            // InvalidOperationException with a TimeoutException inside, so the logger is given
            // both ordinary inner exceptions and a fault detail.
            ExceptionDetail detail = new ExceptionDetail(new InvalidOperationException("The key store is locked.", new TimeoutException("No answer within 30 s.")));
            Exception exception = new ApplicationException("The assistant could not load.", new FaultException<ExceptionDetail>(detail, new FaultReason("The key service failed.")));
            ExceptionLogging.Log("Exception", exception);
        }

        static async Task PredictWithServerDown(string product, Version version, string language)
        {
            Console.WriteLine();
            Console.WriteLine("== Language recognition with the server down");
            ILanguageRecognition luis = CreateLanguageRecognition();
            luis.Initialize(product, version, language);
            await Predict(luis, Queries[0]);
            Console.WriteLine("Stop the stand-in server, then press Enter (end of input skips this).");
            // ReadLine gives null once standard input has ended, for example when it is redirected
            // from an empty file, and then the second prediction is skipped.
            if (Console.ReadLine() != null)
            {
                await Predict(luis, Queries[0]);
            }
            luis.Destroy();
        }
    }
}
