/*
 * Runs language recognition end to end against the local voice server set up through Services. The
 * tests cover initializing for a product, predicting intents and entities, the Started, Stopped
 * and Canceled events, and initializing again after Destroy. A third test builds a LuisResponse
 * directly from JSON to check how list and regex entity values are paired with their $instance
 * records.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models;
using Newtonsoft.Json;
using Recognition.Interfaces;
using Recognition.Language;
using VoiceServices;
using Xunit;

namespace Recognition.Tests
{
    public class LanguageRecognitionTests
    {
        static readonly Version Version = new Version(2, 1);
        /// <summary>
        /// xUnit creates a new class instance for each test, so this list starts empty every time;
        /// the handlers attached in Create append to it in the order the events fire.
        /// </summary>
        readonly List<string> _events = new List<string>();

        ILanguageRecognition Create(string product)
        {
            ILanguageRecognition luis = RecognitionFactory.CreateLanguageRecognitionInstance();
            luis.LanguageRecognitionStarted += (s, e) => _events.Add("Started");
            luis.LanguageRecognitionStopped += (s, e) => _events.Add("Stopped");
            luis.LanguageRecognitionCanceled += (s, e) => _events.Add("Canceled " + e.Error);
            // Initialize returns true even for an unknown product. The failure only appears at the
            // first prediction, as the second test checks.
            Assert.True(luis.Initialize(product, Version, "en-US"));
            return luis;
        }

        [Fact]
        public async Task PredictsIntentsAndEntitiesAndWorksAgainAfterDestroy()
        {
            Services.Reset();
            ILanguageRecognition luis = Create("Assistant");

            ILanguageRecognitionResponse lounge = await luis.GetPredictionAsync("turn on the light in the lounge");
            Assert.Equal(new[] { "Started", "Stopped" }, _events);
            Assert.Equal("TurnOn", lounge.GetTopIntent());
            // The intents come in this order, and the top intent is the one with the highest
            // score.
            Assert.Equal(new[] { "TurnOn", "TurnOff", "SetTemperature", "None" }, lounge.GetIntents().Keys);
            Assert.Equal("TurnOn", lounge.GetIntents().OrderByDescending(i => i.Value).First().Key);
            EntityInfo room = Assert.Single(lounge.GetEntities()["Room"]);
            Assert.Equal(new[] { "living room", "lounge", "sitting room" }, room.Values);
            // "turn on the light in the " is 25 characters long, so "lounge" starts at index 25
            // and has length 6. Values holds all of the list entity's values, not only the matched
            // text.
            Assert.Equal((25L, 6L, 5L), (room.StartIndex, room.Length, room.ModelTypeId));

            ILanguageRecognitionResponse heat = await luis.GetPredictionAsync("heat the kitchen to 23 degrees");
            Assert.Equal("SetTemperature", heat.GetTopIntent());
            EntityInfo temperature = Assert.Single(heat.GetEntities()["Temperature"]);
            Assert.Equal(new[] { "23 degrees" }, temperature.Values);
            // "heat the kitchen to " is 20 characters long, so "23 degrees" starts at 20 and has
            // length 10.
            Assert.Equal((20L, 10L, 8L), (temperature.StartIndex, temperature.Length, temperature.ModelTypeId));
            Assert.Equal(new[] { "kitchen", "cookhouse" }, heat.GetEntities()["Room"][0].Values);

            Assert.True(luis.Destroy());
            // Destroy also empties the gathered LUIS definitions, so the Initialize that follows
            // has to gather them again before the next prediction can work.
            Assert.Empty(ServiceDefinitionsGatherer.Instance.GetLuisServiceDefinitions());
            Assert.True(luis.Initialize("Assistant", Version, "en-US"));
            Assert.Equal("TurnOff", (await luis.GetPredictionAsync("lights off please")).GetTopIntent());
            luis.Destroy();
        }

        [Fact]
        public async Task AnUnknownProductAWrongKeyAndTheServerDownCancel()
        {
            Services.Reset();
            ILanguageRecognition unknown = Create("NoSuchProduct");
            // With no endpoint for the product, the prediction is null and the only event is
            // Canceled with KeyServiceError; Started is never raised.
            Assert.Null(await unknown.GetPredictionAsync("turn on the light"));
            Assert.Equal(new[] { "Canceled KeyServiceError" }, _events);
            unknown.Destroy();

            _events.Clear();
            // With a wrong key the request does start, but it is refused, which gives Started
            // followed by Canceled with RuntimeError.
            Services.Settings("{'LuisEndpoints': [{'product': 'Assistant', 'language': 'en-US', 'key': 'not-the-key'}]}");
            ILanguageRecognition wrongKey = Create("Assistant");
            Assert.Null(await wrongKey.GetPredictionAsync("turn on the light"));
            Assert.Equal(new[] { "Started", "Canceled RuntimeError" }, _events);
            wrongKey.Destroy();

            _events.Clear();
            using (VoiceServer server = Services.Start())
            {
                Services.Use(server);
                ILanguageRecognition luis = Create("Assistant");
                Assert.NotNull(await luis.GetPredictionAsync("turn on the light"));
                // Disposing the server part-way through makes the second prediction end with
                // ServiceTimeout instead of Stopped.
                server.Dispose();
                Assert.Null(await luis.GetPredictionAsync("turn on the light"));
                Assert.Equal(new[] { "Started", "Stopped", "Started", "Canceled ServiceTimeout" }, _events);
                luis.Destroy();
            }
        }

        [Fact]
        public void EntitiesComeFromListAndRegexValuesWithTheirInstancesOrNullWithoutThem()
        {
            // The Room list entity's value is an array of arrays, the Temperature regex entity's
            // value is a plain string array, and $instance supplies the positions for each.
            string json = "{'query': 'lounge to 21 degrees', 'prediction': {'topIntent': 'SetTemperature', 'intents': {'SetTemperature': {'score': 0.8}}, 'entities': {"
                + "'Room': [['living room', 'lounge']], 'Temperature': ['21 degrees'], '$instance': {"
                + "'Room': [{'type': 'Room', 'text': 'lounge', 'startIndex': 0, 'length': 6, 'modelTypeId': 5}],"
                + "'Temperature': [{'type': 'Temperature', 'text': '21 degrees', 'startIndex': 10, 'length': 10, 'modelTypeId': 8}]}}}}";
            IReadOnlyDictionary<string, IReadOnlyList<EntityInfo>> entities = Response(json).GetEntities();

            Assert.Equal(new[] { "living room", "lounge" }, entities["Room"][0].Values);
            Assert.Equal(new[] { "21 degrees" }, entities["Temperature"][0].Values);
            Assert.Equal((10L, 10L, 8L), (entities["Temperature"][0].StartIndex, entities["Temperature"][0].Length, entities["Temperature"][0].ModelTypeId));

            // Without the $instance data, GetEntities returns null rather than entities with no
            // positions.
            Assert.Null(Response(json.Replace("$instance", "other")).GetEntities());
        }

        static LuisResponse Response(string json)
        {
            // The JSON is written with single quotes, which are swapped for double quotes before
            // Newtonsoft deserializes it into a PredictionResponse.
            return new LuisResponse("text", "en-US", JsonConvert.DeserializeObject<PredictionResponse>(json.Replace('\'', '"')));
        }
    }
}
