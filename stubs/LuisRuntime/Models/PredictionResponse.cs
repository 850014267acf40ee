// Stand-in for the LUIS runtime's PredictionResponse
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models).
using Newtonsoft.Json;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models
{
    public class PredictionResponse
    {
        [JsonProperty("query")]
        public string Query { get; set; }

        [JsonProperty("prediction")]
        public Prediction Prediction { get; set; }
    }
}
