/*
 * Checks how the ServiceDefinitionsGatherer singleton builds speech and LUIS endpoint definitions
 * from the key service on the local voice server, merges the override entries given through
 * Services.Settings, and writes a diagnostic record. It also checks the results when the key
 * service's answer is not kept and when the service cannot be reached. Every test begins with
 * Services.Reset, because the gatherer's lists are shared with the recognition code.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Recognition.Interfaces;
using VoiceAssistant.Shared;
using VoiceServices;
using Xunit;

namespace Recognition.Tests
{
    public class ServiceDefinitionsGathererTests
    {
        static readonly Version Version = new Version(2, 1);
        static readonly ServiceDefinitionsGatherer Gatherer = ServiceDefinitionsGatherer.Instance;

        [Fact]
        public void GathersSpeechAndLuisFromTheKeyServiceAndWritesADiagnosticRecord()
        {
            VoiceServer server = Services.Reset();
            string diagnostics = Path.Combine(AppContext.BaseDirectory, "VoiceAssistantDiagnostics.log");
            // The old file is deleted so that the wait below sees only the record written by this
            // gather.
            File.Delete(diagnostics);

            Assert.True(Gatherer.GatherFromKeyService("Assistant", Version, "en-US"));
            Assert.True(Gatherer.HasGathered);
            SpeechEndpointServiceDefinition speech = Assert.Single(Gatherer.GetSpeechServiceDefinitions());
            // Marked KeyService because no override touches this definition.
            Assert.Equal(("Assistant", "en-US", "spk-assistant-2-0", "westeurope", ServiceDefinitionSource.KeyService),
                (speech.product, speech.language, speech.subscriptionKey, speech.subscriptionKeyRegion, speech.source));
            LuisEndpointServiceDefinition luis = Assert.Single(Gatherer.GetLuisServiceDefinitions());
            // The endpoint is the server address with its trailing slash removed.
            Assert.Equal((server.Address.TrimEnd('/'), "3f2b8c1e-5d4a-4e6b-9c7d-1a2b3c4d5e6f", "production", "luis-home-en-us"),
                (luis.endpoint, luis.appId, luis.slot, luis.key));
            // The test allows the record to appear after GatherFromKeyService returns. It waits up
            // to 100 × 20 ms = 2 s for the file, then another 100 ms so the content is complete
            // before it is read.
            for (int wait = 0; wait < 100 && !File.Exists(diagnostics); wait++)
            {
                Thread.Sleep(20);
            }
            Thread.Sleep(100);
            string record = File.ReadAllText(diagnostics);
            Assert.Contains("\"Reason\":\"AssistantLoaded\"", record);
            // The record holds only "spk-as", the first six characters of the key
            // spk-assistant-2-0, not the whole key.
            Assert.Contains("\"Id\":\"spk-as\"", record);
            Assert.Contains("\"KeyServiceEnvironment\":\"Production\"", record);

            // Clear resets HasGathered and empties the lists, and a second gather then works as
            // before.
            Gatherer.Clear();
            Assert.False(Gatherer.HasGathered);
            Assert.Empty(Gatherer.GetSpeechServiceDefinitions());
            Assert.True(Gatherer.GatherFromKeyService("Assistant", Version, "en-US"));
            Assert.Single(Gatherer.GetLuisServiceDefinitions());
        }

        [Fact]
        public async Task OverridesUpdateExactAndWildcardMatchesInFileOrderAndAddTheRest()
        {
            Services.Reset();
            // Expected result, definition by definition: Assistant en-US takes spk-default from
            // "*,*", eastus from "Assistant,*" and Exact from the entry whose product and language
            // differ only in case. Companion en-US is added with spk-default and no region or
            // name. Companion fr-FR gets spk-default and French from wildcard entries, as well as
            // its own northeurope. Each one is marked OverridesFile.
            Services.Settings("{'SpeechEndpoints': ["
                + "{'product': 'Companion', 'language': 'en-US'},"
                + "{'product': '*', 'language': '*', 'subscriptionKey': 'spk-default'},"
                + "{'product': 'Companion', 'language': 'fr-FR', 'subscriptionKeyRegion': 'northeurope'},"
                + "{'product': 'Assistant', 'language': '*', 'subscriptionKeyRegion': 'eastus'},"
                + "{'product': '*', 'language': 'fr-FR', 'friendlyName': 'French'},"
                + "{'product': 'assistant', 'language': 'EN-US', 'friendlyName': 'Exact'}],"
                + "'LuisEndpoints': [{'product': '*', 'language': '*', 'slot': 'staging'},"
                + "{'product': 'Companion', 'language': 'en-US', 'appId': '00000000-0000-0000-0000-000000000001'}]}");

            Assert.True(Gatherer.GatherFromKeyService("Assistant", Version, "en-US"));
            Assert.Equal(new[]
            {
                "Assistant en-US spk-default eastus Exact OverridesFile",
                "Companion en-US spk-default   OverridesFile",
                "Companion fr-FR spk-default northeurope French OverridesFile"
            }, Gatherer.GetSpeechServiceDefinitions().Select(d => $"{d.product} {d.language} {d.subscriptionKey} {d.subscriptionKeyRegion} {d.friendlyName} {d.source}"));
            // The wildcard slot reaches both LUIS definitions. Assistant keeps the key service's
            // key, while the added Companion entry has no key.
            Assert.Equal(new[] { "Assistant en-US staging luis-home-en-us", "Companion en-US staging " },
                Gatherer.GetLuisServiceDefinitions().Select(d => $"{d.product} {d.language} {d.slot} {d.key}"));

            ILanguageRecognition luis = RecognitionFactory.CreateLanguageRecognitionInstance();
            luis.Initialize("Assistant", Version, "en-US");
            // The merged Assistant definition, now using the staging slot, still serves a
            // prediction.
            Assert.Equal("TurnOn", (await luis.GetPredictionAsync("turn on the light")).GetTopIntent());
            luis.Destroy();
        }

        [Fact]
        public void AnAnswerOfTheWrongCountKeepsNothingButStillMergesTheOverrides()
        {
            Services.Reset();
            Services.Settings("{'SpeechEndpoints': [{'product': 'Assistant', 'language': 'de-DE', 'subscriptionKey': 'spk-german', 'subscriptionKeyRegion': 'germanywestcentral'}]}");

            // The call returns true, but nothing from the key service is kept (HasGathered stays
            // false). The de-DE override still becomes the only speech definition, and there is no
            // LUIS definition because no LUIS override is given.
            Assert.True(Gatherer.GatherFromKeyService("Assistant", Version, "de-DE"));
            Assert.False(Gatherer.HasGathered);
            Assert.Equal("spk-german", Assert.Single(Gatherer.GetSpeechServiceDefinitions()).subscriptionKey);
            Assert.Empty(Gatherer.GetLuisServiceDefinitions());
        }

        [Fact]
        public void AnUnreachableKeyServiceGivesFalseAndMergesNothing()
        {
            Services.Reset();
            // When the key service cannot be reached, the call returns false and, unlike the
            // previous case, the overrides are not merged either, so the spk-local entry does not
            // appear.
            Services.Settings("{'KeyserviceEnvironment': 'Staging', 'SpeechEndpoints': [{'product': 'Assistant', 'language': 'en-US', 'subscriptionKey': 'spk-local', 'subscriptionKeyRegion': 'eastus'}]}");

            Assert.False(Gatherer.GatherFromKeyService("Assistant", Version, "en-US"));
            Assert.False(Gatherer.HasGathered);
            Assert.Empty(Gatherer.GetSpeechServiceDefinitions());
        }
    }
}
