namespace VoiceAssistant.Shared
{
    /// <summary>
    /// The LUIS application of a product and language.
    /// </summary>
    public class LuisEndpointServiceDefinition
    {
        public string friendlyName;
        public ServiceDefinitionSource source;
        public string product;
        public string language;
        public string endpoint;
        public string appId;
        public string slot;
        public string key;
    }
}
