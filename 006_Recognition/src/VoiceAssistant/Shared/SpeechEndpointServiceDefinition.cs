namespace VoiceAssistant.Shared
{
    /// <summary>
    /// The speech service of a product and language.
    /// </summary>
    public class SpeechEndpointServiceDefinition
    {
        public string friendlyName;
        public ServiceDefinitionSource source;
        public string product;
        public string language;
        public string subscriptionKey;
        public string subscriptionKeyRegion;
    }
}
