/*
 * Read-only wrapper over an InstalledVoice for the removal list. Its one mutable member,
 * IsSelected, raises no change notification.
 */
using static GetVoices.Localization.Localizer;

namespace GetVoices.ViewModels
{
    using GetVoices.Models;

    public class VoiceUninstallOption
    {
        public VoiceUninstallOption(InstalledVoice voice)
        {
            m_voice = voice;
        }

        public string DisplayName
        {
            get
            {
                string displayName = VoiceName;
                // For a voice of type "Compact", the localized word is appended after the name. An
                // empty language omits the comma and language entirely, leaving just the name and
                // that word.
                if (this.VoiceType == "Compact")
                    displayName += " " + Localize("Compact");

                if (!string.IsNullOrEmpty(Language))
                    displayName += ", " + Localize(Language);

                return displayName;
            }
        }

        public bool IsSelected { get; set; }
        public string Language => m_voice.Language;
        public string ProductCode => m_voice.ProductCode;
        public string VoiceName => m_voice.VoiceName;
        public string VoiceType => m_voice.VoiceType;

        private InstalledVoice m_voice;
    }
}
