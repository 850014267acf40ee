/*
 * Each getter parses the settings file anew through Read, so a change to the file shows on the
 * next call, and a missing file or key gives production or an empty list.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json.Linq;

namespace VoiceAssistant.Shared
{
    /// <summary>
    /// Local settings of the voice assistant, read from VoiceAssistantSettings.json beside this
    /// assembly on each call:
    /// { "KeyserviceEnvironment": "production", "SpeechEndpoints": [ ... ], "LuisEndpoints": [ ... ] }
    /// Without the file the environment is production and there are no overrides.
    /// </summary>
    public sealed class AdditionalVoiceAssistantSettings
    {
        public static AdditionalVoiceAssistantSettings Instance { get; } = new AdditionalVoiceAssistantSettings();

        private AdditionalVoiceAssistantSettings()
        {
        }

        public string GetKeyserviceEnvironment()
        {
            // A missing key gives a null token, the cast keeps it null, and ?? turns it into
            // production.
            return (string)Read()?["KeyserviceEnvironment"] ?? "production";
        }

        public List<SpeechEndpointServiceDefinition> GetSpeechEndpointSettings()
        {
            List<SpeechEndpointServiceDefinition> overrides = Read()?["SpeechEndpoints"]?.ToObject<List<SpeechEndpointServiceDefinition>>() ?? new List<SpeechEndpointServiceDefinition>();
            // Every override is marked as coming from the overrides file, whatever source the JSON
            // gave it.
            overrides.ForEach(o => o.source = ServiceDefinitionSource.OverridesFile);
            return overrides;
        }

        public List<LuisEndpointServiceDefinition> getLuisEndpointSettings()
        {
            List<LuisEndpointServiceDefinition> overrides = Read()?["LuisEndpoints"]?.ToObject<List<LuisEndpointServiceDefinition>>() ?? new List<LuisEndpointServiceDefinition>();
            overrides.ForEach(o => o.source = ServiceDefinitionSource.OverridesFile);
            return overrides;
        }

        private JObject Read()
        {
            // Looks beside the executing assembly, which need not be the program's base directory.
            string settingsFile = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "VoiceAssistantSettings.json");
            return File.Exists(settingsFile) ? JObject.Parse(File.ReadAllText(settingsFile)) : null;
        }
    }
}
