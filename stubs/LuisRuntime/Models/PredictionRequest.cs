// Stand-in for the LUIS runtime's PredictionRequest
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models).
using Newtonsoft.Json;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models
{
    public class PredictionRequest
    {
        [JsonProperty("query")]
        public string Query { get; set; }

        [JsonProperty("options", NullValueHandling = NullValueHandling.Ignore)]
        public PredictionRequestOptions Options { get; set; }
    }
}
