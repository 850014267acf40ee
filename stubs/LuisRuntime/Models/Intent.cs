// Stand-in for the LUIS runtime's Intent
// (Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models).
using Newtonsoft.Json;

namespace Microsoft.Azure.CognitiveServices.Language.LUIS.Runtime.Models
{
    public class Intent
    {
        [JsonProperty("score")]
        public double? Score { get; set; }
    }
}
