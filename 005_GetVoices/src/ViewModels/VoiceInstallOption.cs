/*
 * Wraps a model Voice as a bindable item in the install list, exposing the voice data plus focus,
 * selection and installed flags. MajorLanguage is localized once, at construction. DisplayName is
 * rebuilt every time IsInstalled is set, and ToString returns it so that plain text displays show
 * the same label.
 */
using static GetVoices.Localization.Localizer;

namespace GetVoices.ViewModels
{
    using GetVoices.Models;

    public class VoiceInstallOption : ObservableObject
    {
        public VoiceInstallOption(Voice voice)
        {
            m_voice = voice;
            m_majorLanguage = Localize(voice.MajorLanguage);

            IsFocusedItem = false;
            // Besides setting the flag, this assignment gives DisplayName its first value.
            // SetProperty leaves the false value unchanged, but UpdateDisplayName still runs.
            IsInstalled = false;
            IsSelected = false;
        }

        public string DisplayName
        {
            get => m_displayName;
            set => SetProperty(ref m_displayName, value, nameof(DisplayName));
        }

        public string DownloadURL => m_voice.DownloadURL;

        public bool IsFocusedItem
        {
            get => m_isFocusedItem;
            set => SetProperty(ref m_isFocusedItem, value, nameof(IsFocusedItem));
        }

        public bool IsInstalled
        {
            get => m_isInstalled;
            set
            {
                SetProperty(ref m_isInstalled, value, nameof(IsInstalled));
                // Runs even when the value did not change, so DisplayName is rebuilt on every
                // assignment.
                UpdateDisplayName();
            }
        }

        public bool IsSelected
        {
            get => m_isSelected;
            set => SetProperty(ref m_isSelected, value, nameof(IsSelected));
        }

        public string MajorLanguage => m_majorLanguage;
        public string ShortLanguage => m_voice.ShortLanguage;
        public string VoiceName => m_voice.VoiceName;

        public override string ToString() => DisplayName;

        private void UpdateDisplayName()
        {
            // Builds the label from the name, a comma and the localized language, and appends the
            // localized installed note when IsInstalled is true.
            string text = VoiceName + ", " + Localize(m_voice.Language);
            if (IsInstalled) text += Localize(", Already installed.");
            DisplayName = text;
        }

        private string m_displayName;
        private string m_majorLanguage;
        private bool m_isFocusedItem;
        private bool m_isInstalled;
        private bool m_isSelected;
        private Voice m_voice;
    }
}
