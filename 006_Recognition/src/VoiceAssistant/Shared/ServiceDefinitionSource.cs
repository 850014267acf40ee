namespace VoiceAssistant.Shared
{
    /// <summary>
    /// Where a service definition came from.
    /// </summary>
    public enum ServiceDefinitionSource
    {
        KeyService,
        OverridesFile
    }
}
