// Stand-in for the LUIS runtime's Prediction
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models). Entity values stay JSON tokens.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models
{
    public class Prediction
    {
        [JsonProperty("topIntent")]
        public string TopIntent { get; set; }

        [JsonProperty("intents")]
        public IDictionary<string, Intent> Intents { get; set; }

        [JsonProperty("entities")]
        public IDictionary<string, object> Entities { get; set; }
    }
}
