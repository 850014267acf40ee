// Stand-in for the LUIS runtime's PredictionRequestOptions
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models).
using System;
using Newtonsoft.Json;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models
{
    public class PredictionRequestOptions
    {
        [JsonProperty("datetimeReference", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? DatetimeReference { get; set; }

        [JsonProperty("preferExternalEntities", NullValueHandling = NullValueHandling.Ignore)]
        public bool? PreferExternalEntities { get; set; }
    }
}
