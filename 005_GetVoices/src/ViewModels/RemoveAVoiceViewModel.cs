/*
 * Lists the installed voices so the user can choose some to remove. On load, and again after each
 * removal request, it rediscovers the installed voices through SystemInfo and rebuilds the list
 * sorted by name. RemoveSelectedVoices passes the selected items to RequestRemoveVoices, refreshes
 * the list, and closes the view once no voices remain. If nothing is selected, it raises an error
 * instead.
 */
using GetVoices.Models;
using GetVoices.ViewModels.Events;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

using static GetVoices.Localization.Localizer;
using Logging = FSLogging.Logging;

namespace GetVoices.ViewModels
{
    internal class RemoveAVoiceViewModel : ViewModelBase
    {
        public RemoveAVoiceViewModel()
        {
            CloseCommand = new RelayCommand(param => Close());
            RemoveSelectedVoicesCommand = new RelayCommand(param => RemoveSelectedVoices());
        }

        public event EventHandler<RequestRemoveVoicesEventArgs> RequestRemoveVoices;

        public ICommand CloseCommand { get; }
        public ObservableCollection<VoiceUninstallOption> VoiceUninstallOptions { get; } = new ObservableCollection<VoiceUninstallOption>();
        public ICommand RemoveSelectedVoicesCommand { get; }

        public void OnLoaded()
        {
            UpdateInstalledVoices();
        }

        private void Close()
        {
            RaiseRequestClose();
        }

        private void RemoveSelectedVoices()
        {
            // This query is lazy and reads VoiceUninstallOptions each time it is enumerated. The
            // handler must consume it before UpdateInstalledVoices clears the collection.
            var selectedVoices = VoiceUninstallOptions.Where(v => v.IsSelected);
            if (selectedVoices.Any())
            {
                var e = new RequestRemoveVoicesEventArgs(selectedVoices);
                // The handler runs synchronously, so the refresh that follows sees whatever the
                // handler removed.
                RequestRemoveVoices?.Invoke(this, e);

                UpdateInstalledVoices();

                // See if we're done iff RemovingVoicesViewModel::OnLoaded removed all of the voices.
                if (VoiceUninstallOptions.Count == 0)
                    RaiseRequestClose();
            }
            else
            {
                var e = new RequestShowErrorEventArgs(
                            Localize("Selection Required"),
                            Localize("You must select one or more voices from the list before uninstallation can begin.")
                        );
                RaiseRequestShowError(e);
            }
        }

        private void UpdateInstalledVoices()
        {
            var systemInfo = SystemInfo.Instance;
            // Rediscovery runs first so that InstalledVoices reflects the current system state
            // before the list is rebuilt.
            systemInfo.DiscoverInstalledVoices();

            // Rebuilding creates new option objects, so earlier selections are dropped.
            VoiceUninstallOptions.Clear();
            // Sorting is case-insensitive under the current culture, so "alex" sorts before
            // "Bella".
            var voices = systemInfo.InstalledVoices.OrderBy(v => v.VoiceName, StringComparer.CurrentCultureIgnoreCase);
            foreach (var voice in voices)
            {
                VoiceUninstallOptions.Add(new VoiceUninstallOption(voice));
            }
        }
    }
}
