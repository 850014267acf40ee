// Stand-in for the Speech SDK's SpeechConfig (Microsoft.CognitiveServices.Speech): holds the
// subscription the cloud service would check.
namespace Microsoft.CognitiveServices.Speech
{
    public sealed class SpeechConfig
    {
        private SpeechConfig(string subscriptionKey, string region)
        {
            SubscriptionKey = subscriptionKey;
            Region = region;
        }

        public static SpeechConfig FromSubscription(string subscriptionKey, string region)
        {
            return new SpeechConfig(subscriptionKey, region);
        }

        public string SpeechRecognitionLanguage { get; set; }

        internal string SubscriptionKey { get; }

        internal string Region { get; }
    }
}
