/*
 * Builds the voice-picker state for the view. It connects to a voice server, wraps each server
 * voice in a VoiceInstallOption, derives a sorted language list, and keeps the per-language voice
 * list and the shared AudioSampler's current voice in step with SelectedLanguage. The commands do
 * no installing or removing here. They raise events for the view to show dialogs or errors, and
 * after each install or remove dialog returns, installed status is rediscovered through the shared
 * SystemInfo instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Input;

using FSLogging;

using GetVoices.Localization;
using GetVoices.Models;
using GetVoices.ViewModels.Events;

namespace GetVoices.ViewModels
{
    class GetVoicesViewModel : ViewModelBase
    {
        /// <summary>
        /// Master list of every server voice. VoicesForSelectedLanguage holds a filtered subset of
        /// these same objects, so an IsSelected ticked in the view is seen by InstallSelectedVoices
        /// even after the language changes.
        /// </summary>
        private List<VoiceInstallOption> m_voiceInstallOptions = new List<VoiceInstallOption>();
        private VoiceServer m_voiceServer = new VoiceServer();

        public ObservableCollection<string> Languages { get; } = new ObservableCollection<string>();
        public ObservableCollection<VoiceInstallOption> VoicesForSelectedLanguage { get; } = new ObservableCollection<VoiceInstallOption>();

        /// <summary>
        /// Constructor
        /// </summary>
        public GetVoicesViewModel()
        {
            // The connection must come first because initialization reads m_voiceServer.Voices. A
            // failed connection only sets the error properties, and initialization still runs.
            ConnectToServer();
            InitializeLanguagesAndVoices();

            CloseCommand = new RelayCommand(param => RaiseRequestClose());
            InstallSelectedVoicesCommand = new RelayCommand(param => InstallSelectedVoices());
            // The second lambda is the can-execute test, so the play or stop command is
            // unavailable while the sampler reports it cannot play its current voice.
            PlayOrStopSampleCommand = new RelayCommand(param => PlayOrStopSample(), param => CanPlaySample());
            RemoveAVoiceCommand = new RelayCommand(param => RemoveAVoice());
            RemoveAllVoicesCommand = new RelayCommand(param => RemoveAllVoices());
            RemoveCompactVoicesCommand = new RelayCommand(param => RemoveCompactVoices());
        }

        /// <summary>
        /// Event used by the UI to show the user a dialog asking to install
        /// voices.
        /// </summary>
        public event EventHandler<RequestInstallVoicesEventArgs> RequestInstallVoices;

        /// <summary>
        /// Event used by the UI to show the user a dialog asking to remove voices
        /// </summary>
        public event EventHandler<RequestRemoveVoicesEventArgs> RequestRemoveVoices;

        public bool AreCompactVoicesInstalled
        {
            get { return m_areCompactVoicesInstalled; }
            set { SetProperty(ref m_areCompactVoicesInstalled, value); }
        }
        private bool m_areCompactVoicesInstalled;

        public string ServerError
        {
            get { return m_serverError; }
            set { SetProperty(ref m_serverError, value); }
        }
        private string m_serverError;

        public bool HasServerError
        {
            get { return m_hasServerError; }
            set { SetProperty(ref m_hasServerError, value); }
        }
        private bool m_hasServerError;

        public string SelectedLanguage
        {
            get { return m_selectedLanguage; }
            set
            {
                SetProperty(ref m_selectedLanguage, value);
                
                // Runs on every set, even when the value is unchanged. It rebuilds the visible
                // voice list and retargets the sampler.
                UpdateVoicesForSelectedLanguage();
            }
        }
        private string m_selectedLanguage;

        public ICommand CloseCommand { get; }
        public ICommand InstallSelectedVoicesCommand { get; }
        public ICommand PlayOrStopSampleCommand { get; }
        public ICommand RemoveAVoiceCommand { get; }
        public ICommand RemoveAllVoicesCommand { get; }
        public ICommand RemoveCompactVoicesCommand { get; }

        private void ConnectToServer()
        {
            if (m_voiceServer.Connect())
            {
                // Publishes the server's voice list to the shared SystemInfo instance, which other
                // code reads as the reference set.
                SystemInfo.Instance.ReferenceVoices = m_voiceServer.Voices;
            }
            else
            {
                HasServerError = true;
                ServerError = m_voiceServer.ErrorString;
            }
        }

        private void InitializeLanguagesAndVoices()
        {
            // Clearing both collections first keeps a repeated call from duplicating entries.
            m_voiceInstallOptions.Clear();
            Languages.Clear();
            foreach (Voice v in m_voiceServer.Voices)
            {
                var o = new VoiceInstallOption(v);
                m_voiceInstallOptions.Add(o);
            } 

	        // Remove dups
	        var languages = m_voiceInstallOptions.Select(o => o.MajorLanguage).Distinct();
            // Sort
            languages = languages.OrderBy(l => l, StringComparer.CurrentCultureIgnoreCase);
            foreach (string language in languages)
            {
                Languages.Add(language);
            }
           
            // Runs after Languages is filled so the selection can match an entry. The
            // installed-status refresh then sets IsInstalled on every option.
            InitializeSelectedLanguage();
            UpdateVoicesInstalledStatus();
        }

        /// <summary>
        /// Set the initial value of the SelectedLanguage property.
        /// This is also used to set the initial state of the voice sampler so that property
        /// is set here too.
        /// </summary>
        private void InitializeSelectedLanguage()
        {
            try
            {
                String currentCultureEnglishName = CultureInfo.CurrentUICulture.EnglishName;
                string currentCultureLocalizedName = Localizer.Localize(currentCultureEnglishName);
                string localizedDefault = Localizer.Localize("English");

                // Fallback chain: for example, a UI culture whose localized English name is absent
                // from Languages falls to the localized "English", then to the first language.
                // With no languages, First throws, the exception is logged, and SelectedLanguage
                // stays unset.
                SelectedLanguage = Languages.FirstOrDefault(l => l == currentCultureLocalizedName) ??
                                    Languages.FirstOrDefault(l => l == localizedDefault) ??
                                    Languages.First();
            }
            catch (Exception e)
            {
                Logger.General.FSLogError("Failed to set SelectedLanguage.");
                Logger.General.FSLogError(e);
            }
        }

        private void InstallSelectedVoices()
        {
            // Only voices ticked and not yet installed qualify. The query is lazy, so it is
            // re-evaluated by Any and again by whoever enumerates the event args.
            IEnumerable<VoiceInstallOption> selectedVoices = m_voiceInstallOptions.Where(v => v.IsSelected && !v.IsInstalled);
            if (selectedVoices.Any())
            {
                var e = new RequestInstallVoicesEventArgs(
                    selectedVoices,
                    SystemInfo.Instance.AreOnlyVE1VoicesInstalled()
                );
                // DialogResult is read after the handlers return, so a handler must set it
                // synchronously. With no subscriber, or any result but true, the window stays
                // open.
                RequestInstallVoices?.Invoke(this, e);
                // Status is refreshed whatever the dialog result was.
                UpdateVoicesInstalledStatus();

                // Close the window if we should
                if (e.DialogResult == true)
                {
                    RaiseRequestClose();
                }
            }
            else
            {
                var e = new RequestShowErrorEventArgs(
                    Localizer.Localize("Selection Required"),
                    Localizer.Localize("You must select one or more new voices from the list before installation can begin.")
                );
                RaiseRequestShowError(e);
            }
        }

        private void PlayOrStopSample()
        {
            AudioSampler audioSampler = AudioSampler.Instance;

            if (audioSampler.IsPlaying)
            {
                audioSampler.Stop();
            }
            else
            {
                audioSampler.PlaySampleForCurrentVoice();
            }
        }

        private bool CanPlaySample()
        {
            AudioSampler audioSampler = AudioSampler.Instance;
            return audioSampler.CanPlaySampleForCurrentVoice();
        }

        private void RemoveAVoice()
        {
            if (SystemInfo.Instance.InstalledVoices.Any())
            {
                // Passes no voice list (null), unlike the other two remove commands, which pass
                // the voices to remove.
                var e = new RequestRemoveVoicesEventArgs(null);
                RequestRemoveVoices?.Invoke(this, e);
                UpdateVoicesInstalledStatus();
            }
            else
            {
                var e = new RequestShowErrorEventArgs(
                    Localizer.Localize("No Voices"),
                    Localizer.Localize("There are no Vocalizer Expressive 2 voices installed on the system.")
                );
                RaiseRequestShowError(e);
            }
        }

        private void RemoveAllVoices()
        {
            // Select is lazy, so each enumeration creates fresh VoiceUninstallOption objects. The
            // Any check and the handler see different instances.
            IEnumerable<VoiceUninstallOption> installedVoices = SystemInfo.Instance.InstalledVoices.Select(v => new VoiceUninstallOption(v));
            if (installedVoices.Any())
            {
                var e = new RequestRemoveVoicesEventArgs(installedVoices);
                RequestRemoveVoices?.Invoke(this, e);
                UpdateVoicesInstalledStatus();
            }
            else
            {
                var e = new RequestShowErrorEventArgs(
                    Localizer.Localize("No Voices"),
                    Localizer.Localize("There are no Vocalizer Expressive 2 voices installed on the system.")
                );
                RaiseRequestShowError(e);
            }
        }

        private void RemoveCompactVoices()
        {
            IEnumerable<VoiceUninstallOption> installedVoices = SystemInfo.Instance.InstalledCompactVoices.Select(v => new VoiceUninstallOption(v));
            if (installedVoices.Any())
            {
                var e = new RequestRemoveVoicesEventArgs(installedVoices);
                // Marks the request as a compact-voice removal so the handler can tell it apart
                // from a full removal.
                e.AreVoicesCompact = true;
                RequestRemoveVoices?.Invoke(this, e);
                UpdateVoicesInstalledStatus();
            }
            else
            {
                var e = new RequestShowErrorEventArgs(
                    Localizer.Localize("No Compact Voices"),
                    Localizer.Localize("There are no Vocalizer Expressive 2 Compact voices installed on the system.")
                );
                RaiseRequestShowError(e);
            }
        }

        private void UpdateVoicesInstalledStatus()
        {
            // Discovery must run before the per-voice checks so they read the current system
            // state.
            SystemInfo.Instance.DiscoverInstalledVoices();
            foreach (VoiceInstallOption o in m_voiceInstallOptions)
            {
                o.IsInstalled = SystemInfo.Instance.IsPremiumVoiceInstalled(o.VoiceName);
            }
            // Feeds the compact-removal option in the view, and is recomputed after every install
            // or remove.
            AreCompactVoicesInstalled = SystemInfo.Instance.InstalledCompactVoices.Any();
        }

        private void UpdateVoicesForSelectedLanguage()
        {
            VoicesForSelectedLanguage.Clear();
            // Matching is exact against SelectedLanguage. A null or unknown language yields an
            // empty list.
            IEnumerable<VoiceInstallOption> voicesForSelectedLanguage = m_voiceInstallOptions.Where(o => o.MajorLanguage == SelectedLanguage);
            // Sort
            voicesForSelectedLanguage = voicesForSelectedLanguage.OrderBy(v => v.DisplayName, StringComparer.CurrentCultureIgnoreCase);
            foreach (VoiceInstallOption o in voicesForSelectedLanguage)
            {
                VoicesForSelectedLanguage.Add(o);
            }

            // Also update the voice sampler with the new voice for this language
            try
            {
                // Prefers the first ticked voice in display-name order, otherwise the first voice.
                // An empty list makes First throw, which is logged, and the sampler keeps its
                // previous voice.
                VoiceInstallOption voiceOption = VoicesForSelectedLanguage.FirstOrDefault(v => v.IsSelected) ??
                                                    VoicesForSelectedLanguage.First();
                AudioSampler.Instance.CurrentVoice = voiceOption.VoiceName;
            }
            catch (Exception e)
            {
                Logger.General.FSLogError("Error setting current voice for selected language {0}", SelectedLanguage);
                Logger.General.FSLogError(e);
            }
        }
    }
}
